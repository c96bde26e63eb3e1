using System.Collections;
using System.Collections.Generic;
using System.Data;
using GALRALIX.Lib.Es;
using GALRALIX.Lib.IO;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// A class that mimics aspects of a DataTable
    /// useful when data needs to be held in the table, but not have db column constraints
    /// </summary>
    public class DSTable : DSTable<object>
    {
        /// <summary>
        /// Creates the row list on first use. The row is bound to this table but is not added to
        /// it.
        /// </summary>
        public override IDSTableRow NewRow()
        {
            if (rows == null)
                rows = new DSTableRowList();

            return new DSTableRow((IDSTable)this);
        }

        public static new DSTable Create()
        {
            return new DSTable();
        }

        #region HASHTABLE_CONVERTERS

        /// <summary>
        /// Each converter passes a fresh DSTable to the shared DSTableBase logic, so the cast back
        /// to DSTable holds.
        /// </summary>
        public static new DSTable CreateDataTableFromHashtable(IDSHashtable ht)
        {
            return (DSTable)DSTableBase.CreateDataTableFromHashtable(ht, DSTable.Create());
        }

        public static new DSTable GetDataTableFromHashtable(IDSHashtable ht)
        {
            // Only Item1, the table, is kept from the result. The true flag and the null argument
            // are passed through unchanged.
            return (DSTable)DSTableBase.GetDataTableFromHashtable(ht, Create() , null, true).Item1;
        }

        public static new IDSTableRow GetDataRowFromHashtable(IDSHashtable ht)
        {
            return DSTableBase.GetDataRowFromHashtable(ht, DSTable.Create(), null);
        }

        public static new DSTable GetDataTableFromArrayList(IList<DSHashtable> list)
        {
            return (DSTable)DSTableBase.GetDataTableFromArrayList(list, Create());
        }
        #endregion

    }


    /// <summary>
    /// A class that mimics aspects of a DataTable
    /// useful when data needs to be held in the table, but not have db column constraints
    /// </summary>
    public class DSTableDouble : DSTable<double>
    {
        /// <summary>
        /// Always makes double rows, whatever the base class would choose.
        /// </summary>
        public override IDSTableRow NewRow()
        {
            if (rows == null)
                rows = new DSTableRowList();

            return new DSTableRowDouble((IDSTable)this);
        }

        public static new DSTableDouble Create()
        {
            return new DSTableDouble();
        }

        #region HASHTABLE_CONVERTERS

        public static new DSTableDouble CreateDataTableFromHashtable(IDSHashtable ht)
        {
            return (DSTableDouble)DSTableBase.CreateDataTableFromHashtable(ht, DSTableDouble.Create());
        }

        public static new DSTableDouble GetDataTableFromHashtable(IDSHashtable ht)
        {
            return (DSTableDouble)DSTableBase.GetDataTableFromHashtable(ht, Create(), null, true).Item1;
        }

        public static new IDSTableRow GetDataRowFromHashtable(IDSHashtable ht)
        {
            return DSTableBase.GetDataRowFromHashtable(ht, DSTableDouble.Create(), null);
        }

        public static new DSTableDouble GetDataTableFromArrayList(IList<DSHashtable> list)
        {
            return (DSTableDouble)DSTableBase.GetDataTableFromArrayList(list, DSTableDouble.Create());
        }
        #endregion

    }

    /// <summary>
    /// A class that mimics aspects of a DataTable
    /// useful when data needs to be held in the table, but not have db column constraints
    /// </summary>
    public class DSTable<T> : DSTableBase<DSTableRowBase<T>>, IDSJson, IDSTable<T>
    {
        /// <summary>
        /// A value of T chosen by the caller. It is set through SetInvalidValue and defaults to
        /// default(T).
        /// </summary>
        public T InvalidValue;
        /// <summary>
        /// Add new row to the datatable and return a reference to it
        /// </summary>
        /// <returns></returns>
        public override IDSTableRow NewRow()
        {
            // The row list is created lazily, so a table with no NewRow call can still have null
            // rows.
            if (rows == null)
                rows = new DSTableRowList();

            // Picks the specialised row class for the common element types. Any other T gets the
            // generic row.
            if (typeof(T) == typeof(double))
                return new DSTableRowDouble((IDSTable)this);
            else if (typeof(T) == typeof(float))
                return new DSTableRowFloat((IDSTable)this);
            else if (typeof(T) == typeof(string))
                return new DSTableRowStr((IDSTable)this);
            else if (typeof(T) == typeof(object))
                return new DSTableRow((IDSTable)this);
            else
                return new DSTableRowBase<T>((IDSTable)this);
        }

        public static DSTable<T> Create()
        {
            return new DSTable<T>();
        }

        #region HASHTABLE_CONVERTERS

        public static new DSTable<T> CreateDataTableFromHashtable(IDSHashtable ht)
        {
            return (DSTable<T>)DSTableBase.CreateDataTableFromHashtable(ht, DSTable<T>.Create());
        }

        public static new DSTable<T> GetDataTableFromHashtable(IDSHashtable ht)
        {
            return (DSTable<T>)DSTableBase.GetDataTableFromHashtable(ht, DSTable<T>.Create(), null, true).Item1;
        }

        public static new IDSTableRow GetDataRowFromHashtable(IDSHashtable ht)
        {
            return DSTableBase.GetDataRowFromHashtable(ht, DSTable<T>.Create(), null);
        }

        public static new DSTable<T> GetDataTableFromArrayList(IList<DSHashtable> list)
        {
            return (DSTable<T>)DSTableBase.GetDataTableFromArrayList(list, DSTable<T>.Create());
        }
        #endregion
        /// <summary>
        /// Returns or Sets value at the 2-d index
        /// </summary>
        public T this[long index0, long index1]
        {
            get
            {
                // The cast to T throws if the stored object is not a T, for example a null when T
                // is a value type.
                return (T)this[(int)index0].GetByIndex((int)index1);
            }
            set
            {
                // A null row makes the write do nothing, while the getter would throw on the same
                // row.
                IDSTableRow r = this[(int)index0];
                if (r != null)
                {
                    r.SetByIndex((int)index1, value);
                }
            }
        }

        /// <summary>
        /// Returns or Sets value at the 2-d index
        /// </summary>
        public T this[long index0, string key]
        {
            get
            {
                // The lookup is by column key. How a missing key behaves is up to the row's
                // GetByKey.
                return (T)this[(int)index0].GetByKey(key);
            }
            set
            {
                IDSTableRow r = this[(int)index0];
                if (r != null)
                {
                    r.SetByKey(key, value);
                }
            }
        }

        public virtual void SetInvalidValue(T b)
        {
            InvalidValue = b;
        }
    }
}
