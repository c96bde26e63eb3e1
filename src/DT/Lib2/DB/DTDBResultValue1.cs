namespace GALRALIX.DT.Lib2.DB
{
	/// <summary> This class implements an interface to a database table used to store signal
	/// analysis parameters.</summary>
    public class DTDBResultValue1 : DTDBObject
    {
        public long measurement;

        public long parameter;

        public int group;

        public int size;

        public int step;

        public int test;

        public int type;

        public string? parameter_code;

        public double vd;

        public string? vt;

        public DTDBResultValue1()
        {
        }

        /// <summary>
        /// May return null when parameter_code is unset, since it returns parameter_code as is.
        /// </summary>
        public override string? ToString()
        {
            return this.parameter_code;
        }
    }
}
