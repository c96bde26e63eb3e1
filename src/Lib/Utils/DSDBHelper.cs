/*
 * Null-tolerant row counts for DataTable and IDSTable, plus a lookup of a column's name by
 * position.
 */
using GALRALIX.Lib.ES;
using System;
using System.Data;


namespace GALRALIX.Lib.Utils
{
    public static class DSDBHelper
    {
        /// <summary>
        /// Because extension methods can be called on a null reference, a null table reports 0 rows
        /// instead of throwing.
        /// </summary>
        public static int Count(this DataTable c)
        {
            if (c == null || c.Rows == null)
                return 0;
            return c.Rows.Count;
        }
        public static int Count(this IDSTable c)
        {
            if (c == null || c.Rows == null)
                return 0;
            return c.Rows.Count;
        }

        /// <summary>
        /// An index outside the collection throws from the DataColumnCollection indexer, so the
        /// null return is not reached for bad positions.
        /// </summary>
        public static String GetColumnName(this DataColumnCollection columns, int index)
        {
            DataColumn col = columns[index];
            if (col == null)
                return null;
            return col.ColumnName;
        }
    }
}
