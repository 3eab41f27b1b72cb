/*
 * Edits one device document that holds several pages: the device page, a dashboard, app
 * configuration and a services view. Exactly one of these pages is primary and receives active
 * state, selection and delete. NavigateToRequest messages carrying this editor's id switch the
 * primary page and drive DeviceVm's NavigationService. Editor-scoped events are filtered against
 * the id that LoadFromFile obtains, and saving writes DeviceVm back into the device model and then
 * to the file.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types;
using NorvaRio.ViewModels;
using Prism.Events;
using NorvaRio.Interfaces;
using NorvaRio.Services;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceEditorExViewModel : ActiveDocumentViewModel
    {
        #region properties

        /// <summary>
        /// Guid.Empty until LoadFromFile gets an id from the model provider; every editor-scoped
        /// event is compared against it.
        /// </summary>
        private Guid _editorId;
        /// <summary>
        /// The page that receives IsActive, HasSelection and DeleteSelection. The DeviceVm setter
        /// makes it the device page, and navigation and Home replace it.
        /// </summary>
        private IDocumentPage _primaryPage;
        /// <summary>
        /// Together with the page, this makes a repeated request for the same page and target a
        /// no-op.
        /// </summary>
        private NavigationTarget _primaryPageCurrentTarget;

        public ICommand HomeCommand { get; private set; }

        public ICommand EditorActiveCommand { get; private set; }

        /// <summary>
        /// The default value of Visibility is Visible; in this class, navigation only ever sets it
        /// to Visible.
        /// </summary>
        private Visibility _showTileNavigation;

        public Visibility ShowTileNavigation
        {
            get { return _showTileNavigation; }
            set { SetProperty(ref _showTileNavigation, value, "ShowTileNavigation"); }
        }


        [Import]
        private DocumentManager DocumentManager { get; set; }
        /// <summary>
        /// Importing the device page also makes it the primary page, before any navigation has
        /// happened.
        /// </summary>
        [Import]
        public DeviceExViewModel DeviceVm
        {
            get { return _deviceVm; }
            set
            {
                _deviceVm = value;
                _primaryPage = value;
            }
        }
        [Import]
        private IModelProvider ModelProvider { get; set; }

        public ApplicationManager _syncAppManager { get; private set; }

        #endregion

        [ImportingConstructor]
        public DeviceEditorExViewModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            _eventAggregator = eventAggregator;
            HomeCommand = new DelegateCommand(OnHomeCommand);
            EditorActiveCommand = new DelegateCommand(EditorActiveCommandHandler);
            BrivoViaDeviceSyncData = new ObservableCollection<BrivoViaDevice>();
            eventAggregator.GetEvent<NavigateToRequest>().Subscribe(OnNavigationRequest);
            // Dirty notifications are delivered on the UI thread; the other two subscriptions use
            // Prism's default delivery.
            eventAggregator.GetEvent<EditorGotDirty>().Subscribe(DeviceChangedHandler, ThreadOption.UIThread);
            eventAggregator.GetEvent<EditorSelectionChanged>().Subscribe(SelectionChangedHandler);
        }

        private void EditorActiveCommandHandler()
        {
        }

        private void OnNavigationRequest(NavigationArgs obj)
        {
            // Every device editor receives these requests, so only those carrying this editor's id
            // are handled.
            if (_editorId != obj.EditorId) return;
            var page = obj.ViewModel as IDocumentPage;
            if (page == null) return;
            // The same page with a different target still navigates.
            if (_primaryPage == page && _primaryPageCurrentTarget == obj.Target) return;

            _primaryPageCurrentTarget = obj.Target;

            // The old page is deactivated before the new one is activated, and HasSelection is
            // copied from the new page, so only one page is active at a time.
            _primaryPage.IsActive = false;
            _primaryPage = page;
            HasSelection = _primaryPage.HasSelection;
            _primaryPage.IsActive = true;
            // An unlisted target throws after the primary page has already been switched.
            switch (obj.Target)
            {
                case NavigationTarget.DeviceDashboard:
                    DeviceVm.NavigationService.Navigate("DeviceDashboardView", obj.ViewModel, null);
                    ShowTileNavigation = Visibility.Visible;
                    break;
                case NavigationTarget.AppConfiguration:
                    DeviceVm.NavigationService.Navigate("DeviceAppConfigurator", obj.ViewModel, null);
                    ShowTileNavigation = Visibility.Visible;
                    break;
                case NavigationTarget.ServiceRegistry:
                    DeviceVm.NavigationService.Navigate("DeviceServicesView", obj.ViewModel, null);
                    ShowTileNavigation = Visibility.Visible;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnHomeCommand()
        {
            if (DeviceVm.NavigationService.CanGoBack)
                DeviceVm.NavigationService.GoBack();
            // Home always makes the device page primary, even when there was nothing to go back
            // to; the page it leaves is turned off, so only one page is active.
            _primaryPage.IsActive = false;
            _primaryPage = DeviceVm;
            HasSelection = _primaryPage.HasSelection;
            _primaryPage.IsActive = true;
        }

        public override void OnDeviceReNavigate()
        {
            base.OnDeviceReNavigate();
            DeviceReNavigation();
        }

        /// <summary>
        /// Returns from an app page to the device page, then navigates again to the app with the
        /// same AppName. For example, with app "Pump" shown, it goes back, makes DeviceVm primary,
        /// finds "Pump" in DeviceApps and requests its AppConfiguration page.
        /// </summary>
        private void DeviceReNavigation()
        {
            try
            {
                DeviceAppVm app;
                // With no back history there is nothing to re-navigate, and the method leaves
                // everything unchanged.
                if (DeviceVm != null && DeviceVm.NavigationService.CanGoBack)
                {
                    app = DeviceVm.NavigationService.Current as DeviceAppVm;
                    DeviceVm.NavigationService.GoBack();
                }
                else
                {
                    return;
                }

                _primaryPage.IsActive = false;
                _primaryPage = DeviceVm;
                HasSelection = _primaryPage.HasSelection;
                _primaryPage.IsActive = true;

                // Each app with a matching name produces a request. OnNavigationRequest acts only
                // when that app's EditorId equals this editor's id.
                foreach (DeviceAppVm deviceAppVm in DeviceVm.DeviceApps)
                {
                    if (deviceAppVm.AppName == app.AppName)
                    {
                        var navArg = new NavigationArgs()
                        {
                            EditorId = deviceAppVm.EditorId,
                            Target = NavigationTarget.AppConfiguration,
                            ViewModel = deviceAppVm
                        };
                        if (navArg != null)
                            OnNavigationRequest(navArg);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        private void SelectionChangedHandler(Guid editorId)
        {
            if (_editorId != editorId) return;
            // The selection state is read back from the primary page, and a selection change also
            // makes this document active.
            HasSelection = _primaryPage.HasSelection;
            if (!IsActive) IsActive = true;
        }

        private void DeviceChangedHandler(Guid editorId)
        {
            if (_editorId != editorId) return;
            // Only notifications for this editor's id mark the document dirty.
            IsDirty = true;
        }

        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);
            // If the provider returns Guid.Empty or has no model for the id, DeviceVm is never
            // loaded and the load stops there.
            _editorId = ModelProvider.LoadDevice(documentPath);
            var device = ModelProvider.GetDeviceModel(_editorId);
            if (_editorId == Guid.Empty || device == null)
            {
                Loading = false;
                return;
            }
            // DeviceVm receives the editor id before loading so that its own events carry the id
            // this editor filters on.
            DeviceVm.EditorId = _editorId;
            DeviceVm.LoadFromFile(documentPath);
            Loading = false;
        }

        public override void OnActiveChanged()
        {
            base.OnActiveChanged();
            // Only the primary page follows this document's active state; the other pages keep
            // their current flag.
            _primaryPage.IsActive = IsActive;
        }

        public override void OnDocumentRenamed(DocumentInfo obj)
        {
            base.OnDocumentRenamed(obj);
            // DeviceVm.UpdateType is handed FileName after the base class has handled the rename.
            DeviceVm.UpdateType(FileName);
        }

        public override void OnSave()
        {
            // The model is written first and saved to the file next. base.OnSave runs only after
            // the file write succeeds, so a failed write leaves the document still marked as
            // changed. The model is found by the id it was loaded under, since the device view
            // model takes a fresh DeviceId when it loads.
            var device = ModelProvider.GetDeviceModel(_editorId);
            // With no model for the id, nothing is written and base.OnSave is not called.
            if (device == null) return;
            DeviceVm.SaveToModel(device);
            try
            {
                device.SaveToFile(FileName);
            }
            catch (Exception)
            {
                return;
            }
            base.OnSave();
        }

        public override void OnDeleteSelection()
        {
            base.OnDeleteSelection();
            // Deletion acts on whichever page is primary at the time.
            _primaryPage.DeleteSelection();
        }

        /// <summary>
        /// Backing field for DeviceVm; its setter also assigns _primaryPage.
        /// </summary>
        private DeviceExViewModel _deviceVm;
        public ObservableCollection<BrivoViaDevice> BrivoViaDeviceSyncData;
        private IEventAggregator _eventAggregator;
        private bool m_isValueCorrect;
    }
}
