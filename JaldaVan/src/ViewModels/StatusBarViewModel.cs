using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Types.Output;
using Prism.Events;
using Prism.Mvvm;

namespace JaldaVan.ViewModels
{
    /// <summary>
    /// The status bar: the text, progress and state the status-bar notifier posts.
    /// </summary>
    [Export]
    public class StatusBarViewModel : BindableBase
    {
        private string _message = "Ready";
        private int _progressValue;
        private StatusBarStatus _status = StatusBarStatus.Ready;

        [ImportingConstructor]
        public StatusBarViewModel(IEventAggregator eventAggregator)
        {
            // Services post from their worker threads; the bar is changed on the UI thread.
            eventAggregator.GetEvent<StatusBarMessageEvent>().Subscribe(OnStatusBarMessage, ThreadOption.UIThread);
        }

        public string Message
        {
            get => _message;
            private set => SetProperty(ref _message, value);
        }

        public int ProgressValue
        {
            get => _progressValue;
            private set => SetProperty(ref _progressValue, value);
        }

        public StatusBarStatus Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        private void OnStatusBarMessage(StatusBarMessage message)
        {
            Message = message.Message;
            ProgressValue = message.ProgressValue;
            Status = message.Status;
        }
    }
}
