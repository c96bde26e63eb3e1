/*
 * Contract for a type that can write itself as JSON text.
 */
namespace GALRALIX.Lib.Utils
{
    public interface IDSJson
    {
        string ToJson();
    }
}
