// Example: runs the jobs of LannoNex.IO in a temporary folder, which it removes at the end.
using System;
using System.IO;
using LannoNex.IO;

namespace IOExample
{
    public static class Program
    {
        public static int Main()
        {
            // The random suffix from Path.GetRandomFileName keeps separate runs from sharing a
            // folder, and the finally block below deletes it with everything in it even when a
            // call in between throws.
            string folder = Path.Combine(Path.GetTempPath(), "IOExample-" + Path.GetRandomFileName());
            DirectoryUtilities.CreateDirectory(folder);
            try
            {
                string first = Path.Combine(folder, "name.ext");
                File.WriteAllText(first, "first");
                File.WriteAllText(Path.Combine(folder, "name(1).ext"), "second");
                int? index;
                // Both name.ext and name(1).ext exist before this call, so it is asked for a name
                // that is already taken twice; the index it hands back through the out parameter
                // is printed beside the name it returns.
                string unique = FileUtilities.CreateCompleteFileName(folder, "name.ext", true, null, out index);
                Console.WriteLine("Unique file name:          {0} (index {1})", unique, index);

                // The name holds two forward slashes, so printing it beside each result shows how
                // the two replacing calls differ on the path separator.
                const string name = "reports/2026/summary.txt";
                Console.WriteLine("Invalid characters:        {0} -> {1}", name, FileUtilities.ReplaceInvalidCharacters(name, '_'));
                Console.WriteLine("Keeping the separator:     {0} -> {1}", name, FileUtilities.ReplaceInvalidCharactersExceptPathSeperator(name, '_'));

                Console.WriteLine("Folder, read access:       {0}", DirectoryUtilities.IsValidPath(folder, FileAccess.Read));
                Console.WriteLine("Folder, write access:      {0}", DirectoryUtilities.IsValidPath(folder, FileAccess.Write));
                // Nothing ever creates this subfolder, so the line shows the answer for a path
                // that does not exist.
                Console.WriteLine("Missing path:              {0}", DirectoryUtilities.IsValidPath(Path.Combine(folder, "missing"), FileAccess.Read));
                Console.WriteLine("Read access to {0}: {1}", Path.GetFileName(first), FileUtilities.HasReadAccess(first));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
            // Returns 0 whatever the checks printed; only an exception escaping the try block
            // gives another exit code.
            return 0;
        }
    }
}
