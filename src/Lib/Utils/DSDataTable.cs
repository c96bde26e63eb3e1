/*
 * A DataTable subclass that converts between rows and DSHashtable maps keyed by column name, and
 * renders the table as JSON. The static converters build a table's columns from the runtime types
 * of a hashtable's values, then fill rows from one or more hashtables. To emit JSON, each row is
 * turned into a hashtable by GetRowHT and that hashtable's own ToJson is used. Two-dimensional
 * indexers address a cell by row number and by column position or name. CreateInstance is
 * overridden so that tables built internally by DataTable are of this type too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.ES;
using GALRALIX.Lib.IO;


namespace GALRALIX.Lib.Utils
{
    public class DSDataTable : DataTable, IDSJson, IDSTableBase
    {
        /// <summary>
        /// Reeturns rows count of the table
        /// </summary>
        public int RowsCount()
        {
            if (this == null || this.Rows == null)
                return 0;
            return this.Rows.Count;
        }

        /// <summary>
        /// Returns specified datarow
        /// </summary>
        public DataRow this[int index]
        {
            get
            {
                // A negative or too-large index throws from DataRowCollection rather than
                // returning null.
                return Rows?[index];
            }
        }

        /// <summary>
        /// ADD column to this DataTable
        /// Returns index of the new column
        /// </summary>
        public int AddColumn(DataColumn co)
        {
            // DataColumnCollection.Add appends, so the new column's index is Count - 1. A
            // duplicate column name throws before anything is added.
            Columns.Add(co);
            return Columns.Count - 1;
        }

        /// <summary>
        /// ADD column to this DataTable
        /// Returns index of the new column
        /// </summary>
        public int AddColumn(string columnName, string columnTitle = null, Type dataType = null)
        {
            // A DataColumn created with only a name has type string, so it stays a string column
            // unless dataType is given.
            DataColumn co = new DataColumn(columnName);

            // With no title, Caption falls back to the column name.
            if (columnTitle != null && columnTitle != "")
                co.Caption = columnTitle;

            if (dataType != null)
                co.DataType = dataType;

            Columns.Add(co);
            return Columns.Count - 1;
        }

        /// <summary>
        /// ADD row to this DataTable
        /// Returns index of the new row
        /// </summary>
        public int AddRow(DataRow row)
        {
            // The row must be one made by this table's NewRow; a row owned by another table is
            // rejected by Rows.Add.
            Rows.Add(row);
            return Rows.Count - 1;
        }

        /// <summary>
        /// GET hashtable of the DataRow at the index specified
        /// </summary>
        public DSHashtable GetRowHT(int ix)
        {
            // Copies every column into a hashtable keyed by column name. Empty cells arrive as
            // DBNull.Value, not null.
            DataRow r = Rows?[ix];
            if (r == null)
                return null;

            DSHashtable ht = new DSHashtable();
            for (int i = 0; i < r.Table.Columns.Count; ++i)
            {
                ht[r.Table.Columns[i].ColumnName] = r[r.Table.Columns[i].ColumnName];
            }
            return ht;
        }

        /// <summary>
        /// GET self data row object of the DataRow at the index specified
        /// </summary>
        public object GetRowObj(int ix)
        {
            // Returns the live DataRow itself, so changes made through it change the table.
            return Rows?[ix];
        }

        /// <summary>
        /// GET array list containing all hastables of the DataRows
        /// </summary>
        public DSArrayListHashtable GetArrayList()
        {
            if (this == null || this.Rows == null)
                return null;

            // One hashtable per row, in row order, each built by GetRowHT.
            DSArrayListHashtable al = new DSArrayListHashtable();
            for (int rIndex = 0; rIndex < this.Rows.Count; ++rIndex)
            {
                al.Add(GetRowHT(rIndex));
            }
            return al;
        }

        /// <summary>
        ///  Json representation for data table
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            if (this == null || this.Rows == null)
                return "null";

            // Produces a JSON array holding one element per row, each from the row hashtable's
            // ToJson. A comma goes before every row except the first, so two rows give
            // "[{..},{..}]" and an empty table gives "[]".
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            for (int rIndex = 0; rIndex < this.Rows.Count; ++rIndex)
            {
                string val = GetRowHT(rIndex).ToJson();
                if (rIndex != 0)
                    sb.Append(",");
                sb.Append(val);
            }
            sb.Append("]");
            return sb.ToString();
        }

        #region HASHTABLE IMPORT/EXPORT

        /// <summary>
        /// Creates a DataTable from Hashtable
        /// </summary>
        public static DSDataTable CreateDataTableFromHashtable(IDSHashtable ht)
        {
            // Builds only the columns, with no rows. It returns null for a null or empty hashtable
            // or an empty key list. Each key becomes a column in key-list order, typed by the
            // runtime type of its value: {"id": 5, "name": "a"} gives an int column id and a
            // string column name. A null key becomes the name "". A DSDateTime value maps to a
            // DateTime column, and a null value or any unlisted type gives an object column.
            if (ht == null || ht.Count <= 0)
                return null;
            IList keys = ht.GetKeyList();
            if (keys == null || keys.Count <= 0)
                return null;
            DSDataTable dt = new DSDataTable();
            for (int i = 0; i < keys.Count; ++i)
            {
                if (ht[keys[i]] is double)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(double));
                else if (ht[keys[i]] is float)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(float));
                else if (ht[keys[i]] is byte)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(byte));
                else if (ht[keys[i]] is short)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(short));
                else if (ht[keys[i]] is int)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(int));
                else if (ht[keys[i]] is long)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(long));
                else if (ht[keys[i]] is ushort)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(ushort));
                else if (ht[keys[i]] is uint)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(uint));
                else if (ht[keys[i]] is ulong)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(ulong));
                else if (ht[keys[i]] is string)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(string));
                else if (ht[keys[i]] is char)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(char));
                else if (ht[keys[i]] is bool)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(bool));
                else if (ht[keys[i]] is decimal)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(decimal));
                else if (ht[keys[i]] is DateTime)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(DateTime));
                else if (ht[keys[i]] is DSDateTime)
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(DateTime));
                else
                    dt.Columns.Add(keys[i]?.ToString() ?? "", typeof(object));
            }
            return dt;
        }
        /// <summary>
        /// Gets a data table from a hastable
        /// keys represent column headers
        /// </summary>
        public static DSDataTable GetDataTableFromHashtable(IDSHashtable ht)
        {
            // Adds exactly one row holding the hashtable's values. Null values are skipped, so
            // those cells stay DBNull. A DSDateTime is unwrapped to its DateTime so it fits the
            // DateTime column chosen in CreateDataTableFromHashtable.
            DSDataTable dt = CreateDataTableFromHashtable(ht);
            if (dt == null)
                return null;
            IList keys = ht.GetKeyList();
            if (keys == null || keys.Count <= 0)
                return null;
            DataRow r = dt.NewRow();
            for (int i = 0; i < keys.Count; ++i)
            {
                if (ht[keys[i]] != null)
                {
                    if (ht[keys[i]] is DSDateTime)
                        r[keys[i]?.ToString() ?? ""] = ((DSDateTime)ht[keys[i]]).DateTime;
                    else
                        r[keys[i]?.ToString() ?? ""] = ht[keys[i]];
                }
            }
            dt.Rows.Add(r);
            return dt;
        }

        /// <summary>
        /// Gets datarow from hashtable
        /// </summary>
        public static DataRow GetDataRowFromHashtable(IDSHashtable ht)
        {
            // The returned row stays owned by the temporary table built here.
            // DataRowCollection.Add on another table will refuse it; ImportRow copies it instead.
            DSDataTable dt = GetDataTableFromHashtable(ht);
            if (dt?.Rows == null || dt.Rows.Count <= 0)
                return null;
            else
                return dt.Rows[0];
        }

        /// <summary>
        /// Gets a data table from an arraylist of hashtables
        /// Each hashtable represents a single row
        /// The keys in each hashtable represent column headers
        /// </summary>
        public static DSDataTable GetDataTableFromArrayList(IList<DSHashtable> list)
        {
            if (list == null || list.Count <= 0)
                return null;
            if (list[0] == null || list[0] == null)
                return null;
            // Only the first hashtable decides the columns. Keys that appear only in later entries
            // are dropped by the Contains check below.
            DSDataTable dt = CreateDataTableFromHashtable(list[0]);
            if (dt == null)
                return null;
            for (int i = 0; i < list.Count; ++i)
            {
                // Null entries are skipped without adding a row, so row positions can differ from
                // list positions.
                if (list[i] != null && list[i] != null)
                {
                    IDSHashtable ht = (IDSHashtable)list[i];
                    IList keys = ht.GetKeyList();
                    // A non-null entry with an empty key list aborts the whole call with null,
                    // discarding rows already built.
                    if (keys == null || keys.Count <= 0)
                        return null;
                    DataRow r = dt.NewRow();
                    for (int j = 0; j < keys.Count; ++j)
                    {
                        if (ht[keys[j]] != null)
                        {

                            if (dt.Columns.Contains(keys[j]?.ToString() ?? ""))
                            {
                                // A value that does not fit the column chosen from the first entry
                                // makes DataRow assignment throw. For example, "abc" into an int
                                // column throws and is swallowed here, leaving that cell as DBNull
                                // while the row is still added.
                                try
                                {
                                    if (ht[keys[j]] is DSDateTime)
                                        r[keys[j]?.ToString() ?? ""] = ((DSDateTime)ht[keys[j]]).DateTime;
                                    else
                                        r[keys[j]?.ToString() ?? ""] = ht[keys[j]];
                                }
                                catch 
                                {
                                
                                }
                            }
                        }
                    }
                    dt.Rows.Add(r);
                }
            }
            return dt;
        }

        /// <summary>
        /// Convert a DataRow into a Hashtable
        /// </summary>
        public static DSHashtable GetHashtableFromDataRow(DataRow dr)
        {
            // Works on any DataRow, not only rows of this class, and keeps DBNull.Value for empty
            // cells, like GetRowHT.
            if (dr == null)
                return null;
            DSHashtable hash = new DSHashtable();
            DataColumnCollection cols = dr.Table.Columns;
            for (int i = 0; i < cols.Count; i++)
            {
                hash[cols[i].ColumnName] = dr[cols[i].ColumnName];
            }
            return hash;
        }
        #endregion
        /// <summary>
        /// Returns or Sets value at the 2-d index
        /// </summary>
        public object this[long index0, long index1]
        {
            // Both indexes are cast to int, so long values outside the int range wrap. A bad row
            // index throws from this[int]; a bad column index throws from the DataRow indexer.
            get
            {
                return this[(int)index0][(int)index1];
            }
            set
            {
                DataRow r = this[(int)index0];
                if (r != null)
                {
                    r[(int)index1] = value;
                }
            }
        }
        /// <summary>
        /// An unknown column name makes the DataRow string indexer throw.
        /// </summary>
        public object this[long index0, string key]
        {
            get
            {
                return this[(int)index0][key];
            }
            set
            {
                DataRow r = this[(int)index0];
                if (r != null)
                {
                    r[key] = value;
                }
            }
        }
        /// <summary>
        /// Empty in this class; it is virtual so a subclass can supply its own handling.
        /// </summary>
        public virtual void SetInvalidValue(object b)
        {
        }
        /// <summary>
        /// Returns -1 for a null or empty key, and DataColumnCollection.IndexOf also returns -1 for
        /// a name that is not found.
        /// </summary>
        public int GetColumnIndex(string key)
        {
            if (key == null || key == "" || Columns == null)
                return -1;
            else
                return Columns.IndexOf(key);
        }
        public string GetColumnKey(int index)
        {

            // Only negative positions yield null here; a position past the last column throws
            // inside GetColumnName.
            if (index < 0 || Columns == null)
                return null;
            else
                return Columns.GetColumnName(index);
        }
        /// <summary>
        /// Reports the table as rows by columns, with every further dimension of size 1. With 3
        /// rows and 4 columns, GetSize(0) is 3, GetSize(1) is 4 and GetSize(2) is 1.
        /// </summary>
        public long GetSize(int dimension = 0)
        {
            if (dimension == 0)
                return Count;
            else if (dimension == 1)
            {
                if (Columns == null)
                    return 0;
                return Columns.Count;
            }
            else
                return 1;
        }

        public int Count
        {
            get
            {
                if (Rows != null)
                    return Rows.Count;
                else
                    return 0;
            }
        }
        /// <summary>
        /// Always false; nothing in this class makes the table read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// DataTable calls CreateInstance when it needs a new table of the same kind, such as in
        /// Clone and Copy, so those return a DSDataTable.
        /// </summary>
        protected override DataTable CreateInstance()
        {
            return new DSDataTable();
        }

        /// <summary>
        /// Keeps the base row type, so rows are plain DataRow objects.
        /// </summary>
        protected override Type GetRowType()
        {
            return base.GetRowType();
        }
        /// <summary>
        /// Maps the interface's Clear onto DataTable.Clear, which removes all rows and keeps the
        /// columns.
        /// </summary>
        void IDSTableBase.Clear()
        {
            this.Clear();
        }
    }
}
