/*
 * Writes a two-line start script for an app, chosen by its target: BrivoVia apps get a MELREVIO
 * command built from three consecutive ports and the platform, and UserInterface apps get a fixed
 * FBRT java command. Both builders hand the lines to the file system in one CreateFile call. When
 * that call throws FileCreateException, they log it and rethrow it wrapped with the app name. The
 * two paths wrap with different exception types, so a caller must catch both FileCreateException
 * and BuildBootDirectoryContentException.
 */
using BrivoVia.Build.Exceptions;
using BrivoVia.Build.Messages.Build.BootDirectory.OutputWindow;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Utilities;
using System;
using System.ComponentModel.Composition;

namespace BrivoVia.Build.Services
{
    /// <summary>
    /// Writes the two-line start script for an app. Its content depends on the runtime (MELREVIO or
    /// FBRT) and, for MELREVIO, on the platform.
    /// </summary>
    [Export(typeof(IStartFileCreator))]
    public class StartFileCreator : IStartFileCreator
    {
        #region Fields

        private readonly IBrivoViaLogger _logger;
        private readonly IFileSystem _fileSystem;

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves the logger and file system from the container and logs once both are set.
        /// </summary>
        [ImportingConstructor]
        public StartFileCreator(IDependency dependency)
        {
            dependency.Resolve<IMessageService>();
            _logger = dependency.Resolve<IBrivoViaLogger>();
            _fileSystem = dependency.Resolve<IFileSystem>();

            _logger.LogDebug("Service dependencies successfully resolved.");
        }

        #endregion

        #region Interface Implemenations

        #region IStartFileCreator

        /// <summary>
        /// Any app target other than BrivoVia or UserInterface throws ArgumentOutOfRangeException.
        /// </summary>
        public bool CreateStartFile(App app, string fileName, BrivoViaDevicePlatform platform)
        {
            // The platform argument only matters for BrivoVia apps; the FBRT path ignores it.
            switch (app.GetAppTarget())
            {
                case AppTarget.BrivoVia:
                    return CreateMelrevioStartFile(app, fileName, platform);
                case AppTarget.UserInterface:
                    return CreateFbrtStartFile(app, fileName);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #endregion

        #region Helper Functions

        private bool CreateFbrtStartFile(App app, string fileName)
        {

            _logger.LogDebug("Creating FBRT StartFile...");

            // Uses cmd START/EXIT and ';' classpath separators; the management port is inserted as
            // given, without parsing, so port 6000 yields "... RMT_FRAME -s 6000 -p
            // convert;crypt;...".
            string appNameAndParams = "START java -noverify -classpath ./lib;./fbrt.jar; fb.rt.hmi.RMT_FRAME -n RMT_FRAME -s " + app.ManagementPort +
                        " -p convert;crypt;events;hmi;ita;mach;math;mva;net;plc;process;student;template;test;";

            string exit = "EXIT";

            try
            {
                _fileSystem.CreateFile(fileName, new[] { appNameAndParams, exit });
                _logger.LogDebug("Completed writing FBRT StartFile.");

                return true;
            }
            catch (FileCreateException fce)
            {
                _logger.LogError("Error creating FBRT StartFile.", fce);
                // The new exception keeps the same type and carries the original as its inner
                // exception.
                throw new FileCreateException(
                    string.Format(Errors.cannot_create_start_file, app.Name), fce);
            }
        }

        private bool CreateMelrevioStartFile(App app, string fileName, BrivoViaDevicePlatform platform)
        {
            _logger.LogDebug("Creating MELREVIO StartFile...");

            // MELREVIO takes three consecutive ports starting at the management port, then the app
            // file. For example, port 5000 gives "5000 5001 5002 App.fzb". A port that is not a
            // number makes int.Parse throw here, before any file is written.
            string appNameAndParams = string.Format("{0} {1} {2} ", app.ManagementPort, (int.Parse(app.ManagementPort) + 1).ToString(), (int.Parse(app.ManagementPort) + 2).ToString()) + app.Name + ".fzb";

            // Both are overwritten by every case that does not throw.
            string command1 = "";
            string command2 = "";

            // Windows launches the executable with START and ends with EXIT; the Linux platforms
            // run it under sudo in the background with a trailing & and end with exit 0. For
            // example, raspbian, port 5000 and app Pump give "sudo ./brivovia  5000 5001 5002
            // Pump.fzb &".
            switch (platform)
            {
                case BrivoViaDevicePlatform.win64:
                case BrivoViaDevicePlatform.win32:
                    command1 = "START brivovia.exe " + appNameAndParams;
                    command2 = "EXIT";
                    break;
                case BrivoViaDevicePlatform.raspbian:
                case BrivoViaDevicePlatform.pixtend_v2:
                case BrivoViaDevicePlatform.plcnext:
                    command1 = "sudo ./brivovia  " + appNameAndParams + " &";
                    command2 = "exit 0";
                    break;
                default:
                    // An unknown platform throws before the file system is touched.
                    throw new ArgumentOutOfRangeException(nameof(platform), platform, null);
            }

            try
            {
                _fileSystem.CreateFile(fileName, new[] { command1, command2 });
                _logger.LogDebug("Completed writing MELREVIO StartFile.");
                return true;
            }
            catch (FileCreateException fce)
            {
                _logger.LogError("Error creating MELREVIO StartFile.", fce);
                // Unlike the FBRT path, the failure is rethrown as
                // BuildBootDirectoryContentException, with the original as its inner exception.
                throw new BuildBootDirectoryContentException(
                    string.Format(Errors.cannot_create_start_file, app.Name), fce);
            }
        }

        #endregion
    }
}
