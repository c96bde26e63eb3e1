/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace GALRALIX.DT.Lib1
{
    public class DTLib1
    {
        public DTLib1()
        {
        }
    }
}
