/*
 * Keeps a most-recently-used list of at most five upper-machine IP strings, stored one per line in
 * connectable_upper.cfg under the config directory. The list is loaded once when the class is
 * first used; Update moves an address to the front, trims the list and rewrites the file.
 */
using System.Text;
using System.Collections.Generic;
using PellaRa.LineGene.Models;
using System.IO;

namespace PellaRa.LineGene.Services
{
    public static class ConnectableUpperHelper
    {
        public static List<string> ConnectableUpperIPs = Load();

        public static string GetSaveFilePath()
        {
            return Path.Combine(AppHelper.Config.GetConfigDir(), "connectable_upper.cfg");
        }

        public static List<string> Load()
        {
            List<string> ips = new List<string>();
            string path = GetSaveFilePath();
            if (!File.Exists(path))
            {
                return ips;
            }
            var lines = File.ReadAllLines(path);

            foreach (var line in lines)
            {
                // Blank lines in the file become empty entries.
                ips.Add(line.Trim());
            }
            return ips;
        }

        private static void Save()
        {
            string path = GetSaveFilePath();
            StringBuilder sb = new StringBuilder();
            foreach (var ip in ConnectableUpperIPs)
            {
                sb.AppendLine(ip);
            }
            File.WriteAllText(path, sb.ToString());
        }

        public static void Update(string ip)
        {
            // For [a, b, c], Update(c) gives [c, a, b], so an address appears once when added
            // through Update.
            ConnectableUpperIPs.Remove(ip);
            ConnectableUpperIPs.Insert(0, ip);
            // Entries beyond the first five are dropped.
            while (ConnectableUpperIPs.Count > 5)
            {
                ConnectableUpperIPs.RemoveAt(5);
            }
            Save();
        }
    }
}
