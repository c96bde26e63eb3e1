/*
 * Wraps the platform storage layer in static helpers that look up folders and files, create
 * missing folders, open streams from storage paths, local paths or http URLs, and build
 * application-data paths. Most helpers forward to DSStorage.Current and turn a null handle, empty
 * name or failed creation into a null result instead of an exception. DSStorageHelper adds
 * extension methods that read or replace a whole file's text or bytes through
 * IDSStorageFile.OpenFile. DSBinaryReader and DSBinaryWriter extend the BCL binary reader and
 * writer with an optional big-endian byte order for numbers and characters.
 */
using GALRALIX.Framework;
using GALRALIX.Lib.Ctrl;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Utils {

	public class DSStorageUtils {

        /// <summary>
        /// These four lookups forward unchanged to the current storage provider, and st is passed
        /// through as given, Undefined by default.
        /// </summary>
        public static async Task<IDSStorageFolder> GetFolder(string name_path, DSStorageType st = DSStorageType.Undefined) {
            return await DSStorage.Current.GetFolder(name_path, st);
        }
        /// <summary>
        /// check_if_file_exist is handed to the provider as is; OpenFile(string) calls this with
        /// its default of true.
        /// </summary>
        public static async Task<IDSStorageFile> GetFile(string name_path, DSStorageType st = DSStorageType.Undefined, bool check_if_file_exist = true) {
            return await DSStorage.Current.GetFile(name_path, st, check_if_file_exist);
        }
        public static async Task<bool> IsFolderExists(string name_path, DSStorageType st = DSStorageType.Undefined) {
            return await DSStorage.Current.IsFolderExists(name_path, st);
        }
        public static async Task<bool> IsFileExists(string name_path, DSStorageType st = DSStorageType.Undefined) {
            return await DSStorage.Current.IsFileExists(name_path, st);
        }

        /// <summary>
        /// Returns the existing folder when found. Otherwise it creates name_path inside the folder
        /// the provider returns for a null path of the same storage type. It returns null when the
        /// name is empty, when that parent is unavailable or when creation throws.
        /// </summary>
        public static async Task<IDSStorageFolder> GetOrCreateFolder(string name_path, DSStorageType st = DSStorageType.Undefined) {
            IDSStorageFolder folder = await DSStorage.Current.GetFolder(name_path, st);
            if (folder != null) return folder;

            // An empty name can't be created, so the null lookup result is returned as is.
            if (DSConvert.IsEmpty(name_path)) return folder;
            folder = await DSStorage.Current.GetFolder(null, st);
            if (folder == null) return null;
            try {
                return await folder.CreateFolder(name_path);
            }
            catch {
                return null;
            }
        }
        /// <summary>
        /// Same get-or-create, but relative to a caller-supplied folder. An empty name returns
        /// base_folder itself, so an optional subfolder can be passed straight through.
        /// </summary>
        public static async Task<IDSStorageFolder> GetOrCreateFolder(string name_path, IDSStorageFolder base_folder) {
            if (base_folder == null) return null;
            if (DSConvert.IsEmpty(name_path)) return base_folder;

            IDSStorageFolder folder = await base_folder.GetFolder(name_path);
            if (folder != null) return folder;
            // Any exception from creation is swallowed and reported as a null folder.
            try {
                folder = await base_folder.CreateFolder(name_path);
            }
            catch {
                return null;
            }
            return folder;
        }

        /// <summary>
        /// A null handle counts as not existing instead of throwing.
        /// </summary>
        public static async Task<bool> IsFolderExists(IDSStorageFolder folder) {
            if (folder == null) return false;
            return await folder.IsExists();
        }
        public static async Task<bool> IsFileExists(IDSStorageFile file) {
            if (file == null) return false;
            return await file.IsExists();
        }

        /// <summary>
        /// mode is forwarded to the file's own OpenFile; a null file gives a null stream.
        /// </summary>
        public static async Task<Stream> OpenFile(IDSStorageFile file, FileAccess fileAccess, int mode = 1) {
            if (file == null) return null;
            return await file.OpenFile(fileAccess, mode);
        }

		/// <summary>
		/// file_name - file path and name or uri
		/// </summary>
		public static async Task<Stream> OpenFile(string file_name, FileAccess fileAccess, int mode = 1) {
            if (file_name == null || file_name == "") return null;
            // A name starting with "http", which also matches https, is fetched from the web. Such
            // a stream is read-only, so Write or ReadWrite access returns null.
            if (file_name != null && file_name.IndexOf("http") == 0) {
                if (fileAccess == FileAccess.Write || fileAccess == FileAccess.ReadWrite) return null;
                return await DSWeb.ReadURLStreamAsync(file_name);
            }
            // Any other name is resolved through the default storage type with the existence check
            // on.
            IDSStorageFile file = await DSStorageUtils.GetFile(file_name);
            if (file == null) return null;
            return await file.OpenFile(fileAccess, mode);
        }

        /// <summary>
        /// file_name - file path and name or uri
        /// </summary>
        public static Stream OpenFileSync(string file_name, FileAccess fileAccess, int mode = 1) {
            // Bypasses the storage layer and treats the name as a local file path; URLs aren't
            // handled here. Only mode 3 is special and means append; any other value truncates or
            // creates.
            if (file_name == null || file_name == "") return null;
            if (fileAccess == FileAccess.Read) {
                // Read needs an existing file and lets other readers share it; FileStream throws
                // if the file is missing.
                return new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            if (fileAccess == FileAccess.ReadWrite) {
                // OpenOrCreate keeps the existing content, and seeking to the end makes writes
                // append while reads stay allowed. FileMode.Append can't be used here because it
                // only permits Write access.
                if (mode == 3) {
                    System.IO.FileStream fs = new System.IO.FileStream(file_name, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite);
                    fs.Seek(0, SeekOrigin.End);
                    return fs;
                }
                else {
                    // Create truncates an existing file to zero length or makes a new one.
                    return new System.IO.FileStream(file_name, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite);
                }
            }
            if (fileAccess == FileAccess.Write) {
                if (mode == 3) {
                    // Append creates the file if needed and positions the stream at its end.
                    return new System.IO.FileStream(file_name, System.IO.FileMode.Append, System.IO.FileAccess.Write, FileShare.Write);
                }
                else {
                    return new System.IO.FileStream(file_name, System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.Write);
                }
            }
            // Reached only for a FileAccess value outside Read, Write and ReadWrite.
            return null;
        }

        /// <summary>
        /// Resolves file_name inside an optional subfolder of SharedLocalFolderStorage and creates
        /// that subfolder first if it is missing. An empty name or an unavailable folder gives
        /// null.
        /// </summary>
        public static async Task<IDSStorageFile> GetApplicationDataFile(string file_name, string path = null) {

            if (DSConvert.IsEmpty(file_name)) return null;
            IDSStorageFolder folder = await GetOrCreateFolder(path, DSStorageType.SharedLocalFolderStorage);
            if (folder == null) return null;

            return await DSStorageFile.FromName(file_name, folder);
        }

        /// <summary>
        /// Uses the same SharedLocalFolderStorage root as GetApplicationDataFile with no subfolder,
        /// so these files sit beside the application data files.
        /// </summary>
        public static async Task<IDSStorageFile> GetTemporaryFile(string file_name) {

            if (DSConvert.IsEmpty(file_name)) return null;
            IDSStorageFile file = null;
            IDSStorageFolder folder = await GetOrCreateFolder(null, DSStorageType.SharedLocalFolderStorage);
            if (folder == null) return null;
            file = await DSStorageFile.FromName(file_name, folder);
            if (file == null) return null;
            return file;
        }

        /// <summary>
        /// Builds the path string only, without touching storage, so neither the folder nor the
        /// file is created.
        /// </summary>
        public static string GetApplicationDataFilePath(string file_name, string path = null) {
            string file_path = "";
            string folder = "";

            // When a platform UI context exists, its FilesDir is the base; if FilesDir is null,
            // the null-conditional gives null and the prefix becomes just "/". Without a context,
            // the user's ApplicationData folder is used.
            if (DSUIContextWrapper.aContextDefault != null) {
                folder = DSUIContextWrapper.aContextDefault.FilesDir?.ToString() + "/";
            } else {
                folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "/";
            }
            file_path = folder;
			// Example: base "/files/", path "logs" and name "a.txt" give "/files/logs", the folder
			// separator, then "a.txt". With both arguments empty, only the base and its trailing
			// slash are returned.
			if (!DSConvert.IsEmpty(path)) file_path = file_path + path + DSStorageFolder.FolderSeparator;
			if (!DSConvert.IsEmpty(file_name)) file_path = file_path + file_name;
			return file_path;
        }
    }

    public static class DSStorageHelper {
        /// <summary>
        /// A MemoryStream goes through ToArray, which returns all its contents whatever the
        /// Position. Other streams are copied from their current position to the end, and null
        /// input gives null.
        /// </summary>
        public static byte[] ReadAllBytes(Stream instream) {
            if (instream == null) return null;
            if (instream is MemoryStream) return ((MemoryStream)instream).ToArray();

            using (var memoryStream = new MemoryStream()) {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Opens the file for reading in mode 1 and decodes it with StreamReader's default UTF-8,
        /// honoring a byte order mark. A null stream from OpenFile yields null text.
        /// </summary>
        public async static Task<string> ReadAllTextAsync(this IDSStorageFile file) {
            using (var stream = await file.OpenFile(FileAccess.Read, 1)) {
                if (stream == null) return null;
                string result = null;
                using (var sr = new StreamReader(stream)) {
                    // ConfigureAwait(false) lets the rest of the method continue on a thread-pool
                    // thread instead of the caller's context.
                    result = await sr.ReadToEndAsync().ConfigureAwait(false);
                }
                stream.Close();
                stream.Dispose();
                return result;
            }
        }

        /// <summary>
        /// Replaces the file's content with contents, encoded by StreamWriter's default UTF-8
        /// without a byte order mark.
        /// </summary>
        public async static Task WriteAllTextAsync(this IDSStorageFile file, string contents) {
            using (var stream = await file.OpenFile(FileAccess.ReadWrite, 1)) {
                // Truncating clears any bytes already in the opened stream, so shorter new text
                // can't leave an old tail behind.
                stream.SetLength(0);
                using (var sw = new StreamWriter(stream)) {
                    // Disposing the writer at the end of this block flushes the buffered text into
                    // the stream before it is closed.
                    await sw.WriteAsync(contents).ConfigureAwait(false);
                }
                stream.Close();
                stream.Dispose();
            }
        }

        /// <summary>
        /// A seekable stream is read into one array sized from Length; any other stream is buffered
        /// through a MemoryStream.
        /// </summary>
        public async static Task<byte[]> ReadAllBytesAsync(this IDSStorageFile file) {
            using (var stream = await file.OpenFile(FileAccess.Read, 1)) {
                if (stream == null) return null;
                if (stream.CanSeek) {
                    // The whole stream length is assumed to fit in one array; Read is repeated
                    // until the array is full or the stream ends.
                    byte[] buffer = new byte[stream.Length];
                    int total = 0, n;
                    while (total < buffer.Length && (n = stream.Read(buffer, total, buffer.Length - total)) > 0) total += n;
                    stream.Close();
                    stream.Dispose();
                    return buffer;
                }
                else {
                    using (var memoryStream = new MemoryStream()) {
                        stream.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                }
            }
        }
        public async static Task WriteAllBytesAsync(this IDSStorageFile file, byte[] contents) {
            using (var stream = await file.OpenFile(FileAccess.ReadWrite, 1)) {
                // Truncating first leaves the file exactly contents.Length bytes long.
                stream.SetLength(0);
                // The write is synchronous even though the method is async.
                stream.Write(contents, 0, contents.Length);
                stream.Close();
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// BinaryReader decodes little-endian. When IsLittleEndian is false, the overrides read raw
    /// bytes and reverse them before BitConverter, which gives big-endian decoding on a
    /// little-endian machine.
    /// </summary>
    public class DSBinaryReader : System.IO.BinaryReader {

        /// <summary>
        /// Set only by the encoding constructor and null otherwise; ReadChar uses it to detect
        /// single-byte ASCII.
        /// </summary>
        public System.Text.Encoding Encoding;
        public bool IsLittleEndian = true;
        public DSBinaryReader(Stream stream, bool IsLittleEndian1 = true) : base(stream) {
            this.IsLittleEndian = IsLittleEndian1;
        }
        public DSBinaryReader(Stream stream, System.Text.Encoding encoding, bool IsLittleEndian1 = true) : base(stream, encoding) {
            this.IsLittleEndian = IsLittleEndian1;
            this.Encoding = encoding;
        }

        public override Int32 ReadInt32() {
            if (this.IsLittleEndian) return base.ReadInt32();
            // Example: big-endian bytes 00 00 01 00 reverse to 00 01 00 00 and decode as 256. If
            // fewer than 4 bytes remain, ReadBytes returns a shorter array and BitConverter throws
            // ArgumentException.
            var x = base.ReadBytes(4);
            Array.Reverse(x);
            return BitConverter.ToInt32(x, 0);
        }
        public override Int16 ReadInt16() {
            if (IsLittleEndian) return base.ReadInt16();
            var x = base.ReadBytes(2);
            Array.Reverse(x);
            return BitConverter.ToInt16(x, 0);
        }
        public override Int64 ReadInt64() {
            if (IsLittleEndian) return base.ReadInt64();
            var x = base.ReadBytes(8);
            Array.Reverse(x);
            return BitConverter.ToInt64(x, 0);
        }
        public override UInt16 ReadUInt16() {
            if (IsLittleEndian) return base.ReadUInt16();
            var x = base.ReadBytes(2);
            Array.Reverse(x);
            return BitConverter.ToUInt16(x, 0);
        }
        public override UInt32 ReadUInt32() {
            if (IsLittleEndian) return base.ReadUInt32();
            var x = base.ReadBytes(4);
            Array.Reverse(x);
            return BitConverter.ToUInt32(x, 0);
        }
        public override Double ReadDouble() {
            if (IsLittleEndian) return base.ReadDouble();
            var x = base.ReadBytes(8);
            Array.Reverse(x);
            return BitConverter.ToDouble(x, 0);
        }
        public override Single ReadSingle() {
            if (IsLittleEndian) return base.ReadSingle();
            var x = base.ReadBytes(4);
            Array.Reverse(x);
            return BitConverter.ToSingle(x, 0);
        }
        public override Char ReadChar() {
            if (IsLittleEndian) return base.ReadChar();
            byte[] x = null;
            // The == compares references, so only the shared Encoding.ASCII instance takes the
            // one-byte path. Any other encoding, or none, reads a two-byte UTF-16 code unit with
            // its bytes swapped.
            if (Encoding != null && Encoding == System.Text.ASCIIEncoding.ASCII) {
                x = base.ReadBytes(1);
                return (char)x[0];
            }
            else {
                x = base.ReadBytes(2);
                Array.Reverse(x);
                return BitConverter.ToChar(x, 0);
            }
        }

    }
    /// <summary>
    /// Mirrors DSBinaryReader. In big-endian mode each value goes through BitConverter, is reversed
    /// and is written as raw bytes by the Write(byte[]) overload, which this class doesn't
    /// override.
    /// </summary>
    public class DSBinaryWriter : System.IO.BinaryWriter {
        public System.Text.Encoding Encoding;
        public bool IsLittleEndian = true;
        public DSBinaryWriter(Stream stream, bool IsLittleEndian1 = true) : base(stream) {
            this.IsLittleEndian = IsLittleEndian1;
        }
        public DSBinaryWriter(Stream stream, System.Text.Encoding encoding, bool IsLittleEndian1 = true) : base(stream, encoding) {
            this.IsLittleEndian = IsLittleEndian1;
            this.Encoding = encoding;
        }

        public override void Write(Int32 i) {
            if (IsLittleEndian) {
                base.Write(i);
                return;
            }
            var x = BitConverter.GetBytes(i);
            Array.Reverse(x);
            this.Write(x);
        }
        public override void Write(Int16 i) {
            if (IsLittleEndian) {
                base.Write(i);
                return;
            }
            // Example: 0x1234 gives 34 12 from BitConverter on a little-endian machine, reversed
            // to 12 34.
            var x = BitConverter.GetBytes(i);
            Array.Reverse(x);
            this.Write(x);
        }
        public override void Write(Int64 i) {
            if (this.IsLittleEndian) {
                base.Write(i);
                return;
            }
            var x = BitConverter.GetBytes(i);
            Array.Reverse(x);
            this.Write(x);
        }
        public override void Write(UInt16 i) {
            if (IsLittleEndian) {
                base.Write(i);
                return;
            }
            var x = BitConverter.GetBytes(i);
            Array.Reverse(x);
            this.Write(x);
        }
        public override void Write(UInt32 i) {
            if (IsLittleEndian) {
                base.Write(i);
                return;
            }
            var x = BitConverter.GetBytes(i);
            Array.Reverse(x);
            this.Write(x);
        }
        public override void Write(Double d) {
            if (IsLittleEndian) {
                base.Write(d);
                return;
            }
            var x = BitConverter.GetBytes(d);
            Array.Reverse(x);
            this.Write(x);
        }
        public override void Write(Single f) {
            if (IsLittleEndian) {
                base.Write(f);
                return;
            }
            var x = BitConverter.GetBytes(f);
            Array.Reverse(x);
            this.Write(x);
        }
        public override void Write(Char c) {
            if (IsLittleEndian) {
                base.Write(c);
                return;
            }
            byte[] x = null;
            // Only the exact Encoding.ASCII instance writes through the base encoder as one byte.
            // Otherwise the char is written as two swapped UTF-16 bytes, so 'A' becomes 00 41.
            if (this.Encoding != null && this.Encoding == System.Text.ASCIIEncoding.ASCII) {
                base.Write(c);
                return;
            }
            else {
                x = BitConverter.GetBytes(c);
                Array.Reverse(x);
                this.Write(x);
            }
        }

    }
}
