/*
 * Declares an empty tools class in the collect namespace.
 */
namespace GALRALIX.DT.Lib2.Collect
{
    public class DTQHWTools
    {
    }
}
