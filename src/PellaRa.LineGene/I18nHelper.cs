using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PellaRa.LineGene
{
    /// <summary>
    /// The texts of the program, read from the English key=value message table that ships inside
    /// the library (Messages.txt). A key without an entry reads as the key itself.
    /// </summary>
    public static class I18nHelper
    {
        public const string EN = "EN";

        public const string ZH = "ZH";

        private static readonly Dictionary<string, string> messages = LoadMessages();

        private static Dictionary<string, string> LoadMessages()
        {
            var table = new Dictionary<string, string>();
            using (var stream = typeof(I18nHelper).Assembly.GetManifestResourceStream("PellaRa.LineGene.Messages.txt"))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int index = line.IndexOf('=');
                    if (index > 0 && !line.StartsWith("#"))
                    {
                        table[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim().Replace("\\n", "\n");
                    }
                }
            }
            return table;
        }

        public static string GetMessage(string key, params object[] args)
        {
            string message;
            if (!messages.TryGetValue(key, out message))
            {
                message = key;
            }
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }

        /// <summary>
        /// The text of an enum value, under the key "EnumType.Member".
        /// </summary>
        public static string GetEnumText(Enum value)
        {
            string message;
            return messages.TryGetValue(value.GetType().Name + "." + value, out message) ? message : value.ToString();
        }

        /// <summary>
        /// The language of the message table.
        /// </summary>
        public static string GetCurrentLangName()
        {
            return EN;
        }

        public static bool IsEnglish()
        {
            return GetCurrentLangName() == EN;
        }

        public static bool IsChinese()
        {
            return GetCurrentLangName() == ZH;
        }
    }
}
