/*
 * Sends requests to a runtime over TCP and reads back its replies. Connect opens the socket and
 * the streams that SendRequest then uses under a lock. Each request is written as two frames,
 * destination then request, each a tag byte, a big-endian 16-bit length and Windows-1252 bytes,
 * and replies are read in the same frame layout. Requests sent without waiting leave their replies
 * in the stream, and the next waiting request reads past them. Failures come back as a returned
 * exception or error string rather than being thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Communication;
using BrivoVia.Infrastructure.Types.CommHandlerTypes;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.RuntimeComm.Properties;

namespace BrivoVia.RuntimeComm.Services.Communication
{
  /// <summary>
  /// NonShared creation means each MEF import gets its own provider, and so its own socket and
  /// unread-reply count.
  /// </summary>
  [Export(typeof(ICommServiceProvider))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class SocketCommProvider : ICommServiceProvider
  {
    #region ICommServiceProvider
    [Import]
    private IDependency Dependency { get; set; }

    private TcpClient _socket2Forte;
    private NetworkStream _socket2ForteStream;
    /// <summary>
    /// Running average in milliseconds: each reply halves the sum, so an average of 100 and a reply
    /// after 40 gives 70.
    /// </summary>
    private long _avgtime;
    private BinaryWriter _socket2ForteOutputStream;
    private BinaryReader _socket2ForteInputStream;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Tag byte put before every written frame; the tag byte of a reply is skipped unchecked.
    /// </summary>
    private const int Asn1TagIecString = 0x50;
    // Replies of the requests sent without waiting that are still in the stream.
    private int _unreadResponses;

    public bool Connected => _socket2Forte != null && _socket2Forte.Connected;
    public RuntimeDetail RuntimeDetail { get; private set; }
    /// <summary>
    /// Starting a running stopwatch has no effect, so one stopwatch can be passed on every call.
    /// </summary>
    private readonly Func<Stopwatch, int, bool> _timeOutFunc = (stopWatch, timeOut) =>
    {
      stopWatch.Start();
      return stopWatch.ElapsedMilliseconds > timeOut;
    };
    #endregion


    /// <summary>
    /// Serializes SendRequest so frames and replies of concurrent callers never interleave and the
    /// unread count stays consistent.
    /// </summary>
    private readonly Object _locker = new Object();

    [ImportingConstructor]
    public SocketCommProvider(IDependency dependency)
    {
      // Requests are written in Windows-1252, which .NET serves only once the code-page provider is
      // registered.
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      _messageService = dependency.Resolve<IMessageService>();
    }

    /// <summary>
    /// The runtime detail is stored before connecting so Disconnect can name the runtime; returns
    /// null on success, else the connect exception.
    /// </summary>
    public Exception Connect(RuntimeDetail runtimeAddress)
    {
      RuntimeDetail = runtimeAddress;
      try
      {
        Connect();
      }
      catch (Exception socketConnectError)
      {
        return socketConnectError;
      }
      return null;
    }

    private void Connect()
    {
      _socket2Forte = TimeOutSocket.Connect(RuntimeDetail.Ip, RuntimeDetail.Port, 3000);
      // Nagle's algorithm is turned off only for the raspbian and pixtend_v2 platforms.
      _socket2Forte.NoDelay = RuntimeDetail.Platform == BrivoViaDevicePlatform.raspbian ||
                              RuntimeDetail.Platform == BrivoViaDevicePlatform.pixtend_v2;
      _socket2ForteStream = _socket2Forte.GetStream();
      _socket2ForteOutputStream = new BinaryWriter(_socket2ForteStream);
      _socket2ForteInputStream = new BinaryReader(_socket2ForteStream);
      // Replies left over from an earlier connection are not in the new stream, so the count
      // restarts.
      _unreadResponses = 0;
    }

    public void Disconnect()
    {
      if (_socket2Forte == null)
        return;
      _socket2Forte.Close();
      do
      {
        /*Wait for the connection to be closed*/
      } while (!_socket2Forte.Connected && _timeOutFunc(new Stopwatch(), 5000));
      // A socket still connected after Close is reported through the message service.
      if (_socket2Forte.Connected)
        _messageService.ShowError("Socket could not be closed for runtime: " + RuntimeDetail.RuntimeName);
    }

    public string SendRequest(string destination, string request, bool waitResponse)
    {
      Stopwatch stopWatch = Stopwatch.StartNew();
      lock (_locker)
      {
        try
        {
          // Nothing is written on a null or closed socket; the caller gets Error_ConnectionFailed
          // with the code NullSocket or NoConnection.
          if (_socket2Forte != null && _socket2Forte.Connected)
          {
            WriteString2Stream(destination);
            WriteString2Stream(request);
            _socket2ForteOutputStream.Flush();
          }
          else
          {
            return _socket2Forte == null
                     ? string.Format(Commands.Default.Error_ConnectionFailed, "NullSocket",
                                     "Null instance of socket")
                     : string.Format(Commands.Default.Error_ConnectionFailed, "NoConnection",
                                     "Socket not connected");
          }
        }
        catch (Exception ex)
        {
          // A failed write drops the connection, and the request is not counted as unread.
          Disconnect();
          return string.Format(Commands.Default.Error_RequestSendingFailed, ex.GetType(), ex.Message);
        }

        // Without waiting, the reply stays in the stream; it is counted, and the next request that
        // waits reads past it to its own reply.
        if (!waitResponse)
        {
          _unreadResponses++;
          return null;
        }

        // Read answer
        try
        {
          // 5 sec timeout
          var reponsestopWatch = Stopwatch.StartNew();
          var timer = new Stopwatch();
          timer.Start();
          string result;
          // The replies left unread before this request come first and are read past.
          var unreadResponses = _unreadResponses;
          _unreadResponses = 0;
          do
          {
            // The timer is not restarted per reply, so the 5000 ms covers all replies of this
            // call.
            do
            {
            } while (!(_socket2ForteStream.DataAvailable) && timer.ElapsedMilliseconds < 5000);
            if (_socket2ForteStream.DataAvailable)
            {
              _socket2ForteInputStream.ReadByte();
              var marshalled = _socket2ForteInputStream.ReadBytes(2);
              // The length arrives high byte first and is swapped for BitConverter on a
              // little-endian host: 0x01 0x2C gives 300.
              var messageSize =
                BitConverter.ToInt16(new[] { marshalled[1], marshalled[0]}, 0);
              result = Encoding.GetEncoding(1252).GetString(_socket2ForteInputStream.ReadBytes(messageSize));
            }
            else
            {
              // The thrown exception is caught below, which disconnects again and returns
              // Error_ResponseReadingFailed.
              Disconnect();
              throw new InvalidOperationException("Data not available to read in socket");
            }
          } while (unreadResponses-- > 0);

          // average time between request and response
          _avgtime = (_avgtime + reponsestopWatch.ElapsedMilliseconds)/2;

          return result;
        }
        catch (Exception ex)
        {
          Disconnect();
          return string.Format(Commands.Default.Error_ResponseReadingFailed, ex.GetType(), ex.Message);
        }
      }
    }

    /// <remarks>
    /// Serializes the string as an IEC string: tag byte, big-endian length and Windows-1252 bytes.
    /// </remarks>
    private void WriteString2Stream(string value)
    {
      
      /// Write Tag class and type (one byte)
      byte[] temp = BitConverter.GetBytes(Asn1TagIecString);
      // On a little-endian host the first byte of the int is 0x50.
      _socket2ForteOutputStream.Write(temp[0]);

      // Write length (two bytes big-endian)
      temp = BitConverter.GetBytes((Int16)value.Length);
      _socket2ForteOutputStream.Write(temp[1]);
      _socket2ForteOutputStream.Write(temp[0]);

      // Write Windows-1252 representation
      var encoded = Encoding.GetEncoding(1252).GetBytes(value);
      _socket2ForteOutputStream.Write(encoded);

    }

    /// <summary>
    /// Registers a resolved provider once per unique name; a name already registered keeps its
    /// first instance.
    /// </summary>
    public void RegisterCommHandler(string uniqueName)
    {
      if (Dependency.ContainsInstance<ICommServiceProvider>(uniqueName))
        return;
      var instance = Dependency.Resolve<ICommServiceProvider>();
      Dependency.RegisterInstance(uniqueName, instance);
    }
  }
}
