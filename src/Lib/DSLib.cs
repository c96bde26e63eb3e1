/*
 * Declares an empty class whose constructor does nothing.
 */
namespace GALRALIX.Lib
{
    public class DSLib
    {
        public DSLib()
        {
        }
    }
}
