using BrivoVia.Infrastructure.Types.Output;

namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// Provides a method for adding and updateing of opertions
    /// </summary>
    public interface IStatusBarNotifier
    {
        /// <summary>
        /// Status bar text and progress for long running operations.
        /// </summary>
        void UpdateTaskProgressValue(int progressValue);
        /// <summary>
        /// progressValue sets the bar, status sets its state, and message is the text shown.
        /// </summary>
        void PostMessage(int progressValue, StatusBarStatus status, string message);
        void PostReadyMessage(string message);
        void PostCompleteMessage(string message);
        void RefreshStatusBar();
        void PostBusyMessage(string message);
    }
}
