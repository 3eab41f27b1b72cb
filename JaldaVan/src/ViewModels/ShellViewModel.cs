using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace JaldaVan.ViewModels
{
    /// <summary>
    /// The main window's view model: its title follows the loaded project, its configuration list
    /// follows the project's run environments, and it handles the application's Exit command.
    /// </summary>
    [Export]
    public class ShellViewModel : BindableBase
    {
        private const string ApplicationName = "BrivoVia";

        private readonly IEventAggregator _eventAggregator;
        private string _title = ApplicationName;
        private List<string> _configurations = new List<string>();
        private string _activeConfiguration;
        private bool _updatingConfigurations;

        [ImportingConstructor]
        public ShellViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Created with the shell, so that its New, Open, Export and Close handlers are registered
        /// on the application commands at start-up.
        /// </summary>
        [Import]
        private IProjectManagerService ProjectManager { get; set; }

        /// <summary>
        /// Created with the shell, so that its Save, Delete, Copy, Paste, Undo and Redo handlers are
        /// registered on the application commands at start-up.
        /// </summary>
        [Import]
        private IDocumentManager DocumentManager { get; set; }

        /// <summary>
        /// Raised by the Exit command; the shell closes itself.
        /// </summary>
        public event EventHandler CloseRequested;

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Names of the project's run environments.
        /// </summary>
        public List<string> Configurations
        {
            get => _configurations;
            private set => SetProperty(ref _configurations, value);
        }

        /// <summary>
        /// The active run environment; choosing one asks the project manager to make it the
        /// default.
        /// </summary>
        public string ActiveConfiguration
        {
            get => _activeConfiguration;
            set
            {
                if (SetProperty(ref _activeConfiguration, value) && !_updatingConfigurations && !string.IsNullOrEmpty(value))
                {
                    _eventAggregator.GetEvent<ConfigurationChangedEvent>().Publish(new ConfigurationInfo
                    {
                        EventType = ConfigurationEventType.SetDefaultConfiguration,
                        Name = value
                    });
                }
            }
        }

        public void Initialize()
        {
            _eventAggregator.GetEvent<ProjectLoaded>().Subscribe(OnProjectLoaded);
            _eventAggregator.GetEvent<ProjectModified>().Subscribe(OnProjectModified);
            _eventAggregator.GetEvent<ProjectClosedEvent>().Subscribe(OnProjectClosed);
            _eventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(OnConfigurationChanged);

            ApplicationCommands.Exit.RegisterCommand(new DelegateCommand(OnExit));
        }

        /// <summary>
        /// Called as the shell closes: closes the documents (a dirty one asks to be saved) and then
        /// publishes ApplicationExitEvent. Returns false when the user cancels.
        /// </summary>
        public bool CanClose()
        {
            if (!DocumentManager.CloseAllDocuments())
            {
                return false;
            }
            _eventAggregator.GetEvent<ApplicationExitEvent>().Publish();
            return true;
        }

        private void OnExit()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnProjectLoaded(string projectFileName)
        {
            SetProjectTitle(Path.GetFileNameWithoutExtension(projectFileName));
        }

        /// <summary>
        /// A renamed root renames the project file, so the name is read again.
        /// </summary>
        private void OnProjectModified(bool modified)
        {
            SetProjectTitle(ProjectManager.GetProjectName());
        }

        private void OnProjectClosed(string projectName)
        {
            Title = ApplicationName;
        }

        private void SetProjectTitle(string projectName)
        {
            Title = string.IsNullOrEmpty(projectName) ? ApplicationName : projectName + " - " + ApplicationName;
        }

        private void OnConfigurationChanged(ConfigurationInfo info)
        {
            if (info.EventType == ConfigurationEventType.SetDefaultConfiguration)
            {
                return;
            }
            // Set from the project manager, so that nothing is sent back to it.
            _updatingConfigurations = true;
            try
            {
                if (info.EventType == ConfigurationEventType.ProjectFileChanged)
                {
                    Configurations = ProjectManager.GetConfigurations() ?? new List<string>();
                }
                ActiveConfiguration = ProjectManager.GetActiveConfiguration();
            }
            finally
            {
                _updatingConfigurations = false;
            }
        }
    }
}
