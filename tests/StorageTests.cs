/*
 * Tests PlatformStorageFile, which keeps every file operation below one root folder in
 * host.Storage. Storage("Box") uses the folder Box, while a component id uses IsolatedStorage plus
 * the component's Path, except AppManager, which uses the storage root itself. Relative paths take
 * either separator, and any ".." segment is refused with ArgumentException. Names that merely
 * contain dots are allowed.
 */
using System;
using System.IO;
using System.Text;
using PlatformExtension;
using Xunit;

namespace Tests
{
    public class StorageTests
    {
        [Fact]
        public void FilesAreWrittenReadListedAndDeletedBelowTheRoot()
        {
            using (var host = new TestHost())
            using (PlatformStorageFile storage = TestPlatformApplication.Storage("Box"))
            {
                // Create makes the root folder before files are written into it.
                storage.Create();
                storage.CreateDirectory("sub");
                byte[] data = Encoding.UTF8.GetBytes("hello storage");
                // The stream is disposed before the file is read back from disk.
                using (PlatformStorageFileStream stream = storage.CreateFile("a.txt"))
                {
                    stream.Write(data, 0, data.Length);
                }

                Assert.Equal("hello storage", File.ReadAllText(Path.Combine(host.Storage, "Box", "a.txt")));
                using (PlatformStorageFileStream stream = storage.OpenFile("a.txt", FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(stream))
                {
                    Assert.Equal(data.Length, stream.Length);
                    Assert.Equal("hello storage", reader.ReadToEnd());
                }

                Assert.True(storage.FileExists("a.txt"));
                // The names are relative to the root, and GetFileNames does not list directories.
                Assert.Equal(new[] { "a.txt" }, storage.GetFileNames());
                Assert.Equal(new[] { "sub" }, storage.GetDirectoryNames());
                storage.DeleteFile("a.txt");
                Assert.False(storage.FileExists("a.txt"));
                Assert.Empty(storage.GetFileNames());
            }
        }

        [Fact]
        public void OpenReadOnlyStreamIsServedByTheHostOrNull()
        {
            using (var host = new TestHost())
            using (PlatformStorageFile storage = TestPlatformApplication.Storage("Box"))
            {
                // No Create call is needed here, because the file is written straight into Box
                // before the read-only stream is opened.
                host.Write("Box/sub/served.txt", "over http");
                using (Stream stream = storage.OpenReadOnlyStream("sub\\served.txt"))
                using (var reader = new StreamReader(stream))
                {
                    Assert.Equal("over http", reader.ReadToEnd());
                }

                // A missing file gives null instead of an exception.
                Assert.Null(storage.OpenReadOnlyStream("sub\\missing.txt"));
            }
        }

        [Fact]
        public void ParentSegmentsAreRefused()
        {
            using (var host = new TestHost())
            using (PlatformStorageFile storage = TestPlatformApplication.Storage("Box"))
            {
                storage.Create();
                host.Write("outside.txt", "x");
                // A leading "..", a ".." that climbs past the root from a subfolder, and a bare
                // ".." are all refused, with both separators.
                Assert.Throws<ArgumentException>(() => storage.FileExists("..\\outside.txt"));
                Assert.Throws<ArgumentException>(() => storage.CreateFile("sub/../../escape.txt"));
                Assert.Throws<ArgumentException>(() => storage.OpenFile("..", FileMode.Open));
                // The refused create left no file outside the root.
                Assert.False(File.Exists(Path.Combine(host.Storage, "escape.txt")));
                // ".." inside one name is not a parent segment, so this file is created normally.
                storage.CreateFile("name..with.dots").Dispose();
                Assert.True(storage.FileExists("name..with.dots"));
            }
        }

        [Fact]
        public void MissingFileAndAccessAreChecked()
        {
            using (var host = new TestHost())
            using (PlatformStorageFile storage = TestPlatformApplication.Storage("Box"))
            {
                storage.Create();
                // FileMode.Open on a missing file throws FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => storage.OpenFile("missing.txt", FileMode.Open));
                storage.CreateFile("r.txt").Dispose();
                using (PlatformStorageFileStream stream = storage.OpenFile("r.txt", FileMode.Open, FileAccess.Read))
                {
                    Assert.False(stream.CanWrite);
                    // A stream opened with FileAccess.Read refuses Write, and the file on disk
                    // stays at 0 bytes.
                    Assert.Throws<NotSupportedException>(() => stream.Write(new byte[] { 1 }, 0, 1));
                }

                Assert.Equal(0, new FileInfo(Path.Combine(host.Storage, "Box", "r.txt")).Length);
            }
        }

        /// <summary>
        /// AppManager gets an unlimited quota at the storage root. Quota 0 gives 50 MB, and 5 gives
        /// 5 × 1024 × 1024 bytes, so Quota counts megabytes. Both Mail rows use
        /// IsolatedStorage/mail.
        /// </summary>
        [Theory]
        [InlineData("AppManager", 0, long.MaxValue, "")]
        [InlineData("Mail", 0, 50L * 1024 * 1024, "IsolatedStorage/mail")]
        [InlineData("Mail", 5, 5L * 1024 * 1024, "IsolatedStorage/mail")]
        public void ComponentStorageHasQuotaAndRootByClient(string name, int quota, long expectedQuota, string folder)
        {
            using (var host = new TestHost())
            {
                Guid id = Clients.Register(host, Clients.App(name, quota, string.Empty))[name];
                using (var storage = new PlatformStorageFile(id))
                {
                    Assert.Equal(expectedQuota, storage.Quota);
                    storage.Create();
                    storage.CreateFile("own.txt").Dispose();
                    Assert.True(File.Exists(Path.Combine(host.Storage, folder, "own.txt")));
                }
            }
        }
    }
}
