using System.IO;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// The app's storage: every storage type but the device root resolves to the app's own data
    /// folder, which is RootPath when the host sets it, else the Android context's FilesDir, else
    /// "data" under the current folder.
    /// </summary>
    public class DSStorage : IDSStorage
    {
        public static IDSStorage Current { get; set; } = new DSStorage();

        /// <summary>
        /// The app's data folder; set by the host before the app starts.
        /// </summary>
        public static string RootPath { get; set; }

        public static string GetRootPath()
        {
            if (!DSConvert.IsEmpty(RootPath)) return RootPath;
            string files = GALRALIX.Lib.Ctrl.DSUIContextWrapper.aContextDefault?.FilesDir?.ToString();
            if (!DSConvert.IsEmpty(files)) return files;
            return Path.Combine(Directory.GetCurrentDirectory(), "data");
        }

        private static async Task<IDSStorageFolder> GetRoot(DSStorageType st)
        {
            string root = st == DSStorageType.DeviceRootFolderStorage ? Path.GetPathRoot(Directory.GetCurrentDirectory()) : GetRootPath();
            Directory.CreateDirectory(root);
            return await DSStorageFolder.From(await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(root));
        }

        public async Task<IDSStorageFolder> LocalStorage()
        {
            return await GetRoot(DSStorageType.LocalFolderStorage);
        }

        public async Task<IDSStorageFolder> RoamingStorage()
        {
            return await GetRoot(DSStorageType.RoamingFolderStorage);
        }

        public async Task<IDSStorageFolder> ApplicationDataStorage()
        {
            return await GetRoot(DSStorageType.ApplicationDataFolderStorage);
        }

        /// <summary>
        /// With Undefined, a rooted name_path is taken as it is and any other is under the data
        /// folder. An empty name_path gives the root of the storage type; a missing folder gives null.
        /// </summary>
        public async Task<IDSStorageFolder> GetFolder(string name_path, DSStorageType st)
        {
            if (st == DSStorageType.Undefined && !DSConvert.IsEmpty(name_path) && Path.IsPathRooted(name_path))
            {
                if (!Directory.Exists(name_path)) return null;
                try
                {
                    return await DSStorageFolder.From(await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(name_path));
                }
                catch
                {
                    return null;
                }
            }
            IDSStorageFolder root = await GetRoot(st);
            if (root == null || DSConvert.IsEmpty(name_path)) return root;
            return await root.GetFolder(name_path);
        }

        /// <summary>
        /// A file that does not exist yet is given (to be created on first write) only when
        /// check_if_file_exist is false; otherwise it gives null.
        /// </summary>
        public async Task<IDSStorageFile> GetFile(string name_path, DSStorageType st, bool check_if_file_exist = true)
        {
            if (DSConvert.IsEmpty(name_path)) return null;
            string name, path;
            DSStorageFolder.GetFileNameAndPath(name_path, out name, out path);
            if (DSConvert.IsEmpty(name)) return null;
            IDSStorageFolder folder = await GetFolder(path, st);
            if (folder == null) return null;
            if (check_if_file_exist) return await folder.GetFile(name);
            return await DSStorageFile.FromName(name, folder);
        }

        public async Task<bool> IsFolderExists(string name_path, DSStorageType st)
        {
            return (await GetFolder(name_path, st)) != null;
        }

        public async Task<bool> IsFileExists(string name_path, DSStorageType st)
        {
            return (await GetFile(name_path, st, true)) != null;
        }
    }
}
