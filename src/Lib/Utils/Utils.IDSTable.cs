/*
 * Declares contracts for a table whose columns can be reached either by position or by key, for
 * rows that return typed values, for typed cell access through two indices, and for a per-element
 * transform. Nothing here holds state or runs code, so every behaviour comes from the implementing
 * types.
 */
namespace GALRALIX.Lib.Utils
{
    /// <summary>
    ///    Interface IDSTableBase
    /// </summary>
    public interface IDSTableBase
    {

        int GetColumnIndex(string key);
        string GetColumnKey(int index);

        long GetSize(int dimension = 0);

        int Count { get; }
        bool IsReadOnly { get; }

        void Clear();

        DSHashtable GetRowHT(int ix);
        object GetRowObj(int ix);

    }

    /// <summary>
    ///    Interface IDSTableRow
    /// </summary>
    public interface IDSTableRow : IDSHashtable
    {
        GALRALIX.Lib.Utils.IDSTable Table { get; set; }

        object GetByKey(string key);
        void SetByKey(string key, object v);
    }


    /// <summary>
    ///     (generic) trow
    /// </summary>
    public interface IDSTableRow<T> : IDSTableRow, IDSHashtable
    {
        /// <summary>
        /// The new modifier makes this typed indexer shadow a member with the same signature from
        /// the base interfaces, so a reference of this type yields T.
        /// </summary>
        new T this[string key] { get; set; }

        T ByIndex(int index);

        new T this[int index] { get; set; }
    }

    /// <summary>
    ///    Interface IDSTable
    /// </summary>
    public interface IDSTable<T> : IDSTable, IDSTableBase
    {
        T this[long index0, long index1] { get; set; }
        T this[long index0, string key] { get; set; }

        void SetInvalidValue(T b);
    }    


    /// <summary>
    ///    Interface IDSTransform
    /// </summary>
    public interface IDSTransform<T>
    {
        /// <summary>
        /// All four indices default to 0, so a caller working with data of fewer dimensions passes
        /// only the leading indices it needs.
        /// </summary>
        T Transform(T d, long index0 = 0, long index1 = 0, 
                         long index2 = 0, long index3 = 0 );
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);


}
