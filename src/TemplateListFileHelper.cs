using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// The template list file of a template folder (template_list.txt): one template a line,
    /// "name,category,path[,wellCount]".
    /// </summary>
    public static class TemplateListFileHelper
    {
        public const string FileName = "template_list.txt";

        /// <summary>
        /// The non-empty lines of the list file, or an empty list when the folder has none.
        /// </summary>
        public static List<string> GetFileContent(string templateDir)
        {
            var path = Path.Combine(templateDir, FileName);
            if (!File.Exists(path))
            {
                return new List<string>();
            }
            return File.ReadAllLines(path, Encoding.UTF8).Where(line => line.Trim().Length > 0).ToList();
        }
    }
}
