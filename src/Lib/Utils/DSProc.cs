/*
 * Wraps file, embedded-resource and web sources, and portable storage folders and files, behind
 * common helpers and the IDSStorageFolder and IDSStorageFile interfaces. An integer resource type
 * picks the source throughout: 1 is a local file, 2 an embedded resource, 4 a URL, and
 * GetResourcePath turns a caller's name into the key that GetResourceStream and GetImageSource
 * open. DSStorageFolder and DSStorageFile each hold a PCLStorage object in their public o field.
 * File objects can also stand for a file that does not exist yet; opening such an object for
 * writing creates the file in its StorageFolder. DSStorageFileStream lets an in-memory or other
 * open stream pass wherever an IDSStorageFile is expected.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Diagnostics;
using Xamarin.Forms;

namespace GALRALIX.Lib.Utils
{
	/********************************************************************/
	public class DSProcEventArgs : EventArgs 
        {
        /// <summary>
        /// Free payload slot that no constructor sets; callers fill it through the O property.
        /// </summary>
        protected object               o;
        protected object               sender;
		protected EventArgs            eventArgs;
        protected int                  eventCode;
        protected string               eventName = "";

        /****************************************************************/
        public DSProcEventArgs() {}
        
        /****************************************************************/
        public DSProcEventArgs(object s, EventArgs e) 
        {
            // No name or code is given here, so eventName stays "" and eventCode stays 0.
            eventArgs = e; sender = s;
        }
        
        /****************************************************************/
        public DSProcEventArgs(string eName, object s, EventArgs e) 
        {
            // The name overload leaves eventCode at 0; listeners tell named events from coded ones
            // by which field is set.
            eventArgs = e; sender = s; eventName = eName;
        }
        
        /****************************************************************/
        public DSProcEventArgs(int eCode, object s, EventArgs e) 
        {
            // The code overload leaves eventName at its "" default, never null.
            eventArgs = e; sender = s; eventCode = eCode;
        }
        
        /****************************************************************/
        public string         EventName { get { return eventName;    } set { eventName    = value; } }
        public int            EventCode { get { return eventCode;    } set { eventCode    = value; } }
        public object         O         { get { return o;            } set { o            = value; } }
        public object         Sender    { get { return sender;       } set { sender       = value; } }
        public EventArgs      EventArgs { get { return eventArgs;    } set { eventArgs    = value; } }
        }
 
    /********************************************************************/
    public class DSProxy 
    {
    public DSProxy()
    {
    }
    }
    
    /********************************************************************/
    public class DSEmbeddedResource
    {
	/// <summary>
	/// Resource types that callers name by the kind of image: both are embedded resources
	/// (type 2); GetImagePath tells an svg by its name.
	/// </summary>
	public static class SRCaller
    {
	public const int SVG = 2;
	public const int BMP = 2;
    }

	/// <summary>
	/// Opens the source picked by resourceType, using the key that GetResourcePath builds for types
	/// 1 and 2; types other than 1, 2 and 4 give null.
	/// </summary>
	public static async Task<Stream> GetResourceStream(int resourceType, string d, string lib = null)
    {
    // d can be the full resource path, full URL or local file path
    string d1 = GetResourcePath(resourceType, d, lib);
    switch(resourceType)
        {
        // d1 holds only the file name with its folders stripped, so the file is looked up relative
        // to the process's current directory.
        case 1: return new FileStream(d1, FileMode.Open, FileAccess.Read);
        case 2:
            // The DSLib assembly is the default; an unknown or null lib keeps it.
            var assembly = typeof(DSLib).GetTypeInfo().Assembly;
            if(lib == "DSLibrary" || lib == "DSLib")   assembly = typeof(DSLib).GetTypeInfo().Assembly;
            // Each library is found by type name at run time, so its assembly has to be loaded for
            // the lookup to succeed.
            if(lib == "DTLibrary1" || lib == "DTLib1") assembly = Type.GetType("GALRALIX.DT.Lib1.DTLib1").GetTypeInfo().Assembly;
            if(lib == "DTLibrary2" || lib == "DTLib2") assembly = Type.GetType("GALRALIX.DT.Lib2.DTLib2").GetTypeInfo().Assembly;
            if(lib == "DTLibrary3" || lib == "DTLib3") assembly = Type.GetType("GALRALIX.DT.Lib3.DTLib3").GetTypeInfo().Assembly;
            if(lib == "DTLibrary4" || lib == "DTLib4") assembly = Type.GetType("GALRALIX.DT.Lib4.DTLib4").GetTypeInfo().Assembly;
            if(lib == "DTWinApp" || lib == "MivoNex")    assembly = Type.GetType("GALRALIX.DT.WinApp.App").GetTypeInfo().Assembly;
            // GetManifestResourceStream returns null when no resource has this exact name, so a
            // wrong key shows up as a null stream.
            return assembly.GetManifestResourceStream(d1);
        // The raw d is used as the URL, and the whole response is buffered into memory before the
        // stream is returned.
        case 4: return new MemoryStream(await DSWeb.ReadURLDataAsync(d));
        }
    return null;
    }
    
    /*
     * Returns the full path based on the type
     */
	public static string GetResourcePath(int resourceType, string d, string lib = null)
    {
    // Empty or null input gives null for every resource type.
    if(d == null || d == "") return null;
    switch(resourceType)
        {
        case 1:   
            // Backslashes are turned into slashes so the last separator can be found either way,
            // e.g. "C:\data\a.png" becomes "C:/data/a.png" and then "a.png".
            d   = d.Replace("\\", "/");
            int idx = d.LastIndexOf("/");
            // idx > 0 leaves a name whose only slash is at index 0 unchanged, e.g. "/a.png" stays
            // "/a.png".
            if(idx > 0) d = d.Substring(idx+1);
            return d;
        case 2:
            // Separators become dots in all but the last four characters, so a three-letter
            // extension keeps its dot: "Images/logo.png" gives "Images.logo.png". Names of four
            // characters or fewer are not changed.
            if(d.Length > 4) d = d.Substring(0, d.Length - 4).Replace("/", ".").Replace("\\", ".") + d.Substring(d.Length-4, 4);
            string app_name = "";
            app_name = "GALRALIX.DT.DTMobileApp.Droid.";
            // The fixed app namespace is put in front, so "Images.logo.png" becomes the full
            // manifest key under that namespace.
            if((app_name??"") != "") d = app_name + d;
            return d;
        case 4: return d;
        }
	return null;
    }
    
	public static string GetImagePath(int resourceType, string d, string lib = null)
    {
	// An empty name comes back unchanged rather than as null.
	if(DSConvert.IsEmpty(d))                                       return d;
    // An svg is recognised by ".svg" appearing after the first character of the name, and its
    // resource key gets a "res:" prefix.
    if(resourceType == 2 && d.IndexOf(".svg") > 0) return "res:"  + 
            GetResourcePath(resourceType, "Images/" + d, lib);
	if(resourceType == 4)                                          return d;
	// Local files and non-svg resources are looked up under "Images/"; for type 1 the folder part
	// is stripped again by GetResourcePath.
	return GetResourcePath(resourceType, "Images/" + d, lib);
    }
    
	public static ImageSource GetImageSource(int resourceType, string d, string lib = null)
    {
	// Each branch goes through GetImagePath, except type 4, where d has to be an absolute URI or
	// the Uri constructor throws.
	if(resourceType == 1)              return ImageSource.FromFile(GetImagePath(resourceType, d, lib));
	if(resourceType == 2)              return ImageSource.FromResource(GetImagePath(resourceType, d, lib));
	if(resourceType == 4)              return ImageSource.FromUri(new Uri(d));
	return null;
    }
    }
        
    /********************************************************************/
    public class DSStorageFolder: IDSStorageFolder
    {
    /// <summary>
    /// Wrapped portable folder; Name and Path give null while it is null, e.g. after DeleteFolder
    /// succeeds.
    /// </summary>
    public PCLStorage.IFolder o;

    /****************************************************************/
    public string  Name       { get { return o == null ? null : o.Name;                                 } }
    public string  Path       { get { return o == null ? null : o.Path;                                 } }

    /****************************************************************/
    public static char FolderSeparator 
                    { 
                    get {return PCLStorage.PortablePath.DirectorySeparatorChar;} 
                    } 
    
    /****************************************************************/
    public static string GetFolderNamePath(string name, string path = null)
    {
    // Joins name under path with one separator. For example, with '/' as the separator, "a" and
    // "x/" give "x/a", and "a" with "x" also gives "x/a"; if only one part is given, that part
    // comes back alone.
    if(DSConvert.IsEmpty(name) && DSConvert.IsEmpty(path)) return null;
    if(DSConvert.IsEmpty(name)) return FixFolderNamePath(path);
    if(DSConvert.IsEmpty(path)) return FixFolderNamePath(name);
    if(path[path.Length - 1] == FolderSeparator) return FixFolderNamePath(path + name);
    return FixFolderNamePath(path + FolderSeparator + name);
    }
    
    /****************************************************************/
    public static string FixFolderNamePath(string name_path)
    {
	// Only turns an empty string into null, so later checks need to handle null alone.
	if(DSConvert.IsEmpty(name_path)) return null;
	return name_path;
    }
    
    /****************************************************************/
    public static void GetFolderNameAndPath(string name_path, out string name, out string path)
    {
    name = null; path = null;
    if(DSConvert.IsEmpty(name_path)) return;
	// A trailing separator is dropped first, so "a/b/" splits into name "b" rather than an empty
	// name.
	if(name_path != null && name_path.Length > 0 && name_path[name_path.Length-1] == FolderSeparator) 
        name_path = name_path.Substring(0, name_path.Length-1);
    GetFileNameAndPath(name_path, out name, out path);
    }
    
    /****************************************************************/
    public static void GetFileNameAndPath(string name_path, out string name, out string path)
    {
    name = null; path = null;
    name_path = FixFolderNamePath(name_path);
    if(DSConvert.IsEmpty(name_path)) return;
    // Splits at the last separator, keeping it on the path: "a/b/c.txt" gives name "c.txt" and
    // path "a/b/".
    int idx = name_path.LastIndexOf(FolderSeparator);
    if(idx < 0) 
        {
        name = name_path;
        path = null;
        return;
        }
    name = name_path.Substring(idx+1);
    path = name_path.Substring(0, idx+1);
    // A name_path ending in a separator leaves an empty name, which is reported as null.
    if(name == "") name = null;
    }

    /****************************************************************/
    public string GetRelativePath(string foldr_path, string path)
    {
	// Gives path relative to foldr_path, or null when the two name the same folder, ignoring one
	// trailing separator.
	if(DSConvert.IsEmpty(foldr_path) || DSConvert.IsEmpty(path)) return path;
    if(foldr_path == path || foldr_path + FolderSeparator == path || foldr_path == path + FolderSeparator) return null;
    string ss = path;
    // "/root" and "/root/sub/" give "sub/", and the trailing separator is trimmed below to "sub".
    // A path outside the folder comes back whole, trimmed in the same way.
    if(path.IndexOf(foldr_path + FolderSeparator) == 0) ss = path.Substring((foldr_path + FolderSeparator).Length);
    else
    if(path.IndexOf(foldr_path) == 0) ss = path.Substring((foldr_path).Length);
    else
    ss = path;
	if(!DSConvert.IsEmpty(ss)) 
        {
        if(ss[ss.Length - 1] == FolderSeparator) ss = ss.Substring(0, ss.Length-1);
        }
    return ss;
    }
    
    /****************************************************************/
    public static async Task<DSStorageFolder> From(PCLStorage.IFolder p)
    {
    // A null folder gives null, so callers can pass a failed lookup straight through.
    if(p == null) return null;
    DSStorageFolder st = new DSStorageFolder();
    st.o = p;
    return st;
    }
    
    /****************************************************************/
    public override string ToString()
    {
    return Path;
    }
    
    /****************************************************************/    
	public async Task<IDSStorageFolder> GetParentAsync()
    {
    string name = null, path = null;
    // The parent is found by splitting this folder's own Path, e.g. "/a/b" gives "/a/".
    DSStorageFolder.GetFolderNameAndPath(Path, out name, out path);
    IDSStorageFolder ff = null;
    try {
        ff = await From(await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(path));
        }
    catch {return null;}
    return (IDSStorageFolder)ff;
    }

	public async Task<IDSStorageFolder> GetFolder(string name, string path = null)
    {
    // Neither part given, or a path that resolves to this folder itself, returns this same object.
    if(DSConvert.IsEmpty(name) && DSConvert.IsEmpty(path)) return this;
    string name_path = DSStorageFolder.GetFolderNamePath(name, path);
    // A full path under this folder is cut down to the relative part that GetFolderAsync expects.
    name_path = GetRelativePath(Path, name_path);
	if(DSConvert.IsEmpty(name_path))  return this;
    try {
        DSStorageFolder folder = await From(await this.o.GetFolderAsync(name_path));
        return folder;
        }
	catch{return null;}
    }

	public async Task<System.Collections.Generic.IList<IDSStorageFolder>> GetFolders(string filter = null, string path = null)
    {
	// Wildcards are removed and the rest is matched as a substring, so "*img*" keeps any folder
	// whose name contains "img".
	if(!DSConvert.IsEmpty(filter)) {if(filter.IndexOf("*") >= 0) filter = filter.Replace("*", "");}
    IDSStorageFolder folder = this;
    if(!DSConvert.IsEmpty(path)) folder = await folder.GetFolder(path);
	if(folder == null) return null;
	var flst = await ((DSStorageFolder)folder).o.GetFoldersAsync();
	if(flst == null) return null;
	var ll = new System.Collections.Generic.List<IDSStorageFolder>();
	for(int i = 0; i < flst.Count; i++)
        {
        PCLStorage.IFolder t = flst[i];
        // A folder whose Name is null also passes, because the null-propagated comparison is false
        // and then negated.
        if(DSConvert.IsEmpty(filter) || !(t.Name?.IndexOf(filter) < 0)) ll.Add((IDSStorageFolder)(await From(t)));
        }
	return ll;
    }

	[DebuggerHidden]
	public async Task<IDSStorageFile> GetFile(string name, string path = null)
    {
	if(DSConvert.IsEmpty(name) && DSConvert.IsEmpty(path)) return null;
    if(DSConvert.IsEmpty(name)) return null;
    IDSStorageFolder folder = this;
    if(!DSConvert.IsEmpty(path)) folder = await folder.GetFolder(path);
	// The cast requires the folder returned by GetFolder to be a DSStorageFolder.
	if(folder == null || ((DSStorageFolder)folder).o == null) return null;
	try {
		var ok = await ((DSStorageFolder)folder).o.GetFileAsync(name);
		if(ok == null) return null;
		// The returned file keeps the folder it was found in as its StorageFolder.
		return DSStorageFile.From(ok, folder);
	    }
	catch {return null;}
    }

	public async Task<System.Collections.Generic.IList<IDSStorageFile>> GetFiles(string[] filter = null, string path = null)
    {
	if(filter != null && filter.Length > 0)
        {
        for(int i = 0; i < filter.Length; i++)
            {
            // The caller's filter array is changed in place: "*" is removed from every entry.
            if(!DSConvert.IsEmpty(filter[i]))  {if(filter[i].IndexOf("*") >= 0) filter[i] = filter[i].Replace("*", "");}
            // "." becomes "", and an empty entry counts as a match for every file.
            if(filter[i] == ".") filter[i] = "";
            }
       }
    IDSStorageFolder folder = this;
        if(!DSConvert.IsEmpty(path)) folder = await folder.GetFolder(path);
	if(folder == null) return null; 
	var flst = await ((DSStorageFolder)folder).o.GetFilesAsync();
	if(flst == null) return null;
	var ll = new System.Collections.Generic.List<IDSStorageFile>();
	for(int i = 0; i < flst.Count; i++)
        {
        PCLStorage.IFile t = flst[i];
		if(filter != null && filter.Length > 0)
            {
            int chk = 0;
            for(int j = 0; j < filter.Length; j++)
                {
                // A file is kept when at least one filter entry matches, e.g. {".txt", ".log"}
                // keeps "a.log".
                if(DSConvert.IsEmpty(filter[j]))     chk++;
				else
				if(t.Name?.IndexOf(filter[j]) >= 0) chk++;
                }
            if(chk == 0)                            continue;
            }
        ll.Add(DSStorageFile.From(t, folder));
        }
	return ll;
    }
    
	public async Task<IDSStorageFolder> CreateFolder(string name)
    {
    // A name equal to this folder's own path reduces to null and returns this folder without
    // creating anything.
    name = GetRelativePath(Path, name);
	if(DSConvert.IsEmpty(name))  return this;
    // OpenIfExists returns a folder that already exists instead of failing.
    var f = await this.o.CreateFolderAsync(name, PCLStorage.CreationCollisionOption.OpenIfExists);
	return await From(f);
    }
    
	public async Task<bool> DeleteFolder()
    {
	try {
	    // o is cleared only after the delete succeeds, so a failed delete leaves the object
	    // usable.
	    await this.o.DeleteAsync();   o = null;
        return true;
	    }
	catch {return false;}
    }

	public async Task<bool> IsFolderExists(string name, string path = null)
    {
	if(DSConvert.IsEmpty(name) && DSConvert.IsEmpty(path)) return false;
    IDSStorageFolder folder = this; 
	if(!DSConvert.IsEmpty(path)) folder = await folder.GetFolder(path);
	if(folder == null) return false;
    try
        {
        // CheckExistsAsync separates files from folders, so a file with the same name gives false.
        if(await ((DSStorageFolder)folder).o.CheckExistsAsync(name) == PCLStorage.ExistenceCheckResult.FolderExists) return true;
        }
	catch {}
	return false;
    }
    
	public async Task<bool> IsExists()
    {
	return true;
    }

	public async Task<bool> IsFileExists(string name, string path = null)
    {
	if(DSConvert.IsEmpty(name) && DSConvert.IsEmpty(path)) return false;
    IDSStorageFolder folder = this; 
	if(!DSConvert.IsEmpty(path)) folder = await folder.GetFolder(path);
	if(folder == null) return false;
    try
        {
        // Same check as IsFolderExists, true only for a file.
        if(await ((DSStorageFolder)folder).o.CheckExistsAsync(name) == PCLStorage.ExistenceCheckResult.FileExists) return true;
        }
	catch {}
	return false;
    }

	public async Task<IDSStorageFolder> CreateFolderAsync(string name, DSCreationCollisionOption option)
    {
    string name1 = name;
    // A taken name gets " (2)", " (3)" ... added until it is free.
    for(int i = 2; System.IO.Directory.Exists(System.IO.Path.Combine(Path, name1)); i++) name1 = name + " (" + i.ToString() + ")";
	return await CreateFolder(name1);
    }

	public async Task DeleteAsync()
    {
	await DeleteFolder();
    }

	public async Task<Stream> OpenStreamForWriteAsync(string name)
    {
	// FromName returns the existing file, or a placeholder that OpenFile creates with
	// ReplaceExisting; an existing file is opened without being cut to zero length.
	IDSStorageFile file = await DSStorageFile.FromName(name, this);
	if(file == null) return null;
	return await file.OpenFile(FileAccess.Write);
    }
    }
    
    /********************************************************************/
    public class DSStorageFile: IDSStorageFile
    {
    /// <summary>
    /// False for a placeholder from FromName or after DeleteFile; then Name and Path come from
    /// file_name and the folder, not from o.
    /// </summary>
    private bool isExists = true;
    public PCLStorage.IFile o;
    /// <summary>
    /// Folder the file lives in; needed to create the file when isExists is false.
    /// </summary>
    protected IDSStorageFolder folder;
    protected string file_name;
    
    /****************************************************************/
    public string Name             
    {
    get {
        if(!isExists) return file_name;
        return o == null ? null : o.Name;
        }
    }
    public string Path
    {
    get {
        // For a file not on disk, Path is the folder's path, which does not include the name.
        if(!isExists) return folder?.Path;
        return o == null ? null : o.Path;
        }
    }
    public string FullPath
    {
    get {
        string nm = Name;
        string pt = Path;
        if(pt == null)         return nm;
        if(nm == null)         return pt;
        // A real file's Path usually ends with its name. With pt "/d/a.txt" and nm "a.txt", idx 3
        // exceeds 8-5-2=1, so pt is returned as it is instead of adding the name again.
        int idx = pt.LastIndexOf(nm); 
        if(idx > 0 && idx > pt.Length - nm.Length - 2) return pt;
        return DSStorageFolder.GetFolderNamePath(nm, pt);
        }
    }
    public IDSStorageFolder StorageFolder
    {get {return folder;} set {folder = value;}}
    
    /****************************************************************/
	public async Task<IDSStorageFolder> GetParentAsync()
    {
    // A cached folder is returned first; otherwise the parent found from Path is stored so later
    // calls reuse it.
    if(StorageFolder != null) return StorageFolder;
    try {
        string name = null, path = null;
        DSStorageFolder.GetFolderNameAndPath(Path, out name, out path);
        var f1 = await DSStorageFolder.From(await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(path));
        StorageFolder = f1;
        return (IDSStorageFolder)StorageFolder;
        }
    catch {}
    return null;
    }
    
	public async Task<Stream> OpenFile(System.IO.FileAccess fileAccess, int mode = 1)
    {
    string fn = Name;
    // A name starting with "http" is read from the web; such a file can't be opened for writing
    // and gives null.
    if(fn != null && fn.IndexOf("http") == 0)
        {   
        if(fileAccess == FileAccess.Write || fileAccess == FileAccess.ReadWrite) return null;
        return await DSWeb.ReadURLStreamAsync(fn);
        }
    
    PCLStorage.FileAccess fa = PCLStorage.FileAccess.Read;
    if(fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
        {
        // The file is opened for read and write even when only writing was requested.
        fa = PCLStorage.FileAccess.ReadAndWrite;
        if(await IsExists()) 
            {   
            // An existing file with no underlying object gives null.
            if(o == null) return null;
	        return await o.OpenAsync(fa);
            }
        PCLStorage.IFile f2 = null;
        // mode 3 keeps an existing file of that name; any other mode replaces it with an empty
        // one.
        if(mode == 3)
            {
            // The cast requires StorageFolder to be a DSStorageFolder.
            f2 = await ((DSStorageFolder)StorageFolder).o.CreateFileAsync(file_name, PCLStorage.CreationCollisionOption.OpenIfExists);
            }
        else
            {
            f2 = await ((DSStorageFolder)StorageFolder).o.CreateFileAsync(file_name, PCLStorage.CreationCollisionOption.ReplaceExisting);
            }
        if(f2 == null) return null;
        // After creation the object is a real file, so later calls open o directly.
        isExists = true;
        o = f2;
        return await o.OpenAsync(fa);
        }
    if(o == null) return null;
    return await o.OpenAsync(fa);
    }
    
	public async Task<bool> DeleteFile()
    {
	try {
        if(o != null) 
            {
            // The name is kept before deleting so Name still works and a later write can recreate
            // the file.
            file_name = o.Name;
	        await o.DeleteAsync();
            }
        isExists = false;
        o = null;
        return true;
	    }
	catch {file_name = null; return false;}
    }

	public async Task<bool> Copy(IDSStorageFile to_file, bool overwrite = true)
    {
	if(to_file == null)             return false;
	if(o == null)                   return false;
	return false;
    }
    
	public async Task<bool> IsExists()
    {
	// Only the cached flag is reported; the storage itself is not checked.
	return isExists;
    }

	public static DSStorageFile From(PCLStorage.IFile p, IDSStorageFolder folder = null)
    {
    if(p == null) return null;
    DSStorageFile st = new DSStorageFile();
    st.o = p;
    // folder may be null; GetParentAsync then works it out from Path.
    st.StorageFolder = folder;
    return st;
    }

	public static async Task<IDSStorageFile> FromName(string file_name1, IDSStorageFolder folder)
    {
	if(file_name1 == null || folder == null) return null;
    DSStorageFile fo = new DSStorageFile();
    // An existing file is returned as found, so only a missing name yields the placeholder built
    // below.
    IDSStorageFile fo1 = await folder.GetFile(file_name1);
    if(fo1 != null) return fo1;
    fo.o          = null;
    fo.file_name  = file_name1;
    fo.isExists   = false;
    fo.StorageFolder = folder;
    return fo;
    }

    /****************************************************************/
    public string DisplayName      {get{return Name;}}

	public async Task<Stream> OpenAsync(FileMode mode)
    {
	// Any mode other than FileMode.Open opens for read and write, which can create the file.
	return await OpenFile(mode == FileMode.Open ? FileAccess.Read : FileAccess.ReadWrite);
    }

	public async Task<IDSStorageFile> CopyAsync(IDSStorageFolder folder, string name)
    {
	if(folder == null || DSConvert.IsEmpty(name)) return null;
	// The target may be a placeholder; opening it for writing below creates it.
	IDSStorageFile to_file = await DSStorageFile.FromName(name, folder);
	if(to_file == null) return null;
	using(Stream s = await OpenFile(FileAccess.Read))
        {
        if(s == null) return null;
        using(Stream d = await to_file.OpenFile(FileAccess.Write))
            {
            if(d == null) return null;
            // Truncation is needed because an existing target is opened without being cleared, and
            // a longer old file would keep its tail.
            d.SetLength(0);
            await s.CopyToAsync(d);
            }
        }
	// The target is looked up again so the caller gets a real file object rather than the
	// placeholder.
	return await folder.GetFile(name);
    }

	public async Task DeleteAsync()
    {
	await DeleteFile();
    }
    
    /****************************************************************/
    public override string ToString()
    {
    return FullPath;
    }
    }
    
    /********************************************************************/
    public class DSStorageFileStream: IDSStorageFile
    /* To work with a stream in the IDSStorageFile code style.
     */
    {
    /// <summary>
    /// Label reported as Name, FullPath and DisplayName; it may be null.
    /// </summary>
    public string      Source            {get;set;}
    public bool        ReadOnly          {get;set;}
    /// <summary>
    /// The wrapped stream is handed out as it is, without copying, by every OpenFile call.
    /// </summary>
    public Stream      Stream            {get;set;}

    /****************************************************************/
    public string Name             {get{return Source;}}
    /// <summary>
    /// A wrapped stream has no folder, so Path and StorageFolder are always null and setting the
    /// folder is ignored.
    /// </summary>
    public string Path             {get{return null;}}
    public string FullPath         {get{return Source;}}
    public IDSStorageFolder StorageFolder {get{return null;} set {}}
    
    /****************************************************************/
	public static DSStorageFileStream From(Stream s, bool ro, string so = null)
    {
	DSStorageFileStream fs = new DSStorageFileStream();
	fs.Source = so;
	fs.ReadOnly = ro;
	fs.Stream = s;
	return fs;
    }

    /****************************************************************/
    public override string ToString()
    {
    return FullPath;
    }

    /****************************************************************/
	public async Task<IDSStorageFolder> GetParentAsync()
    {
    return null;
    }
    
	public async Task<Stream> OpenFile(System.IO.FileAccess fileAccess, int mode = 1)
    {
    if(fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
        {
        // A read-only wrapper refuses Write and ReadWrite with null; reads get the same stream
        // object.
        if(ReadOnly) return null;
        }
    return Stream;
    }
    
	public async Task<bool> DeleteFile()
    {
    if(Stream != null)
        {
        // After this the wrapper holds no stream and is read-only, so OpenFile returns null for
        // any access.
        Stream.Close();
        Stream.Dispose();
        Stream = null;
        ReadOnly = true;
        }
    return true;
    }
    
	public async Task<bool> Copy(IDSStorageFile to_file, bool overwrite = true)
    {
	if(to_file == null) return false;
    Stream s = await OpenFile(FileAccess.Read);
	if(s == null)     return false;
    // The buffer is sized from Length and Position is reset below, so the stream has to support
    // seeking.
    byte[] bb = new byte[s.Length];
    // Reading starts from the beginning and repeats until the buffer is full or the stream ends.
    s.Position = 0;
    int n = 0, r;
    while(n < bb.Length && (r = s.Read(bb, n, bb.Length - n)) > 0) n += r;
	// The whole content is written in one call, so the target receives the full byte array.
	await DSStorageHelper.WriteAllBytesAsync(to_file, bb);
	return true;
    }
    
	public async Task<bool> IsExists()
    {
	// Always reports true, even after DeleteFile has dropped the stream.
	return true;
    }
    
	public async Task<bool> IsReadOnly()
    {
	return ReadOnly;
    }

    /****************************************************************/
    public string DisplayName      {get{return Source;}}

	public async Task<Stream> OpenAsync(FileMode mode)
    {
	return await OpenFile(mode == FileMode.Open ? FileAccess.Read : FileAccess.ReadWrite);
    }

	public async Task<IDSStorageFile> CopyAsync(IDSStorageFolder folder, string name)
    {
	if(folder == null || DSConvert.IsEmpty(name)) return null;
	IDSStorageFile to_file = await DSStorageFile.FromName(name, folder);
	// A failed copy or a missing target gives null; on success the file is looked up again in the
	// folder.
	if(to_file == null || !(await Copy(to_file))) return null;
	return await folder.GetFile(name);
    }

	public async Task DeleteAsync()
    {
	await DeleteFile();
    }
    }
}
