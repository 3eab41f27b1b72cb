using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Types.Output;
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
    }
}
