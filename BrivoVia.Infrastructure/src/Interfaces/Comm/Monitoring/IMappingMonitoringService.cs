/*
 * Contract that converts Melrevio mapping responses and publishes them, registers a comm handler
 * by unique name, and posts mapping output messages.
 */
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping;

namespace BrivoVia.Infrastructure.Interfaces.Comm.Monitoring
{
    public interface IMappingMonitoringService
    {
        void ConvertToMappingResponseAndPublish(MelrevioMappingResponse response);

        void RegisterCommHandler(string uniqueName);

        void PostMappingOutputMessage(string message, OutputWindowMessageType type);
    }
}
