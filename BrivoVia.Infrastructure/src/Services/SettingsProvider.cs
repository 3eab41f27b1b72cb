using System;
using System.ComponentModel.Composition;
using System.IO;
using BrivoVia.Infrastructure.Interfaces;

namespace BrivoVia.Infrastructure.Services
{
    /// <summary>
    /// Reads settings from brivovia.settings in the program's folder: one "key=value" per line,
    /// lines starting with '#' are comments. The file is read on every call, so an edit takes
    /// effect at once; a missing file, key or unreadable value gives the caller's default.
    /// </summary>
    [Export(typeof(ISettingsProvider))]
    public class SettingsProvider : ISettingsProvider
    {
        public const string SettingsFileName = "brivovia.settings";

        public static string SettingsFilePath => Path.Combine(AppContext.BaseDirectory, SettingsFileName);

        public string ReadString(string key, string defaultValue)
        {
            if (!File.Exists(SettingsFilePath))
            {
                return defaultValue;
            }
            foreach (var line in File.ReadAllLines(SettingsFilePath))
            {
                var text = line.Trim();
                var separator = text.IndexOf('=');
                // The first '=' splits, so a value may itself hold '='; a key set twice keeps the first.
                if (text.StartsWith("#") || separator < 0 || text.Substring(0, separator).Trim() != key)
                {
                    continue;
                }
                return text.Substring(separator + 1).Trim();
            }
            return defaultValue;
        }

        /// <summary>
        /// An empty or unparsable value ("yes", "") gives the default; "true"/"false" in any case
        /// are read.
        /// </summary>
        public bool ReadBool(string key, bool defaultValue)
        {
            return bool.TryParse(ReadString(key, null), out var value) ? value : defaultValue;
        }
    }
}
