// Stand-in for the toolset's file-system utilities library, which can't be had here. It holds the
// one member Interrogator calls.
using System.IO;

namespace Common.FileSystemUtilities
{
    public static class FileSystem
    {
        /// <summary>
        /// The full path of relativePath taken from the folder that holds basePath.
        /// </summary>
        public static string ResolvePath(string basePath, string relativePath)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(basePath), relativePath));
        }
    }
}
