using System.IO;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Tests.Support;
using Xunit;

namespace BrivoVia.Tests.Services
{
    [Collection("Settings")]
    public class SettingsProviderTests
    {
        /// <summary>
        /// Build and deploy read their paths and switches from the file as it is at the call;
        /// what is not set there, or is commented out, gives the caller's default.
        /// </summary>
        [Fact]
        public void SettingsComeFromTheFileElseTheCallersDefault()
        {
            var settings = new SettingsProvider();
            Settings.Set("MelrevioPath", "/opt/melrevio = 2");
            Settings.Set("EnableDrm", "True");
            Settings.Set("PlcNextAppID", "yes");
            Settings.Remove("FbrtPath");
            File.AppendAllLines(SettingsProvider.SettingsFilePath, new[] { "# FbrtPath=/opt/fbrt" });

            Assert.Equal("/opt/melrevio = 2", settings.ReadString("MelrevioPath", ""));
            Assert.True(settings.ReadBool("EnableDrm", false));
            Assert.Equal("none", settings.ReadString("FbrtPath", "none"));
            Assert.True(settings.ReadBool("PlcNextAppID", true));

            Settings.Remove("EnableDrm");
            Assert.False(settings.ReadBool("EnableDrm", false));

            File.Delete(SettingsProvider.SettingsFilePath);
            Assert.Equal("none", settings.ReadString("MelrevioPath", "none"));
        }
    }
}
