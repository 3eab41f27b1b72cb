namespace BrivoVia.Infrastructure.Types.Output
{
    /// <summary>
    /// One line for the output window, published as an event.
    /// </summary>
    public class OutputMessage
    {
        public OutputWindowSourceType SourceType { get; set; }

        public string Message { get; set; }

        public OutputWindowMessageType MessageType { get; set; }

        public int MessageIndentLevel { get; set; }
    }
}
