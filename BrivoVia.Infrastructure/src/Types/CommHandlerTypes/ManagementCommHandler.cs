/*
 * Empty abstract base marking management handlers as an IDataStream; it declares no members
 * itself.
 */
using BrivoVia.Infrastructure.Interfaces.Comm;
using BrivoVia.Infrastructure.Management;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Management;

namespace BrivoVia.Infrastructure.Types.CommHandlerTypes
{
    public abstract class ManagementCommHandler : IDataStream
    {
    }
}
