/*
 * Contract for posting output-window messages and for switching the source the window shows.
 */
using BrivoVia.Infrastructure.Types.Output;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IOutputMessageManager
    {
        /// <summary>
        /// Every parameter after the message is optional: no id, level 0, the Info type and the
        /// Project source.
        /// </summary>
        void PostOutputMessage(string message, int? id = null, int level = 0, OutputWindowMessageType type = OutputWindowMessageType.Info,
            OutputWindowSourceType sourceType = OutputWindowSourceType.Project);

        void PostOutputMessage(string message, OutputWindowMessageType type, OutputWindowSourceType outputWindowSourceType);
        void ChangeOutputWindowSource(OutputWindowSourceType type);
    }
}
