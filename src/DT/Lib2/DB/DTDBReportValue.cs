namespace GALRALIX.DT.Lib2.DB
{
    /// <summary> This class implements an interface to a database table used to store report
	/// parameters in a raw format.</summary>
    public class DTDBReportValue : DTDBObject
    {
        public string? item;

        public string? val;

        public string? val1;

        public double vd;

        public double vd1;

        public string? vt;

        public string? vt1;

        public int axis;

        public int axis1;

        public int page;

        public int size;

        public int size1;

        public int size2;

        public int table;

        public int test;

        public int type;

        public DTDBReportValue()
        {
        }

        /// <summary>
        /// Always yields an empty string, so converting this record to text shows none of its
        /// fields.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
}
