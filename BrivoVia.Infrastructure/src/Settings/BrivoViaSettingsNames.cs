using System.Collections.Generic;

namespace BrivoVia.Infrastructure.Settings
{
    /// <summary>
    /// List of brivovia.settings parameters to be used across the code base.
    /// </summary>
    public static class BrivoViaSettingsNames
    {
        /// <summary>
        /// Names of settings that are stored per user for projects.
        /// </summary>
        public static class ProjectSettings
        {
            /// <summary>
            /// Parameter name associated with most recently opened projects.
            /// </summary>
            public const string MostRecentProjects = "mrp";

            /// <summary>
            /// Parameter name to control the Display of Startpage at start of application.
            /// </summary>
            public const string ShowStartPageAtStartup = "ShowPageAtStartup";

            /// <summary>
            /// Parameter name to control the Display of Startpage after opening/ creating a project.
            /// </summary>
            public const string ClosePageOnOpenProject = "ClosePageOnOpenProject";

            /// <summary>
            /// Parameter name associated with Directory Path of last used for creating/ opening project.
            /// </summary>
            public const string BrivoViaProjectsLocation = "BrivoViaProjectsLocation";
        }

        /// <summary>
        /// Names of settings that are shared by all features.
        /// </summary>
        public static class CommonSettings
        {
            /// <summary>
            /// Parameter name associated with path of java runtime/ JVM executablew.
            /// </summary>
            public const string JreBinPath = "JreBinPath";
        }

        /// <summary>
        /// Names of settings that are used by the licensing features.
        /// </summary>
        public static class DrmSetttings
        {
            /// <summary>
            /// Parameter name associated with path of DRM WMIC Server.
            /// </summary>
            public const string FatpServerIp = "FatpServerIp";

            /// <summary>
            /// Parameter name associated with state of DRM feature.
            /// </summary>
            public const string EnableDrm = "EnableDrm";

            /// <summary>
            /// Parameter name associated with PLCnext appID.
            /// </summary>
            public const string PlcNextAppID = "PlcNextAppID";
        }

        /// <summary>
        /// Names of communication settings; the handshake value maps to MelrevioHeaderConstants.
        /// </summary>
        public static class CommSettings
        {
            /// <summary>
            /// Parameter name to control the Handshake Mode.
            /// </summary>
            public const string EnableHandshakeMode = "HandshakeMode";
        }

        /// <summary>
        /// Names of the stored compiler paths for each runtime kind.
        /// </summary>
        public static class BuildSettings
        {
            /// <summary>
            /// Parameter name associated with FBRT Compiler path.
            /// </summary>
            public const string FbrtPath = "FbrtPath";

            /// <summary>
            /// Parameter name associated with MELREVIO Compiler path.
            /// </summary>
            public const string MelrevioPath = "MelrevioPath";
        }
    }
}
