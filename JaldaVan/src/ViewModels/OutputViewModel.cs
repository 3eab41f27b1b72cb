using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Types.Output;
using NorvaRio.ViewModels;
using Prism.Events;

namespace JaldaVan.ViewModels
{
    /// <summary>
    /// The output tool window: keeps every message the output message manager posts and shows
    /// those of the selected source (build, deploy, start, ...).
    /// </summary>
    [Export]
    public class OutputViewModel : ToolItemViewModel
    {
        private readonly List<OutputMessage> _allMessages = new List<OutputMessage>();
        private OutputWindowSourceType _selectedSource = OutputWindowSourceType.Project;
        private ObservableCollection<OutputMessage> _messages = new ObservableCollection<OutputMessage>();

        [ImportingConstructor]
        public OutputViewModel(IEventAggregator eventAggregator)
        {
            Title = "Output";
            SerializationId = "OutputToolWindow";
            DefaultDockSide = ToolItemDockSide.Bottom;
            // Services post from their worker threads; the list is changed on the UI thread.
            eventAggregator.GetEvent<OutputPostedEvent>().Subscribe(OnOutputPosted, ThreadOption.UIThread);
            eventAggregator.GetEvent<OutputWindowSourceChangedEvent>().Subscribe(OnSourceChanged, ThreadOption.UIThread);
        }

        public IEnumerable<OutputWindowSourceType> Sources =>
            Enum.GetValues(typeof(OutputWindowSourceType)).Cast<OutputWindowSourceType>();

        public OutputWindowSourceType SelectedSource
        {
            get => _selectedSource;
            set
            {
                if (SetProperty(ref _selectedSource, value))
                {
                    Messages = new ObservableCollection<OutputMessage>(_allMessages.Where(message => message.SourceType == value));
                }
            }
        }

        /// <summary>
        /// The messages of the selected source, oldest first.
        /// </summary>
        public ObservableCollection<OutputMessage> Messages
        {
            get => _messages;
            private set => SetProperty(ref _messages, value);
        }

        private void OnOutputPosted(OutputMessage message)
        {
            _allMessages.Add(message);
            if (message.SourceType == SelectedSource)
            {
                Messages.Add(message);
            }
        }

        /// <summary>
        /// An operation that starts switches the window to its source and shows it.
        /// </summary>
        private void OnSourceChanged(OutputWindowSourceType source)
        {
            SelectedSource = source;
            IsOpen = true;
        }
    }
}
