// Stand-in for the device runtime manager (DRM): its broker and FATP worker in one. The real one
// routes Majordomo requests to workers on the devices it commands; this one answers the FATP
// service itself and stores each file it is sent under the folder given on its command line.
using System;
using System.IO;
using NetMQ;
using NetMQ.Sockets;

namespace DrmBroker
{
    public static class Program
    {
        private const string MdpClientHeader = "MDPC01";
        private const string FatpClientHeader = "FATPC01";
        private const byte Store = 0x04;

        /// <summary>
        /// DrmBroker &lt;endpoint, e.g. tcp://127.0.0.1:5670&gt; &lt;folder&gt;
        /// Runs until the process is ended.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DrmBroker <endpoint> <folder>");
                return 2;
            }
            var folder = Path.GetFullPath(args[1]);
            using (var router = new RouterSocket())
            {
                router.Bind(args[0]);
                Console.WriteLine($"Listening on {args[0]}, storing in {folder}");
                while (true)
                {
                    // [client][empty][MDPC01][service][body...]
                    var request = router.ReceiveMultipartMessage();
                    if (request.FrameCount < 6 || request[2].ConvertToString() != MdpClientHeader)
                    {
                        continue;
                    }
                    var reply = new NetMQMessage();
                    reply.Append(request[0]);
                    reply.AppendEmptyFrame();
                    reply.Append(MdpClientHeader);
                    reply.Append(request[3]);
                    reply.Append(FatpClientHeader);
                    reply.Append(request[5].ToByteArray());
                    reply.Append(StoreFile(request, folder));
                    router.SendMultipartMessage(reply);
                }
            }
        }

        /// <summary>
        /// The status of a FATP request [FATPC01][command][path][content]: 200 once the file is
        /// stored, 400 for an unknown service or command, 501 when it cannot be stored.
        /// </summary>
        private static string StoreFile(NetMQMessage request, string folder)
        {
            if (request[3].ConvertToString() != "fatp" || request.FrameCount != 8
                || request[4].ConvertToString() != FatpClientHeader || request[5].BufferSize != 1 || request[5].Buffer[0] != Store)
            {
                return "400";
            }
            var path = Path.GetFullPath(Path.Combine(folder, request[6].ConvertToString()));
            if (!path.StartsWith(folder + Path.DirectorySeparatorChar))
            {
                return "501";
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, request[7].ToByteArray());
                Console.WriteLine($"Stored {path}");
                return "200";
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return "501";
            }
        }
    }
}
