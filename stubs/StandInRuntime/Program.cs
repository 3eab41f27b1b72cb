// Stand-in for a device runtime: the command line the IDE's launcher uses to start one.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace StandInRuntime
{
    public static class Program
    {
        /// <summary>
        /// brivovia &lt;management port&gt; &lt;monitoring port&gt; &lt;mapping port&gt; [boot file] [--forte &lt;port&gt;] [--address &lt;ip&gt;]
        /// Runs in the working directory until a stop request arrives or the console is interrupted;
        /// it listens on the address (127.0.0.1 unless given).
        /// </summary>
        public static int Main(string[] args)
        {
            var forteAt = Array.IndexOf(args, "--forte");
            var fortePort = -1;
            if (forteAt >= 0 && (forteAt + 1 >= args.Length || !int.TryParse(args[forteAt + 1], out fortePort)))
            {
                return Usage();
            }
            var addressAt = Array.IndexOf(args, "--address");
            var address = IPAddress.Loopback;
            if (addressAt >= 0 && (addressAt + 1 >= args.Length || !IPAddress.TryParse(args[addressAt + 1], out address)))
            {
                return Usage();
            }
            var rest = args[..new[] { forteAt, addressAt, args.Length }.Where(at => at >= 0).Min()];
            if (rest.Length < 3 || rest.Length > 4
                || !int.TryParse(rest[0], out var management) || !int.TryParse(rest[1], out var monitoring)
                || !int.TryParse(rest[2], out var mapping))
            {
                return Usage();
            }

            var runtime = new Runtime(Directory.GetCurrentDirectory(), address);
            runtime.Start(management, monitoring, mapping, fortePort);
            if (rest.Length == 4)
            {
                Console.WriteLine(runtime.LoadBootFile(rest[3]) == 0
                    ? $"Loaded {rest[3]}."
                    : $"Boot file {rest[3]} not loaded.");
            }
            Console.WriteLine($"Listening on {address}:{management}, {monitoring}, {mapping}" +
                              (fortePort >= 0 ? $", IEC 61499 {runtime.FortePort}" : ""));
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                runtime.Stop();
            };
            runtime.Stopped.Wait();
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: brivovia <management port> <monitoring port> <mapping port> [boot file] [--forte <port>] [--address <ip>]");
            return 2;
        }
    }
}
