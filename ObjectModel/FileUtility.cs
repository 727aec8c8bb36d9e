using System;
using System.IO;

namespace Microsoft.StaticDriverVerifier.StaticDV.ObjectModel
{
    /// <summary>
    /// File operations on paths relative to a working folder.
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// copy a file, replacing the destination
        /// </summary>
        public static void CopyFile(String source, String destination, String workingFolder)
        {
            File.Copy(Path.Combine(workingFolder, source), Path.Combine(workingFolder, destination), true);
        }

        /// <summary>
        /// delete a file where there is one
        /// </summary>
        public static void Del(String path, String workingFolder)
        {
            String fullPath = Path.Combine(workingFolder, path);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
    }
}
