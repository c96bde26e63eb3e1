/*
 * Read-only contract: an object indexer by int and a count.
 */
namespace GALRALIX.Lib.Utils
{
    public interface IDSArrayList
    {
        object this[int index]
        {
            get;
        }

        int Count { get; }
    }
}
