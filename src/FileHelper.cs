using System.IO;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    public static class FileHelper
    {
        /// <summary>
        /// Deletes a file or a folder with its contents; a missing path is no error.
        /// </summary>
        public static void Delete(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
            else if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// The text with every character that a file name cannot hold left out; null gives "".
        /// </summary>
        public static string AsFileName(string text)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((text ?? "").Where(c => !invalid.Contains(c)).ToArray()).Trim();
        }
    }
}
