/*
 * Empty abstract base marking mapping handlers as an IDataStream, with no own members.
 */
using BrivoVia.Infrastructure.Interfaces.Comm;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Common;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping;

namespace BrivoVia.Infrastructure.Types.CommHandlerTypes
{
    public abstract class MappingCommHandler : IDataStream
    {
    }
}
