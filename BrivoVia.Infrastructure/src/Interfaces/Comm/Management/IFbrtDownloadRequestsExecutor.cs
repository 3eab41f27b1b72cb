/*
 * Extends IForteDownloadRequestsExecutor with writing the value of a named runtime parameter.
 */
namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    public interface IFbrtDownloadRequestsExecutor : IForteDownloadRequestsExecutor
    {
        bool WriteRuntimeParameter(string property, string value);
    }
}
