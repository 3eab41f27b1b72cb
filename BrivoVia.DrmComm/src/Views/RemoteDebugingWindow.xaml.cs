/*
 * Streams a launched runtime's log into the window. Each public constructor chains to the private
 * one, which sets up the window and cancels a shared token when the window closes. It then starts
 * a background task that follows either a local file or an SSH command. Every follow loop
 * re-checks the token and the app killer on each pass, at most every 500 ms, and hands text to the
 * UI thread through the dispatcher. When the app killer ends the run, the window closes itself.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using Renci.SshNet;

namespace BrivoVia.DrmComm.Views
{
    /// <summary>
    /// Shows a launched runtime's log as it grows: the local log file of a Windows device, or the
    /// output of the given log command (tail -f) run over SSH on a remote one. It follows the log
    /// while the app killer lets the console window run (a kill ends it) and until it is closed.
    /// </summary>
    public partial class RemoteDebugingWindow : Window
    {
        /// <summary>
        /// Cancelled by the Closed handler; stops the follow loops and wakes the file loop's wait
        /// early.
        /// </summary>
        private readonly CancellationTokenSource _closing = new CancellationTokenSource();
        private readonly IDependency _dependency;

        public RemoteDebugingWindow(string logfilePath, string ip, IDependency dependency) : this(ip, dependency)
        {
            Task.Run(() => Follow(() => FollowFile(logfilePath)));
        }

        public RemoteDebugingWindow(string ip, string username, string password, string logCommand, IDependency dependency) : this(ip, dependency)
        {
            Task.Run(() => Follow(() => FollowCommand(ip, username, password, logCommand)));
        }

        private RemoteDebugingWindow(string ip, IDependency dependency)
        {
            InitializeComponent();
            Title = $"Runtime output of {ip}";
            _dependency = dependency;
            Closed += (sender, e) => _closing.Cancel();
        }

        /// <summary>
        /// Resolved on every check, so a kill made elsewhere is seen within one polling pass.
        /// </summary>
        private bool Following => !_closing.IsCancellationRequested && _dependency.Resolve<IAppKiller>().CanConsoleWindowExecute;

        private void Follow(Action follow)
        {
            try
            {
                // Runs on a pool thread; a failure such as a refused SSH login is written into the
                // window instead of being lost with the task.
                follow();
            }
            catch (Exception e)
            {
                Append(e.Message + Environment.NewLine);
            }
            // Closes only when the app killer stopped the run, not after the user closed it; after
            // an exception while the run may continue, the window stays open showing the message.
            if (!_closing.IsCancellationRequested && !_dependency.Resolve<IAppKiller>().CanConsoleWindowExecute)
            {
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        private void FollowFile(string path)
        {
            // Byte offset already shown. For example, with 120 bytes read, a log emptied and
            // rewritten to 40 bytes is shorter, so reading restarts at 0 and shows all 40.
            long read = 0;
            while (Following)
            {
                if (File.Exists(path))
                {
                    // Sharing read, write and delete lets the launcher keep writing, truncate or
                    // delete the log while it is open here.
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var reader = new StreamReader(stream))
                    {
                        // The launcher empties the log before each start.
                        read = stream.Length < read ? 0 : read;
                        stream.Seek(read, SeekOrigin.Begin);
                        Append(reader.ReadToEnd());
                        // After ReadToEnd the stream position is the end of what was read, the
                        // next pass's start.
                        read = stream.Position;
                    }
                }
                // Waits 500 ms between polls but returns at once when the window closes.
                _closing.Token.WaitHandle.WaitOne(500);
            }
        }

        private void FollowCommand(string ip, string username, string password, string logCommand)
        {
            using (var client = new SshClient(ip, username, password))
            {
                client.Connect();
                using (var command = client.CreateCommand(logCommand))
                {
                    // Asynchronous so output can be read while tail -f keeps running.
                    var run = command.BeginExecute();
                    var buffer = new char[4096];
                    Task<int> read = null;
                    using (var reader = new StreamReader(command.OutputStream))
                    {
                        while (Following && !run.IsCompleted)
                        {
                            // A read still pending from an earlier pass is kept rather than
                            // starting a second read on the same reader.
                            read = read ?? reader.ReadAsync(buffer, 0, buffer.Length);
                            // Bounded wait so the loop re-checks Following every 500 ms even when
                            // the command prints nothing.
                            if (read.Wait(500))
                            {
                                Append(new string(buffer, 0, read.Result));
                                read = null;
                            }
                        }
                    }
                }
            }
        }

        private void Append(string text)
        {
            // Skips the dispatcher for empty reads, such as a zero-length result.
            if (text.Length == 0)
            {
                return;
            }
            // Called from background threads, so the text box is updated on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Output.AppendText(text);
                Output.ScrollToEnd();
            }));
        }
    }
}
