/*
 * Contract that looks up a Resource by name from one of three sources: embedded, remote or panel.
 */
using BrivoVia.Infrastructure.Types.Runtime.Resource;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Management
{
    public interface IResourceProvider
    {
        Resource GetEmbeddedResource(string name);

        Resource GetRemoteResource(string name);

        Resource GetPanelResource(string name);
    }
}
