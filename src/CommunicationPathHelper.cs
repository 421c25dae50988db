using System.IO;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// The folders under the work root that this program shares with the launcher program.
    /// </summary>
    public static class CommunicationPathHelper
    {
        internal static string RootDir { get; set; }

        public static string GetCommunicationPath()
        {
            return Directory.CreateDirectory(Path.Combine(RootDir, "communication")).FullName;
        }

        /// <summary>
        /// The folder of the recently opened experiments list.
        /// </summary>
        public static string GetTemplatePath()
        {
            return Directory.CreateDirectory(Path.Combine(GetCommunicationPath(), "template")).FullName;
        }
    }
}
