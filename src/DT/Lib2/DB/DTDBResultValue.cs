/*
 * Holds one result value: the ids of its measurement and parameter, small integer classifiers, a
 * numeric value vd and a text value vt; ToString returns parameter_code.
 */
namespace GALRALIX.DT.Lib2.DB
{
    public class DTDBResultValue : DTDBObject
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

        public DTDBResultValue()
        {
        }

        public override string? ToString()
        {
            return this.parameter_code;
        }
    }
}
