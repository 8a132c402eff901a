// Stand-in for the native toolbar host: the platform datastore on a real folder. Paths use backslashes and are
// relative to the folder. Mode, access and share codes are those of FileMode, FileAccess and FileShare.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Threading;

namespace ToolbarHost
{
    public sealed class Datastore : ScriptObject
    {
        /// <summary>
        /// How long WaitForEvent waits for SetEvent.
        /// </summary>
        private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(30);

        private readonly string root;
        private readonly AutoResetEvent signal = new AutoResetEvent(false);

        internal Datastore(string root)
        {
            this.root = root;
        }

        public bool CreateStorage()
        {
            Directory.CreateDirectory(root);
            return true;
        }

        public bool CreateDirectory(string path)
        {
            return Succeeds(() => Directory.CreateDirectory(Full(path)));
        }

        public NativeFile CreateFile(string path)
        {
            return OpenFile(path, (int)FileMode.Create, (int)FileAccess.ReadWrite, (int)FileShare.ReadWrite);
        }

        /// <summary>
        /// The file opened, or null when it cannot be.
        /// </summary>
        public NativeFile OpenFile(string path, int mode, int access, int share)
        {
            try
            {
                return new NativeFile(new FileStream(Full(path), (FileMode)mode, (FileAccess)access, (FileShare)share));
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public bool DeleteDirectory(string path)
        {
            return Succeeds(() => Directory.Delete(Full(path), true));
        }

        /// <summary>
        /// True when the file is gone afterwards, including when it never existed.
        /// </summary>
        public bool DeleteFile(string path)
        {
            return Succeeds(() => File.Delete(Full(path)));
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(Full(path));
        }

        public bool FileExists(string path)
        {
            return File.Exists(Full(path));
        }

        /// <summary>
        /// Fills names with the sub directories that match the pattern ("folder\*.ext"; a last part of "."
        /// means all), followed by null.
        /// </summary>
        public void GetDirectoryNames(string pattern, string[] names)
        {
            Fill(pattern, names, Directory.GetDirectories);
        }

        public void GetFileNames(string pattern, string[] names)
        {
            Fill(pattern, names, Directory.GetFiles);
        }

        /// <summary>
        /// Waits for SetEvent, pumping the calling thread's dispatcher meanwhile as a native wait on the UI
        /// thread would; false after WaitTimeout.
        /// </summary>
        public bool WaitForEvent()
        {
            return Dispatcher.CurrentDispatcher.RunUntil(() => signal.WaitOne(0), WaitTimeout);
        }

        public void SetEvent()
        {
            signal.Set();
        }

        private void Fill(string pattern, string[] names, Func<string, string, string[]> list)
        {
            int slash = pattern.LastIndexOf('\\');
            string folder = Full(slash < 0 ? string.Empty : pattern.Substring(0, slash));
            string match = pattern.Substring(slash + 1);
            string[] found = Directory.Exists(folder) ? list(folder, match == "." ? "*" : match).Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
            int count = Math.Min(found.Length, names.Length - 1);
            Array.Copy(found, names, count);
            names[count] = null;
        }

        /// <summary>
        /// Runs a file system change; false when it failed with an I/O error.
        /// </summary>
        private static bool Succeeds(Action change)
        {
            try
            {
                change();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private string Full(string path)
        {
            return Path.Combine(root, path.Replace('\\', '/').TrimStart('/'));
        }
    }

    /// <summary>
    /// An open file of the datastore.
    /// </summary>
    public sealed class NativeFile : ScriptObject
    {
        private readonly FileStream file;

        internal NativeFile(FileStream file)
        {
            this.file = file;
        }

        public double Read(byte[] buffer, int offset, int count)
        {
            return file.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            file.Write(buffer, offset, count);
        }

        public double Seek(long offset, int origin)
        {
            return file.Seek(offset, (SeekOrigin)origin);
        }

        public double GetLength()
        {
            return file.Length;
        }

        public double GetPosition()
        {
            return file.Position;
        }

        public void SetLength(long length)
        {
            file.SetLength(length);
        }

        public void Flush()
        {
            file.Flush();
        }

        public void Close()
        {
            file.Dispose();
        }
    }
}
