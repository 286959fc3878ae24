using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

using LannoNex.Diagnostics;

namespace LannoNex.IO
{
    /// <summary>
    /// Utility class for file function
    /// </summary>
    public class FileUtilities
    {
        /// <summary>
        /// Filled once in the static constructor and read-only afterwards.
        /// </summary>
        static List<char> _invalidCharacters;         

        /// <summary>
        /// The same set minus the directory separator, so a relative sub-path can be cleaned while
        /// its folder structure is kept.
        /// </summary>
        static List<char> _invalidCharactersExcludingPathSeperator;

        static FileUtilities()
        {
            _invalidCharacters = new List<char>();
            _invalidCharacters.AddRange(Path.GetInvalidFileNameChars());

            _invalidCharactersExcludingPathSeperator = new List<char>();
            _invalidCharactersExcludingPathSeperator.AddRange(Path.GetInvalidFileNameChars());
            _invalidCharactersExcludingPathSeperator.Remove(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Determines whether the specified c is valid file name char.
        /// </summary>
        /// <param name="c">The C.</param>
        /// <returns>
        /// 	<c>true</c> if the specified c is valid file name char; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidFileNameChar(char c)
        {
            return !_invalidCharacters.Contains(c);
        }

        /// <summary>
        /// Creates the complete file name.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="createUnique">if set to <c>true</c> [create unique].</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="indexUsed">The index used.</param>
        /// <returns></returns>
        public static string CreateCompleteFileName(string directory, string filename, 
            bool createUnique, int? startIndex, out int? indexUsed)
        {
            const string TRACE_ENTER_STRING = "FileUtilities.CreateCompleteFileName";
            Logger.MethodStart(TRACE_ENTER_STRING, directory, filename, createUnique);

            indexUsed = null;

            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            if (filename == null)
            {
                throw new ArgumentNullException("filename");
            }

            // A trailing backslash is forced so the length limit below measures the folder as it
            // will appear in the full path.
            if (!directory.EndsWith("\\"))
            {
                directory += "\\";
            }

            // A folder longer than 244 characters gives an empty string instead of an exception,
            // so callers must check for empty.
            if (directory.Length > 244)
            {
                // 244 is from Directory.CreateDirectory Max Path Error
                return string.Empty;
            }            
            
            string completeFileName = string.Empty;
            try
            {
                // Path.Combine throws ArgumentException for invalid characters; that case also
                // gives an empty string.
                completeFileName = Path.Combine(directory, filename);
            }
            catch (ArgumentException ex)
            {
                Logger.Write(TRACE_ENTER_STRING + ": " + ex.Message);
                return string.Empty;
            }

            string extension = string.Empty;
            string filenameTrimmed = filename;
            // The last period splits name and extension, so for "a.tar.gz" the extension is ".gz".
            int period = filename.LastIndexOf('.');
            if (period != -1)
            {
                extension = filename.Substring(period);
                filenameTrimmed = filename.Remove(period);
            }

            // Trims the base name so the full path is at most 259 characters; for example a
            // 265-character path loses 6 characters from the name and keeps its extension. A
            // base name shorter than the excess gives an empty string.
            int excessLength = completeFileName.Length - 259;
            if (excessLength > 0)
            {
                if (excessLength > filenameTrimmed.Length)
                    return string.Empty;

                // remove number of characters so that the complete_file_name's length is within MAX_PATH
                filenameTrimmed = filenameTrimmed.Remove(filenameTrimmed.Length - excessLength);

                completeFileName = Path.Combine(directory, filenameTrimmed + extension);
            }

            if (createUnique)
            {
                // A given startIndex always forces a numbered name, even when the plain name is
                // free.
                if (File.Exists(completeFileName) || startIndex != null)
                {
                    // The 3 reserves room for a suffix such as "(1)"; longer suffixes are handled
                    // by the per-step trim in the loop.
                    excessLength = completeFileName.Length + 3 - 259;
                    if (excessLength > 0)
                    {
                        // remove number of characters so that the complete_file_name's length is within MAX_PATH
                        // and there is space for 2 numbers (e.g. (99)).
                        filenameTrimmed = filenameTrimmed.Remove(filenameTrimmed.Length - excessLength);
                    }

                    int index = 1;

                    if (startIndex != null)
                    {
                        index = (int)startIndex;
                    }

                    // Names take the form name(index).ext, for example report(1).pdf, then
                    // report(2).pdf, and so on.
                    string renamedCurrentFile = String.Format("{0}({1}){2}", filenameTrimmed, index, extension);
                    completeFileName = Path.Combine(directory, renamedCurrentFile);
                    while (File.Exists(completeFileName))
                    {
                        int length = renamedCurrentFile.Length;
                        index++;
                        renamedCurrentFile = String.Format("{0}({1}){2}", filenameTrimmed, index, extension);
                        // When the index gains a digit, for example 9 to 10, and the path would pass
                        // 259 characters, one character is cut from the name so the total length stays
                        // the same.
                        if (renamedCurrentFile.Length > length && Path.Combine(directory, renamedCurrentFile).Length > 259)
                        {
                            // the length of the string increases from e.g. 9 to 10, thus remove extra character
                            filenameTrimmed = filenameTrimmed.Remove(filenameTrimmed.Length - 1);
                            renamedCurrentFile = String.Format("{0}({1}){2}", filenameTrimmed, index, extension);
                        }

                        completeFileName = Path.Combine(directory, renamedCurrentFile);
                    }

                    // indexUsed stays null when no number was added, so callers can tell a plain
                    // name from a numbered one.
                    indexUsed = index;
                }
            }

            Logger.MethodEnd(TRACE_ENTER_STRING, completeFileName);
            return completeFileName;
        }

        /// <summary>
        /// Creates the complete file name.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="baseName">Name of the base.</param>
        /// <param name="extension">The extension.</param>
        /// <param name="createUnique">if set to <c>true</c> [create unique].</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="indexUsed">The index used.</param>
        /// <returns></returns>
        public static string CreateCompleteFileName(string directory, string baseName, string extension,
            bool createUnique, int? startIndex, out int? indexUsed)
        {
            const string TRACE_ENTER_STRING = "FileUtilities.CreateCompleteFileName";
            Logger.MethodStart(TRACE_ENTER_STRING, directory, baseName, extension, createUnique);

            indexUsed = null;

            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            if (baseName == null)
            {
                throw new ArgumentNullException("baseName");
            }

            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            if (!directory.EndsWith("\\"))
            {
                directory += "\\";
            }

            // Same 244-character folder limit as the other overload; an empty string means the
            // folder was too long or the name was invalid.
            if (directory.Length > 244)
            {
                // 244 is from Directory.CreateDirectory Max Path Error
                return string.Empty;
            }

            // Prepend the extension with '.' if one is not provided
            if (!extension.StartsWith("."))
            {
                extension = extension.Insert(0, ".");
            }

            string completeFileName = string.Empty;
            try
            {
                completeFileName = Path.Combine(directory, baseName + extension);
            }
            catch (ArgumentException ex)
            {
                Logger.Write(TRACE_ENTER_STRING + ": " + ex.Message);
                return string.Empty;
            }

            string basenameTrimmed = baseName;

            // Only the base name is trimmed, so the given extension is always kept whole. A base
            // name shorter than the excess gives an empty string.
            int excessLength = completeFileName.Length - 259;
            if (excessLength > 0)
            {
                if (excessLength > basenameTrimmed.Length)
                    return string.Empty;

                // remove number of characters so that the complete_file_name's length is within MAX_PATH
                basenameTrimmed = basenameTrimmed.Remove(basenameTrimmed.Length - excessLength);

                completeFileName = Path.Combine(directory, basenameTrimmed + extension);
            }

            if (createUnique)
            {
                // As in the other overload, a startIndex forces numbering even when no file
                // clashes.
                if (File.Exists(completeFileName) || startIndex != null)
                {
                    // Reserves 3 characters for a "(n)" suffix before numbering starts.
                    excessLength = completeFileName.Length + 3 - 259;
                    if (excessLength > 0)
                    {
                        // remove number of characters so that the complete_file_name's length is within MAX_PATH
                        // and there is space for 2 numbers (e.g. (99)).
                        basenameTrimmed = basenameTrimmed.Remove(basenameTrimmed.Length - excessLength);
                    }

                    int index = 1;

                    if (startIndex != null)
                    {
                        index = (int)startIndex;
                    }

                    string renamedCurrentFile = String.Format("{0}({1}){2}", basenameTrimmed, index, extension);
                    completeFileName = Path.Combine(directory, renamedCurrentFile);

                    // Probes upward from the start index until a free name is found; another
                    // process can still create that file before the caller uses it.
                    while (File.Exists(completeFileName))
                    {
                        int length = renamedCurrentFile.Length;
                        index++;
                        renamedCurrentFile = String.Format("{0}({1}){2}", basenameTrimmed, index, extension);
                        // A digit rollover such as 99 to 100 costs one more character from the
                        // base name when the path would pass 259 characters.
                        if (renamedCurrentFile.Length > length && Path.Combine(directory, renamedCurrentFile).Length > 259)
                        {
                            // the length of the string increases from e.g. 9 to 10, thus remove extra character
                            basenameTrimmed = basenameTrimmed.Remove(basenameTrimmed.Length - 1);
                            renamedCurrentFile = String.Format("{0}({1}){2}", basenameTrimmed, index, extension);
                        }

                        completeFileName = Path.Combine(directory, renamedCurrentFile);
                    }

                    indexUsed = index;
                }
            }

            Logger.MethodEnd(TRACE_ENTER_STRING, completeFileName);
            return completeFileName;
        }

        /// <summary>
        /// Checks if files exists.
        /// </summary>
        /// <param name="file">The file.</param>
        public static bool FileExists(string file)
        {
            const string TRACE_ENTER_STRING = "FileUtilities.FileExists";
            Logger.MethodStart(TRACE_ENTER_STRING, file);

            // Any exception from File.Exists is logged and reported as false, so a refused or
            // malformed path looks the same as a missing file.
            bool fileExists = false;
            try
            {
                fileExists = File.Exists(file);
            }
            catch (Exception ex)
            {
                fileExists = false;
                Logger.Write(String.Format("{0}: Exception - {1}", TRACE_ENTER_STRING, ex.Message), System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
            }

            return fileExists;
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="file">The file.</param>
        public static void DeleteFile(string file)
        {
            const string TRACE_ENTER_STRING = "FileUtilities.DeleteFile";
            Logger.MethodStart(TRACE_ENTER_STRING, file);

            try
            {
                // Failures are logged and swallowed, so callers cannot tell whether the file was
                // removed.
                File.Delete(file);
            }
            catch (Exception ex)
            {
                Logger.Write(String.Format("{0}: Exception - {1}", TRACE_ENTER_STRING, ex.Message), System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
            }
        }

        /// <summary>
        /// Replaces the invalid characters.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="c">The char to replace the invalid characters.</param>
        /// <returns>the file name with each invalid character replaced by <paramref name="c"/>;
        /// if fileName string null, throw ArgumentNullException</returns>
        public static string ReplaceInvalidCharacters(string fileName, char c)
        {
            const string TRACE_ENTER_STRING = "FileUtilities.ReplaceInvalidCharacters";
            Logger.MethodStart(TRACE_ENTER_STRING, fileName);

            if (fileName == null)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                throw new ArgumentNullException("fileName");
            }

            // Replaces every invalid file-name character, the directory separator included, so the
            // result is a single name segment.
            foreach (char invalidChar in _invalidCharacters)
            {
                fileName = fileName.Replace(invalidChar, c);
            }

            Logger.MethodEnd(TRACE_ENTER_STRING);
            return fileName;
        }

        /// <summary>
        /// Replaces the invalid characters except path seperator.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="c">The char to replace the invalid characters.</param>
        /// <returns>the file name with each invalid character except the path separator replaced by <paramref name="c"/></returns>
        public static string ReplaceInvalidCharactersExceptPathSeperator(string fileName, char c)
        {
            const string TRACE_ENTER_STRING = "FileUtilities.ReplaceInvalidCharactersExceptPathSeperator";
            Logger.MethodStart(TRACE_ENTER_STRING, fileName);

            if (fileName == null)
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
                throw new ArgumentNullException("fileName");
            }

            // Keeps the directory separator so a relative path such as a\b stays split into
            // folders while other bad characters are replaced.
            foreach (char invalidChar in _invalidCharactersExcludingPathSeperator)
            {
                fileName = fileName.Replace(invalidChar, c);
            }

            Logger.MethodEnd(TRACE_ENTER_STRING);
            return fileName;
        }

        /// <summary>
        /// Returns true only when the file can be opened for reading; a missing file or a refused
        /// open both give false and are logged.
        /// </summary>
        public static bool HasReadAccess(string file)
        {
            const string TRACE_ENTER_STRING = "FileUtilities.HasReadAccess";
            Logger.MethodStart(TRACE_ENTER_STRING, file);

            bool hasReadAccess = false;
            try
            {
                // FileShare.ReadWrite lets the check succeed on a file that another process holds
                // open for writing.
                using(FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    hasReadAccess = true;
                    stream.Close();
                }	
            }
            catch (Exception ex)
            {
                hasReadAccess = false;
                Logger.Write(String.Format("{0}: Exception - {1}", TRACE_ENTER_STRING, ex.Message), System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd(TRACE_ENTER_STRING);
            }

            return hasReadAccess;
        }
    }
}
