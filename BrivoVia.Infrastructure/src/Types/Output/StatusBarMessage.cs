namespace BrivoVia.Infrastructure.Types.Output
{
    /// <summary>
    /// What the status bar shows: the progress bar's value (0 to 100), the status and the text.
    /// </summary>
    public class StatusBarMessage
    {
        public int ProgressValue { get; set; }

        public StatusBarStatus Status { get; set; }

        public string Message { get; set; }
    }
}
