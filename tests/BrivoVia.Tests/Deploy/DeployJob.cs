using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrivoVia.DrmComm.Deployment.IdeDeployment;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Utilities;
using BrivoVia.Tests.Build;
using Eramake;
using Renci.SshNet;
using Xunit;

// The deploy, build and runtime parts register on the static Commands, and the program's one
// project is open at a time: tests run one at a time, each on the project it opened.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoVia.Tests.Deploy
{
    /// <summary>
    /// The deploy jobs run on the build tests' composition of the program (BuildJob): a local or
    /// remote device's project, the runtime folder and the servers the deploy tests talk to.
    /// </summary>
    public class DeployJob
    {
        /// <summary>
        /// The remote device: the OpenSSH server that .ci/run starts on 127.0.0.2:22, user
        /// brivovia, with sudo and the systemctl stand-in (stubs/SshDevice).
        /// </summary>
        public const string SshDevice = "127.0.0.2";
        public const string SshUser = "brivovia";
        public const string SshPassword = "brivovia-test";

        public static readonly DeployJob Instance = new DeployJob();

        public readonly CompositionContainer Container = BuildJob.Instance.Container;
        public readonly IDependency Dependency = BuildJob.Instance.Container.GetExportedValue<IDependency>();
        public readonly ConcurrentQueue<OutputMessage> Output = BuildJob.Instance.Output;

        /// <summary>
        /// Opens the project with run environment "Line" of the given devices, as the project
        /// explorer does, and lets the deploy parts act on it.
        /// </summary>
        public void Open(string project, params BrivoViaDevice[] devices)
        {
            var file = Path.Combine(project, "System Builder", "Line.fze");
            var environment = new RunEnvironment();
            devices.ToList().ForEach(environment.BrivoViaDevice.Add);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Directory.CreateDirectory(Path.Combine(project, "Data Maps"));
            Directory.CreateDirectory(Path.Combine(project, "Lua Libraries"));
            environment.SaveToFile(file);
            BuildJob.Instance.Open(project, file);
        }

        public static BrivoViaDevice Device(string name, string ip, string platform, string deployPath, int port)
        {
            var device = new BrivoViaDevice { Name = name, IP = ip, Platform = platform, DeployPath = deployPath };
            device.Apps.Add(new App { Name = "Mixer", Target = "BrivoVia", ManagementPort = port.ToString() });
            return device;
        }

        public static string[] Tree(string directory)
        {
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(directory, file)).OrderBy(file => file, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Three free loopback ports in a row, the first one returned: management, monitoring and
        /// mapping port of a runtime.
        /// </summary>
        public static int FreePorts()
        {
            while (true)
            {
                var listeners = new List<TcpListener> { new TcpListener(IPAddress.Loopback, 0) };
                listeners[0].Start();
                var port = ((IPEndPoint)listeners[0].LocalEndpoint).Port;
                try
                {
                    listeners.AddRange(new[] { port + 1, port + 2 }.Select(p => new TcpListener(IPAddress.Loopback, p)));
                    listeners.ForEach(l => l.Start());
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listeners.ForEach(l => l.Stop());
                }
            }
        }

        public static bool Answers(string ip, int port)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(ip, port).Wait(1000) && client.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The runtime binaries folder (MelrevioPath): the stand-in runtime as a script that runs
        /// its assembly beside the tests, brivovia.exe of the Windows platforms on loopback and
        /// brivovia of the Linux ones on the SSH device's address; each platform's interface
        /// library beside it.
        /// </summary>
        public static void WriteRuntimes(string folder)
        {
            foreach (var (platform, runtime, library, address) in new[]
            {
                ("win32", "brivovia.exe", "fzsp_intrf.dll", "127.0.0.1"), ("win64", "brivovia.exe", "fzsp_intrf.dll", "127.0.0.1"),
                ("raspbian", "brivovia", "libfzsp_intrf.so", SshDevice), ("pixtend_v2", "brivovia", "libfzsp_intrf.so", SshDevice)
            })
            {
                WriteScript(Path.Combine(folder, platform, runtime), $"exec {StandIn} \"$@\" --address {address}");
                File.WriteAllText(Path.Combine(folder, platform, library), "");
            }
        }

        /// <summary>
        /// The FBRT folder (FbrtPath), whose fbrt.jar the build copies into a user-interface app,
        /// and the JRE's bin folder (JreBinPath) with java: a stand-in for the JRE running the
        /// FBRT, a script that runs the stand-in runtime answering IEC 61499 on the port that the
        /// launcher gives with -s (its management, monitoring and mapping ports are free ones).
        /// </summary>
        public static void WriteFbrt(string fbrtFolder, string jreBinFolder)
        {
            Directory.CreateDirectory(fbrtFolder);
            File.WriteAllText(Path.Combine(fbrtFolder, "fbrt.jar"), "");
            WriteScript(Path.Combine(jreBinFolder, "java"), $"for a; do [ \"$p\" = -s ] && exec {StandIn} 0 0 0 --forte \"$a\"; p=$a; done");
        }

        /// <summary>The command that runs the stand-in runtime's assembly beside the tests.</summary>
        private static string StandIn => $"'{Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet"}' '{Path.Combine(AppContext.BaseDirectory, "brivovia.dll")}'";

        private static void WriteScript(string file, string command)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, $"#!/bin/sh\n{command}\n");
            File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute |
                UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        }

        /// <summary>
        /// Stores the device's login for project Plant in DVM.Config through the transferer's
        /// own store, so no prompt opens.
        /// </summary>
        public static void StoreLogin(BrivoViaDevice device, string password)
        {
            new DeviceManagerConfig().WriteDeviceManagerCofigFile(DvmConfig, device, "Plant", eCryptography.Encrypt(SshUser), eCryptography.Encrypt(password));
        }

        public static string DvmConfig => Path.Combine(SystemInformation.DVMDirectoryPath, "DVM.Config");

        /// <summary>
        /// Runs a shell command on the SSH device as brivovia and returns what it printed.
        /// </summary>
        public static string OnSshDevice(string command)
        {
            using (var client = new SshClient(SshDevice, SshUser, SshPassword))
            {
                client.Connect();
                return client.RunCommand(command).Result;
            }
        }

        /// <summary>
        /// Runs dotnet with the assembly beside the tests and its arguments, and waits for the
        /// first line it writes.
        /// </summary>
        public static Process Start(string assembly, params string[] arguments)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, assembly));
            arguments.ToList().ForEach(start.ArgumentList.Add);
            var process = Process.Start(start);
            process.StandardOutput.ReadLine();
            return process;
        }
    }
}
