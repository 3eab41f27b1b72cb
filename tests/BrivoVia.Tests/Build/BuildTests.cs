/*
 * Drives the build module's Build and Delete commands against a fresh temporary project and
 * runtime folder, then checks the app folders, boot files and start scripts they leave. Each test
 * instance writes a data map, a Lua library, an fbrt.jar and a dummy runtime pair per Windows and
 * Linux platform, and points MelrevioPath and FbrtPath at them; Dispose removes both settings and
 * the folder. A test opens a project through the shared BuildJob composition, runs the static
 * BuildApps command or the proxy's DeleteApps, and compares sorted file names under Apps. Output
 * and status bar queues span every test in the process, so checks read only the last or newer
 * messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Build.Services;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces.Build;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.ProjectCommands.Commands;
using AppCommands = BrivoVia.ProjectCommands.Commands.Commands;
using BrivoVia.Tests.Support;
using Xunit;

namespace BrivoVia.Tests.Build
{
    /// <summary>
    /// Build and Delete run through the commands the build module registers, on a project folder
    /// and a runtime folder (set by MelrevioPath and FbrtPath) written here.
    /// </summary>
    [Collection("Settings")]
    public class BuildTests : IDisposable
    {
        /// <summary>
        /// All tests share the one composition, because a second would register a second handler on
        /// the static commands.
        /// </summary>
        private readonly BuildJob _job = BuildJob.Instance;
        private readonly IAppBuilder _builder = BuildJob.Instance.Container.GetExportedValue<IAppBuilder>();
        private readonly string _root = Directory.CreateTempSubdirectory("brivovia-build-").FullName;
        /// <summary>
        /// The shared Output queue already holds earlier tests' messages; the error test skips this
        /// many so it sees only its own.
        /// </summary>
        private readonly int _outputBefore = BuildJob.Instance.Output.Count;
        private string Project => Path.Combine(_root, "Plant");
        private string Runtimes => Path.Combine(_root, "Runtimes");
        private string Built(string device, string app) => Path.Combine(Project, "Apps", "Line", "127.0.0.1", device, app);

        public BuildTests()
        {
            // The map and library are the project content that the first test expects in every
            // app's Data Maps and lua folders.
            Write(Path.Combine(Project, "Data Maps", "Tank.map"));
            Write(Path.Combine(Project, "Lua Libraries", "util.lua"));
            Write(Path.Combine(Runtimes, "FBRT", "fbrt.jar"));
            // No plcnext folder is written; ADeviceOfEachPlatformBuilds expects a plcnext app to
            // get only its boot files.
            foreach (var platform in new[] { "win32", "win64" })
            {
                Write(Path.Combine(Runtimes, platform, "brivovia.exe"));
                Write(Path.Combine(Runtimes, platform, "fzsp_intrf.dll"));
            }
            foreach (var platform in new[] { "raspbian", "pixtend_v2" })
            {
                Write(Path.Combine(Runtimes, platform, "brivovia"));
                Write(Path.Combine(Runtimes, platform, "libfzsp_intrf.so"));
            }
            // The build reads the runtime folders from these settings; Dispose removes them again
            // so no later test builds against a deleted folder.
            Settings.Set("MelrevioPath", Runtimes);
            Settings.Set("FbrtPath", Path.Combine(Runtimes, "FBRT"));
        }

        public void Dispose()
        {
            Settings.Remove("MelrevioPath");
            Settings.Remove("FbrtPath");
            // The recursive delete also removes whatever the build wrote under the project's Apps
            // folder.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each app folder gets its runtime, the project's maps and libraries and its start script;
        /// the BrivoVia app also gets its boot and port-info files (ports p, p+1, p+2), the
        /// UserInterface app none, and the build then counts as existing.
        /// </summary>
        [Fact]
        public async Task BuildWritesEachAppsRuntimeBootFilesAndStartScript()
        {
            // Mixer's management port 61499 is expected to give monitor 61500 and mapping 61501;
            // Panel's 61510 appears only in its FBRT script.
            Open(Device("Pc", "win64", App("Mixer", AppTarget.BrivoVia, 61499), App("Panel", AppTarget.UserInterface, 61510)));

            await AppCommands.BuildApps.ExecuteAsync();

            var mixer = Built("Pc", "Mixer");
            // Tree lists directories as well as files, with '/' separators, so folder names sit
            // beside file paths here.
            var content = new[] { "Application Blocks", "Data Maps", "Data Maps/Tank.map", "Function Blocks", "lua", "lua/util.lua", "start_runtime.bat" };
            // Mixer (BrivoVia target on win64) adds its boot file, port-info file and the win64
            // runtime pair; Panel (UserInterface) adds only fbrt.jar.
            Assert.Equal(Sorted(content.Concat(new[] { "Mixer.fzb", "MixerPortInfo.fzb", "brivovia.exe", "fzsp_intrf.dll" })), Tree(mixer));
            Assert.Equal(Sorted(content.Concat(new[] { "fbrt.jar" })), Tree(Built("Pc", "Panel")));

            var boot = BrivoViaBootFile.LoadFromFile(Path.Combine(mixer, "Mixer.fzb"));
            Assert.Equal("Mixer", Assert.Single(boot.Apps).Name);
            // Ports flattens manager, monitor and mapping server into address/port pairs, in that
            // order.
            Assert.Equal(new[] { "127.0.0.1", "61499", "127.0.0.1", "61500", "127.0.0.1", "61501" }, Ports(boot));
            var portInfo = BrivoViaBootFile.LoadFromFile(Path.Combine(mixer, "MixerPortInfo.fzb"));
            // The port-info file carries the same three ports but no addresses, so each address
            // reads back as null.
            Assert.Equal(new[] { null, "61499", null, "61500", null, "61501" }, Ports(portInfo));
            Assert.Equal(new[] { "START brivovia.exe 61499 61500 61501 Mixer.fzb", "EXIT" }, File.ReadAllLines(Path.Combine(mixer, "start_runtime.bat")));
            // Only a part of the first line is checked: the FBRT is started with the app's
            // management port after -s.
            Assert.Contains("fbrt.jar; fb.rt.hmi.RMT_FRAME -n RMT_FRAME -s 61510 ", File.ReadAllLines(Path.Combine(Built("Pc", "Panel"), "start_runtime.bat"))[0]);
            Assert.True(_builder.BuildExists);
            // Last is used because the status bar queue holds every earlier test's messages as
            // well.
            Assert.Equal("Build Apps completed.", _job.StatusBar.Last().Message);
        }

        [Fact]
        public async Task DeleteRemovesTheBuiltApps()
        {
            Open(Device("Pc", "win64", App("Mixer", AppTarget.BrivoVia, 61499)));
            await AppCommands.BuildApps.ExecuteAsync();
            Assert.True(_builder.BuildExists);

            await _job.Container.GetExportedValue<CommandsProxy>().DeleteApps.ExecuteAsync();

            // Delete removes the whole Apps folder, not only the app folders, and BuildExists then
            // reads false.
            Assert.False(Directory.Exists(Path.Combine(Project, "Apps")));
            Assert.False(_builder.BuildExists);
            Assert.Equal("Delete Apps completed.", _job.StatusBar.Last().Message);
        }

        /// <summary>
        /// The Windows pair gets brivovia.exe, the .dll and a .bat; the Linux pair brivovia, the .so
        /// and a .sh that starts it in the background; plcnext only its boot files.
        /// </summary>
        [Fact]
        public async Task ADeviceOfEachPlatformBuilds()
        {
            var windows = "Mixer.fzb MixerPortInfo.fzb brivovia.exe fzsp_intrf.dll start_runtime.bat";
            var linux = "Mixer.fzb MixerPortInfo.fzb brivovia libfzsp_intrf.so start_runtime.sh";
            var expected = new Dictionary<string, string>
            {
                ["win32"] = windows, ["win64"] = windows, ["raspbian"] = linux, ["pixtend_v2"] = linux, ["plcnext"] = "Mixer.fzb MixerPortInfo.fzb"
            };
            // If the platform enum gains or loses a name, this fails before building, so the table
            // keeps one entry per platform.
            Assert.Equal(Sorted(Enum.GetNames(typeof(BrivoViaDevicePlatform))), Sorted(expected.Keys));
            // Each device is named after its platform, so Built(platform, "Mixer") finds each
            // one's app folder.
            Open(expected.Keys.Select(platform => Device(platform, platform, App("Mixer", AppTarget.BrivoVia, 61499))).ToArray());

            await AppCommands.BuildApps.ExecuteAsync();

            foreach (var platform in expected.Keys)
            {
                // GetFiles reads only the top level, so the copied folders such as Data Maps and
                // lua are left out of this comparison.
                var files = Directory.GetFiles(Built(platform, "Mixer")).Select(Path.GetFileName);
                Assert.Equal(expected[platform], string.Join(" ", Sorted(files)));
            }
            // The Linux script runs the runtime with sudo in the background; the doubled space
            // after ./brivovia is part of the expected line.
            Assert.Equal(new[] { "sudo ./brivovia  61499 61500 61501 Mixer.fzb &", "exit 0" }, File.ReadAllLines(Path.Combine(Built("raspbian", "Mixer"), "start_runtime.sh")));
            Assert.True(_builder.BuildExists);
        }

        /// <summary>
        /// A web server's document and websocket folders are copied into the boot folder, to the
        /// paths its boot file names.
        /// </summary>
        [Fact]
        public async Task AWebServersFilesGoWhereTheBootFileNamesThem()
        {
            Write(Path.Combine(_root, "www", "index.html"));
            Write(Path.Combine(_root, "socket", "ws.lua"));
            var device = Device("Pi", "raspbian", App("Mixer", AppTarget.BrivoVia, 61499));
            var web = new ServiceProvider { Name = "Web", Extension = "CivetWebServer" };
            web.Parameter.Add(new Parameter { Name = "TransferWebfiles", Value = "True" });
            web.Parameter.Add(new Parameter { Name = "DocumentRoot", Value = Path.Combine(_root, "www") });
            web.Parameter.Add(new Parameter { Name = "WebsocketRoot", Value = Path.Combine(_root, "socket") });
            device.ServiceProviders.Add(web);
            Open(device);

            await AppCommands.BuildApps.ExecuteAsync();

            var mixer = Built("Pi", "Mixer");
            // The root parameters are read back from the built boot file; their values are
            // combined with the app folder, so they name paths inside it.
            var roots = BrivoViaBootFile.LoadFromFile(Path.Combine(mixer, "Mixer.fzb")).ServiceProviders.Single().Parameter.Where(p => p.Name.EndsWith("Root"));
            // The expected order follows DocumentRoot coming before WebsocketRoot among the boot
            // file's parameters, with one file in each folder.
            Assert.Equal(new[] { "index.html", "ws.lua" }, roots.SelectMany(root => Directory.GetFiles(Path.Combine(mixer, root.Value)).Select(Path.GetFileName)));
        }

        /// <summary>
        /// The runtime copy fails as a build error: posted to the Build output, the command ends
        /// as aborted without throwing, and nothing is built.
        /// </summary>
        [Theory]
        [InlineData(null, "The BrivoVia runtime path is empty.")]
        [InlineData("Missing", "The BrivoVia runtime path {0} is not valid.")]
        public async Task AnEmptyOrInvalidRuntimePathIsReportedAsABuildError(string folder, string error)
        {
            // Null gives an empty setting; "Missing" gives a folder under the root that does not
            // exist.
            var runtimes = folder == null ? "" : Path.Combine(_root, folder);
            Settings.Set("MelrevioPath", runtimes);
            Open(Device("Pc", "win64", App("Mixer", AppTarget.BrivoVia, 61499)));

            await AppCommands.BuildApps.ExecuteAsync();

            // Single over the messages posted since this test began requires exactly one error.
            var message = Assert.Single(_job.Output.Skip(_outputBefore), m => m.MessageType == OutputWindowMessageType.Error);
            Assert.Equal(OutputWindowSourceType.Build, message.SourceType);
            // For "Missing" the third line names <root>/Missing/win64/brivovia.exe; the empty-path
            // text has no {0}, so the path argument is ignored there.
            Assert.Equal(new[] { "Build Apps failed.", "Building the runtimes failed.", string.Format(error, Path.Combine(runtimes, "win64", "brivovia.exe")) },
                message.Message.Split(Environment.NewLine));
            Assert.Equal("Build Apps aborted.", _job.StatusBar.Last().Message);
            Assert.False(File.Exists(Path.Combine(Built("Pc", "Mixer"), "Mixer.fzb")));
            Assert.False(_builder.BuildExists);
        }

        /// <summary>
        /// A platform the enum lacks stops the build before anything is written. The program then
        /// shows an exit error through IMessageService, which no test can implement (AskForSave
        /// returns WPF's MessageBoxResult), so the command's handler is run here.
        /// </summary>
        [Fact]
        public async Task AnUnknownPlatformStopsTheBuildBeforeAnythingIsWritten()
        {
            Open(Device("Pc", "vxworks", App("Mixer", AppTarget.BrivoVia, 61499)));

            // Called directly, the handler lets the ArgumentException escape, whereas the command
            // path reports failures without throwing.
            await Assert.ThrowsAsync<ArgumentException>(() => ((AppBuilder)_builder).OnCommand(CancellationToken.None));

            Assert.False(Directory.Exists(Path.Combine(Project, "Apps")));
        }

        /// <summary>
        /// The run environment file goes under System Builder and is passed to BuildJob.Open with
        /// no application blocks; BuildJob marks it active.
        /// </summary>
        private void Open(params BrivoViaDevice[] devices)
        {
            var file = Path.Combine(Project, "System Builder", "Line.fze");
            var environment = new RunEnvironment();
            devices.ToList().ForEach(environment.BrivoViaDevice.Add);
            // SaveToFile is given a path whose folder does not yet exist in a fresh root, so the
            // folder is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            environment.SaveToFile(file);
            _job.Open(Project, file);
        }

        private static BrivoViaDevice Device(string name, string platform, params App[] apps)
        {
            var device = new BrivoViaDevice { Name = name, IP = "127.0.0.1", Platform = platform };
            apps.ToList().ForEach(device.Apps.Add);
            return device;
        }

        private static App App(string name, AppTarget target, int port)
        {
            // Target takes the enum's name and the port is stored as text, as the project model
            // holds them.
            var app = new App { Name = name, Target = target.ToString(), ManagementPort = port.ToString() };
            // Every app gets one event of map type Tank, the name of the map the constructor
            // writes.
            app.Events.Add(new Event { MapType = "Tank" });
            return app;
        }

        private static string[] Ports(BrivoViaBootFile file)
        {
            var runtime = file.Runtime;
            return new[] { runtime.ManagerServer, runtime.MonitorServer, runtime.MappingServer }.SelectMany(s => new[] { s.IPAddress, s.Port }).ToArray();
        }

        private static string[] Tree(string directory)
        {
            // Relative paths have '\\' replaced by '/' so the expected names hold whatever the
            // platform's separator.
            return Sorted(Directory.GetFileSystemEntries(directory, "*", SearchOption.AllDirectories)
                .Select(entry => Path.GetRelativePath(directory, entry).Replace('\\', '/')));
        }

        private static string[] Sorted(IEnumerable<string> names)
        {
            // Ordinal ordering keeps comparisons free of culture rules and of enum or dictionary
            // order.
            return names.OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        private static void Write(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Each file holds its own name, so none is empty.
            File.WriteAllText(file, Path.GetFileName(file));
        }
    }
}
