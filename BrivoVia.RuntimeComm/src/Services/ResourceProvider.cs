/*
 * Builds Resource objects for MEF consumers of IResourceProvider: each method pairs the given name
 * with a freshly created embedded, remote or panel resource object. Nothing is cached, so every
 * call returns a new Resource.
 */
using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Runtime.Resource;
using BrivoVia.Infrastructure.Types.Runtime.Resource.Fbrt;
using BrivoVia.Infrastructure.Types.Runtime.Resource.Forte;

namespace BrivoVia.RuntimeComm.Services
{
    [Export(typeof(IResourceProvider))]
    public class ResourceProvider : IResourceProvider
    {
        public Resource GetEmbeddedResource(string name)
        {
            return new Resource(new EmbeddedResource(), name);
        }

        public Resource GetRemoteResource(string name)
        {
            return new Resource(new RemoteResource(), name);
        }

        public Resource GetPanelResource(string name)
        {
            return new Resource(new PanelResource(), name);
        }
    }
}
