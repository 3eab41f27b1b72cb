/*
 * The short PostOutputMessage overload forwards to the full one, so every message reaches
 * subscribers through the same single Publish call; the manager holds no state besides the event
 * aggregator it is given.
 */
using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Output;
using Prism.Events;

namespace BrivoVia.Infrastructure.Services
{
    /// <summary>
    /// Posts output-window messages as OutputPostedEvent and source switches as
    /// OutputWindowSourceChangedEvent; the output window shows what it receives.
    /// </summary>
    [Export(typeof(IOutputMessageManager))]
    public class OutputMessageManager : IOutputMessageManager
    {
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public OutputMessageManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The id is not shown; level becomes the message's indent level.
        /// </summary>
        public void PostOutputMessage(string message, int? id = null, int level = 0, OutputWindowMessageType type = OutputWindowMessageType.Info,
            OutputWindowSourceType sourceType = OutputWindowSourceType.Project)
        {
            // A new OutputMessage is built on each call, so two posts never share one payload
            // object.
            _eventAggregator.GetEvent<OutputPostedEvent>().Publish(new OutputMessage
            {
                Message = message,
                MessageIndentLevel = level,
                MessageType = type,
                SourceType = sourceType
            });
        }

        public void PostOutputMessage(string message, OutputWindowMessageType type, OutputWindowSourceType outputWindowSourceType)
        {
            // Passes no id and indent level 0, so this overload always posts an unindented message
            // with the given type and source.
            PostOutputMessage(message, null, 0, type, outputWindowSourceType);
        }

        public void ChangeOutputWindowSource(OutputWindowSourceType type)
        {
            // The payload is the bare enum value, not wrapped in an OutputMessage.
            _eventAggregator.GetEvent<OutputWindowSourceChangedEvent>().Publish(type);
        }
    }
}
