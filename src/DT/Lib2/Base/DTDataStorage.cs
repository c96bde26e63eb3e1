/*
 * Keeps a two-level table in memory, with each outer key mapping to an inner DSHashtable of string
 * values, and stores it as one AES-encrypted text file named after fileName plus ".dat". G creates
 * an instance and can load the file at once; otherwise Get creates the table and its buckets when
 * first needed. Set and Set1 set isChanged, and both Save overloads write only while that flag is
 * true. SaveData flattens the table into text separated by '~' and '^' with escape tokens, and
 * LoadData parses that text back, undoing the escaping in reverse order.
 */
using System.Collections;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Base
{
    /// <summary>
    /// DTDataStorage
    /// </summary>
    public class DTDataStorage : DTBaseContext
    {
        /// <summary>
        /// fn
        /// </summary>
        public string fileName = "dt_data";

        /// <summary>
        /// data
        /// </summary>
        public DSHashtable data;

        /// <summary>
        /// Changed
        /// </summary>
        public bool isChanged;

        /// <summary>
        /// C
        /// </summary>
        public DTDataStorage(IDSContext c) : base(c)
        {
        }

        /// <summary>
        /// G
        /// </summary>
        public static DTDataStorage G(IDSContext c, string file = null, bool loadIfNotloaded = false)
        {
            DTDataStorage dtData = new DTDataStorage(c);

            if (file != null)
            {
                dtData.fileName = file;
            }

            // Without loadIfNotloaded data stays null; Get creates it lazily and fileName is the
            // given file or its default "dt_data".
            if (loadIfNotloaded)
            {
                // Blocks until Load finishes on another thread. Load also stores the name in
                // fileName. If the file is missing, data becomes null, and Get later replaces it
                // with an empty table.
                dtData.data = DSAsyncHelper.RunSyncNewThread(async () => await dtData.Load(dtData.fileName));
            }

            return dtData;
        }

        /// <summary>
        /// Load
        /// </summary>
        public virtual async Task<DSHashtable> Load(string file)
        {
            fileName = file;

            return await LoadData(file);
        }

        /// <summary>
        /// LoadD
        /// </summary>
        public virtual async Task<DSHashtable> Load()
        {
            return await Load(fileName);
        }

        /// <summary>
        /// Save
        /// </summary>
        public virtual async Task<int> Save(string file)
        {
            // Returns 1 without writing while nothing has been set, so a caller cannot tell a
            // skipped save from a written one by the result alone.
            if (!isChanged)
            {
                return 1;
            }

            return await SaveData(file, data);
        }

        /// <summary>
        /// Save
        /// </summary>
        public virtual async Task<int> Save()
        {
            if (!isChanged)
            {
                return 1;
            }

            return await SaveData(fileName, data);
        }
        
        /// <summary>
        /// LoadData
        /// </summary>
        public virtual async Task<DSHashtable> LoadData(string file)
        {
            // The ".dat" suffix is added here and again in SaveData, so callers pass only the bare
            // name.
            IDSStorageFile dataFile = await DSStorageUtils.GetApplicationDataFile(file + ".dat");

            // A missing file gives null, while an unreadable or empty file gives an empty table
            // below.
            if (dataFile == null)
            {
                return null;
            }

            string st = "";
            // Reading and decrypting run together on another thread. Any exception from either
            // step becomes -1, and the method then returns an empty table instead of throwing.
            if (await DSAsyncHelper.RunSyncNewThreadAsync(async () =>
                {
                    try
                    {
                        st = await DSStorageHelper.ReadAllTextAsync(dataFile);
                        st = DSConvert.DecryptStringAES(st, null);
                    }
                    catch
                    {
                        return -1;
                    }

                    return 1;
                }) <= 0)
            {
                return new DSHashtable();
            }

            if (DSConvert.IsEmpty(st))
            {
                return new DSHashtable();
            }

            // Top-level records are separated by '~', and each record is key^1^inner. The middle
            // field is written as "1" and never read back.
            string[] s1 = st.Split('~');

            if (s1 == null || s1.Length == 0)
            {
                return null;
            }

            DSHashtable ht = new DSHashtable();

            for (int i = 0; i < s1.Length; i++)
            {
                // Empty segments, such as the one produced by an empty string, are skipped rather
                // than treated as records.
                if (s1[i] == null || s1[i].Length < 1)
                {
                    continue;
                }

                // The outer escape token is turned back into '~' first, which restores the
                // separators between inner records inside this record.
                s1[i] = s1[i].Replace("|*&@", "~");
                string[] s3 = s1[i].Split('^');

                // A record with fewer than three '^' parts is dropped silently, and only the key
                // and the third part are used.
                if (s3 == null || s3.Length < 3)
                {
                    continue;
                }

                string key = s3[0];
                string[] s4 = s3[2].Split('~');

                DSHashtable ht1 = new DSHashtable();

                for (int j = 0; j < s4.Length; j++)
                {
                    if (s4[j] == null || s4[j].Length < 1)
                    {
                        continue;
                    }

                    // This restores the '^' separators inside one inner record, which SaveData
                    // escaped with the outer token.
                    s4[j] = s4[j].Replace("%#&$", "^");
                    string[] s5 = s4[j].Split('^');

                    if (s5 == null || s5.Length < 3)
                    {
                        continue;
                    }

                    string key1 = s5[0];
                    // The inner tokens are undone last, giving back the original '~' and '^'
                    // characters of the value and key. For example, "x^1^1|*#@2" yields key "x"
                    // and value "1~2".
                    s5[2] = s5[2].Replace("|*#@", "~");
                    s5[2] = s5[2].Replace("%##$", "^");

                    key1 = key1.Replace("|*#@", "~");
                    key1 = key1.Replace("%##$", "^");

                    ht1[key1] = s5[2];
                }

                ht[key] = ht1;
            }

            return ht;
        }

        /// <summary>
        /// SaveData
        /// </summary>
        public virtual async Task<int> SaveData(string file, DSHashtable ht)
        {
            string st = "";

            if (ht != null)
            {
                // Only top-level values that are DSHashtable are written. Other values, and their
                // keys, are left out of the file.
                foreach (DictionaryEntry entry in ht)
                {
                    string key1 = entry.Key?.ToString() ?? "";
                    
                    if (entry.Value != null && entry.Value is DSHashtable dsHt)
                    {
                        string st1 = "";

                        foreach (DictionaryEntry entry2 in dsHt)
                        {
                            string key3 = entry2.Key?.ToString() ?? "";
                            
                            // Inner entries with a null value are not written, so after a reload
                            // they read as missing.
                            if (entry2.Value != null)
                            {
                                string v = entry2.Value?.ToString() ?? "";

                                // Inner escaping turns '~' and '^' in keys and values into tokens,
                                // so that they cannot be taken for separators.
                                key3 = key3.Replace("~", "|*#@");
                                key3 = key3.Replace("^", "%##$");

                                v = v.Replace("~", "|*#@");
                                v = v.Replace("^", "%##$");

                                if (st1 != "")
                                {
                                    st1 += "~";
                                }

                                st1 += key3 + "^1^" + v;
                            }
                        }

                        // This second escaping pass also rewrites the '~' and '^' separators that
                        // st1 itself just added. For {"a": {"x": "1~2"}}, st becomes
                        // "a^1^x%#&$1%#&$1|*#@2".
                        key1 = key1.Replace("~", "|*&@");
                        key1 = key1.Replace("^", "%#&$");

                        st1 = st1.Replace("~", "|*&@");
                        st1 = st1.Replace("^", "%#&$");

                        if (st != "")
                        {
                            st += "~";
                        }

                        st += key1 + "^1^" + st1;
                    }
                }
            }

            // Returns -1 without writing if no file handle can be obtained.
            IDSStorageFile dataFile = await DSStorageUtils.GetApplicationDataFile(file + ".dat");

            if (dataFile == null)
            {
                return -1;
            }

            // Encrypts and writes on another thread, returning 1 on success and -1 if either step
            // throws. A null table writes an encrypted empty string.
            return await DSAsyncHelper.RunSyncNewThreadAsync(
                async () =>
                {
                    try
                    {
                        st = DSConvert.EncryptStringAES(st, null);
                        await DSStorageHelper.WriteAllTextAsync(dataFile, st);
                    }
                    catch
                    {
                        return -1;
                    }

                    return 1;
                });
        }

        /// <summary>
        /// Get
        /// </summary>
        public virtual string Get(string key, string key1, string key2)
        {
            // The inner key is key1, or "key1_key2" when key2 is not empty. For example, key1 "w"
            // and key2 "3" give "w_3".
            string key_n = key1;
            if ((key2 ?? "") != "")
            {
                key_n += "_" + key2;
            }

            // Get(key) always returns a bucket, and creates an empty one if needed, so this only
            // tests whether the entry exists. A missing entry returns null.
            if (Get(key) != null && Get(key)[key_n] == null)
            {
                return null;
            }

            return Get(key)[key_n]?.ToString() ?? "";
        }

        /// <summary>
        /// Set
        /// </summary>
        public int Set(string key, string key1, string key2, string s)
        {
            // The flag is set before the write and is never cleared in the code shown, so a later
            // Save writes again.
            isChanged = true;

            string key_n = key1;
            if ((key2 ?? "") != "")
            {
                key_n += "_" + key2;
            }

            // Writes into the bucket, which Get creates or replaces when it is missing or is not a
            // DSHashtable.
            Get(key)[key_n] = s;

            return 1;
        }

        /// <summary>
        /// Set
        /// </summary>
        public int Set1(string key, string key1, string key2, string s)
        {
            int b = Set(key, key1, key2, s);

            if (b <= 0)
            {
                return b;
            }

            // Set always returns 1, so every Set1 call saves immediately to fileName and blocks
            // until the write result comes back.
            return DSAsyncHelper.RunSyncNewThread(async () => await Save());
        }

        /// <summary>
        /// Get
        /// </summary>
        public virtual DSHashtable Get(string key)
        {
            // A value that is missing or is not a DSHashtable is replaced by an empty bucket, and
            // the old non-table value is lost. isChanged is not set by this.
            if (data == null || data[key] == null || data[key] is not DSHashtable)
            {
                if (data == null)
                {
                    data = new DSHashtable();
                }

                data[key] = new DSHashtable();
            }

            return (DSHashtable) data[key];
        }

        /// <summary>
        /// Set
        /// </summary>
        public int Set(string key, DSHashtable ht)
        {
            isChanged = true;

            if (data == null)
            {
                data = new DSHashtable();
            }

            data[key] = ht;

            return 1;
        }

        /// <summary>
        /// InitContext
        /// </summary>
        public override void InitContext()
        {
            _ = proccessStatus;
        }
    }
}
