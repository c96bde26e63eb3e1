/*
 * Empty class; its constructor does nothing and it holds no state.
 */
using Android.App;
using Android.Content;

namespace GALRALIX.DT.Lib4
{
    public class DTLib4Base
    {
        public DTLib4Base()
        {

        }
    }
}
