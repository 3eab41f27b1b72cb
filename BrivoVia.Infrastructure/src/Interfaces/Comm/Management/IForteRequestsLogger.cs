/*
 * Contract exposing a log StreamWriter whose target path can be changed.
 */
using System.IO;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    public interface IForteRequestsLogger
    {
        StreamWriter LogWriter { get; }

        bool SetLogWriterPath(string path);
    }
}
