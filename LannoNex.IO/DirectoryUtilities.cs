using System;
using System.IO;
using System.Collections.Generic;

using LannoNex.Diagnostics;

namespace LannoNex.IO
{
    /// <summary>
    /// The result of valid path.
    /// </summary>
    public enum ValidPathResult
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 1,
        /// <summary>
        /// Path does not exist
        /// </summary>
        PathDoesNotExist = 2,
        /// <summary>
        /// Unauthorized access
        /// </summary>
        UnauthorizedAccess = 3,
        /// <summary>
        /// Path is invalid
        /// </summary>
        InvalidPathFormat = 4
    }

    /// <summary>
    /// Provides methods to check and create directories.
    /// </summary>
    public class DirectoryUtilities
    {
        /// <summary>
        /// Shared by every method here; filled once in the static constructor and never changed
        /// afterwards, so lookups need no locking.
        /// </summary>
        static List<char> invalidCharacters;

        static DirectoryUtilities()
        {
            // Starts from the platform's invalid path characters, adds the wildcards ? and *, then
            // removes a few control characters so paths that contain them still pass the check.
            invalidCharacters = new List<char>();
            invalidCharacters.AddRange(Path.GetInvalidPathChars());
            invalidCharacters.Add('?');
            invalidCharacters.Add('*');
            invalidCharacters.Remove('\b');
            invalidCharacters.Remove('\x16');
            invalidCharacters.Remove('\x03');
            invalidCharacters.Remove('\x18');
            invalidCharacters.Remove('\x1A');
        }

        /// <summary>
        /// Determines whether the specified c is valid path file char.
        /// </summary>
        /// <param name="c">The C.</param>
        /// <returns>
        /// 	<c>true</c> if the specified c is valid path file char; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidPathFileChar(char c)
        {
            // Linear search over a small list; a character is valid when it is not in the set
            // built by the static constructor.
            return !invalidCharacters.Contains(c);
        }

        /// <summary>
        /// Checks whether a path contains invalid characters.
        /// </summary>
        /// <remarks>
        /// Invalid characters are the platform's invalid path characters plus ? and *,
        /// except for a few control characters (backspace, 0x03, 0x16, 0x18, 0x1A).
        /// </remarks>
        /// <param name="path">The path.</param>
        public static bool ContainsInvalidCharacters(string path)
        {
            const string TRACE_ENTER_STRING = "DirectoryUtilities.ContainsInvalidCharacters";
            Logger.MethodStart(TRACE_ENTER_STRING, path);

            // Null is an error, but an empty string returns false because the loop has nothing to
            // check.
            if (path == null)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                throw new ArgumentNullException("path");
            }

            foreach (char c in path)
            {
                if (!IsValidPathFileChar(c))
                {
                    Logger.MethodEnd(TRACE_ENTER_STRING);
                    return true;
                }
            }

            Logger.MethodEnd(TRACE_ENTER_STRING);
            return false;
        }

        /// <summary>
        /// Determines whether the specified path is a valid path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="access">The read/write access to check.</param>
        /// <returns></returns>
        public static ValidPathResult IsValidPath(string path, FileAccess access)
        {
            const string TRACE_ENTER_STRING = "DirectoryUtilities.IsValidPath";
            Logger.MethodStart(TRACE_ENTER_STRING, path, access);

            // Format checks come first so the file system is never touched for a path that could
            // not be parsed.
            if (path == null || string.Empty == path || ContainsInvalidCharacters(path))
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return ValidPathResult.InvalidPathFormat;
            }

            try
            {
                //check for a directory path
                string rootPath = Path.GetPathRoot(path);
                // A relative path has an empty root, so only rooted paths get the separate
                // root-existence check.
                if (null != rootPath && rootPath.Length > 0)
                {
                    DirectoryInfo rootInfo = new DirectoryInfo(rootPath);
                    // A missing drive or share root is reported as PathDoesNotExist, the same as a
                    // missing folder.
                    if (!rootInfo.Exists)
                    {
                        Logger.MethodEnd(TRACE_ENTER_STRING);
                        return ValidPathResult.PathDoesNotExist;
                    }
                }

                DirectoryInfo info = new DirectoryInfo(path);
                if (!info.Exists)
                {
                    Logger.MethodEnd(TRACE_ENTER_STRING);
                    return ValidPathResult.PathDoesNotExist;
                }
            }
            catch (ArgumentException)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return ValidPathResult.InvalidPathFormat;
            }
            catch (NotSupportedException)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return ValidPathResult.InvalidPathFormat;
            }
            catch (PathTooLongException)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return ValidPathResult.InvalidPathFormat;
            }
            catch(UnauthorizedAccessException)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return ValidPathResult.UnauthorizedAccess;
            }
            catch (Exception)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return ValidPathResult.InvalidPathFormat;
            }

            // Flag test, so FileAccess.ReadWrite runs both the read and the write checks.
            if ((access & FileAccess.Read) == FileAccess.Read)
            {
                if (!ReadAccess(path))
                {
                    Logger.MethodEnd(TRACE_ENTER_STRING);
                    return ValidPathResult.UnauthorizedAccess;
                }
            }

            if ((access & FileAccess.Write) == FileAccess.Write)
            {
                // WriteAccess creates and deletes a file here, so asking for write access has a
                // side effect on the folder.
                try
                {
                    if (!WriteAccess(path))
                    {
                        Logger.MethodEnd(TRACE_ENTER_STRING);
                        return ValidPathResult.UnauthorizedAccess;
                    }
                }
                catch (PathTooLongException)
                {
                    Logger.MethodEnd(TRACE_ENTER_STRING);
                    return ValidPathResult.InvalidPathFormat;
                }
            }

            Logger.MethodEnd(TRACE_ENTER_STRING);
            return ValidPathResult.Success;
        }

        /// <summary>
        /// Creates the directory.
        /// </summary>
        /// <param name="path"></param>
        /// <exception cref="ArgumentNullException">Thrown when <param name="path"/> is null</exception>
        /// <exception cref="ArgumentException">Thrown when <param name="path"/> is invalid</exception>
        /// <remarks>If the directory already exists, this method does nothing.
        /// </remarks>
        public static DirectoryInfo CreateDirectory(string path)
        {
            const string TRACE_ENTER_STRING = "DirectoryUtilities.CreateDirectory";
            Logger.MethodStart(TRACE_ENTER_STRING, path);

            if (path == null)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                throw new ArgumentNullException();
            }

            // Unlike IsValidPath, this throws on bad input; Directory.CreateDirectory returns the
            // existing folder when it is already there.
            if (string.Empty == path || ContainsInvalidCharacters(path))
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                throw new ArgumentException("path is empty or contains illegal characters");
            }

            // Create the directory or retrieve an existing one
            DirectoryInfo info = Directory.CreateDirectory(path);

            Logger.MethodEnd(TRACE_ENTER_STRING);
            return info;
        }


        /// <summary>
        /// Checks that there is read access to the directory.
        /// </summary>
        /// <param name="path"></param>
        /// <returns><c>true</c> if there is read access, otherwise <c>false</c>.</returns>
        private static bool ReadAccess(string path)
        {
            const string TRACE_ENTER_STRING = "DirectoryUtilities.ReadAccess";
            Logger.MethodStart(TRACE_ENTER_STRING, path);

            try
            {
                // Any exception, including a listing that is refused, makes the method return
                // false through the bare catch, except an IOException from opening a file (such
                // as one held open without sharing), which skips to the next file.
                string[] files = Directory.GetFiles(path);
                // An empty folder counts as readable once it can be listed.
                if (0 == files.Length)
                {
                    Logger.MethodEnd(TRACE_ENTER_STRING);
                    return true;
                }

                foreach (string f in files)
                {
                    FileAttributes attributes = File.GetAttributes(f);

                    // Skip offline files because reading them will
                    // initiate a download of the file from media
                    if((attributes & FileAttributes.Directory) == 0 &&
                        (attributes & FileAttributes.ReadOnly) == 0 &&
                        (attributes & FileAttributes.Offline) == 0)
                    {
                        // FileShare.ReadWrite lets the probe open a file that another process has
                        // open for writing.
                        try
                        {
                            using(FileStream fs = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                fs.Close();

                                // should be able to open one writeable file
                                // to get read access to the directory
                                break;
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                }

                Logger.MethodEnd(TRACE_ENTER_STRING);
                return true;
            }
            catch
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return false;
            }
        }

        /// <summary>
        /// Checks that there is write access to the directory.
        /// </summary>
        /// <param name="path"></param>
        /// <returns><c>true</c> if there is write access, otherwise <c>false</c>.</returns>
        private static bool WriteAccess(string path)
        {
            const string TRACE_ENTER_STRING = "DirectoryUtilities.WriteAccess";
            Logger.MethodStart(TRACE_ENTER_STRING, path);

            // The folder limit of 248 characters minus one, so a path of 247 characters is the
            // longest accepted.
            const int MAX_PATH = 248 - 1;

            if (path.Length > MAX_PATH)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                // This throws instead of returning false because it sits outside the try block;
                // IsValidPath reports it as InvalidPathFormat.
                throw new PathTooLongException(string.Format("The path '{0}' is too long.  It must be less than 248 characers.", path));
            }

            // A random name makes a clash with an existing file unlikely, so the probe does not
            // overwrite user data.
            string tempFilename = Path.GetRandomFileName();

            try
            {
                string file = Path.Combine(path, tempFilename);

                // Keeps the probe path at 259 characters or fewer by cutting characters just
                // before the extension, which keeps the extension.
                if (file.Length > 259)
                {
                    string extension = file.Substring(file.LastIndexOf('.'));
                    string filenameTrimmed = file.Remove(259 - extension.Length);
                    file = filenameTrimmed + extension;
                }
                using(FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                }
                // The probe file is removed again so the check leaves no file behind.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                Logger.MethodEnd(TRACE_ENTER_STRING);
                return true;
            }
            catch
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                return false;
            }
        }
    }
}
