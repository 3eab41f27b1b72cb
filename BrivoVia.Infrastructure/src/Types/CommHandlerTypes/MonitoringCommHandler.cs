/*
 * Empty abstract base marking monitoring handlers as an IDataStream; it declares no members
 * itself.
 */
using BrivoVia.Infrastructure.Interfaces.Comm;
using BrivoVia.Infrastructure.Schemas.Monitoring;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Monitoring;

namespace BrivoVia.Infrastructure.Types.CommHandlerTypes
{
    public abstract class MonitoringCommHandler : IDataStream
    {
    }
}
