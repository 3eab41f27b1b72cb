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

    /// <summary>
    /// The status bar shows the given progress, status and text.
    /// </summary>
    public class StatusBarMessageEvent : PubSubEvent<StatusBarMessage> { }
}
