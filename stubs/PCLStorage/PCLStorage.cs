// Stand-in for PCLStorage (portable file system access), which NuGet does not serve here. Only what src/ calls
// (DSStorageFolder/DSStorageFile in src/Lib/Utils/DSProc.cs, DTDSFRead): folders and files of the local file system
// through System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// The library's enum also has GenerateUniqueName and FailIfExists; this stub has only these
    /// two options.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    /// <summary>The modes of IDSStorageFile.OpenFile: Open keeps what the file holds.</summary>
    public static class FileMode
    {
        public const int Open = 3;
    }

    public static class PortablePath
    {
        public static char DirectorySeparatorChar { get { return Path.DirectorySeparatorChar; } }
    }

    /// <summary>
    /// The library's IFile also has RenameAsync and MoveAsync, and its OpenAsync takes a
    /// CancellationToken; this stub has neither.
    /// </summary>
    public interface IFile
    {
        string Name { get; }
        /// <summary>The full path of the file.</summary>
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
        Task DeleteAsync();
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task DeleteAsync();
        Task<IFile> GetFileAsync(string name);
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> GetFolderAsync(string name);
        Task<IList<IFolder>> GetFoldersAsync();
    }

    /// <summary>
    /// The library's IFileSystem also offers LocalStorage, RoamingStorage and GetFileFromPathAsync,
    /// and takes a CancellationToken; this stub has only the folder lookup.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>The folder at the path, or null when there is none.</summary>
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    class LocalFileSystem : IFileSystem
    {
        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new LocalFolder(path) : null);
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path) { Path = path; }

        public string Name { get { return System.IO.Path.GetFileName(Path); } }
        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            if (fileAccess == FileAccess.Read)
                return Task.FromResult<Stream>(new FileStream(Path, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite));
            return Task.FromResult<Stream>(new FileStream(Path, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite));
        }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path)) throw new FileNotFoundException("No such file", Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path) { Path = path; }

        public string Name { get { return System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar)); } }
        public string Path { get; private set; }

        string Child(string name) { return System.IO.Path.Combine(Path, name); }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string p = Child(name);
            if (File.Exists(p)) return Task.FromResult(ExistenceCheckResult.FileExists);
            if (Directory.Exists(p)) return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string p = Child(desiredName);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(p))
                using (new FileStream(p, System.IO.FileMode.Create)) { }
            return Task.FromResult<IFile>(new LocalFile(p));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string p = Child(desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(p))
                Directory.Delete(p, true);
            Directory.CreateDirectory(p);
            return Task.FromResult<IFolder>(new LocalFolder(p));
        }

        public Task DeleteAsync()
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }

        public Task<IFile> GetFileAsync(string name)
        {
            string p = Child(name);
            if (!File.Exists(p)) throw new FileNotFoundException("No such file", p);
            return Task.FromResult<IFile>(new LocalFile(p));
        }

        public Task<IList<IFile>> GetFilesAsync()
        {
            return Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).OrderBy(f => f).Select(f => (IFile)new LocalFile(f)).ToList());
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            string p = Child(name);
            if (!Directory.Exists(p)) throw new DirectoryNotFoundException(p);
            return Task.FromResult<IFolder>(new LocalFolder(p));
        }

        public Task<IList<IFolder>> GetFoldersAsync()
        {
            return Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).OrderBy(f => f).Select(f => (IFolder)new LocalFolder(f)).ToList());
        }
    }
}
