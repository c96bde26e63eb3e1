using System;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// One row of a DTPropertyGrid: its caption, value type, category and the editor that shows it.
    /// EditorTypeName picks the cell (CheckBox, EditBox, ComboBox/List/ListBox, DatePicker, Image,
    /// StaticText); ListValues holds the choices of a list and EditorSettings its options.
    /// </summary>
    public class DTPropertyGridSpec
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public object DefaultValue { get; set; }
        public string Code { get; set; }
        public bool ReadOnly { get; set; }
        public string EditorTypeName { get; set; }
        public DSHashtable EditorSettings { get; set; }
        public DSHashtable ListValues { get; set; }
        public object Tag { get; set; }

        public DTPropertyGridSpec(string name, Type type, string category, string description, object defaultValue, string code, bool readOnly,
            string editorTypeName, DSHashtable editorSettings, DSHashtable listValues, object tag)
        {
            Name = name;
            // System types go by their full name (System.Int32), the app's own by their short name
            // (DSDateTime), as the grid compares them.
            TypeName = type == null ? null : (type.Namespace == "System" ? type.FullName : type.Name);
            Category = category;
            Description = description;
            DefaultValue = defaultValue;
            Code = code;
            ReadOnly = readOnly;
            EditorTypeName = editorTypeName;
            EditorSettings = editorSettings;
            ListValues = listValues;
            Tag = tag;
        }
    }
}
