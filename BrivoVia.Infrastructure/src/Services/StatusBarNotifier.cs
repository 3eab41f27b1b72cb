using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Output;
using Prism.Events;

namespace BrivoVia.Infrastructure.Services
{
    /// <summary>
    /// Posts the whole status bar state (progress, status, text) as StatusBarMessageEvent on
    /// every change; the status bar shows the last one received. Progress-only changes keep the
    /// last status and text.
    /// </summary>
    [Export(typeof(IStatusBarNotifier))]
    public class StatusBarNotifier : IStatusBarNotifier
    {
        private readonly IEventAggregator _eventAggregator;
        private StatusBarStatus _status = StatusBarStatus.Ready;
        private string _message = string.Empty;

        [ImportingConstructor]
        public StatusBarNotifier(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void UpdateTaskProgressValue(int progressValue)
        {
            Publish(progressValue);
        }

        public void PostMessage(int progressValue, StatusBarStatus status, string message)
        {
            _status = status;
            _message = message;
            Publish(progressValue);
        }

        public void PostReadyMessage(string message)
        {
            PostMessage(0, StatusBarStatus.Ready, message);
        }

        public void PostCompleteMessage(string message)
        {
            PostMessage(100, StatusBarStatus.Ready, message);
        }

        /// <summary>
        /// Empties the progress bar, keeping the status and text.
        /// </summary>
        public void RefreshStatusBar()
        {
            Publish(0);
        }

        public void PostBusyMessage(string message)
        {
            PostMessage(0, StatusBarStatus.Busy, message);
        }

        private void Publish(int progressValue)
        {
            _eventAggregator.GetEvent<StatusBarMessageEvent>().Publish(new StatusBarMessage
            {
                ProgressValue = progressValue,
                Status = _status,
                Message = _message
            });
        }
    }
}
