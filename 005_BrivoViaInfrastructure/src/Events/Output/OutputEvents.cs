using BrivoVia.Infrastructure.Types.Output;
using Prism.Events;

namespace BrivoVia.Infrastructure.Events.Output
{
    /// <summary>
    /// A message for the output window.
    /// </summary>
    public class OutputPostedEvent : PubSubEvent<OutputMessage> { }

    /// <summary>
    /// The output window switches to the given source.
    /// </summary>
    public class OutputWindowSourceChangedEvent : PubSubEvent<OutputWindowSourceType> { }
}
