// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System.IO;
using System.Text.RegularExpressions;

namespace CommonLang.IO
{
    /// <summary>
    /// Reads resource files from disk.
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// The file's bytes, or null when it does not exist.
        /// </summary>
        public static byte[] LoadData(string path)
        {
            path = FormatPath(path);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// The file's text, or null when it does not exist.
        /// </summary>
        public static string LoadAllText(string path)
        {
            path = FormatPath(path);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Uses '/' as separator and folds repeated separators into one.
        /// </summary>
        public static string FormatPath(string path)
        {
            return Regex.Replace(path.Replace('\\', '/'), "/{2,}", "/");
        }
    }
}
