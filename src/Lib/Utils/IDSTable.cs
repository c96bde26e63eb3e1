/*
 * Table contract: columns, rows, and a column looked up by key or by index.
 */
namespace GALRALIX.Lib.Utils
{
    public interface IDSTable : IDSTableBase
    {
        DSHashtableDataColumn Columns { get; }
        DSTableRowList Rows { get; }

        DSTableColumn GetColumn(string key);
        DSTableColumn GetColumn(int index);
    }
}
