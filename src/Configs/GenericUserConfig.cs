/*
 * Keeps per-user settings as key=value lines in a UTF-8 text file, read once when the object is
 * built and then held in a dictionary. Set accepts only the keys in allowed_keys and rewrites the
 * whole file when a value changes. Get returns any key found in the file, or null when the key is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PellaRa.LineGene.Services.Configs
{
    public class GenericUserConfig : IUserConfig
    {
        private static string[] allowed_keys = new string[] { "experiment_archived_directory", "scan_method", "logout_time" };

        private Dictionary<string, string> _properties;
        private string _propertyPath;

        internal GenericUserConfig(string configPath)
        {
            this._properties = new Dictionary<string, string>();
            this._propertyPath = configPath;
            LoadProperties(_propertyPath);
        }

        /// <summary>
        /// A missing file leaves the dictionary empty. Each line splits at its first '=', so "a =
        /// b=c" gives key "a" and value "b=c". Lines without '=' or starting with it are skipped,
        /// and a repeated key keeps its last value.
        /// </summary>
        private void LoadProperties(string path)
        {
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                foreach (string line in lines)
                {
                    int index = line.IndexOf('=');
                    if (index > 0)
                    {
                        string key = line.Substring(0, index).Trim();
                        string value = line.Substring(index + 1).Trim();
                        _properties[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Writes every key held, including ones read from the file that Set would reject.
        /// </summary>
        private void SaveProperties(string path)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var key in _properties.Keys)
            {
                sb.AppendFormat("{0}={1}", key, _properties[key]).AppendLine();
            }
            File.Delete(path);
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }

        public string Get(string key)
        {
            if (_properties.ContainsKey(key))
            {
                return _properties[key];
            }
            else
            {
                return null;
            }
        }

        public void Set(string key, string value)
        {
            if (allowed_keys.Contains(key))
            {
                // An unchanged value causes no write. A null value is stored and saved as "key=",
                // which reads back as an empty string.
                if (Get(key) != value)
                {
                    _properties[key] = value;
                    SaveProperties(_propertyPath);
                }
            }
            else
            {
                throw new Exception("invalid key:" + key);
            }
        }

        public string ExperimentArchivedDirectory
        {
            get
            {
                return this.Get("experiment_archived_directory");
            }
        }

        public string ScanMethod
        {
            get
            {
                return this.Get("scan_method");
            }
        }

        public string GetValue(string key)
        {
            return this.Get(key);
        }
    }
}
