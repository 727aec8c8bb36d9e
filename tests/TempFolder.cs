using System;
using System.IO;

namespace SDVController.Tests
{
    /// <summary>
    /// A folder of its own for each test, deleted after it.
    /// </summary>
    public class TempFolder : IDisposable
    {
        public String Root { get; private set; }

        public TempFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "sdvtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        /// <summary>
        /// write a file under the folder, making its folders, and give its full path
        /// </summary>
        public String Write(String relativePath, String contents)
        {
            String path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, contents);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
