using System.Collections;
using System.Collections.Generic;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Entries can be reached either by key or by position, with positions running from 0 to Count
    /// − 1.
    /// </summary>
    public interface IDSHashtable
    {
        object GetByKey(object key);
        void SetByKey(object key, object v);

        object GetByIndex(int index);
        void SetByIndex(int index, object v);

        int Count { get; }

        IList GetKeyList();
        object this[object key] { set; get; }

        bool ContainsKey(object key);

        string ToJson();

        /// <summary>
        /// The pairs as text: key sp1 value, pairs separated by sp (the reverse of DSHashtable.FromString).
        /// </summary>
        string ToString(string sp, string sp1);
    }

    /// <summary>
    /// A typed view in which keys are of type T1 and values of type T.
    /// </summary>
    public interface IDSHashtable<T1, T> : IDSHashtable
    {
        T ByIndex(int index);
        T this[T1 key] { get; set; }
    }

    /// <summary>
    /// A typed view with keys of any type and values of type T.
    /// </summary>
    public interface IDSHashtable<T> : IDSHashtable<object, T>
    {
    }

    /// <summary>
    /// Round-trips an object through a DSHashtable.
    /// </summary>
    public interface IDSHashtableSerializable
    {
        DSHashtable ToHashtable();
        void FromHashtable(IDSHashtable ht);
    }
}
