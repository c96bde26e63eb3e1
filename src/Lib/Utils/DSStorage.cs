using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Utils
{
    /// <summary>
    /// Names the root that a relative path is resolved against.
    /// </summary>
    public enum DSStorageType
    {
        Undefined = 0,

        DeviceRootFolderStorage = 1,

        LocalFolderStorage = 2,
        RoamingFolderStorage = 3,
        TemporaryFolderStorage = 4,
        ApplicationDataFolderStorage = 5,
        DocumentsFolderStorage = 6,
        SharedLocalFolderStorage = 7,
    }

    /// <summary>
    /// Resolves folders and files under the storage root chosen by DSStorageType.
    /// </summary>
    public interface IDSStorage
    {
        /// <summary>
        /// Gets internal storage
        /// </summary>
        /// <returns>internal storage folder</returns>
        Task<IDSStorageFolder> LocalStorage();

        /// <summary>
        /// Gets roaming storage
        /// </summary>
        /// <returns>roaming folder</returns>
        Task<IDSStorageFolder> RoamingStorage();

        /// <summary>
        /// Gets application storage
        /// </summary>
        /// <returns>application folder</returns>
        Task<IDSStorageFolder> ApplicationDataStorage();


        /// <summary>
        /// Gets a folder with the specified name in the current folder or it's subfolders.
        /// </summary>
        /// <param name="name_path">The name of the folder to retrieve.</param>
        /// <param name="st">Storage type</param>
        /// <returns>The <see cref="IDSStorageFolder"/> corresponding to the looked for folder</returns>
        Task<IDSStorageFolder> GetFolder(string name_path, DSStorageType st);

        /// <summary>
        /// Gets a file with the specified name in the current folder or it's subfolders.
        /// </summary>
        /// <param name="name_path">The name of the folder to retrieve.</param>
        /// <param name="st">Storage type</param>
        /// <param name="check_if_file_exist">check if file exists (default:true)</param>
        /// <returns>The <see cref="IDSStorageFolder"/> corresponding to the looked for folder</returns>
        Task<IDSStorageFile> GetFile(string name_path, DSStorageType st, bool check_if_file_exist = true);

        /// <summary>
        /// Checks if folder exists
        /// </summary>
        /// <param name="name_path"></param>
        /// <param name="st"></param>
        /// <returns></returns>
        Task<bool> IsFolderExists(string name_path, DSStorageType st);

        /// <summary>
        /// Checks if file exists
        /// </summary>
        /// <param name="name_path"></param>
        /// <param name="st"></param>
        /// <returns></returns>
        Task<bool> IsFileExists(string name_path, DSStorageType st);
    }

    /// <summary>
    /// Represents a system storage folder.
    /// </summary>
    public interface IDSStorageFolder
    {
        /// <summary>
        /// Gets the name of this item
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Path
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets parent
        /// </summary>
        /// <returns>parent</returns>
        Task<IDSStorageFolder> GetParentAsync();

        /// <summary>
        /// Get a project subfolder with the indicated name in the current folder or it's subfolders.
        /// </summary>
        /// <param name="name">The name of the folder to retrieve.Always from the root of current path.
        /// Use IsExists() method to get a boolean value that indicates whether the requested folder exists.</param>
        /// <param name="path">The path of the file to retrieve.From the root of current path</param>
        /// <returns>The <see cref="IDSStorageFolder"/> corresponding to the looked for folder</returns>
        Task<IDSStorageFolder> GetFolder(string name, string path = null);

        /// <summary>
        /// Get subfolders list of current folder
        /// </summary>
        /// <param name="filter">file name filter</param>
        /// <param name="path">path</param>
        /// <returns>List of folders</returns>
        Task<IList<IDSStorageFolder>> GetFolders(string filter = null, string path = null);

        /// <summary>
        /// Get a file with the indicated name in the current folder or it's subfolders.
        /// </summary>
        /// <param name="name">The name of the file to retrieve.Always from the root of current path.
        /// Use IsExists() method to get a boolean value that indicates whether the requested file exists.</param>
        /// <param name="path">The path of the file to retrieve.From the root of current path</param>
        /// <returns>The <see cref="IDSStorageFile"/> corresponding to the looked for file</returns>
        Task<IDSStorageFile> GetFile(string name, string path = null);

        /// <summary>
        /// Gets files from current folder
        /// </summary>
        /// <param name="filter">file name filter</param>
        /// <param name="path">path</param>
        /// <returns>list of found files</returns>
        Task<IList<IDSStorageFile>> GetFiles(string[] filter = null, string path = null);

        /// <summary>
        /// Creates a new sub-folder.
        /// </summary>
        /// <param name="name">The name of the sub folder.</param>
        /// <returns>The <see cref="IDSStorageFolder"/> for the created sub-folder.</returns>
        Task<IDSStorageFolder> CreateFolder(string name);

        /// <summary>
        /// Deletes folder
        /// </summary>
        /// <returns></returns>
        Task<bool> DeleteFolder();

        /// <summary>
        /// Get a folder with the specified name in the current folder or it's subfolders.
        /// Gets a boolean value indicating whether a folder with the specified name exists in the current folder or a subfolder.
        /// </summary>
        /// <param name="name">The name of the folder to retrieve.</param>
        /// <param name="path">The path of the file to retrieve.From the root of current path</param>
        /// <returns>
        /// A boolean value that indicates whether the requested folder exists. This returns
        /// true if the requested folder exists and returns false if the folder does not exist.
        /// </returns>
        Task<bool> IsFolderExists(string name, string path = null);

        /// <summary>
        /// Gets a boolean value indicating whether a file with the specified name exists in the current folder or a subfolder.
        /// </summary>
        /// <param name="name">The name of the file to retrieve.</param>
        /// <param name="path">The path of the file to retrieve.From the root of current path</param>
        /// <returns>
        /// A boolean value that indicates whether the requested file exists. This returns
        /// true if the requested file exists and returns false if the file does not exist.
        /// </returns>
        Task<bool> IsFileExists(string name, string path = null);

        /// <summary>
        /// Gets a boolean value indicating whether folder exists
        /// </summary>
        /// <returns>
        /// A boolean value that indicates whether the requested folder exists. This returns
        /// true if the requested folder exists and returns false if the folder does not exist.
        /// </returns>
        Task<bool> IsExists();

        /// <summary>
        /// Creates a sub-folder; with GenerateUniqueName a taken name gets a number added.
        /// </summary>
        Task<IDSStorageFolder> CreateFolderAsync(string name, DSCreationCollisionOption option);

        /// <summary>
        /// Deletes the folder with its content.
        /// </summary>
        Task DeleteAsync();

        /// <summary>
        /// Creates (or empties) the named file in this folder and opens it for writing.
        /// </summary>
        Task<Stream> OpenStreamForWriteAsync(string name);
    }

    /// <summary>
    /// Represents a system storage file.Provides information about and access to the content
    /// and properties of a file.
    /// </summary>
    public interface IDSStorageFile
    {
        /// <summary>
        /// Gets a parent folder
        /// </summary>
        IDSStorageFolder StorageFolder { get; }

        /// <summary>
        /// Gets the name of this item
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the storage item path
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the full path (including the file name) of the storage item.
        /// </summary>
        string FullPath { get; }

        /// <summary>
        /// Gets parent
        /// </summary>
        /// <returns>parent</returns>
        Task<IDSStorageFolder> GetParentAsync();

        /// <summary>
        /// Opens the current file for reading with read-only access.
        /// </summary>
        /// <param name="fileAccess">The one of the enumeration values that determined a file access level (default is Read)</param>
        /// <returns>The opened file</returns>
        Task<Stream> OpenFile(FileAccess fileAccess, int mode = 1);


        /// <summary>
        /// Deletes file
        /// </summary>
        /// <returns></returns>
        Task<bool> DeleteFile();

        /// <summary>
        /// Copyes file
        /// </summary>
        /// <param name="to_file"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        Task<bool> Copy(IDSStorageFile to_file, bool overwrite = true);

        /// <summary>
        /// Gets a boolean value that indicates whether a requested file exists.
        /// </summary>
        /// <returns></returns>
        Task<bool> IsExists();

        /// <summary>
        /// The name shown to the user: the file name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Opens the file: FileMode.Open reads it, any other mode opens it for writing.
        /// </summary>
        Task<Stream> OpenAsync(FileMode mode);

        /// <summary>
        /// Copies the file into folder under name, replacing a file of that name, and gives the copy.
        /// </summary>
        Task<IDSStorageFile> CopyAsync(IDSStorageFolder folder, string name);

        Task DeleteAsync();
    }

    /// <summary>
    /// The access level for opening a storage file, where Read is 0 and ReadAndWrite is 1.
    /// </summary>
    public enum DSStorageFileAccess
    {
        Read = 0,

        ReadAndWrite = 1,
    }

    /// <summary>
    /// What CreateFolderAsync does when the name is taken.
    /// </summary>
    public enum DSCreationCollisionOption
    {
        GenerateUniqueName = 0,
    }

    /// <summary>
    /// Open modes for DSStorageUtils.OpenFileSync (3 appends).
    /// </summary>
    public static class DSOpenMode
    {
        public const int READWRITE = 1;
    }

    /// <summary>
    /// Open modes for IDSStorageFile.OpenFile, named as the file modes they give: a write
    /// replaces the file's content (mode 3 would append).
    /// </summary>
    public static class DSFileMode
    {
        public const int Create = 1;
    }

    public static class DSFileShare
    {
        public const int Read = 1;
    }
}
