using System;
using System.Collections.Generic;

using System.Data;
using System.Text;

using System.Reflection;

using System.Linq;

namespace GALRALIX.Lib.Utils
{
    public class DSTableBase : IDSTable, IDSTableBase
    {
        protected string tableName;
        /// <summary>
        /// get and set the name of the DataTable.
        /// </summary>
        public string TableName { get { return tableName; } set { tableName = value; } }

        protected DSHashtableDataColumn primaryKey;
        protected DSHashtableDataColumn columns;
        protected DSTableRowList rows;

        /// <summary>
        /// the constructor DSTableBase. 
        /// </summary>
        public DSTableBase()
        {
        }

        public DSHashtableDataColumn PrimaryKey { get { return primaryKey; } set { primaryKey = value; } }

        /// <summary>
        /// get the columns in DSTableRow type
        /// </summary>
        public DSHashtableDataColumn Columns { get { return columns; } }

        /// <summary>
        /// to get the GALRALIX.Lib.Utils.DSTableRowList instance stored this table object
        /// </summary>
        public DSTableRowList Rows { get { return rows; } }

        /// <summary>
        /// Returns 0 while no row list exists yet, so loops over Count work on a new table.
        /// </summary>
        public int Count { get { if (rows != null) return rows.Count; return 0; } }

        /// <summary>
        /// to get the rows count of this table.
        /// </summary>
        public int RowsCount() { if (this == null || Rows == null) return 0; return Rows.Count; }

        /// <summary>
        /// to get the GALRALIX.Lib.Utils.DSTableRow at the index in this table.
        /// </summary>
        public IDSTableRow this[int index] { get { if (Rows == null) return null; return Rows[index]; } }

        /// <summary>
        /// to get the column index from the column name or the column id.
        /// </summary>
        public int GetColumnIndex(string key)
        {
            // An empty name or a table without columns gives -1, which callers treat as "no such
            // column".
            if (key == null || key == "" || columns == null) return -1;
            return columns.GetColumnIndex(key);
        }

        /// <summary>
        /// to get the column name or the column id from the column index.
        /// </summary>
        public string GetColumnKey(int index)
        {
            // A negative index or a table without columns gives null.
            if (index < 0 || columns == null) return null;
            return columns.GetColumnName(index);
        }

        /// <summary>
        /// to get the DSTableColumn object from the column name.
        /// </summary>
        public DSTableColumn GetColumn(string key)
        {
            if (key == null || key == "" || columns == null) return null;
            return columns.GetColumn(key);
        }

        /// <summary>
        /// to get the DSTableColumn object from the column index.
        /// </summary>
        public DSTableColumn GetColumn(int index)
        {
            if (index < 0 || columns == null) return null;
            return columns.GetColumn(index);
        }

        /// <summary>
        /// add the 'column' to this table and return its index.
        /// if update_rows = true, the rows of this table get a slot for the new column.
        /// </summary>
        public int AddColumn(DSTableColumn column, bool update_rows = true)
        {
            if (columns == null) columns = new DSHashtableDataColumn();

            // The new column takes the next free index, so indexes follow the order in which
            // columns were added; a row's data array is laid out in this same order.
            column.Index = columns.Count;
            columns.Add(column);

            if (update_rows && Count > 0)
            {
                for (int i = 0; i < Count; i++)
                {
                    IDSTableRow dr = this[i];
                    if (dr is DSTableRowBase) ((DSTableRowBase)dr).UpdateRow(1, column, column.Index);
                }
            }
            return column.Index;
        }

        /// <summary>
        /// add a new column to this table and return its index.
        /// if update_rows = true, the rows of this table and 'raw_new' get a slot for the new column.
        /// </summary>
        public int AddColumn(string columnName, string columnTitle = null, Type dataType = null, string columnID = null, bool update_rows = true, IDSTableRow raw_new = null)
        {
            if (columns == null) columns = new DSHashtableDataColumn();

            DSTableColumn column = new DSTableColumn();
            column.ColumnName = columnName;
            column.ColumnID = columnID;
            if (columnTitle != null) column.ColumnTitle = columnTitle;
            else column.ColumnTitle = columnName;
            column.DataType = dataType;
            column.Index = columns.Count;
            columns.Add(column);

            if (update_rows)
            {
                if (Count > 0)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        IDSTableRow dr = this[i];
                        // If raw_new is already one of the table's rows, it is cleared here so
                        // that it gets only one slot for the new column; a second UpdateRow on the
                        // same row would shift its values twice.
                        if (dr == raw_new) raw_new = null;
                        if (dr is DSTableRowBase) ((DSTableRowBase)dr).UpdateRow(1, column, column.Index);
                    }
                }
                // Widens a row that is still being filled and not yet added to the table, such as
                // a row passed in by SetByKey while it adds a column automatically.
                if (raw_new != null && raw_new is DSTableRowBase)
                    ((DSTableRowBase)raw_new).UpdateRow(1, column, column.Index);
            }
            return column.Index;
        }

        /// <summary>
        /// remove the column from this table.
        /// if update_rows = true, the slot of the column is removed from the rows of this table.
        /// </summary>
        public void RemoveColumn(string columnName, bool update_rows = true)
        {
            DSTableColumn column = GetColumn(columnName);
            if (column == null) return;

            // Columns are renumbered before the rows are shrunk; UpdateRow then reads the reduced
            // column count, while column.Index still holds the removed position.
            columns.Remove(column);

            if (update_rows && Count > 0)
            {
                for (int i = 0; i < Count; i++)
                {
                    IDSTableRow dr = this[i];
                    if (dr is DSTableRowBase) ((DSTableRowBase)dr).UpdateRow(2, column, column.Index);
                }
            }
        }

        /// <summary>
        /// Builds the columns from the keys of one hashtable and gives each column the type of its
        /// value; null and unlisted types become object columns. An existing table is cleared, rows
        /// and columns alike, and then filled again.
        /// </summary>
        protected static DSTableBase CreateDataTableFromHashtable(IDSHashtable ht, DSTableBase dt)
        {
            if (ht == null || ht.Count <= 0) return null;

            System.Collections.IList cols = ht.GetKeyList();
            if (cols == null || cols.Count <= 0) return null;

            if (dt == null) dt = new DSTableBase();
            else dt.Clear(); // clear all of data in the dt

            if (dt.Columns == null) dt.columns = new DSHashtableDataColumn();

            for (int i = 0; i < cols.Count; i++)
            {
                if (ht[cols[i]] is double) dt.AddColumn("" + cols[i], null, typeof(double), null);
                else if (ht[cols[i]] is float) dt.AddColumn("" + cols[i], null, typeof(float), null);
                else if (ht[cols[i]] is byte) dt.AddColumn("" + cols[i], null, typeof(byte), null);
                else if (ht[cols[i]] is short) dt.AddColumn("" + cols[i], null, typeof(short), null);
                else if (ht[cols[i]] is int) dt.AddColumn("" + cols[i], null, typeof(int), null);
                else if (ht[cols[i]] is long) dt.AddColumn("" + cols[i], null, typeof(long), null);
                else if (ht[cols[i]] is ushort) dt.AddColumn("" + cols[i], null, typeof(ushort), null);
                else if (ht[cols[i]] is uint) dt.AddColumn("" + cols[i], null, typeof(uint), null);
                else if (ht[cols[i]] is ulong) dt.AddColumn("" + cols[i], null, typeof(ulong), null);
                else if (ht[cols[i]] is string) dt.AddColumn("" + cols[i], null, typeof(string), null);
                else if (ht[cols[i]] is char) dt.AddColumn("" + cols[i], null, typeof(char), null);
                else if (ht[cols[i]] is bool) dt.AddColumn("" + cols[i], null, typeof(bool), null);
                else if (ht[cols[i]] is decimal) dt.AddColumn("" + cols[i], null, typeof(decimal), null);
                else if (ht[cols[i]] is DateTime) dt.AddColumn("" + cols[i], null, typeof(DateTime), null);
                else if (ht[cols[i]] is DSDateTime) dt.AddColumn("" + cols[i], null, typeof(DSDateTime), null);
                else dt.AddColumn("" + cols[i], null, typeof(object), null);
            }
            return dt;
        }

        protected static System.ValueTuple<DSTableBase, IDSTableRow> GetDataTableFromHashtable(IDSHashtable ht, DSTableBase dt, IDSTableRow dr = null, bool add_raw = true)
        {
            // The columns are rebuilt only when no row is given or no table is given; a given row
            // and table keep their current columns.
            if (dr == null || dt == null)
            {
                dt = CreateDataTableFromHashtable(ht, dt);
            }
            if (dt == null) return (null, null);

            System.Collections.IList cols = ht.GetKeyList();

            if (cols == null || cols.Count <= 0) return (null, null);

            if (dr == null)
                dr = dt.NewRow();
            if (dr == null) return (dt, null);

            for (int i = 0; i < cols.Count; i++)
            {
                // Null values are skipped, so the row keeps its earlier value for those keys.
                if (ht[cols[i]] != null)
                    dr.SetByKey("" + cols[i], ht[cols[i]]);
            }

            if (dt.Rows == null) dt.rows = new DSTableRowList();

            // With add_raw false the row is filled but not added to the row list, which is how
            // GetDataRowFromHashtable fills a row without adding it.
            if (add_raw)
                dt.AddRow(dr);

            return (dt, dr);
        }

        public static IDSTableRow GetDataRowFromHashtable(IDSHashtable ht, DSTableBase dt, IDSTableRow dr = null)
        {
            var (dt2, dr2) = GetDataTableFromHashtable(ht, dt, dr, false);
            dt = dt2; dr = dr2;
            if (dt?.Rows == null || dr == null) return null;
            return dr;
        }

        protected static DSTableBase GetDataTableFromArrayList(System.Collections.Generic.IList<DSHashtable> list, DSTableBase dt)
        {
            if (list == null || list.Count <= 0) return null;

            if (list[0] == null || list[0] == null) return null;

            // The columns come only from the first entry; keys that appear only in later entries
            // get no column.
            dt = CreateDataTableFromHashtable(list[0], dt);

            if (dt == null) return null;

            if (dt.Columns == null) return dt;

            if (dt.Rows == null) dt.rows = new DSTableRowList();

            for (int j = 0; j < list.Count; j++)
            {
                if (list[j] == null || list[j] == null) continue;

                IDSHashtable ht = list[j];

                System.Collections.IList cols = ht.GetKeyList();
                if (cols == null || cols.Count <= 0) return null;

                IDSTableRow dr = dt.NewRow();

                for (int i = 0; i < cols.Count; i++)
                {
                    if (ht[cols[i]] == null) continue;

                    if (dt.Columns.Contains("" + cols[i]) == false)
                        continue;

                    dr?.SetByKey("" + cols[i], ht[cols[i]]);
                }

                dt.AddRow(dr);
            }
            return dt;
        }

        public static DSHashtable GetHashtableFromDataRow(IDSTableRow dr)
        {
            if (dr == null) return null;

            DSHashtable ht = new DSHashtable();

            DSHashtableDataColumn cols = dr.Table?.Columns;
            // If the row has no table, cols is null and the loop is skipped, so an empty hashtable
            // is returned.
            for (int i = 0; i < cols?.Count; i++)
            {
                string col_name = cols?.ByIndex(i)?.ColumnName;
                ht[col_name] = dr.GetByKey(col_name);
            }
            return ht;
        }
        
        public bool IsReadOnly => false;
        /// <summary>
        /// get the DSHashtable object from the index th row  
        /// </summary>
        public DSHashtable GetRowHT(int ix)
        {
            IDSTableRow dr = Rows?[ix];
            if (dr == null) return null;

            DSHashtable ht = new DSHashtable();
            for (int i = 0; i < dr.Table?.Columns.Count; i++)
            {
                string col_name = dr.Table?.Columns?.ByIndex(i)?.ColumnName;
                ht[col_name] = dr.GetByKey(col_name);
            }
            return ht;
        }

        /// <summary>
        /// get ix th row(DSTableRow object)
        /// </summary>
        public object GetRowObj(int ix)
        {
            return Rows?[ix];
        }

        /// <summary>
        /// to get the DSArrayListHashtable object from this table.
        /// </summary>
        public DSArrayListHashtable GetArrayList()
        {
            if (this == null || Rows == null) return null;

            DSArrayListHashtable alht = new DSArrayListHashtable();
            for (int i = 0; i < Rows.Count; i++)
            {
                alht.Add(GetRowHT(i));
            }
            return alht;
        }

        /// <summary>
        /// to get the JSON format string from this table.
        /// </summary>
        public string ToJson()
        {
            // A table without a row list is written as the JSON literal null, not as an empty
            // array.
            if (this == null || Rows == null) return "null";

            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < Rows.Count; i++)
            {
                // Each row is written as an object keyed by column name; rows are separated by
                // commas, with none before the first.
                string json = GetRowHT(i)?.ToJson() ?? "null";
                if (i != 0) sb.Append(",");
                sb.Append(json);
            }
            sb.Append("]");
            return sb.ToString();
        }

        public virtual IDSTableRow NewRow()
        {
            // Only makes sure a row list exists; the base table builds no rows and returns null.
            if (rows == null) rows = new DSTableRowList();
            return null;
        }

        /// <summary>
        /// add the 'row' to row collection in this DSTableBase object.
        /// </summary>
        public virtual int AddRow(IDSTableRow row)
        {
            if (rows == null) rows = new DSTableRowList();
            rows.Add(row);
            // The new row is always appended, so its index is the last position in the list.
            return rows.Count - 1;
        }

        /// <summary>
        /// Clear rows and columns of the table.
        /// </summary>
        public void Clear()
        {
            if (rows != null) rows.Clear();
            if (columns != null) columns.Clear();
        }

        /// <summary>
        /// Clear data and row of the table. (column infomation still alive)
        /// </summary>
        public void ClearData()
        {
            // Keeps the columns, so rows added later use the same layout.
            if (rows != null) rows.Clear();
        }
        
        public DSTableBase CopyTo(bool copy_data, DSTableBase to_table)
        {
            if (to_table == null)
                return null;

            // The target is cleared before the type check, so it ends up empty even when nothing
            // is copied.
            to_table.Clear();

            var to = to_table;

            var from = this as DSTableBase;

            // Rows and columns are copied only between tables of the same runtime type, so a
            // target of another type is returned cleared and empty.
            if (to.GetType() != from.GetType())
                return to;

            to.columns = from.columns?.Copy();

            if(copy_data)
            for (int i = 0; i < from.Count; i++)
            {
                IDSTableRow from_row = from[i];
                if (from_row == null)
                {
                    // A null row is kept as null, so the rows of the copy have the same positions
                    // as in the source.
                    to.AddRow(null);
                    continue;
                }
                IDSTableRow to_rowb = to.NewRow();
                // The base table's NewRow returns null, so rows are copied only by tables whose
                // NewRow builds rows.
                if (to_rowb == null) continue;

                if (from_row is DSTableRowBase)
                {
                    to_rowb = ((DSTableRowBase)from_row).CopyTo(to_rowb);
                    to.AddRow(to_rowb);
                }
            }

            return to;
        }

        /// <summary>
        /// to get the string object representing this object.
        /// if export_type = 2 -> a header line with the column names, then the values of each row separated by s_cal
        /// else -> each value of a row is preceded by its column name and s_item
        /// </summary>
        public string ToString(int export_type, string s_raw = "\n", string s_cal = "\t", string s_item = "=")
        {
            if (this == null || Columns == null) return null;

            DSStringBuilder sb = new DSStringBuilder();

            int columns_count = Columns.Count;

            // With export_type 2 the output starts with a header line of column names in index
            // order, separated by s_cal.
            if (export_type == 2)
            {
                for (int i = 0; i < columns_count; i++)
                {
                    if (i > 0) sb.Append(s_cal);
                    sb.Append(Columns.GetColumnName(i));
                }
                sb.Append(s_raw);
            }

            int rows_count = Count;
            for (int i = 0; i < rows_count; i++)
            {

                // Null rows are skipped, so the output can have fewer lines than the table has
                // rows.
                if (Rows[i] == null)
                    continue;

                for (int j = 0; j < columns_count; j++)
                {
                    if (j > 0) sb.Append(s_cal);

                    string val = DSConvert.GetString(Rows[i].GetByIndex(j));

                    // In every other export type, each value is written as name, s_item, value;
                    // for example "pulse=72".
                    if (export_type != 2)
                    {
                        sb.Append(Columns.GetColumnName(j));
                        sb.Append(s_item);
                    }

                    sb.Append(val);
                }
                sb.Append(s_raw);
            }

            return sb.ToString();
        }

        public long GetSize(int dimension = 0)
        {
            // Dimension 0 is the row count and 1 the column count; any other dimension returns 1.
            if (dimension == 0) return Count;
            else if (dimension == 1) return (Columns == null) ? 0 : Columns.Count;
            return 1;
        }
    }

    /// <summary>
    /// this class define a table whose rows are created as "T type" objects by NewRow. 
    /// </summary>
    public class DSTableBase<T> : DSTableBase where T : IDSTableRow, new()
    {
        public DSTableBase()
        {
        }

        public DSTableBase<T> DataSet { get { return this; } }

        /// <summary>
        /// create the new DSTableRow<T> object. the DSTableRow<T> contained in the DSTableBase
        /// </summary>
        public override IDSTableRow NewRow()
        {
            if (rows == null) rows = new DSTableRowList();

            IDSTableRow ret = null;

            // T is DSTableRow itself or a base type it derives from, so a DSTableRow is built with
            // the table-taking constructor and gets its data slots at once. Any other T goes
            // through its parameterless constructor, has Table set afterwards, and gets its data
            // array later from DataCheck.
            if (typeof(T).IsAssignableFrom(typeof(DSTableRow)))
            {
                ret = new DSTableRow(this);
            }
            else
            {
                T to = new T();
                to.Table = this;

                ret = to;
            }

            return ret;
        }
    }

    public class DSTableRowBase : IDSTableRow, IDSHashtable
    {
        protected IDSTable table;
        /// <summary>
        /// get or set the DSTableBase object that made this object.
        /// </summary>
        public IDSTable Table { get { return table; } set { table = value; } }

        public bool AutoAddColumn;

        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowBase()
        {
        }

        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowBase(IDSTable t)
        {
            table = t;
        }

        /// <summary>
        /// to get the column index from the column name or the column id.
        /// </summary>
        protected int GetColumnIndex(string key)
        {
            if (key == null || key == "" || Table == null) return -1;
            return Table.GetColumnIndex(key);
        }

        /// <summary>
        /// to get the column value from the column name or the column id.
        /// </summary>
        public virtual object GetByKey(string key) { return null; }

        /// <summary>
        /// to set the value v from the column name or the column id.
        /// if AutoAddColumn = true and there is no column key in this table, add the column automaticaly.
        /// </summary
        public virtual void SetByKey(string key, object v)
        {
            SetByKey(key, v, AutoAddColumn);
        }

        /// <summary>
        /// to set the value v from the column name or the column id.
        /// if auto_add_column = true and there is no column key in this table, add the column automaticaly.
        /// </summary
        public virtual void SetByKey(string key, object v, bool auto_add_column)
        {
            // With no key or no DSTableBase owner, the column cannot be added, so the value goes
            // straight to the implementation, which drops it when the key has no column.
            if (key == null || key == "" || Table == null || (Table is DSTableBase) == false)
            {
                SetByKey1(key, v); return;
            }

            // Adding the column passes this row, so the row is widened even before it belongs to
            // the table's row list.
            if (auto_add_column && Table.GetColumnIndex(key) < 0)
            {
                ((DSTableBase)Table).AddColumn(key, null, null, null, true, this);
            }

            SetByKey1(key, v);
        }

        /// <summary>
        /// implementation method to SetByKey.
        /// </summary
        protected virtual void SetByKey1(string key, object v)
        {
        }

        /// <summary>
        /// to get the column value from the column index.
        /// </summary>
        public virtual object GetByIndex(int index)
        {
            return null;
        }

        /// <summary>
        /// to set the column value v from the column index.
        /// </summary
        public virtual void SetByIndex(int index, object v)
        {
        }

        /// <summary>
        /// get the row count in the table
        /// </summary>
        public int Count
        {
            get
            {
                if (Table != null)
                {
                    return Table.Count;
                }
                return 0;
            }
        }

        public virtual void FromHashtable(IDSHashtable ht_data)
        {
            if (ht_data == null) return;

            if ((Table is DSTableBase) == true)
            {
                DSTableBase.GetDataRowFromHashtable(ht_data, (DSTableBase)Table, this);
            }
        }

        public virtual DSHashtable ToHashtable()
        {
            return DSTableBase.GetHashtableFromDataRow(this);
        }

        public IDSTableRow CopyTo(IDSTableRow to_row)
        {
            if (to_row == null) return null;

            var from_row = (DSTableRowBase)this;

            // The source table's column count sets how many slots are copied by index; slots the
            // target cannot hold are dropped by its SetByIndex.
            int from_count = from_row.Table?.Columns?.Count ?? 0;

            for (int i = 0; i < from_count; i++)
            {
                to_row.SetByIndex(i, from_row.GetByIndex(i));
            }
            return to_row;
        }

        public virtual void UpdateRow(int a_type, DSTableColumn column, int column_index = -1)
        {
        }

        public System.Collections.IList GetKeyList()
        {
            if (this?.Table?.Columns == null ||
                Table.Columns.Count <= 0) return null;

            DSHashtableDataColumn cl = Table.Columns;
            DSArrayList al = new DSArrayList();
            for (int i = 0; i < cl.Count; i++)
            {
                al.Add(cl.ByIndex(i)?.ColumnName);
            }
            return al;
        }

        object IDSHashtable.GetByKey(object key)
        {
            return GetByKey(DSConvert.GetString(key));
        }

        void IDSHashtable.SetByKey(object key, object v)
        {
            SetByKey(DSConvert.GetString(key), v);
        }

        public bool ContainsKey(object key)
        {
            if (this?.Table?.Columns == null ||
                Table.Columns.Count <= 0) return false;

            string key_str = DSConvert.GetString(key);
            return Table.Columns.Contains(key_str);
        }

        object IDSHashtable.this[object key]
        {
            get { return GetByKey(DSConvert.GetString(key)); }
            set { SetByKey(DSConvert.GetString(key), value); }
        }

        /// <summary>
        /// The row as "column" + sp1 + "value" pairs joined by sp.
        /// </summary>
        public string ToString(string sp, string sp1)
        {
            DSHashtable ht = new DSHashtable();
            System.Collections.IList keys = GetKeyList();
            for (int i = 0; keys != null && i < keys.Count; i++)
            {
                ht[keys[i] ?? ""] = ((IDSHashtable)this)[keys[i]];
            }
            return ht.ToString(sp, sp1);
        }

        /// <summary>
        /// The row as a JSON object of column name to value.
        /// </summary>
        public string ToJson()
        {
            DSHashtable ht = new DSHashtable();
            System.Collections.IList keys = GetKeyList();
            for (int i = 0; keys != null && i < keys.Count; i++)
            {
                ht[keys[i] ?? ""] = ((IDSHashtable)this)[keys[i]];
            }
            return ht.ToJson();
        }
    }

    /// <summary>
    /// the class define a row object, contained in GALRALIX.Lib.Utils.DSTableBase object.
    /// </summary>
    public class DSTableRowBase<T> : DSTableRowBase, IDSTableRow<T>
    {
        /// <summary>
        /// an array object store the value in the column.
        /// </summary>
        protected T[] data;

        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowBase()
        {
        }

        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowBase(IDSTable t) : base(t)
        {
            DataCheck(0);
        }

        /// <summary>
        /// check slot to store the column value. 
        /// if the slot is not exist, generate the slot.
        /// </summary>
        protected void DataCheck(int index = 0)
        {
            if (data == null)
            {
                // The array is allocated only while the table has columns and the index lies
                // within them. Otherwise data stays null and writes are dropped until a later call
                // finds a valid column.
                if (Table?.Columns != null && index >= 0 && index < table.Columns.Count)
                    data = new T[table.Columns.Count];
            }
        }

        /// <summary>
        /// When AutoAddColumn is set, an unknown key adds a column to the table and to this row,
        /// and the index is read again before the write; without it, an unknown key is ignored.
        /// </summary>
        public virtual T this[string key] { get { int ci = GetColumnIndex(key); if (ci < 0) return Empty(); if (this[ci] == null) return Empty(); return this[ci]; } set { int ci = GetColumnIndex(key); if (AutoAddColumn && Table != null && key != null && key != "" && ci < 0) { ((DSTableBase)Table).AddColumn(key, null, null, null, true, this); ci = GetColumnIndex(key); } if (ci < 0) return; this[ci] = value; } }

        public virtual T Empty() { return DSConvert.GetEmpty<T>(); }

        /// <summary>
        /// A write goes through DataCheck first, so the first write into a row allocates all of its
        /// slots at once.
        /// </summary>
        public virtual T this[int index] { get { if (data != null && data.Length > index && data[index] != null) return data[index]; return Empty(); } set { DataCheck(index); if (data != null && data.Length > index) data[index] = value; } }

        public virtual T ByIndex(int index) { if (data != null && data.Length > index && data[index] != null) return data[index]; return Empty(); }

        /// <summary>
        /// to get the column value from the column name or the column id.
        /// </summary>
        public override object GetByKey(string key)
        {
            int ci = GetColumnIndex(key);
            if (ci < 0) return null;
            if (this[ci] == null) return null;
            return this[ci];
        }

        /// <summary>
        /// implementation method to SetByKey.
        /// </summary
        protected override void SetByKey1(string key, object v)
        {
            int ci = GetColumnIndex(key);
            if (ci < 0) return;

            // The value is converted to T first; values that do not end up as a T are dropped, and
            // the stored value is left unchanged.
            v = DSConvert.ConvertT<T>(v);

            if (v is T) this[ci] = (T)v;
        }

        /// <summary>
        /// to get the column value from the column index.
        /// </summary>
        public override object GetByIndex(int index)
        {
            if (data != null && data.Length > index && data[index] != null) return data[index];
            return null;
        }

        /// <summary>
        /// to set the column value v from the column index.
        /// </summary
        public override void SetByIndex(int index, object v)
        {
            DataCheck(index);

            v = DSConvert.ConvertT<T>(v);

            if (data != null && data.Length > index && v is T) data[index] = (T)v;
        }

        /// <summary>
        /// update columns in DSTableRow object
        /// if a_type = 1(add), add columns to data array in the DSTableRow.
        /// if a_type = 2(remove), remove columns to data array in the DSTableRow.
        /// </summary>
        public override void UpdateRow(int a_type, DSTableColumn column, int column_index = -1)
        {
            // A row whose data array was never allocated gets its slots later from DataCheck,
            // sized from the current column count, so it needs no resizing here.
            if (data == null) return;

            if (column_index == -1) column_index = column.Index;

            // The new array is sized from the table's columns after the add or remove, so this
            // must run after the column collection has changed.
            int column_length = table.Columns.Count;

            T[] old_data = data;
            T[] new_data = new T[column_length];
            if (a_type == 1)
            {
                for (int i = 0; i < column_index; i++)
                {
                    new_data[i] = old_data[i];
                }
                // Shifts every value at or after the new column's index one slot to the right,
                // leaving the slot at column_index as default(T); column_length already counts the
                // new column, so old_data holds column_length - 1 entries.
                for (int i = column_index; i < column_length - 1; i++)
                {
                    new_data[i + 1] = old_data[i];
                }
            }
            else if (a_type == 2)
            {
                for (int i = 0; i < column_index; i++)
                {
                    new_data[i] = old_data[i];
                }
                // Closes the gap left by the removed column; column_length already excludes it, so
                // old_data has one more entry and old_data[i + 1] stays in range.
                for (int i = column_index; i < column_length; i++)
                {
                    new_data[i] = old_data[i + 1];
                }
            }
            data = new_data;
        }
    }

    /// <summary>
    /// the class define a row object, contained in GALRALIX.Lib.Utils.DSTable object.
    /// This class's value type is object.
    /// </summary>
    public class DSTableRow : DSTableRowBase<object>
    {
        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRow()
        {
        }

        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRow(IDSTable t) : base(t)
        {
        }

        /// <summary>
        /// to get the object from the column index.
        /// </summary>
        public override object this[int index] { get { if (data != null && data.Length > index && data[index] != null) return data[index]; return null; } set { base[index] = value; } }

        /// <summary>
        /// to get the object from the column index.
        /// </summary
        public override object ByIndex(int index) { if (data != null && data.Length > index && data[index] != null) return data[index]; return null; }

        /// <summary>
        /// to set the value v from the column index.
        /// </summary>
        public override void SetByIndex(int index, object v) { DataCheck(index); if (data != null && data.Length > index) data[index] = v; }
    }

    /// <summary>
    /// the class define a row object, contained in GALRALIX.Lib.Utils.DSTable object.
    /// This class's value type is double.
    /// </summary>
    public class DSTableRowDouble : DSTableRowBase<double>
    {
        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowDouble()
        {
        }

        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowDouble(IDSTable t) : base(t)
        {
        }

        public override double Empty() { return 0.0; }
        /// <summary>
        /// A double slot can never be null, so an unset value reads as 0.0; there is no null check
        /// as in the base indexer.
        /// </summary>
        public override double this[int index] { get { if (data != null && data.Length > index) return data[index]; return Empty(); } set { base[index] = value; } }

        public override double ByIndex(int index) { if (data != null && data.Length > index) return data[index]; return Empty(); }

        /// <summary>
        /// to set the value v from the column index.
        /// </summary>
        public override void SetByIndex(int index, object v) { DataCheck(index); if (data != null && data.Length > index) data[index] = DSConvert.ToDouble(v, 0d); }

        /// <summary>
        /// implementation method to SetByKey.
        /// </summary>
        protected override void SetByKey1(string key, object v)
        {
            int ci = GetColumnIndex(key);
            if (ci < 0) return;
            this[ci] = DSConvert.ToDouble(v, 0d);
        }

        /// <summary>
        /// to set the value v from the column name or the column id.
        /// if AutoAddColumn = true and there is no column key in this table, add the column automaticaly.
        /// </summary
        public virtual void SetByKey(string key, double v)
        {
            this[key] = v;
        }

        /// <summary>
        /// to set the value v from the column index.
        /// </summary
        public virtual void SetByIndex(int index, double v)
        {
            this[index] = v;
        }
    }

    /// <summary>
    /// the class define a row object, contained in GALRALIX.Lib.Utils.DSTable object.
    /// This class's value type is float.
    /// </summary>
    public class DSTableRowFloat : DSTableRowBase<float>
    {
        /// <summary>
        /// the constructor DSTableRowFloat. 
        /// </summary>
        public DSTableRowFloat()
        {
        }

        /// <summary>
        /// the constructor DSTableRowFloat. 
        /// </summary>
        public DSTableRowFloat(IDSTable t) : base(t)
        {
        }

        public override float Empty() { return 0.0f; }
        public override float this[int index] { get { if (data != null && data.Length > index) return data[index]; return Empty(); } set { base[index] = value; } }

        public override float ByIndex(int index) { if (data != null && data.Length > index) return data[index]; return Empty(); }

        /// <summary>
        /// to set the value v from the column index.
        /// </summary>
        public override void SetByIndex(int index, object v) { DataCheck(index); if (data != null && data.Length > index) data[index] = (float)DSConvert.ToDouble(v, 0d); }

        /// <summary>
        /// implementation method to SetByKey.
        /// </summary>
        protected override void SetByKey1(string key, object v)
        {
            int ci = GetColumnIndex(key);
            if (ci < 0) return;
            this[ci] = (float)DSConvert.ToDouble(v, 0d);
        }

        /// <summary>
        /// to set the value v from the column name or the column id.
        /// if AutoAddColumn = true and there is no column key in this table, add the column automaticaly.
        /// </summary
        public virtual void SetByKey(string key, double v)
        {
            this[key] = (float)v;
        }

        /// <summary>
        /// to set the value v from the column index.
        /// </summary
        public virtual void SetByIndex(int index, double v)
        {
            this[index] = (float)v;
        }
    }

    /// <summary>
    /// the class define a row object, contained in GALRALIX.Lib.Utils.DSTable object.
    /// This class's value type is string.
    /// </summary>
    public class DSTableRowStr : DSTableRowBase<string>
    {
        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowStr()
        {
        }

        /// <summary>
        /// the constructor DSTableRowBase. 
        /// </summary>
        public DSTableRowStr(IDSTable t) : base(t)
        {
        }

        /// <summary>
        /// An unset string slot reads as null, where other row types return their Empty value.
        /// </summary>
        public override string this[int index] { get { if (data != null && data.Length > index && data[index] != null) return data[index]; return null; } set { base[index] = value; } }

        public override string ByIndex(int index) { if (data != null && data.Length > index && data[index] != null) return data[index]; return null; }

        /// <summary>
        /// to set the value v from the column index.
        /// </summary>
        public override void SetByIndex(int index, object v) { DataCheck(index); if (data != null && data.Length > index) data[index] = DSConvert.GetString(v); }

        /// <summary>
        /// implementation method to SetByKey.
        /// </summary>
        protected override void SetByKey1(string key, object v)
        {
            int ci = GetColumnIndex(key);
            if (ci < 0) return;
            this[ci] = DSConvert.GetString(v);
        }

        /// <summary>
        /// to set the value v from the column name or the column id.
        /// if AutoAddColumn = true and there is no column key in this table, add the column automaticaly.
        /// </summary
        public virtual void SetByKey(string key, string v)
        {
            this[key] = v;
        }

        /// <summary>
        /// to set the value v from the column index.
        /// </summary
        public virtual void SetByIndex(int index, string v)
        {
            this[index] = v;
        }
    }

    /// <summary>
    /// to contain the DTTable rows
    /// </summary>
    public class DSTableRowList : DSArrayList<IDSTableRow>
    {
        public DSTableRowList() { }
    }

    /// <summary>
    /// to contain the column information, such as column name, id, index, data type and so on.
    /// </summary>
    public class DSTableColumn
    {
        public string ColumnName;

        public string ColumnTitle;

        public string ColumnID;

        public string Caption { get { return ColumnTitle; } set { ColumnTitle = value; } }

        public Type DataType;

        /// <summary>
        /// Stays -1 until the column is added to a table, which sets its position.
        /// </summary>
        public int Index = -1;

        public bool ReadOnly;

        public bool AutoIncrement;

        public bool Unique;

        public DSTableColumn() { }

        public DSTableColumn(string columnName) : this()
        {
            ColumnName = columnName;
        }

        /// <summary>
        /// to get the copy of this DSTableColumn object.
        /// </summary>
        public DSTableColumn Copy()
        {
            DSTableColumn dc = this;

            return new DSTableColumn()
            {
                ColumnName = dc.ColumnName,
                ColumnTitle = dc.ColumnTitle,
                ColumnID = dc.ColumnID,
                DataType = dc.DataType,
                Index = dc.Index,
                ReadOnly = dc.ReadOnly,
                AutoIncrement = dc.AutoIncrement,
                Unique = dc.Unique
            };
        }
    }

    public class DSHashtableDataColumn : DSHashtable<DSTableColumn>
    {
        /// <summary>
        /// to add the DSTableColumn object to this collection.
        /// </summary>
        public void Add(DSTableColumn column)
        {
            DSHashtableDataColumn _this = this;

            // Columns without a name are not stored, because the name is the key.
            if (column == null || (column.ColumnName ?? "") == "") return;

            // The collection is keyed by column name, so adding a second column with the same name
            // replaces the first entry.
            _this[column.ColumnName] = column;
        }

        /// <summary>
        /// to remove the DSTableColumn object to this collection.
        /// </summary>
        public void Remove(DSTableColumn column)
        {
            DSHashtableDataColumn _this = this;

            if (column == null || (column.ColumnName ?? "") == "") return;

            // Removes the entry only when this exact column object is stored under its name, so a
            // different column object with the same name leaves the collection unchanged.
            if (_this[column.ColumnName] != column) return;

            _this.Remove(column.ColumnName);

            System.Collections.IList cols = _this.GetKeyList();

            for (int i = 0; i < cols.Count; i++)
            {
                DSTableColumn dc = _this[cols[i]];

                // Closes the gap in the index sequence so that the remaining columns still match
                // the positions in each row's data array, which UpdateRow shrinks in the same way.
                // For example, removing index 1 of 0,1,2 leaves 0,1.
                if (dc.Index > column.Index) dc.Index--;
            }
        }

        /// <summary>
        /// to get the DSTableColumn object from the column name.
        /// </summary>
        public DSTableColumn GetColumn(string key)
        {
            DSHashtableDataColumn _this = this;

            if (key == null || key == "" || _this == null) return null;
            return _this[key];
        }

        /// <summary>
        /// to get the DSTableColumn object from the column index.
        /// </summary>
        public DSTableColumn GetColumn(int index)
        {
            DSHashtableDataColumn _this = this;

            if (index < 0 || _this == null) return null;

            System.Collections.IList cols = _this.GetKeyList();

            // Looks the column up by its stored Index, not by its position in the key list,
            // because the key list order is not guaranteed to follow the indexes.
            for (int i = 0; i < cols.Count; i++)
            {
                if (index == _this[cols[i]]?.Index) return _this[cols[i]];
            }

            // Used only when no stored Index matches; the key-list position then serves as the
            // index.
            if (index >= cols.Count) return null;

            return _this[cols[index]];
        }

        /// <summary>
        /// to get the column index from the column name or the column id.
        /// </summary>
        public int GetColumnIndex(string key)
        {
            DSHashtableDataColumn _this = this;

            if (key == null || key == "" || _this == null) return -1;
            DSTableColumn col = _this[key];
            if (col == null) return -1;
            return col.Index;
        }

        /// <summary>
        /// to get the column name or the column id from the column index.
        /// </summary>
        public string GetColumnName(int index)
        {
            DSHashtableDataColumn _this = this;

            if (index < 0 || _this == null) return null;

            System.Collections.IList cols = _this.GetKeyList();

            for (int i = 0; i < cols.Count; i++)
            {
                // Same lookup rule as GetColumn(int): a matching stored Index wins, and the
                // key-list position is used only when none matches.
                if (index == _this[cols[i]]?.Index) return _this[cols[i]]?.ColumnName;
            }

            if (index >= cols.Count) return null;

            return _this[cols[index]]?.ColumnName;
        }

        /// <summary>
        /// to get the copy of this DSHashtableDataColumn object.
        /// </summary>
        public DSHashtableDataColumn Copy()
        {
            DSHashtableDataColumn _this = this as DSHashtableDataColumn;

            DSHashtableDataColumn copy = new DSHashtableDataColumn();

            System.Collections.IList cols = _this.GetKeyList();

            for (int i = 0; i < cols.Count; i++)
            {
                // Each column is copied field by field, so the copy keeps the same Index values
                // and the original columns can be changed without touching it.
                copy.Add(_this[cols[i]]?.Copy());
            }

            return copy;
        }
    }
}
