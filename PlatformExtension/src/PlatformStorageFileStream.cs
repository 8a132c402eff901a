/*
 * Wraps a file object of the platform datastore as a .NET Stream: every read, write, seek, length
 * and flush is forwarded by name through ScriptObject.Invoke, and numeric results come back from
 * script as double and are cast to long or int. The FileAccess given at construction gates Read,
 * Write and SetLength. Dispose closes the native file once and clears the reference, after which
 * the members that need the file throw.
 */
using System;
using System.IO;
using System.Windows.Browser;

namespace PlatformExtension
{
    /// <summary>
    /// A stream over a native file object of the platform datastore, as PlatformStorageFile hands
    /// it out. Reading and writing follow the FileAccess the file was opened with.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class PlatformStorageFileStream : Stream
    {
        private ScriptObject nativeFile;
        private FileAccess access;

        /// <param name="nativeFile">The file object from the datastore.</param>
        /// <param name="storage">The storage the file belongs to.</param>
        /// <param name="access">What the file was opened for.</param>
        internal PlatformStorageFileStream(ScriptObject nativeFile, PlatformStorageFile storage, FileAccess access)
        {
            this.nativeFile = nativeFile;
            this.access = access;
        }

        public override bool CanRead
        {
            // Each flag is tested by mask, so ReadWrite (3) & Read (1) gives 1 and the stream is
            // readable; once Dispose has cleared the file this is false.
            get { return nativeFile != null && (access & FileAccess.Read) == FileAccess.Read; }
        }

        public override bool CanWrite
        {
            get { return nativeFile != null && (access & FileAccess.Write) == FileAccess.Write; }
        }

        public override bool CanSeek
        {
            get { return nativeFile != null; }
        }

        public override long Length
        {
            // The script returns a boxed double; unboxing it straight to long would throw
            // InvalidCastException, hence the step through double.
            get { return (long)(double)NativeFile.Invoke("GetLength"); }
        }

        public override long Position
        {
            get { return (long)(double)NativeFile.Invoke("GetPosition"); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // After Dispose CanRead is false, so reading a closed stream throws
            // NotSupportedException here rather than ObjectDisposedException; Write and SetLength
            // behave the same way.
            if (!CanRead)
            {
                throw new NotSupportedException("The file was not opened for reading");
            }

            return (int)(double)NativeFile.Invoke("Read", buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite)
            {
                throw new NotSupportedException("The file was not opened for writing");
            }

            NativeFile.Invoke("Write", buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return (long)(double)NativeFile.Invoke("Seek", offset, (int)origin);
        }

        public override void SetLength(long value)
        {
            if (!CanWrite)
            {
                throw new NotSupportedException("The file was not opened for writing");
            }

            NativeFile.Invoke("SetLength", value);
        }

        public override void Flush()
        {
            NativeFile.Invoke("Flush");
        }

        protected override void Dispose(bool disposing)
        {
            // The null check makes a second Dispose skip Close, so the native file is closed at
            // most once, while base.Dispose runs every time.
            if (nativeFile != null)
            {
                nativeFile.Invoke("Close");
                nativeFile = null;
            }

            base.Dispose(disposing);
        }

        private ScriptObject NativeFile
        {
            get
            {
                if (nativeFile == null)
                {
                    throw new ObjectDisposedException("PlatformStorageFileStream");
                }

                return nativeFile;
            }
        }
    }
}
