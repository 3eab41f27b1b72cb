using System.IO;
using System.Linq;
using BrivoVia.Infrastructure.Services;

namespace BrivoVia.Tests.Support
{
    /// <summary>
    /// Sets and removes keys of brivovia.settings in the tests' program folder, which the
    /// settings provider reads on each call. Tests that use it belong to [Collection("Settings")].
    /// </summary>
    public static class Settings
    {
        public static void Set(string key, string value)
        {
            File.WriteAllLines(SettingsProvider.SettingsFilePath, Others(key).Append(key + "=" + value));
        }

        public static void Remove(string key)
        {
            File.WriteAllLines(SettingsProvider.SettingsFilePath, Others(key));
        }

        private static string[] Others(string key)
        {
            return File.Exists(SettingsProvider.SettingsFilePath)
                ? File.ReadAllLines(SettingsProvider.SettingsFilePath).Where(line => line.Split('=')[0].Trim() != key).ToArray()
                : new string[0];
        }
    }
}
