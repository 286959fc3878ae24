/*
 * Checks the FileUtilities and DirectoryUtilities helpers on real files. xUnit creates a new
 * instance for every test, so each test gets its own random temp folder, made in the constructor
 * and deleted with everything in it by Dispose.
 */
using System;
using System.IO;
using LannoNex.IO;
using Xunit;

namespace LannoNex.Tests.IO
{
    public class IOTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public IOTests() { Directory.CreateDirectory(folder); }
        public void Dispose() { Directory.Delete(folder, true); }

        [Fact]
        public void UniqueFileNameSkipsTheNamesThatExist()
        {
            int? index;
            // A name that is still free comes back unchanged, with a null index.
            Assert.Equal("report.pdf", Path.GetFileName(FileUtilities.CreateCompleteFileName(folder, "report.pdf", true, null, out index)));
            Assert.Null(index);

            File.WriteAllText(Path.Combine(folder, "report.pdf"), "x");
            File.WriteAllText(Path.Combine(folder, "report(1).pdf"), "x");
            // With report.pdf and report(1).pdf present, the overload that takes name and
            // extension separately skips both and returns index 2.
            string name = FileUtilities.CreateCompleteFileName(folder, "report", "pdf", true, null, out index);
            Assert.Equal("report(2).pdf", Path.GetFileName(name));
            Assert.Equal(2, index);
        }

        [Fact]
        public void InvalidCharactersAreReplaced()
        {
            // Both '/' and the NUL character are replaced in a file name. The path variant keeps
            // '/' and replaces only the NUL.
            Assert.Equal("a_b_c", FileUtilities.ReplaceInvalidCharacters("a/b\0c", '_'));
            Assert.Equal("a/b_c", FileUtilities.ReplaceInvalidCharactersExceptPathSeperator("a/b\0c", '_'));
            Assert.True(DirectoryUtilities.ContainsInvalidCharacters("a*b"));
        }

        [Fact]
        public void PathIsCheckedForAccessAndExistence()
        {
            Assert.Equal(ValidPathResult.Success, DirectoryUtilities.IsValidPath(folder, FileAccess.ReadWrite));
            // Checking ReadWrite access must leave no files behind in the folder.
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Equal(ValidPathResult.PathDoesNotExist, DirectoryUtilities.IsValidPath(Path.Combine(folder, "missing"), FileAccess.Read));
            // A '?' in the path is reported as a format problem, not as a missing path.
            Assert.Equal(ValidPathResult.InvalidPathFormat, DirectoryUtilities.IsValidPath(folder + "/a?b", FileAccess.Read));
            Assert.False(FileUtilities.HasReadAccess(Path.Combine(folder, "missing.txt")));
        }

        [Fact]
        public void FolderStaysReadableWhileItsFileIsHeldOpenWithoutSharing()
        {
            string file = Path.Combine(folder, "busy.txt");
            File.WriteAllText(file, "x");
            // FileShare.None locks the file itself, but a Read check on its folder must still
            // succeed.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(ValidPathResult.Success, DirectoryUtilities.IsValidPath(folder, FileAccess.Read));
            }
        }
    }
}
