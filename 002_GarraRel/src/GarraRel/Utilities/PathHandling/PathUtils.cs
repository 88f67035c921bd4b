using System.IO;


namespace GarraRel.Utilities.PathHandling
{
    public static class PathUtils
    {
        #region Data
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();
        #endregion

        #region Implementation
        /// <summary>
        /// Determines whether the specified path refers to a folder or to a file.
        /// </summary>
        /// <returns><c>true</c> if the path references a folder; otherwise, <c>false</c>.</returns>
        /// <param name="path">The Unity Path to check.</param>
        public static bool IsDirectory(ExternalPath path)
        {
            return IsDirectory(path.ToString());
        }

        /// <summary>
        /// Determines whether the specified path refers to a folder or to a file.
        /// </summary>
        /// <returns><c>true</c> if the path references a folder; otherwise, <c>false</c>.</returns>
        /// <param name="path">The path to check.</param>
        public static bool IsDirectory(string path)
        {
            // A path counts as a folder when its last part has no extension. "dir/name" and "dir/"
            // give true; "dir/file.txt" gives false. A folder named "v1.2" counts as a file.
            return Path.GetFileName(path) == Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Determines whether the candiate directory is a subdirectory of a specified other directory.
        /// </summary>
        public static bool IsSubDirectoryOf(this string candidate, string other)
        {
            return IsSubDirectoryOf(new DirectoryInfo(candidate), new DirectoryInfo(other));
        }

        /// <summary>
        /// Determines whether the candiate directory is a subdirectory of a specified other directory.
        /// </summary>
        public static bool IsSubDirectoryOf(this DirectoryInfo candidate, DirectoryInfo other)
        {
            // Starts from the candidate's parent, so a directory is never its own subdirectory.
            // Ancestors at any depth match, and names are compared ignoring case in the current
            // culture.
            var isChild = false;

            while (candidate.Parent != null)
            {
                if (string.Equals(candidate.Parent.FullName, other.FullName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    isChild = true;
                    break;
                }
                candidate = candidate.Parent;
            }

            return isChild;
        }

        /// <summary>
        /// Compares two different files for content equality.
        /// </summary>
        public static bool CompareFiles(FileInfo left, FileInfo right)
        {
            // Files of different length differ without being opened.
            if (left.Length != right.Length)
            {
                return false;
            }

            using (var firstFile = left.OpenRead())
            {
                // Errors while opening the second file or reading either file give false. An error
                // opening the first file propagates to the caller.
                try
                {
                    using (var secondFile = right.OpenRead())
                    {
                        for (var i = 0; i < left.Length; i++)
                        {
                            if (firstFile.ReadByte() != secondFile.ReadByte())
                            {
                                return false;
                            }
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if the string contains invalid filename characters.
        /// </summary>
        public static bool ContainsInvalidFileNameCharacters(string path)
        {
            // Directory separators are in the platform's invalid file-name set, so a path
            // containing folders reports true. Pass a single name.
            foreach (var invalidFileNameChar in InvalidFileNameChars) 
            {
                if (path.Contains(invalidFileNameChar.ToString()))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
