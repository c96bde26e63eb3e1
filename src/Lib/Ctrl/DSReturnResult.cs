/*
 * A struct carrying a status, an error text, two objects and two integers back from a call. Its
 * default fields are 0 and null.
 */
using GALRALIX.Lib.Collections;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
    public struct DSReturnResult
    {
        public int status;
        public string error_str;

        public object measurement_obj;
        public object result2_obj;

        public int result_int;
        public int result2_int;
    }
}
