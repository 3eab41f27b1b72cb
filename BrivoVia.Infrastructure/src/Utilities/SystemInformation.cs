using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BrivoVia.Infrastructure.Utilities
{
    /// <summary>
    /// Facts about this machine and this program, for logs, licence key names and stored device
    /// logins.
    /// </summary>
    public static class SystemInformation
    {
        private const string MachineIdFile = "/etc/machine-id";
        private const string GeneratedIdFile = "machine.id";

        /// <summary>
        /// The folder that holds DVM.Config, the stored device logins: the folder of the user's
        /// configuration file.
        /// </summary>
        public static string DVMDirectoryPath =>
            Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);

        /// <summary>
        /// A lasting id of this machine, which names its licence key file: the system's machine id
        /// where there is one, otherwise an id made once and kept in the program's folder.
        /// </summary>
        public static string GetUUID()
        {
            if (File.Exists(MachineIdFile))
            {
                var machineId = File.ReadAllText(MachineIdFile).Trim();
                if (Guid.TryParse(machineId, out var guid))
                {
                    return guid.ToString().ToUpperInvariant();
                }
            }

            var idFile = Path.Combine(AppContext.BaseDirectory, GeneratedIdFile);
            if (File.Exists(idFile) && Guid.TryParse(File.ReadAllText(idFile).Trim(), out var storedId))
            {
                return storedId.ToString().ToUpperInvariant();
            }

            var newId = Guid.NewGuid().ToString().ToUpperInvariant();
            File.WriteAllText(idFile, newId);
            return newId;
        }

        public static string WindowsVersion()
        {
            return RuntimeInformation.OSDescription;
        }

        public static string BrivoViaVersion()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version?.ToString();
        }
    }
}
