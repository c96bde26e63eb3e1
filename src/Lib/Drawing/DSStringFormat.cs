/*
 * Holds the alignment and flag settings for laying out text and round-trips them through a
 * hashtable, storing each enum as its integer value.
 */
using GALRALIX.Lib.Utils;
using Android.Graphics;
using Android.Text;

namespace GALRALIX.Lib.Drawing
{
    public class DSStringFormat : IDSHashtableSerializable
    {
        public StringAlignment Alignment;
        public StringAlignment LineAlignment;
        public StringFormatFlags FormatFlags = StringFormatFlags.NoClip;

        public DSStringFormat()
        {
        }
        /// <summary>
        /// Empty is null rather than a default instance.
        /// </summary>
        public static DSStringFormat Empty { get { return null; } }

        public void SetDirectionVertical(bool bb)
        {
            if (bb)
            {
                // Assigns the whole flags value instead of combining bits, so turning vertical on
                // drops NoClip and turning it off restores NoClip alone.
                FormatFlags = StringFormatFlags.DirectionVertical; return;
            }
            FormatFlags = StringFormatFlags.NoClip;
        }

        #region IDSHashtableSerializable Members

        public virtual void Dispose()
        {
        }

        public virtual DSHashtable ToHashtable()
        {
            return new DSHashtable()
            {
                ["ClassType"] = GetType().ToString(),
                ["FormatFlags"] = (int)FormatFlags,
                ["Alignment"] = (int)Alignment,
                ["LineAlignment"] = (int)LineAlignment,
            };
        }

        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null) return;
            // Only keys that are present are read. Each integer is cast back to its enum, with 0
            // passed to DSConvert.ToInt as the default.
            if (ht.ContainsKey("FormatFlags"))
                FormatFlags = (StringFormatFlags)DSConvert.ToInt(ht["FormatFlags"], 0);
            if (ht.ContainsKey("Alignment"))
                Alignment = (StringAlignment)DSConvert.ToInt(ht["Alignment"], 0);
            if (ht.ContainsKey("LineAlignment"))
                LineAlignment = (StringAlignment)DSConvert.ToInt(ht["LineAlignment"], 0);
        }
        #endregion
    }
}
