/*
 * Contract for sending map and tag requests to a Melrevio runtime, with Connect taking the
 * runtime's details.
 */
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    /// <summary>
    /// Sends tag mapping requests to an Melrevio runtime.
    /// </summary>
    public interface IMappingRequestResponseHandler
    {
        void Connect(RuntimeDetail runtimeDetail);

        /// <summary>
        /// Each of the five request methods takes a whole MelrevioMappingRequest and returns
        /// whether it succeeded.
        /// </summary>
        bool CreateMap(MelrevioMappingRequest request);

        bool CreateTag(MelrevioMappingRequest request);

        bool UpdateTag(MelrevioMappingRequest request);

        bool EndMap(MelrevioMappingRequest request);

        bool DeleteTag(MelrevioMappingRequest request);
    }
}
