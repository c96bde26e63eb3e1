/*
 * Loads the same kind of pipe-delimited embedded table as a text catalog, keeping for each key
 * only field 3, field 5 and the field of one language chosen at load time. Load takes the language
 * from the app properties when it is passed 0. It reduces each 21-field row to a 7-element row in
 * a table that ReLoad stores in the public data field. GetText then maps a language code onto
 * those 7 elements, so the code only selects between field 5 and the one language field that Load
 * kept.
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
    public class DTText : DTBaseContext
    {
        public DTText(IDSContext c)
            : base(c != null ? DSUIContextHelper.GetDSSessionContext(c) : null)
        {
        }
        /// <summary>
        /// Builds a new instance on every call, so each instance needs its own ReLoad before
        /// GetText.
        /// </summary>
        public static DTText G(IDSContext c)
        {
            return new DTText(c);
        }
        public virtual int GetLanguage()
        {
            // Reads the language code from the properties of the MivoNexContext for this context's
            // DSC.
            return MivoNexContext.G(DSC).Properties.GetLanguage();
        }
        /// <summary>
        /// Passing 0 makes Load use the current language, so calling ReLoad after a language change
        /// refreshes the kept language field.
        /// </summary>
        public virtual void ReLoad()
        {
            data = Load(0);
        }
        public DSHashtable data;
        public virtual DSHashtable Load(int lang)
        {
            return Load("Texts.txt", lang);
        }
        public virtual DSHashtable Load(string s, int lang)
        {
            // 0 means the current app language; any other value is used directly as the language
            // code.
            if (lang == 0)
            {
                lang = GetLanguage();
            }

            var assembly = typeof(DTLib1).GetTypeInfo().Assembly;
            System.IO.Stream stream = assembly.GetManifestResourceStream(DSEmbeddedResource.GetResourcePath(2, s, "DTLib1"));

            // The loop reads until the buffer is full or the stream ends, because one Read may
            // return fewer bytes. A missing resource gives a null stream, which throws at
            // stream.Length.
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
            stream.Dispose();
            string[] strArray = System.Text.Encoding.Unicode.GetString(buffer, 0, buffer.Length).Replace("\r", "").Split('\n');

            DSHashtable h = new DSHashtable();
            for (int i = 0; i < strArray.Length; i++)
            {
                strArray[i] = strArray[i].Replace("\r", "");
                strArray[i] = strArray[i].Replace("\n", "");
                var ss = strArray[i].Split('|');
                // Unlike the sound table, missing trailing fields are null here, which the key
                // code below checks for.
                string[] arr = new string[21] { null, null, null, null,null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
                for (int ii = 0; ii < 21; ii++)
                {
                    if (ii >= ss.Length)
                    {
                        arr[ii] = null;
                    }
                    else
                    {
                        arr[ii] = ss[ii];
                    }
                }

                string id = "";
                if (arr[3] != null)
                {
                    // Key fields are converted from UTF-16 to ASCII, so characters with no ASCII
                    // form become '?' in the key.
                    var b1 = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(arr[3]));
                    id = System.Text.Encoding.ASCII.GetString(b1, 0, b1.Length);
                }
                string id1 = "";
                if (arr[4] != null)
                {
                    var b1 = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(arr[4]));
                    id1 = System.Text.Encoding.ASCII.GetString(b1, 0, b1.Length);
                }
                // A non-empty field 4 overrides field 3 as the key, and the first row for a key
                // wins.
                if (id1 != "" && id1 != null) { id = id1; }
                if (!h.Contains(id))
                {
                    // The stored row keeps field 3 at index 3 and field 5 at index 5, and index 6
                    // receives the field for lang. E.g. lang 37 copies field 9. For any lang not
                    // listed, including 1, index 6 stays null.
                    string[] arr1 = new string[7] { null, null, null, arr[3], null, arr[5], null };
                    if (lang == 37) { arr1[6] = arr[9]; }
                    if (lang == 16) { arr1[6] = arr[6]; }
                    if (lang == 5) { arr1[6] = arr[8]; }
                    if (lang == 4) { arr1[6] = arr[7]; }
                    if (lang == 9) { arr1[6] = arr[10]; }
                    if (lang == 11) { arr1[6] = arr[11]; }
                    if (lang == 29) { arr1[6] = arr[12]; }
                    if (lang == 28) { arr1[6] = arr[13]; }
                    if (lang == 12) { arr1[6] = arr[14]; }
                    if (lang == 3) { arr1[6] = arr[15]; }
                    if (lang == 39) { arr1[6] = arr[16]; }
                    if (lang == 44) { arr1[6] = arr[17]; }
                    if (lang == 30) { arr1[6] = arr[18]; }
                    if (lang == 35) { arr1[6] = arr[19]; }
                    if (lang == 14) { arr1[6] = arr[20]; }
                    
                    h.Add(id, arr1);
                }
            }

            return h;
        }
        public virtual string GetText(string s, int language)
        {
            // E.g. language 37 maps to 9 and is then reduced to 6, so it reads whichever language
            // field Load kept, even if Load ran with another language.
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
            // After this line column is only 1, 5 or 6, matching the 7-element rows that Load
            // builds. Index 1 is always null, so unlisted codes return null.
            if (column > 5) column = 6;
            // data must have been filled by ReLoad or an assignment from Load. A missing row gives
            // the empty string.
            string[] p = (string[])data[s];
            string ret = "";
            if (p != null)
            {
                ret = p[column];
            }
            if (ret != null && ret != "")
            {
                // Escaped \r, \n and \t sequences in the text become the matching control
                // characters.
                ret = ret.Replace("\\r", "\r");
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
