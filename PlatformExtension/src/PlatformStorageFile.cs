/*
 * Wraps a datastore object obtained from the native platform and exposes an isolated-storage style
 * file API. Every path is prefixed with a root path before it is handed to the datastore's script
 * methods. Instances come from two places: the component constructor, which derives root path and
 * quota from the registered ClientData, or the internal script constructor plus the RootPath
 * setter, as GetApplicationStorage does. Methods map managed arguments to the strings and numeric
 * codes the native methods expect, and turn false or null results into IOExceptions.
 * OpenReadOnlyStream instead downloads through WebClient and blocks on the datastore's event until
 * the completion callback signals it.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.IO;

namespace PlatformExtension
{
    [CLSCompliant(false)]
    public sealed class PlatformStorageFile : IDisposable
    {
        #region Constants

        /// <summary>
        /// Compared with ClientData.Name in the component constructor. The component with this name
        /// keeps an empty root path and an unlimited quota.
        /// </summary>
        internal const string AppManager = @"AppManager";

        private const string ApplicationPath = "IsolatedStorage" + @"\";

        /// <summary>
        /// The plain strings in this block are method names invoked on the native datastore object.
        /// The ones ending in "Error" are message prefixes for the exceptions thrown when those
        /// calls fail.
        /// </summary>
        private const string GetDatastore = "GetDatastore";
        private const string ThisDataStoreError = "this.datastoreManager";

        private const string GetStoreSize = "GetStoreSize";

        private const string GetFolderSize = "GetFolderSize";

        private const string CreateStorage = "CreateStorage";

        private const string CreateDir = "CreateDirectory";
        private const string CreateDirError = "Failed on CreateDirectory: ";

        private const string OutOfStorageError = "Out of storage";

        private const string CreateFil = "CreateFile";
        private const string CreateFileError = "Failed on CreateFile: ";

        private const string DeleteDir = "DeleteDirectory";
        private const string NotAbleDeleteError = "Not able to delete: ";
        
        private const string GetDirNames = "GetDirectoryNames";

        private const string GetFilNames = "GetFileNames";

        private const string FilExists = "FileExists";

        private const string OpenFileError = "Failed on open file: ";
        private const string OpenFil = "OpenFile";
        private const string InvalidFileModeError = "Invalid FileMode: ";

        private const string FileName = "File Name: ";

        private const string DirExists = "DirectoryExists";

        private const string DelFile = "DeleteFile";

        private const string BackSlash = @"\"; 

        /// <summary>
        /// 50 × 1,048,576 = 52,428,800 bytes. A const may use SizeOfMBInBytes even though it is
        /// declared below.
        /// </summary>
        private const long DefaultStorageQuota = 50 * SizeOfMBInBytes; // Default quota of 50 MB

        private const long SizeOfMBInBytes = 1024 * 1024;
        #endregion

        #region Data Members

        /// <summary>
        /// Hand-off slot between OnOpenReadOnlyStreamCallback and OpenReadOnlyStream. It is reset
        /// before each download and again after the result is taken.
        /// </summary>
        private Stream readStream;

        /// <summary>
        /// Every storage call goes through this object. Dispose sets it to null, after which those
        /// calls throw NullReferenceException.
        /// </summary>
        private ScriptObject datastoreManager;

        private string rootPath = String.Empty;
        /// <summary>
        /// Left at long.MaxValue by the internal constructor and for the AppManager component; only
        /// the component constructor lowers it.
        /// </summary>
        private long quota = long.MaxValue;

        // Currently the component Id of the component asking for the application
        // storage.
        private Guid componentId;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor is intended to only be called by the hosting scenario
        /// to create platform storage files.
        /// </summary>
        /// <param name="componentId">Component id of the component requesting this
        /// platform storage.</param>
        public PlatformStorageFile(Guid componentId) : this(PlatformApplicationBase.Platform)
        {
            // The chained script constructor runs first, so the datastore is already obtained
            // before the component's data is looked up. An unknown component id throws
            // KeyNotFoundException from that lookup.
            ClientData clientData =
                PlatformApplicationBase.Current.GetComponentData(componentId);

            // Platform manager has different rule, its rootpath set to isolatedstorage
            // and the quote set to max int. (PlatformExtension doesn't know AppManager own by different team)
            if (AppManager != clientData.Name)
            {
                // Written to the field directly, bypassing the RootPath setter, so the trailing
                // backslash is added here. A Path of "Foo" gives "IsolatedStorage\Foo\".
                this.rootPath = ApplicationPath + clientData.Path + "\\";

                // Quota is in megabytes. A value of 0 or less falls back to 52,428,800 bytes, and
                // 5 becomes 5 × 1,048,576 = 5,242,880 bytes.
                if (clientData.Quota <= 0)
                {
                    quota = DefaultStorageQuota;
                }
                else
                {
                    quota = clientData.Quota * SizeOfMBInBytes;
                }
            }

            this.componentId = componentId;
        }

        /// <summary>
        /// Simple constructor that takes a script object, this is
        /// intended to retrieve the storage object from the LTH.
        /// </summary>
        /// <param name="sdk">The sdk reference.</param>
        internal PlatformStorageFile(ScriptObject sdk)
        {
            // A null result throws ObjectDisposedException naming "this.datastoreManager", so a
            // constructed instance always starts with a datastore.
            datastoreManager = (ScriptObject)sdk.Invoke(GetDatastore);
            if (datastoreManager == null)
            {
                throw new ObjectDisposedException(ThisDataStoreError);
            }
        }

        #endregion

        /// <summary>
        /// This gets the quota for this isolated storage location.
        /// </summary>
        public long Quota
        {
            // Reported in bytes, as computed by the component constructor.
            get { return quota; }
        }
        
        /// <summary>
        /// This gets the component id for the component which this isolated storage
        /// is for.
        /// </summary>
        public Guid ComponentId
        {
            get { return componentId; }
        }

        #region Internal Properties

        /// <summary>
        /// This sets the root path of our storage location, this is relative to where the
        /// isolated storage starts. For instance, if you are running in a sandbox, then the
        /// root path should start with IsolatedStorage\Sandbox.
        ///
        /// This property is made internal as we don't want users who can only create a storage
        /// arbitrarily.
        /// </summary>
        internal string RootPath
        {
            get { return rootPath; }
            set
            {
                // Normalises to a trailing backslash so CombineWithRoot can append a relative path
                // directly. "Sandbox" becomes "Sandbox\", and an empty string becomes "\". A null
                // value throws NullReferenceException from EndsWith.
                if (!value.EndsWith(BackSlash, StringComparison.OrdinalIgnoreCase))
                {
                    value += BackSlash;
                }

                rootPath = value;
            }
        }

        #endregion

        #region Public Static Methods

        public static PlatformStorageFile GetUserStoreForApplication()
        {
            // Both static factories always throw MethodAccessException, so stores come only from
            // the constructors.
            throw new MethodAccessException();
        }

        public static PlatformStorageFile GetUserStoreForSite()
        {
            throw new MethodAccessException();
        }

        private void OnOpenReadOnlyStreamCallback(object sender, System.Net.OpenReadCompletedEventArgs e)
        {
            // A failed or cancelled download leaves readStream null. The datastore event is
            // signalled in every case, so the wait in OpenReadOnlyStream is released whether or
            // not the download worked.
            if (e != null && e.Error == null && !e.Cancelled)
            {
                readStream = e.Result;
            }
            else
            {
                readStream = null;
            }
            if (datastoreManager != null)
            {
                datastoreManager.Invoke("SetEvent");
            }
        }

        public Stream OpenReadOnlyStream(string filename)
        {
            Stream ret = null;
            // Cleared so that a stream left over from an earlier call is never taken as this
            // download's result.
            readStream = null;
            try
            {
                WebClient client = new WebClient();
                client.OpenReadCompleted += OnOpenReadOnlyStreamCallback;
                string path = "http://appfiles.example/";
                path += rootPath.Replace('\\', '/');
                CombineWithRoot(filename);
                filename = filename.Replace('\\', '/');
                path += filename;

                Uri address = new Uri(path);
                // Turns the asynchronous download into a blocking call. The datastore's
                // WaitForEvent returns once the completion callback calls SetEvent, and its
                // boolean says whether that happened.
                client.OpenReadAsync(address);
                bool completed = (bool)datastoreManager.Invoke("WaitForEvent");
                //
                // retry once if failed
                //
                if ((readStream == null) || (0 >= readStream.Length) )
                {
                    // A null or zero-length result triggers exactly one more attempt, after a
                    // pause of 50 to 69 ms. The second result is returned as it is.
                    System.Threading.Thread.Sleep( new Random().Next(50, 70));
                    client.OpenReadAsync(address);
                    completed = (bool)datastoreManager.Invoke("WaitForEvent");
                }
                // Only the outcome of the last wait decides whether the pending download is
                // cancelled.
                if (!completed)
                {
                    client.CancelAsync();
                }
            }
            catch
            {

            }
            // Exceptions are swallowed above, so callers see null for every kind of failure.
            // Clearing the field afterwards keeps the returned stream from being held by this
            // object.
            ret = readStream;
            readStream = null;
            return ret;
        }

        /// <summary>
        /// Prefixes a storage-relative path with the root path, refusing parent
        /// directory segments so the result stays below the root path.
        /// </summary>
        private string CombineWithRoot(string path)
        {
            // Example: with root "IsolatedStorage\App\", "data\f.xml" becomes
            // "IsolatedStorage\App\data\f.xml". "data\..\f.xml" throws because its ".." segment
            // trims to nothing, while "a..b" passes because trimming spaces and dots leaves
            // letters.
            foreach (string segment in path.Split('\\', '/'))
            {
                if (segment.IndexOf("..", StringComparison.Ordinal) >= 0 &&
                    segment.Trim(' ', '.').Length == 0)
                {
                    throw new ArgumentException(FileName + path, "path");
                }
            }

            // An empty path returns the root path itself, which Create relies on to make the root
            // directory.
            return rootPath + path;
        }

        /// <summary>
        /// Creates a new empty storage
        /// </summary>
        public void Create()
        {
            datastoreManager.Invoke(CreateStorage);
            //
            // This will create the root directory, it fixes the bug
            // I found when running apps( the iframe version ) and it couldn't
            // set the quota for 5 megs because there was nothing in storage which
            // was calculated when setting the quota. ( GetFolderSize returned 0 ...)
            //
            if (!string.IsNullOrEmpty(rootPath))
            {
                CreateDirectory(string.Empty);
            }
        }

        /// <summary>
        /// Creates a sub dir.
        /// </summary>
        /// <param name="dir">dir path with '\\' designator.</param>
        public void CreateDirectory(string dir)
        {
            // Only null is rejected here; an empty dir resolves to the root directory itself.
            if (dir == null)
            {
                throw new System.ArgumentNullException();
            }

            dir = CombineWithRoot(dir);

            // A false result from the native CreateDirectory becomes an IOException carrying the
            // rooted path.
            bool b = (bool)datastoreManager.Invoke(CreateDir, dir);
            if (!b)
            {
                throw new System.IO.IOException(CreateDirError + dir);
            }
        }

        /// <summary>
        /// Creates a new file in storage, overwrites existing ones
        /// </summary>
        /// <param name="path">cannot be null or empty</param>
        /// <returns>A platform storage file stream</returns>
        public PlatformStorageFileStream CreateFile(string path)
        {
            // A null path throws NullReferenceException from this Length check rather than
            // ArgumentNullException. The same holds for the other methods that check Length first.
            if (path.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            path = CombineWithRoot(path);

            ScriptObject obj = (ScriptObject)datastoreManager.Invoke(CreateFil, path);
            if (obj != null)
            {
                // The stream is always opened read-write here and keeps a reference to this
                // storage object.
                return new PlatformStorageFileStream(obj, this, System.IO.FileAccess.ReadWrite);
            }
            throw new System.IO.IOException(CreateFileError + path);
        }

        /// <summary>
        /// Deletes a directory in storage, does nothing if it doesn't exist
        /// </summary>
        /// <param name="dir">cannot be null or empty</param>
        public void DeleteDirectory(string dir)
        {
            if (dir.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            // The existence check gets the unrooted name because DirectoryExists adds the root
            // itself; rooting first would prefix the root twice. A missing directory makes the
            // call a no-op.
            if (DirectoryExists(dir)) // delete dir if it exists
            {
                dir = CombineWithRoot(dir);

                bool b = (bool)datastoreManager.Invoke(DeleteDir, dir);
                if (!b)
                {
                    throw new System.IO.IOException(NotAbleDeleteError + dir);
                }
            }
        }

        /// <summary>
        /// Delete a file in storage, does nothing if it doesn't exist
        /// </summary>
        /// <param name="file"></param>
        public void DeleteFile(string file)
        {
            if (file.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            file = CombineWithRoot(file);

            // No existence check comes before the delete, so any false native result becomes an
            // IOException.
            bool b = (bool)datastoreManager.Invoke(DelFile, file);
            if (!b)
            {
                throw new System.IO.IOException(NotAbleDeleteError + file);
            }
        }

        /// <summary>
        /// Determines whether the specified directory/subdirectory exists in storage
        /// </summary>
        /// <param name="path">cannot be null or empty</param>
        /// <returns>True if the directory exists or false if it doesn't</returns>
        public bool DirectoryExists(string path)
        {
            bool b = false;

            // Null or empty paths return false without calling the datastore.
            if (path != null && path.Length != 0)
            {
                path = CombineWithRoot(path);

                b = (bool)datastoreManager.Invoke(DirExists, path);
            }

            return b;
        }

        /// <summary>
        /// Releases all the allocated resource
        /// </summary>
        public void Dispose()
        {
            // Only drops the datastore reference; no native method is called, and the instance
            // cannot be used afterwards.
            datastoreManager = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Determines whether the specified file exists in storage
        /// </summary>
        /// <param name="path"></param>
        /// <returns>True if it exists or false if it doesn's</returns>
        public bool FileExists(string path)
        {
            bool b = false;

            if (path != null && path.Length != 0)
            {
                path = CombineWithRoot(path);

                b = (bool)datastoreManager.Invoke(FilExists, path);
            }

            return b;
        }

        /// <summary>
        /// Gets the names of all subdirectories in storage
        /// </summary>
        /// <returns>An array of the names of subdirectories in storage</returns>
        public string[] GetDirectoryNames()
        {
            // The native method fills a preallocated 1024-slot array. Names are counted up to the
            // first null slot and copied, so at most 1024 come back and anything after a gap is
            // dropped. Example: three names fill slots 0 to 2, slot 3 is null, and the result has
            // length 3. The pattern passed is the root path followed by ".".
            string[] names = new string[1024];
            datastoreManager.Invoke(GetDirNames, rootPath + ".", names);

            int count = 0;
            for (; count < names.Length && names[count] != null; count++) ;

            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = names[i];
            }

            return result;
        }

        /// <summary>
        /// Gets the names of all subdirectories that match the search pattern
        /// </summary>
        /// <param name="pattern">The search pattern to match against the names of the directories. This parameter cannot end in two periods ("..") or contain two periods ("..") followed by System.IO.Path.DirectorySeparatorChar
        /// or System.IO.Path.AltDirectorySeparatorChar, nor can it contain any of the characters in System.IO.Path.InvalidPathChars</param>
        /// <returns>An array of the names of subdirectories in storage</returns>
        public string[] GetDirectoryNames(string pattern)
        {
            if (pattern.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            string[] names = new string[1024];
            // The pattern is rooted and checked by CombineWithRoot, so a pattern with a ".."
            // segment throws ArgumentException before the native call.
            datastoreManager.Invoke(GetDirNames, CombineWithRoot(pattern), names);

            int count = 0;
            for (; count < names.Length && names[count] != null; count++) ;

            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = names[i];
            }

            return result;
        }

        /// <summary>
        /// Gets the names of all the files in storage
        /// </summary>
        /// <returns>An array of the names of the files in storage</returns>
        public string[] GetFileNames()
        {
            string[] names = new string[1024];
            // Same fill-and-count scheme as GetDirectoryNames, with the root path followed by "*"
            // as the pattern.
            datastoreManager.Invoke(GetFilNames, rootPath + "*", names);

            int count = 0;
            for (; count < names.Length && names[count] != null; count++) ;

            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = names[i];
            }

            return result;
        }

        /// <summary>
        /// Gets the names of files in storage that match a search pattern
        /// </summary>
        /// <param name="pattern">The search pattern to match against the names of the files. This parameter cannot end in two periods ("..") or contain two periods ("..") followed by System.IO.Path.DirectorySeparatorChar
        /// or System.IO.Path.AltDirectorySeparatorChar, nor can it contain any of the characters in System.IO.Path.InvalidPathChars.</param>
        /// <returns>An array of the names of the files in storage</returns>
        public string[] GetFileNames(string pattern)
        {
            if (pattern.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            string[] names = new string[1024];
            // Same as the directory overload: the pattern is rooted, the array has 1024 slots, and
            // names are counted to the first null.
            datastoreManager.Invoke(GetFilNames, CombineWithRoot(pattern), names);

            int count = 0;
            for (; count < names.Length && names[count] != null; count++) ;

            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = names[i];
            }

            return result;
        }

        public bool IncreaseQuotaTo(long newQuotaSize)
        {
            // Always throws MethodAccessException; the quota can only be set through the component
            // constructor.
            throw new MethodAccessException();
        }

        /// <summary>
        /// Opens a file in storage and has the chance to specify how the file should be handled
        /// </summary>
        /// <param name="path">cannot be null or empty</param>
        /// <param name="mode">cannot be different from Append, Create, CreateNew, Open, OpenOrCreate or Truncate</param>
        /// <param name="access">cannot be different from PermissionState.None, PermissionState.Read, PermissionState.ReadWrite and PermissionState.Write</param>
        /// <param name="share">cannot be different from None, Read, Write, ReadWrite</param>
        /// <returns></returns>
        public PlatformStorageFileStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            //
            // Verify parameters
            //
            bool invalidParameter = false;

            if (path.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            path = CombineWithRoot(path);

            bool b;
            // Modes that need an existing file are checked against the datastore first. A missing
            // file throws FileNotFoundException with the rooted path before any open is attempted,
            // while Create, CreateNew and OpenOrCreate skip the check.
            if ((mode == FileMode.Truncate) || (mode == FileMode.Open) || (mode == FileMode.Append))
            {
                b = (bool)datastoreManager.Invoke(FilExists, path);

                if (!b)
                {
                    throw new System.IO.FileNotFoundException(FileName + path);
                }
            }

            // Parameter layout for the native OpenFile: the rooted path, then the mode, access and
            // share codes. The switches below map each one to the numbers in the accompanying
            // lists.
            object[] parameters = new object[4];
            parameters[0] = path;

            /*
             CreateNew = 1,
             Create = 2,
             Open = 3,
             OpenOrCreate = 4,
             Truncate = 5,
             Append = 6
             */
            switch (mode)
            {
                case FileMode.CreateNew:
                    {
                        parameters[1] = 1;
                    }
                    break;

                case FileMode.Create:
                    {
                        parameters[1] = 2;
                    }
                    break;

                case FileMode.Open:
                    {
                        parameters[1] = 3;
                    }
                    break;

                case FileMode.OpenOrCreate:
                    {
                        parameters[1] = 4;
                    }
                    break;

                case FileMode.Truncate:
                    {
                        parameters[1] = 5;
                    }
                    break;

                case FileMode.Append:
                    {
                        parameters[1] = 6;
                    }
                    break;

                default:
                    {
                        invalidParameter = true;
                    }
                    break;
            }

            /*
               Read = 1,
               Write = 2,
               ReadWrite = 3,
             */
            switch (access)
            {
                case FileAccess.Read:
                    {
                        parameters[2] = 1;
                    }
                    break;

                case FileAccess.Write:
                    {
                        parameters[2] = 2;
                    }
                    break;

                case FileAccess.ReadWrite:
                    {
                        parameters[2] = 3;
                    }
                    break;

                default:
                    {
                        invalidParameter = true;
                    }
                    break;
            }

            /*
             None = 0,
             Read = 1,
             Write = 2,
             ReadWrite = 3
             */
            switch (share)
            {
                case FileShare.None:
                    {
                        parameters[3] = 0;
                    }
                    break;

                case FileShare.Read:
                    {
                        parameters[3] = 1;
                    }
                    break;

                case FileShare.Write:
                    {
                        parameters[3] = 2;
                    }
                    break;

                case FileShare.ReadWrite:
                    {
                        parameters[3] = 3;
                    }
                    break;

                default:
                    {
                        invalidParameter = true;
                    }
                    break;
            }

            // Any value outside the listed members of mode, access or share sets the flag. All
            // such cases are reported through the same IOException after the three switches have
            // run.
            if (invalidParameter)
            {
                throw new System.IO.IOException(InvalidFileModeError + mode.ToString());
            }


            ScriptObject obj = (ScriptObject)datastoreManager.Invoke(OpenFil, parameters);
            if (obj != null)
            {
                // Unlike CreateFile, the returned stream carries the access that was requested.
                return new PlatformStorageFileStream(obj, this, access);
            }
            throw new System.IO.IOException(OpenFileError + path);
        }

        /// <summary>
        /// Opens a file in storage and has the chance to specify how the file should be handled
        /// </summary>
        /// <param name="path">cannot be null or empty</param>
        /// <param name="mode">cannot be different from Append, Create, CreateNew, Open, OpenOrCreate or Truncate.</param>
        /// <param name="access">cannot be different from PermissionState.None, PermissionState.Read, PermissionState.ReadWrite and PermissionState.Write</param>
        /// <returns>A StorageFileStream object</returns>
        public PlatformStorageFileStream OpenFile(string path, FileMode mode, FileAccess access)
        {
            if (path.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            // Defaults to FileShare.ReadWrite. The Length check here runs again in the
            // four-argument overload.
            return OpenFile(path, mode, access, FileShare.ReadWrite);
        }

        /// <summary>
        /// Opens a file in storage and has the chance to specify how the file should be handled
        /// </summary>
        /// <param name="path">cannot be null or empty</param>
        /// <param name="mode">cannot be different from Append, Create, CreateNew, Open, OpenOrCreate or Truncate</param>
        /// <returns>A StorageFileStream object</returns>
        public PlatformStorageFileStream OpenFile(string path, FileMode mode)
        {
            if (path.Length == 0)
            {
                throw new System.ArgumentNullException();
            }

            // Defaults to ReadWrite for both access and sharing.
            return OpenFile(path, mode, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        #endregion
    }
}
