/*
 * Hosts a run-environment document as an editor whose content area switches between the
 * environment page and per-device pages: dashboard, services and app configuration.
 * Event-aggregator messages drive it. Each handler first checks that the message is for this
 * editor's id, file path or environment name. It then moves _primaryPage, navigates through
 * EnvironmentVm.NavigationService, and brings HasSelection and IsActive into line. _primaryPage
 * starts as the imported EnvironmentVm and every go-back path resets it to that page. Load, save,
 * rename, copy, paste and delete are forwarded to EnvironmentVm, and DeInitialize removes all six
 * subscriptions only when the document is closing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.Interfaces;
using NorvaRio.ViewModels;
using Prism.Events;
using System.ComponentModel.Composition;
using DeviceInfo = BrivoVia.Infrastructure.Events.DeviceInfo;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class RunEnvironmentEditorViewModel : ActiveDocumentViewModel
    {
        /// <summary>
        /// Id returned by ModelProvider.LoadEnvironment; handlers compare it with incoming editor
        /// ids, and Guid.Empty means no environment was loaded.
        /// </summary>
        private Guid _editorId;
        /// <summary>
        /// Page currently shown and receiving IsActive, HasSelection and DeleteSelection; it is set
        /// together with the EnvironmentVm import, so it is non-null once composition has run.
        /// </summary>
        private IDocumentPage _primaryPage;
        /// <summary>
        /// Remembered with _primaryPage so that a repeated request for the same page and target is
        /// ignored.
        /// </summary>
        private NavigationTarget _primaryPageCurrentTarget;
        private Visibility _showTileNavigation;
        private EnvironmentViewModel _environmentVm;
        private readonly IEventAggregator _eventAggregator;
        public ICommand HomeCommand { get; private set; }

        public Visibility ShowTileNavigation
        {
            get => _showTileNavigation;
            set => SetProperty(ref _showTileNavigation, value);
        }

        [Import]
        public EnvironmentViewModel EnvironmentVm
        {
            get => _environmentVm;
            set
            {
                // Importing the environment also makes it the home page, which is where every
                // go-back path returns.
                _environmentVm = value;
                _primaryPage = _environmentVm;
            }
        }

        [Import]
        private IProjectManagerService _projectManagerService { get; set; }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        [ImportingConstructor]
        public RunEnvironmentEditorViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            _eventAggregator = eventAggregator;

            HomeCommand = new DelegateCommand(OnHomeCommand);

            // Dirty notifications are handled on the UI thread because they set IsDirty, which
            // bound views observe.
            eventAggregator.GetEvent<EditorGotDirty>().Subscribe(EnvironmentChangedHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<EditorSelectionChanged>().Subscribe(SelectionChangedHandler);

            eventAggregator.GetEvent<RunEnvironmentGoBackNavigation>().Subscribe(OnHomeCommand);
            eventAggregator.GetEvent<NavigateToRequest>().Subscribe(OnNavigationRequest);
            eventAggregator.GetEvent<DeviceEditorActiveEvent>().Subscribe(OpenDevice);
            eventAggregator.GetEvent<SelectDevice>().Subscribe(SelectDeviceHandler);
        }

        /// <summary>
        /// Only requests for this document's file act, and only once the environment view has a
        /// navigation service; every device whose name matches is selected, so duplicate names are
        /// all selected.
        /// </summary>
        private void SelectDeviceHandler(DeviceInfo obj)
        {
            if (obj.FilePath != FileName)
                return;
            if (EnvironmentVm.NavigationService == null)
                return;
            EnvironmentVm.IsActive = true;

            foreach (DeviceExViewModel d in EnvironmentVm.Devices)
            {
                if (d.DeviceName == obj.DeviceName)
                {
                    d.IsSelected = true;
                }
            }
        }

        private void OpenDevice(DeviceInfo deviceinfo)
        {
            //Slight delay before publish the Open device event to ensure Double click from project explorer to open device does not have specificpage issues.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() => { OpenDevicewait(deviceinfo); }));
        }

        /// <summary>
        /// Deferred body of OpenDevice, run through the dispatcher of the thread that raised the
        /// event; for each matching device it opens the app configuration and then selects the
        /// device.
        /// </summary>
        private void OpenDevicewait(DeviceInfo deviceinfo)
        {
            if (deviceinfo.FilePath != FileName)
                return;
            if (EnvironmentVm.NavigationService == null)
                return;
            EnvironmentVm.IsActive = true;

            foreach (DeviceExViewModel d in EnvironmentVm.Devices)
            {
                if (d.DeviceName == deviceinfo.DeviceName)
                {
                    d.OpenAppConfigurationCmdHandler(d);
                    d.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Skips requests for other editors, view models that are not IDocumentPage, and a repeat
        /// of the current page and target. Otherwise it deactivates the old page, activates the new
        /// one, copies its HasSelection and navigates to the view mapped from the target.
        /// </summary>
        private void OnNavigationRequest(NavigationArgs obj)
        {
            if (obj.EditorId != _editorId)
                return;

            var viewModel = obj.ViewModel as IDocumentPage;
            if (viewModel == null)
                return;

            // For example, a second AppConfiguration request for the page already shown returns
            // here, so the navigation stack does not grow.
            if (_primaryPage == viewModel && _primaryPageCurrentTarget == obj.Target)
                return;

            _primaryPageCurrentTarget = obj.Target;

            _primaryPage.IsActive = false;
            _primaryPage = viewModel;
            HasSelection = _primaryPage.HasSelection;
            _primaryPage.IsActive = true;

            switch (obj.Target)
            {
                case NavigationTarget.DeviceDashboard:
                    EnvironmentVm.NavigationService.Navigate("DeviceDashboardView", obj.ViewModel, null);
                    ShowTileNavigation = Visibility.Visible;
                    break;
                case NavigationTarget.ServiceRegistry:
                    EnvironmentVm.NavigationService.Navigate("DeviceServicesView", obj.ViewModel, null);
                    ShowTileNavigation = Visibility.Visible;
                    break;
                case NavigationTarget.AppConfiguration:
                    EnvironmentVm.NavigationService.Navigate("DeviceAppConfigurator", obj.ViewModel, null);
                    ShowTileNavigation = Visibility.Visible;
                    break;
                default:
                    // Target values other than the three mapped views raise
                    // ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Go-back handler for the event form. It acts only when the payload names this
        /// environment, which OnDocumentRenamed keeps equal to the file name without its extension.
        /// Unlike the command form, it leaves the document's own IsActive unchanged.
        /// </summary>
        private void OnHomeCommand(string RunEnvName)
        {
            if (EnvironmentVm.NavigationService == null)
                return;

            if (EnvironmentVm.EnvironmentName != RunEnvName)
                return;
            
            // Steps back a single page at most, then resets the home page's state even when there
            // was nothing to go back from.
            if (EnvironmentVm.NavigationService.CanGoBack)
                EnvironmentVm.NavigationService.GoBack();

            _primaryPage = EnvironmentVm;
            HasSelection = _primaryPage.HasSelection;
            _primaryPage.IsActive = true;
        }

        /// <summary>
        /// Target of HomeCommand; it also makes the whole document active before activating the
        /// environment page.
        /// </summary>
        private void OnHomeCommand()
        {
            if (EnvironmentVm.NavigationService == null)
                return;

            if (EnvironmentVm.NavigationService.CanGoBack)
                EnvironmentVm.NavigationService.GoBack();

            _primaryPage = EnvironmentVm;
            HasSelection = _primaryPage.HasSelection;
            IsActive = true;
            _primaryPage.IsActive = true;
        }

        public override void OnDeviceReNavigate()
        {
            base.OnDeviceReNavigate();
            DeviceReNavigation();
        }

        /// <summary>
        /// Runs only when the current page is a DeviceAppVm that can be left. It steps back to the
        /// environment and then re-requests AppConfiguration for every app whose DeviceName matches
        /// the app just left, selecting that app's device. The requests go through
        /// OnNavigationRequest, so only apps whose EditorId equals _editorId actually navigate.
        /// When several apps match, the last one stays shown. Any exception ends the method with
        /// nothing further done.
        /// </summary>
        private void DeviceReNavigation()
        {
            try
            {
                if (EnvironmentVm != null && EnvironmentVm.NavigationService.CanGoBack &&
                    EnvironmentVm.NavigationService.Current is DeviceAppVm _v)
                {
                    EnvironmentVm.NavigationService.GoBack();
                }
                else
                    return;
                _primaryPage = EnvironmentVm;
                HasSelection = _primaryPage.HasSelection;
                _primaryPage.IsActive = true;
                foreach (DeviceExViewModel d in EnvironmentVm.Devices)
                {
                    foreach (DeviceAppVm vm in d.DeviceApps)
                    {
                        if (vm.DeviceName == _v.DeviceName)
                        {
                            NavigationArgs _args = new NavigationArgs()
                            {
                                EditorId = vm.EditorId,
                                Target = NavigationTarget.AppConfiguration,
                                ViewModel = vm
                            };

                            if (_args != null)
                            {
                                d.IsSelected = true;
                                OnNavigationRequest(_args);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            { 
            
            }
        }

        /// <summary>
        /// Updates HasSelection from the current page; IsActive can be switched on here but is
        /// never switched off.
        /// </summary>
        private void SelectionChangedHandler(Guid editorId)
        {
            if (_editorId != editorId)
                return;

            HasSelection = _primaryPage.HasSelection;
            if (!IsActive)
                IsActive = _primaryPage.IsActive;
        }

        /// <summary>
        /// The environment is always deinitialized, but unsubscribing and base.DeInitialize happen
        /// only when the document is closing, so a document that is not closing keeps reacting to
        /// events.
        /// </summary>
        public override void DeInitialize(bool IsDocumentClosing)
        {
            EnvironmentVm.DeInitialize(IsDocumentClosing);
            if (!IsDocumentClosing)
                return;

            _eventAggregator.GetEvent<EditorGotDirty>().Unsubscribe(EnvironmentChangedHandler);
            _eventAggregator.GetEvent<EditorSelectionChanged>().Unsubscribe(SelectionChangedHandler);
            _eventAggregator.GetEvent<RunEnvironmentGoBackNavigation>().Unsubscribe(OnHomeCommand);
            _eventAggregator.GetEvent<NavigateToRequest>().Unsubscribe(OnNavigationRequest);
            _eventAggregator.GetEvent<DeviceEditorActiveEvent>().Unsubscribe(OpenDevice);
            _eventAggregator.GetEvent<SelectDevice>().Unsubscribe(SelectDeviceHandler);

            base.DeInitialize(IsDocumentClosing);
        }

        private void EnvironmentChangedHandler(Guid editorId)
        {
            if (_editorId != editorId)
                return;

            IsDirty = true;
        }

        /// <summary>
        /// Loading stays true across the base load and the environment load. If LoadEnvironment
        /// returns Guid.Empty, EnvironmentVm is left unloaded while _editorId is empty.
        /// </summary>
        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);
            _editorId = ModelProvider.LoadEnvironment(documentPath);
            if (_editorId != Guid.Empty)
                EnvironmentVm.LoadEnvironment(_editorId);
            Loading = false;
        }

        public override void OnActiveChanged()
        {
            base.OnActiveChanged();
            // Keeps the shown page's activity in step with the document's.
            _primaryPage.IsActive = IsActive;
        }

        public override void OnEditTypeChanged()
        {
            base.OnEditTypeChanged();
            // Maps the document edit type to the environment's run mode one-to-one; any other
            // value throws.
            switch (EditType)
            {
                case EditType.Editor:
                    EnvironmentVm.RunMode = RunMode.Editor;
                    break;
                case EditType.Monitor:
                    EnvironmentVm.RunMode = RunMode.Monitor;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void ModificationOfElement(string doucmentFileName, ModifiedElementInfo aeInfo)
        {
            // Loading is held true while both the base and the environment apply the change.
            Loading = true;

            base.ModificationOfElement(doucmentFileName, aeInfo);

            EnvironmentVm.ModificationOfElement(aeInfo);
            Loading = false;
        }
        public override void RenameElements(string doucmentFileName, ApplicationElementInfo aeInfo)
        {
            Loading = true;
            base.RenameElements(doucmentFileName, aeInfo);
            // The environment is looked up again by file name and _editorId is replaced, so later
            // event filtering uses the returned id.
            _editorId = ModelProvider.LoadEnvironment(doucmentFileName);
            if (_editorId != Guid.Empty)
                EnvironmentVm.RenameElements(_editorId, aeInfo);
            Loading = false;
        }
        public override void OnDocumentRenamed(DocumentInfo obj)
        {
            base.OnDocumentRenamed(obj);
            // For example a file named Line1.env gives the environment name Line1, which
            // OnHomeCommand(string) then matches.
            EnvironmentVm.EnvironmentName = System.IO.Path.GetFileNameWithoutExtension(FileName);
        }

        public override void OnSave()
        {
            // base.OnSave runs only when the environment reports a successful save; otherwise the
            // save stops here.
            if (!EnvironmentVm.SaveEnvironment(_editorId, FileName))
                return;
            base.OnSave();
        }

        public override void OnCopy()
        {
            EnvironmentVm.OnCopy();
            base.OnCopy();
        }

        public override void OnPaste()
        {
            EnvironmentVm.OnPaste();
            base.OnPaste();
        }

        public override void OnDeleteSelection()
        {
            base.OnDeleteSelection();
            // Deletion goes to whichever page is shown, not always to the environment.
            _primaryPage.DeleteSelection();
        }
    }
}
