// Stand-in for a device runtime. It runs no function blocks: it listens on loopback (or the
// address it is given) and answers the IDE's management, monitoring, mapping and IEC 61499
// requests in their framing, computing each answer from the requests it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace StandInRuntime
{
    /// <summary>
    /// One runtime: management on its port, monitoring on port+1, mapping on port+2 and, when
    /// asked, IEC 61499 management XML on a port of its own.
    /// </summary>
    public class Runtime
    {
        // Header of the binary protocol: 14 bytes, little-endian: start tag, message size
        // (10 + payload), message id, sequence number, data type, revision, and last the
        // handshake mode (requests) or response id (replies).
        private const int HeaderSize = 14;
        private const ushort StartTag = 0x50, Revision = 0x0100;
        private const ushort NoData = 0, Binary = 1, Xml = 2, Text = 3;
        private const ushort Accepted = 1, Declined = 2;
        private const byte InvalidStartTag = 1, InvalidMessageId = 3, MalformedXml = 4,
            UnsupportedRevision = 5, BootfileNotFound = 6, InsufficientBootFile = 7;
        // The licence answer: a valid device without a valid licence key. This runtime holds
        // no licence, so it never answers the licensed value.
        private const byte Unlicensed = 4;
        private const ushort MapUpdate = 0x34, WatchUpdate = 0x36;

        private readonly string _workingDirectory;
        private readonly IPAddress _address;
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly object _state = new object();
        private List<string> _blocks = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly HashSet<string> _watched = new HashSet<string>();
        private readonly HashSet<string> _forced = new HashSet<string>();
        private readonly Dictionary<string, XElement> _maps = new Dictionary<string, XElement>();
        private readonly Dictionary<string, HashSet<string>> _resources = new Dictionary<string, HashSet<string>>();
        private ushort _pushSequence;

        /// <summary>A runtime in the working directory that listens on the address, or on loopback.</summary>
        public Runtime(string workingDirectory, IPAddress address = null)
        {
            _workingDirectory = workingDirectory;
            _address = address ?? IPAddress.Loopback;
        }

        /// <summary>Set once the runtime has stopped, by Stop or by a stop request.</summary>
        public ManualResetEventSlim Stopped { get; } = new ManualResetEventSlim(false);

        public int ManagementPort { get; private set; }

        public int FortePort { get; private set; } = -1;

        /// <summary>
        /// Listens on port, port+1 and port+2; port 0 takes three free consecutive ports.
        /// fortePort 0 takes a free port for IEC 61499 requests, a negative one opens none.
        /// </summary>
        public void Start(int port = 0, int fortePort = -1)
        {
            for (var attempt = 0; port == 0; attempt++)
            {
                var probe = new TcpListener(_address, 0);
                probe.Start();
                var free = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                try
                {
                    Start(free, free + 1, free + 2, fortePort);
                    return;
                }
                catch (SocketException) when (attempt < 20)
                {
                    CloseAll();
                }
            }
            Start(port, port + 1, port + 2, fortePort);
        }

        public void Start(int managementPort, int monitoringPort, int mappingPort, int fortePort = -1)
        {
            ManagementPort = Listen(managementPort, s => ServeBinary(s, Management));
            Listen(monitoringPort, s => ServeBinary(s, Monitoring));
            Listen(mappingPort, s => ServeBinary(s, Mapping));
            if (fortePort >= 0)
            {
                FortePort = Listen(fortePort, ServeIec61499);
            }
        }

        public void Stop()
        {
            CloseAll();
            Stopped.Set();
        }

        /// <summary>
        /// Loads a boot file, relative to the working directory or by its full path: its blocks
        /// are the ones the status query reports. Returns 0, or the decline code.
        /// </summary>
        public byte LoadBootFile(string name)
        {
            var path = Path.Combine(_workingDirectory, name.Trim('\0', ' ', '\r', '\n'));
            if (!File.Exists(path))
            {
                return BootfileNotFound;
            }
            List<string> blocks;
            try
            {
                blocks = XDocument.Load(path).Descendants()
                    .Where(e => e.Name.LocalName == "Block" && e.Parent?.Name.LocalName == "Blocks")
                    .Select(e => (string)e.Attribute("Name")).Where(n => n != null).ToList();
            }
            catch (XmlException)
            {
                return MalformedXml;
            }
            if (blocks.Count == 0)
            {
                return InsufficientBootFile;
            }
            lock (_state)
            {
                _blocks = blocks;
            }
            return 0;
        }

        private int Listen(int port, Action<NetworkStream> serve)
        {
            var listener = new TcpListener(_address, port);
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
            listener.Start();
            _ = AcceptLoop(listener, serve);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private async Task AcceptLoop(TcpListener listener, Action<NetworkStream> serve)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                lock (_listeners)
                {
                    _clients.Add(client);
                }
                _ = Task.Run(() =>
                {
                    try
                    {
                        using (client)
                        {
                            serve(client.GetStream());
                        }
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        // The IDE or Stop closed the connection.
                    }
                });
            }
        }

        private void CloseAll()
        {
            lock (_listeners)
            {
                _listeners.ForEach(l => l.Stop());
                _clients.ForEach(c => c.Close());
                _listeners.Clear();
                _clients.Clear();
            }
        }

        #region Binary protocol

        private class Frame
        {
            public ushort StartTag, Size, Id, Sequence, DataType, Revision;
            public byte[] Data;
        }

        /// <summary>
        /// Reads requests until the connection closes; a frame that breaks the framing is declined
        /// and ends the connection. handle returns false to end it too.
        /// </summary>
        private static void ServeBinary(NetworkStream stream, Func<Frame, NetworkStream, bool> handle)
        {
            var header = new byte[HeaderSize];
            while (stream.ReadAtLeast(header, HeaderSize, false) == HeaderSize)
            {
                var frame = new Frame
                {
                    StartTag = BitConverter.ToUInt16(header, 0), Size = BitConverter.ToUInt16(header, 2),
                    Id = BitConverter.ToUInt16(header, 4), Sequence = BitConverter.ToUInt16(header, 6),
                    DataType = BitConverter.ToUInt16(header, 8), Revision = BitConverter.ToUInt16(header, 10)
                };
                if (frame.StartTag != StartTag || frame.Size < HeaderSize - 4)
                {
                    Reply(stream, frame, Declined, Binary, InvalidStartTag);
                    return;
                }
                frame.Data = new byte[frame.Size - (HeaderSize - 4)];
                if (stream.ReadAtLeast(frame.Data, frame.Data.Length, false) < frame.Data.Length)
                {
                    return;
                }
                if (frame.Revision != Revision)
                {
                    Reply(stream, frame, Declined, Binary, UnsupportedRevision);
                }
                else if (!handle(frame, stream))
                {
                    return;
                }
            }
        }

        private static void Reply(NetworkStream stream, Frame request, ushort responseId, ushort dataType, params byte[] data)
        {
            Send(stream, request.Id, request.Sequence, responseId, dataType, data);
        }

        private static void Send(NetworkStream stream, ushort id, ushort sequence, ushort responseId, ushort dataType, byte[] data)
        {
            var message = new byte[HeaderSize + data.Length];
            ushort[] fields = { StartTag, (ushort)(HeaderSize - 4 + data.Length), id, sequence, dataType, Revision, responseId };
            for (var i = 0; i < fields.Length; i++)
            {
                BitConverter.GetBytes(fields[i]).CopyTo(message, 2 * i);
            }
            data.CopyTo(message, HeaderSize);
            lock (stream)
            {
                stream.Write(message, 0, message.Length);
            }
        }

        private bool Management(Frame frame, NetworkStream stream)
        {
            switch (frame.Id)
            {
                case 0x38: // licence status
                    Reply(stream, frame, Accepted, Binary, Unlicensed);
                    return true;
                case 0x31: // load boot file
                    var code = LoadBootFile(Encoding.UTF8.GetString(frame.Data));
                    if (code == 0)
                    {
                        Reply(stream, frame, Accepted, NoData);
                    }
                    else
                    {
                        Reply(stream, frame, Declined, Binary, code);
                    }
                    return true;
                case 0x36: // application status
                    string status;
                    lock (_state)
                    {
                        status = JsonSerializer.Serialize(new { Blocks = _blocks.Select(b => new { Name = b, ErrorMsg = "NoError" }) });
                    }
                    Reply(stream, frame, Accepted, Text, Encoding.UTF8.GetBytes(status));
                    return true;
                case 0x37: // stop runtime
                    Reply(stream, frame, Accepted, NoData);
                    // A moment for the answer to reach the IDE before the connections close.
                    Task.Delay(200).ContinueWith(t => Stop());
                    return false;
                default:
                    Reply(stream, frame, Declined, Binary, InvalidMessageId);
                    return true;
            }
        }

        private bool Monitoring(Frame frame, NetworkStream stream)
        {
            var names = frame.DataType == Xml ? Elements(frame.Data, "Monitor")?.Select(m => (string)m.Attribute("Name")).ToList() : new List<string>();
            if (names == null)
            {
                Reply(stream, frame, Declined, Binary, MalformedXml);
                return true;
            }
            var ports = names.Select(n => string.Join(".", n.Split('.').Take(3))).ToList();
            var updated = new List<string>();
            lock (_state)
            {
                switch (frame.Id)
                {
                    case 0x31: // add subscription: the watched ports' values follow
                        _watched.UnionWith(ports);
                        updated = ports;
                        break;
                    case 0x32: // remove subscription
                        _watched.ExceptWith(ports);
                        break;
                    case 0x33: // clear all
                        _watched.Clear();
                        _forced.Clear();
                        break;
                    case 0x34: // force "App.Fb.Port.Value"; a name without a value triggers an event
                        for (var i = 0; i < names.Count; i++)
                        {
                            var parts = names[i].Split('.', 4);
                            if (parts.Length == 4)
                            {
                                _values[ports[i]] = parts[3];
                                _forced.Add(ports[i]);
                                updated.Add(ports[i]);
                            }
                        }
                        break;
                    case 0x35: // remove force
                        _forced.ExceptWith(ports);
                        updated = ports;
                        break;
                    default:
                        Reply(stream, frame, Declined, Binary, InvalidMessageId);
                        return true;
                }
                updated = updated.Where(_watched.Contains).Distinct().ToList();
            }
            Reply(stream, frame, Accepted, NoData);
            if (updated.Count > 0)
            {
                XElement update;
                lock (_state)
                {
                    // A port that was never forced is reported as 0, because nothing here runs to
                    // give it a value; a runtime that executes its function blocks would report
                    // the values those blocks produce.
                    update = new XElement("BrivoViaMonitor", updated.Select(p => new XElement("Monitor",
                        new XAttribute("Name", p + "." + (_values.TryGetValue(p, out var v) ? v : "0")),
                        new XAttribute("Force", _forced.Contains(p) ? "True" : "False"))));
                }
                Push(stream, WatchUpdate, update);
            }
            return true;
        }

        private bool Mapping(Frame frame, NetworkStream stream)
        {
            var map = Elements(frame.Data, null)?.FirstOrDefault();
            if (map == null)
            {
                Reply(stream, frame, Declined, Binary, MalformedXml);
                return true;
            }
            var name = (string)map.Attribute("Name") ?? "";
            XElement current;
            lock (_state)
            {
                _maps.TryGetValue(name, out current);
                switch (frame.Id)
                {
                    case 0x31: // create map
                        current = _maps[name] = map;
                        break;
                    case 0x32: // create tags
                    case 0x33: // update tags
                        current = current ?? (_maps[name] = new XElement(map.Name, map.Attributes()));
                        foreach (var tag in Tags(map).ToList())
                        {
                            Tags(current).Where(t => (string)t.Attribute("Name") == (string)tag.Attribute("Name")).Remove();
                            TagList(current).Add(tag);
                        }
                        break;
                    case 0x35: // end map
                        _maps.Remove(name);
                        current = null;
                        break;
                    case 0x36: // delete tags
                        var deleted = Tags(map).Select(t => (string)t.Attribute("Name")).ToList();
                        if (current != null)
                        {
                            Tags(current).Where(t => deleted.Contains((string)t.Attribute("Name"))).Remove();
                        }
                        break;
                    default:
                        Reply(stream, frame, Declined, Binary, InvalidMessageId);
                        return true;
                }
                current = current == null ? null : new XElement(current);
            }
            Reply(stream, frame, Accepted, NoData);
            if (current != null)
            {
                Push(stream, MapUpdate, current);
            }
            return true;
        }

        private static XElement TagList(XElement map)
        {
            var tags = map.Elements().FirstOrDefault(e => e.Name.LocalName == "Tags");
            if (tags == null)
            {
                map.Add(tags = new XElement("Tags"));
            }
            return tags;
        }

        private static IEnumerable<XElement> Tags(XElement map)
        {
            return map.Elements().Where(e => e.Name.LocalName == "Tags").Elements().Where(e => e.Name.LocalName == "Tag");
        }

        /// <summary>
        /// The root (name null) or the named elements of an XML payload; null when it is no XML.
        /// </summary>
        private static List<XElement> Elements(byte[] data, string name)
        {
            try
            {
                var root = XDocument.Parse(Encoding.UTF8.GetString(data)).Root;
                return name == null ? new List<XElement> { root } : root.Descendants().Where(e => e.Name.LocalName == name).ToList();
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>A message the runtime sends on its own, numbered by its own counter.</summary>
        private void Push(NetworkStream stream, ushort id, XElement xml)
        {
            ushort sequence;
            lock (_state)
            {
                sequence = _pushSequence++;
            }
            Send(stream, id, sequence, Accepted, Xml, Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting)));
        }

        #endregion

        #region IEC 61499 management

        /// <summary>
        /// Each request is two IEC strings (tag 0x50, big-endian length, text): the destination
        /// resource ("" for the device) and the request XML. Each gets one IEC string back.
        /// </summary>
        private void ServeIec61499(NetworkStream stream)
        {
            string destination, request;
            while ((destination = ReadIecString(stream)) != null && (request = ReadIecString(stream)) != null)
            {
                var answer = Encoding.Latin1.GetBytes(Answer(destination, request));
                var message = new byte[3 + answer.Length];
                message[0] = 0x50;
                message[1] = (byte)(answer.Length >> 8);
                message[2] = (byte)answer.Length;
                answer.CopyTo(message, 3);
                stream.Write(message, 0, message.Length);
            }
        }

        private static string ReadIecString(NetworkStream stream)
        {
            var head = new byte[3];
            if (stream.ReadAtLeast(head, 3, false) < 3 || head[0] != 0x50)
            {
                return null;
            }
            var text = new byte[head[1] << 8 | head[2]];
            return stream.ReadAtLeast(text, text.Length, false) < text.Length ? null : Encoding.Latin1.GetString(text);
        }

        private string Answer(string destination, string request)
        {
            XElement xml;
            try
            {
                xml = XElement.Parse(request);
            }
            catch (XmlException)
            {
                return "<Response ID=\"0\" Reason=\"UNSUPPORTED_CMD\" />";
            }
            var id = (string)xml.Attribute("ID");
            var action = (string)xml.Attribute("Action");
            var fbName = (string)xml.Element("FB")?.Attribute("Name");
            string reason = null;
            lock (_state)
            {
                if (destination.Length == 0)
                {
                    // The device: resources are created, killed and deleted here; START and WRITE
                    // (device parameters) are taken as they come.
                    if (action == "CREATE" && fbName != null)
                    {
                        reason = _resources.TryAdd(fbName, new HashSet<string>()) ? null : "DUPLICATE_OBJECT";
                    }
                    else if ((action == "KILL" || action == "DELETE") && fbName != null)
                    {
                        reason = !_resources.ContainsKey(fbName) ? "NO_SUCH_OBJECT"
                            : action == "DELETE" && !_resources.Remove(fbName) ? "INVALID_STATE" : null;
                    }
                    else if (action != "START" && action != "WRITE")
                    {
                        reason = "UNSUPPORTED_CMD";
                    }
                }
                else if (!_resources.TryGetValue(destination, out var fbs))
                {
                    reason = "NO_SUCH_OBJECT";
                }
                else if (action == "CREATE" && fbName != null)
                {
                    reason = fbs.Add(fbName) ? null : "DUPLICATE_OBJECT";
                }
                else if (action != "CREATE" && action != "WRITE" && action != "START")
                {
                    reason = "UNSUPPORTED_CMD";
                }
            }
            return reason == null ? $"<Response ID=\"{id}\" />" : $"<Response ID=\"{id}\" Reason=\"{reason}\" />";
        }

        #endregion
    }
}
