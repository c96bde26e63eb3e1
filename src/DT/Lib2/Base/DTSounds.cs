/*
 * Loads a pipe-delimited table from an embedded resource of the DTLib1 assembly and looks up
 * strings in it by key and language code. Load reads the whole resource, decodes it as UTF-16 and
 * splits it into lines. Each line becomes a 21-field row keyed by field 3, or by field 4 when that
 * field is non-empty. GetSound reads rows from the public data field, which nothing in the class
 * sets, so callers must fill it, e.g. from Load, before the first lookup.
 */
using System;
using System.Linq;
using System.Text;

using GALRALIX.Lib;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1;
using GALRALIX.Lib.UI;
using GALRALIX.DT.Lib1.Proc;
using GALRALIX.AppFW.Ctrl.BT;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Ctrl;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace GALRALIX.DT.Lib2.Base
{
    public class DTSounds : DTBaseContext
    {
        /// <summary>
        /// A non-null context is replaced by its session context before it reaches the base
        /// constructor; null passes through.
        /// </summary>
        public DTSounds(IDSContext c)
            : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
        {
        }
        /// <summary>
        /// Builds a new instance on every call, so data loaded into one instance is not seen by the
        /// next.
        /// </summary>
        public static DTSounds G(IDSContext c)
        {
            return new DTSounds(c);
        }
        public DSHashtable data;
        /// <summary>
        /// lang is not used by either overload, and every field is kept in each row.
        /// </summary>
        public virtual DSHashtable Load(int lang)
        {
            return Load("Sounds.txt", lang);
        }
        public virtual DSHashtable Load(string s, int lang)
        {
            var assembly = typeof(DTLib1).GetTypeInfo().Assembly;
            System.IO.Stream stream = assembly.GetManifestResourceStream(DSEmbeddedResource.GetResourcePath(2, s, "DTLib1"));

            // A missing resource gives a null stream, and stream.Length then throws. The loop
            // reads until the buffer is full or the stream ends, since one Read may return fewer
            // bytes.
            int count = (int)stream.Length;
            int offset = 0;
            byte[] buffer = new byte[count];
            while (count > 0)
            {
                int read = stream.Read(buffer, offset, count);
                if (read == 0)
                {
                    break;
                }
                offset += read;
                count -= read;
            }
            stream.Close();
            string[] strArray = System.Text.Encoding.Unicode.GetString(buffer, 0, buffer.Length).Replace("\r", "").Split('\n');

            DSHashtable h = new DSHashtable();
            for (int i = 0; i < strArray.Length; i++)
            {
                strArray[i] = strArray[i].Replace("\r", "");
                strArray[i] = strArray[i].Replace("\n", "");
                var ss = strArray[i].Split('|');
                // Every row has exactly 21 fields. Missing trailing fields become empty strings,
                // and fields past the 21st are dropped.
                string[] arr = new string[21] { null, null, null, null,null,null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
                for (int ii = 0; ii < 21; ii++)
                {
                    if (ii >= ss.Length)
                    {
                        arr[ii] = "";
                    }
                    else
                    {
                        arr[ii] = ss[ii];
                    }
                }
                string id = arr[3];
                string id1 = arr[4];
                // The first row with a given key wins, and later duplicates are ignored. A blank
                // line yields a row keyed by the empty string.
                if (id1 != "" && id1 != null) { id = id1; }
                if (!h.Contains(id))
                {
                    h.Add(id, arr);
                }
            }

            return h;
        }
        public virtual string GetSound(string s, int language)
        {
            // Unlisted language codes read field 1. E.g. code 16 reads field 6 and code 14 reads
            // field 20.
            int column = 1;
            if (language == 1) column = 5;
            if (language == 37) column = 9;
            if (language == 16) column = 6;
            if (language == 5) column = 8;
            if (language == 4) column = 7;
            if (language == 9) column = 10;
            if (language == 11) column = 11;
            if (language == 29) column = 12;
            if (language == 28) column = 13;
            if (language == 12) column = 14;
            if (language == 3) column = 15;
            if (language == 39) column = 16;
            if (language == 44) column = 17;
            if (language == 30) column = 18;
            if (language == 35) column = 19;
            if (language == 14) column = 20;

            // When data holds no row for s, the result is the empty string.
            string[] p = (string[])data[s];
            string ret = "";
            if (p != null)
            {
                ret = p[column];
            }
            if (ret != null && ret != "")
            {
                // Literal backslash-n and backslash-t sequences in the file become a newline and a
                // tab.
                ret = ret.Replace("\\n", "\n");
                ret = ret.Replace("\\t", "\t");
            }
            return ret;

        }

        public override void InitContext()
        {
            if (proccessStatus != backup_proccessStatus) return;
        }
    }
}
