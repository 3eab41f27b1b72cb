namespace BrivoVia.Infrastructure.Commands
{
    /// <summary>
    /// Result that a project command hands to its completion handler. Failed means the command ran
    /// to its end without success; an exception is no state here, it goes to the fault handler.
    /// </summary>
    public enum CompletionState
    {
        Success,
        Failed,
        Cancelled
    }
}
