/*
 * Acts as the editor view model for a single device document, turning a device model loaded
 * through ModelProvider into DeviceAppVm instances and writing their state back in SaveToModel.
 * Commands arrive through a shared DeviceCommandsProxy, so every handler first checks its
 * parameter against this instance's DeviceId, EditorId or apps, and only then publishes
 * navigation, selection or monitor events on the event aggregator. A shared _loading flag is set
 * by the load and rename paths so that setters skip dirty notifications and name validation while
 * state is restored, and it also unlocks DeviceType. MEF property imports must be in place before
 * DeviceId, EditorId or ReadOnly are set or a load runs, and DeInitialize removes the collection
 * handler and command registrations again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.Editors.Infrastructure;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using NorvaRio.Interfaces;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// Non-shared creation means each MEF request yields a separate instance, so several device
    /// view models can exist at once and each must ignore shared command invocations meant for
    /// another device.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceExViewModel : BindableBase, DevExpress.Mvvm.ISupportServices, IDocumentPage, IDeviceMoveBehaviour, IDataErrorInfo
    {

        /// <summary>
        /// Created lazily on first read of ServiceContainer, with this view model as owner;
        /// NavigationService is resolved through it.
        /// </summary>
        private DevExpress.Mvvm.IServiceContainer _serviceContainer = null;

        public DevExpress.Mvvm.IServiceContainer ServiceContainer
        {
            get
            {
                return _serviceContainer ?? (_serviceContainer = new DevExpress.Mvvm.ServiceContainer(this));
            }

        }

        /// <summary>
        /// The property grid keeps its current object when nothing is left selected, because
        /// ShowSelectionProperties only attaches when it finds a selected app.
        /// </summary>
        public void DeleteSelection()
        {
            DeviceApps.RemoveAll(dev => dev.IsSelected);
            ShowSelectionProperties();
        }

        private bool _isActive;

        /// <summary>
        /// Has no change notification; turning it on refreshes the property grid, and
        /// AddAppCmdHandler only adds apps while it is true. The Platform setter also sets it to
        /// true.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                if (_isActive)
                {
                    ShowSelectionProperties();
                }
            }
        }

        /// <summary>
        /// Is there any application or anything else selected at the moment
        /// </summary>
        public bool HasSelection
        {
            // Evaluated on each read and raises no change notification, so bindings will not
            // update when the selection changes.
            get { return DeviceApps.Any(dev => dev.IsSelected); }
        }


        /// <summary>
        /// Dragging ended on the device to get to its final position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="_dragStart_X"></param>
        /// <param name="_dragStart_Y"></param>
        public void MoveEnded(object sender, double _dragStart_X, double _dragStart_Y)
        {

        }

        public void PositionChanged(double left, double top)
        {

        }


        #region parameters & variables




        // EventAggregator used to publish/subscribe to events.
        private readonly IEventAggregator _eventAggregator;

        #region attributes imported by MEF so they can be instantiated automatically when the exported attributes are found

        /// <summary>
        /// Imports the data needed to configure the services
        /// </summary>
        [Import] public DeviceServicesViewModel DeviceServiceProvidersVm { get; set; }

        /// <summary>
        /// MEF fills these property imports only after the importing constructor has run, so the
        /// constructor must not touch them; DeviceId, EditorId and ReadOnly setters dereference
        /// DeviceServiceProvidersVm and therefore need the imports present first. AppFactory
        /// supplies the DeviceAppVm for each app added or loaded.
        /// </summary>
        [Import] private ExportFactory<DeviceAppVm> AppFactory { get; set; }

        [Import] private IModelProvider ModelProvider { get; set; }

        [Import] private IProjectManagerService ProjectManager { get; set; }

        [Import] private IPropertyGrid PropertyGrid { get; set; }

        
        [Import] private IBrivoViaLogger Logger { get; set; }

        [Import] private IDependency Dependency { get; set; }

        #endregion attributes imported by MEF so they can be instantiated automatically when the exported attributes are found



        #region commands

        #region commands that come from a command proxy. The command proxy is populated via the command attributes/properties in the views.

        /// <summary>
        /// The command instances are kept in fields so that UnregisterCommand can remove exactly
        /// the same objects that RegisterCommands added to the proxy.
        /// </summary>
        private ICommand _ClearSelection { get; set; }

        private ICommand _SelectElement { get; set; }

        private ICommand _OpenAppConfiguration { get; set; }

        private ICommand _AddApp { get; set; }

        private ICommand _ShowAppBar { get; set; }

        private ICommand _OpenDeviceServices { get; set; }

        private ICommand _ShowDashboard { get; set; }

        private ICommand _OpenAppOrServiceEditor { get; set; }

        #endregion commands that come from a command proxy. The command proxy is populated via the command attributes/properties in the views.

        /// <summary>
        /// Bound to the name editor; the string parameter is the typed name, which
        /// OnLostFocusCommand makes unique before assigning it.
        /// </summary>
        public ICommand LostFocusCommand { get; set; }

        #endregion commands

        #region attributes with public getter and setters to be used as ViewModel attributes or to be bound to controls in the views to hold their values

        private string _deviceType;

        private string _deviceName;

        private string _comment;

        private BrivoViaDevicePlatform _platform;

        private string _ip;

        private string _deployPath;

        private bool _isSelected;

        /// <summary>
        /// While true, SetPropertyEx and the collection handler publish no EditorGotDirty,
        /// DeviceName skips the rename publish, and DeviceType accepts values even when IsInstance
        /// is false.
        /// </summary>
        private bool _loading;

        private Guid _editorId;

        private Guid _deviceId;

        private bool _readOnly;
        #endregion attributes with public getter and setters to be used as ViewModel attributes or to be bound to controls in the views to hold their values





        #endregion parameters & variables

        #region Constructor ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Collections are created here before anything subscribes to them; MEF-imported properties
        /// are still null at this point, so nothing here reads them.
        /// </summary>
        [ImportingConstructor]
        public DeviceExViewModel(IEventAggregator eventAggregator, DeviceCommandsProxy deviceCommands)
        {
            _eventAggregator = eventAggregator;
            _isRunning = false;
            AppsTypes = new ObservableCollection<string>();
            DeviceViewModelTypes = new ObservableCollection<object>();
            DeviceApps = new ObservableCollection<DeviceAppVm>();
            DeviceIcon = new ObservableCollection<string> {"ad"};
            // Every add or remove on DeviceApps marks the editor dirty unless _loading is set;
            // DeInitialize detaches this handler.
            DeviceApps.CollectionChanged += DeviceElements_CollectionChanged;
            RegisterCommands(deviceCommands);
            // Receives monitor requests from any editor; OpenMonitorRequestHandler only
            // republishes when the endpoint id matches an element of one of this device's apps.
            _eventAggregator.GetEvent<OpenMonitorRequest>().Subscribe(OpenMonitorRequestHandler);
            LostFocusCommand = new DevExpress.Mvvm.DelegateCommand<string>(OnLostFocusCommand);
            AppInProviders = new CollectionViewSource();
            // Both views only accept DeviceAppProviderVm items that are ModbusTCPClient or UDP
            // providers, differing only in whether they need out points or in points; their Source
            // is assigned in LoadDevice.
            AppInProviders.Filter += AppInProviders_Filter;

            AppOutProviders = new CollectionViewSource();
            AppOutProviders.Filter += AppOutProviders_Filter;



            IsInstance = false;
            _loading = false;

        }

        #endregion Constructor

        #region Commands -------------------------------- getters of commands, command handlers
        /// <summary>
        /// Each local command is added to the matching command on the shared proxy, so one
        /// invocation from a view reaches every registered device view model; the handlers
        /// therefore filter on the parameter.
        /// </summary>
        private void RegisterCommands(DeviceCommandsProxy deviceCommands)
        {
            _ClearSelection = new DelegateCommand<object>(ClearSelectionCmdHandler);
            _SelectElement = new DelegateCommand<object>(SelectElementCmdHandler);
            _OpenAppConfiguration = new DelegateCommand<object>(OpenAppConfigurationCmdHandler);
            _AddApp = new DelegateCommand<object>(AddAppCmdHandler);
            _ShowAppBar = new DelegateCommand<object>(ShowAppBarCmdHandler);
            _OpenDeviceServices = new DevExpress.Mvvm.DelegateCommand<object>(OnServiceRegistryCommand);
            _ShowDashboard = new DevExpress.Mvvm.DelegateCommand<object>(OnShowDashboardCommand);
            _OpenAppOrServiceEditor = new DevExpress.Mvvm.DelegateCommand<object>(OnAppOrServiceEditorCommand);

            deviceCommands.ClearSelection.RegisterCommand(_ClearSelection);
            deviceCommands.SelectElement.RegisterCommand(_SelectElement);
            deviceCommands.OpenAppConfiguration.RegisterCommand(_OpenAppConfiguration);
            deviceCommands.AddApp.RegisterCommand(_AddApp);
            deviceCommands.ShowAppBar.RegisterCommand(_ShowAppBar);
            deviceCommands.OpenDeviceServices.RegisterCommand(_OpenDeviceServices);
            deviceCommands.ShowDashboard.RegisterCommand(_ShowDashboard);
            deviceCommands.OpenAppOrServiceEditor.RegisterCommand(_OpenAppOrServiceEditor);
        }

        /// <summary>
        /// Removes the same command instances RegisterCommands created, so this device no longer
        /// reacts to proxy invocations after DeInitialize.
        /// </summary>
        private void UnregisterCommand()
        {
            DeviceCommands.ClearSelection.UnregisterCommand(_ClearSelection);
            DeviceCommands.SelectElement.UnregisterCommand(_SelectElement);
            DeviceCommands.OpenAppConfiguration.UnregisterCommand(_OpenAppConfiguration);
            DeviceCommands.AddApp.UnregisterCommand(_AddApp);
            DeviceCommands.ShowAppBar.UnregisterCommand(_ShowAppBar);
            DeviceCommands.OpenDeviceServices.UnregisterCommand(_OpenDeviceServices);
            DeviceCommands.ShowDashboard.UnregisterCommand(_ShowDashboard);
            DeviceCommands.OpenAppOrServiceEditor.UnregisterCommand(_OpenAppOrServiceEditor);
        }

        /// <summary>
        /// Order: apps are de-initialised first, then the dirty-tracking handler is detached, then
        /// the proxy registrations are removed.
        /// </summary>
        public void DeInitialize()
        {
            DeviceApps.ForEach(x =>
            {
                x.DeInitialize();
            });
            DeviceApps.CollectionChanged -= DeviceElements_CollectionChanged;
            UnregisterCommand();
        }

        /// <summary>
        /// Does not check the name itself; it publishes a DeviceRenamedEvent with this device's id,
        /// and any change to IsError comes from outside through its public setter.
        /// </summary>
        private void IsValidName(string value)
        {
            _eventAggregator.GetEvent<DeviceRenamedEvent>().Publish(new Events.DeviceInfo() { DeviceId = DeviceId, Name = value });
        }

        /// <summary>
        /// _loading is set so that the DeviceName assignment below neither republishes the rename
        /// nor marks the editor dirty.
        /// </summary>
        private void OnLostFocusCommand(string obj)
        {
            _loading = true;
            string variable = obj;
            if (IsError)
            {
                var idx = 1;
                // The loop tries obj_1, obj_2 and so on, publishing each candidate, and stops only
                // once IsError has become false after a publish; for example "Pump" with a clash
                // becomes "Pump_1", or "Pump_2" if that also clashes.
                do
                {
                    variable = $"{obj}_{idx}";
                    IsValidName(variable);
                    idx++;
                } while (IsError);
            }

            DeviceName = variable;
            _loading = false;

        }

        /// <summary>
        /// Replaces the list with a single entry, this device's id as a string, which is the same
        /// form AddAppCmdHandler compares its parameter against.
        /// </summary>
        private void ShowAppBarCmdHandler(object obj)
        {
            AppsTypes.Clear();
            AppsTypes.Add(DeviceId.ToString());
        }

        /// <summary>
        /// The parameter decides the path: another device view model only deactivates this device's
        /// apps; this device opens the configuration of its first app; anything else returns
        /// without action.
        /// </summary>
        public void OpenAppConfigurationCmdHandler(object obj)
        {
            DeviceExViewModel device = obj as DeviceExViewModel;
            if (device != null && device != this)
            {
                DeviceApps.ForEach(x =>
                {
                    x.IsActive = false;
                });
                return;
            }

            // Reached only when device is null or this instance; a null device gives a null app
            // and an early return.
            var app = device?.DeviceApps[0];
            if (app == null)
            {
                return;
            }

            if (!DeviceApps.Contains(app))
            {
                return;
            }
            // Selects the app before navigating so the property grid and the selection event match
            // the page being opened.
            SelectElementCmdHandler(obj);

            _eventAggregator.GetEvent<NavigateToRequest>().Publish(new NavigationArgs()
            {
                EditorId = EditorId,
                Target = NavigationTarget.AppConfiguration,
                ViewModel = app
            });
        }

        /// <summary>
        /// Two parameter kinds are handled: a services view model for this device opens the service
        /// registry, and an app of this device opens the configuration of the first app, not
        /// necessarily the one passed in.
        /// </summary>
        private void OnAppOrServiceEditorCommand(object obj)
        {
            var providersVm = obj as DeviceServicesViewModel;
            if (providersVm != null)
            {
                if (providersVm.DeviceId != DeviceId)
                {
                    return;
                }

                _eventAggregator.GetEvent<NavigateToRequest>().Publish(new NavigationArgs()
                {
                    EditorId = EditorId,
                    Target = NavigationTarget.ServiceRegistry,
                    ViewModel = DeviceServiceProvidersVm
                });
                return;
            }

            var appElement = obj as DeviceAppVm;
            if (appElement != null)
            {
                if (appElement.DeviceModelId != DeviceId)
                {
                    return;
                }

                _eventAggregator.GetEvent<NavigateToRequest>().Publish(new NavigationArgs()
                {
                    EditorId = EditorId,
                    Target = NavigationTarget.AppConfiguration,
                    ViewModel = DeviceApps[0]
                });
                return;
            }

        }

        /// <summary>
        /// Opens the service registry when the parameter is a provider belonging to this device or
        /// an app whose DeviceModelId is this device; every other parameter is ignored.
        /// </summary>
        private void OnServiceRegistryCommand(object obj)
        {
            var deviceApp = obj as DeviceAppProviderVm;
            if (deviceApp == null)
            {
                var appVm = obj as DeviceAppVm;
                if (appVm == null || appVm.DeviceModelId != DeviceId)
                {
                    return;
                }
            }
            else
            {
                if (deviceApp.DeviceId != DeviceId)
                {
                    return;
                }
            }

            _eventAggregator.GetEvent<NavigateToRequest>().Publish(new NavigationArgs()
            {
                EditorId = EditorId,
                Target = NavigationTarget.ServiceRegistry,
                ViewModel = DeviceServiceProvidersVm
            });
        }

        private void OnShowDashboardCommand(object obj)
        {
            // Compares the parameter with this device's own imported services view model, so only
            // the device whose services page raised the command navigates.
            if ((obj as DeviceServicesViewModel) != DeviceServiceProvidersVm)
            {
                return;
            }
            _eventAggregator.GetEvent<NavigateToRequest>().Publish(new NavigationArgs()
            {
                EditorId = EditorId,
                Target = NavigationTarget.AppConfiguration,
                ViewModel = DeviceApps[0]
            });

            // After navigating, the filtered provider views are refreshed so their In and Out
            // lists re-run the filters against the current provider points.
            AppInProviders.View.Refresh();
            AppOutProviders.View.Refresh();
        }

        /// <summary>
        /// Handles the command event that clears all previous selections
        /// Values that we get from the side menu when we select a device we get this, when we select an application we get null
        /// </summary>
        /// <param name="obj">OBject or null</param>
        private void ClearSelectionCmdHandler(object obj)
        {
            // Only a parameter that is this exact instance clears the selection; the null
            // parameter sent when an application is selected is ignored.
            if (obj as DeviceExViewModel != this)
            {
                return;
            }

            // Selection is cleared on every app before the property grid refresh and before
            // EditorSelectionChanged is published with this editor's id.
            DeviceApps.ForEach(element =>
            {
                element.IsSelected = false;
            });
            ShowSelectionProperties();

            _eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }

        /// <summary>
        /// Accepts any DeviceDashboardElementVm, but only one contained in DeviceApps is selected,
        /// which keeps selection within this device.
        /// </summary>
        private void SelectElementCmdHandler(object obj)
        {
            var deviceApp = obj as DeviceDashboardElementVm;

            if (deviceApp == null)
            {
                return;
            }

            if (!DeviceApps.Contains<DeviceDashboardElementVm>(deviceApp))
            {
                return;
            }

            // Selection is exclusive: all apps are deselected first, so at most one app is
            // selected after this handler.
            DeviceApps.ForEach(dev => dev.IsSelected = false);
            deviceApp.IsSelected = true;

            ShowSelectionProperties();

            _eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);


        }

        #endregion Commands
       
        /// <summary>
        /// Translates an endpoint-id request into a dotted instance path and republishes it as
        /// OpenMonitor, copying name, document path and type from the request.
        /// </summary>
        private void OpenMonitorRequestHandler(MonitorInfo obj)
        {
            
            Guid endpointId;

            // Requests whose InstancePath is not a Guid are ignored, since only element ids can be
            // matched here.
            if (!Guid.TryParse(obj.InstancePath, out endpointId)) return;

            string fullInstancePath = string.Empty;
            foreach( var app in DeviceApps)
            {
                var appEndpointElement = app.AppElements.FirstOrDefault(ab => ab.Id == endpointId);
                if (appEndpointElement != null)
                {
                    // Built from device, app and element names, for example device "Dev1", app
                    // "App" and element "Counter" give "Dev1.App.Counter"; the first app
                    // containing the id wins.
                    fullInstancePath = DeviceName + "." + app.AppName + "." + appEndpointElement.Name;
                    break;
                }
            }

            // No matching element in any app leaves the path empty and nothing is published.
            if (fullInstancePath == string.Empty) return;

            _eventAggregator.GetEvent<OpenMonitor>().Publish(new MonitorInfo()
            {
                InstancePath = fullInstancePath,
                InstanceName = obj.InstanceName,
                DocumentPath = obj.DocumentPath,
                Type = obj.Type
            });
        }

        /// <summary>
        /// Three checks pick the single handling device: the view model must be active, the
        /// parameter must be a string, and it must equal this device's id in string form.
        /// </summary>
        private void AddAppCmdHandler(object obj)
        {
            if (!IsActive)
            {
                return;
            }

            var deviceName = obj as string;
            if (deviceName == null)
            {
                return;
            }

            if (deviceName != DeviceId.ToString())
            {
                return;
            }

            // The name is derived from "App" and the current app names so that the new app does
            // not reuse an existing name.
            var uniqueName = HelperTools.GenerateUniqueName(DeviceApps.Select(entry => entry.AppName).ToList(), "App");

            var newApp = AppFactory.CreateExport().Value;

            newApp.DeviceModelId = DeviceId;
            newApp.AppName = uniqueName;
            newApp.EditorId = EditorId;
            newApp.Enabled = true;
            newApp.LoadAppProviders(DeviceServiceProvidersVm.ServiceProviders);
            DeviceApps.Add(newApp);

            // Both the new app and the device-level services view model are appended, so the
            // services view model is added once more for every app created here.
            DeviceViewModelTypes.Add(newApp);
            DeviceViewModelTypes.Add(DeviceServiceProvidersVm);

        }

        /// <summary>
        /// Loads an application block from a file, names the app after the file name without
        /// extension (made unique against existing apps), and adds it with the device's service
        /// providers.
        /// </summary>
        public void AddDeviceApp(string sourceFile)
        {
            var filename = Path.GetFileNameWithoutExtension(sourceFile);
            var uniqueName = HelperTools.GenerateUniqueName(DeviceApps.Select(entry => entry.AppName).ToList(), filename);
            // The returned library id is only used to fetch the block model; a null model is
            // logged and nothing is added.
            var abLibId = ModelProvider.LoadApplicationBlock(sourceFile);

            ApplicationBlock abDefinition = ModelProvider.GetApplicationBlockModel(abLibId);
            if (abDefinition == null)
            {
                Logger.LogError("Invalid application block ", null, "C:\\agent\\_work\\1\\s\\BrivoVia.IDE\\Modules\\Editors\\ViewModels\\Controls\\DeviceExViewModel.cs", "AddDeviceApp", 579);
                return;
            }

            // A target that cannot be parsed counts as Core. Any other parsed target throws
            // before the app is added.
            var targetParse = Enum.TryParse(abDefinition.Target, true, out ApplicationBlockTarget appTarget);
            var abTarget = targetParse == false ? ApplicationBlockTarget.Core : appTarget;

            // The export is created before the target switch, so a non-Core target throws after a
            // DeviceAppVm instance has already been requested from the factory.
            var newApp = AppFactory.CreateExport().Value;
            switch (abTarget)
            {
                case ApplicationBlockTarget.Core:
                    newApp.Target = AppTarget.BrivoVia;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            newApp.DeviceModelId = DeviceId;
            newApp.AppName = uniqueName;
            newApp.EditorId = EditorId;
            newApp.Enabled = true;
            // Unlike AddAppCmdHandler, the app content comes from the source file rather than from
            // LoadAppProviders.
            newApp.LoadFromAbType(sourceFile,  DeviceServiceProvidersVm.ServiceProviders);
            DeviceApps.Add(newApp);

            DeviceViewModelTypes.Add(newApp);
            DeviceViewModelTypes.Add(DeviceServiceProvidersVm);
        }

        /// <summary>
        /// Someone added or removed a device application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceElements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Suppressed during loads so that rebuilding DeviceApps in LoadDevice does not mark a
            // freshly opened document dirty.
            if (_loading)
            {
                return;
            }

            _eventAggregator.GetEvent<EditorGotDirty>().Publish(EditorId);
        }

        #region parameters & attributes public getter & setter
        /// <summary>
        /// ModelProvider.LoadDevice yields the id used to fetch the model; an empty id or a missing
        /// model is logged and leaves this view model unchanged.
        /// </summary>
        public void LoadFromFile(string documentPath)
        {
            DeviceId = ModelProvider.LoadDevice(documentPath);
            BrivoViaDevice model = ModelProvider.GetDeviceModel(DeviceId);

            if (DeviceId == Guid.Empty || model == null)
            {
                Logger.LogError("Failed to load device file " + documentPath, null,
                    "C:\\agent\\_work\\1\\s\\BrivoVia.IDE\\Modules\\Editors\\ViewModels\\Controls\\DeviceExViewModel.cs", "LoadFromFile", 620);
                return;
            }

            // FileName must be assigned before LoadDevice, because for a non-instance device
            // DeviceType is taken from it, so "Pump.dev" gives the type "Pump".
            FileName = documentPath;
            LoadDevice(model);

        }

        /// <summary>
        /// The ModelProvider has created a new BrivoViaDevice from the LibData, we need to read it, and create all the needed objects like DeviceAppVm, etc.
        /// Then show the dashboard in the editor
        /// </summary>
        /// <param name="model">Model data coming from the Dependency Injector or a BrivoViaDevice read from a file</param>
        public void LoadDevice(BrivoViaDevice model)
        {
            // _loading stays true for the whole rebuild, so the setters below raise change
            // notifications but no dirty event and no rename publish.
            _loading = true;
            // Replaces any DeviceId set earlier, including the one from LoadFromFile, with a new
            // Guid; the apps below and the services view model receive this new id.
            DeviceId = Guid.NewGuid();

            // The view model is registered with the dependency container under its new id in
            // string form.
            Dependency.RegisterInstance(DeviceId.ToString(), this);

            DeviceName = model.Name;
            if (IsInstance)
            {
                DeviceType = model.Type;
            }
            else
            {
                DeviceType = Path.GetFileNameWithoutExtension(FileName);
            }
            
            DeployPath = model.DeployPath;
            Ip = String.IsNullOrEmpty(model.IP) ? String.Empty : model.IP;
            Active = model.ParseDeviceActive();
            Comment = model.Comment;
            var point = new Point(0, 0);
            // Any failure parsing the stored position is swallowed, and the finally block then
            // applies the default 0,0, so a bad or missing position never stops the load.
            try
            {
                point = Point.Parse(model.Position);
            }
            catch
            {
            }
            finally
            {
                Left = point.X;
                Top = point.Y;
            }


            // Apps are first built into a temporary list and then added in ascending Position
            // order, which restores the order SaveToModel numbered.
            DeviceApps.Clear();
            List<DeviceAppVm> sortedList = new List<DeviceAppVm>();

            // Application blocks definition of application block is saved in the model
            foreach (var threadApp in model.Apps)
            {
                var newApplication = AppFactory.CreateExport().Value;
                newApplication.DeviceModelId = DeviceId;
                newApplication.DeviceServiceProvidersVm.DeviceId = DeviceId;
                newApplication.DeviceServiceProvidersVm.EditorId = EditorId;
                newApplication.LoadFromModel(threadApp, DeviceServiceProvidersVm.ServiceProviders, model);
                newApplication.DeviceName = DeviceName;
                newApplication.EditorId = EditorId;
                sortedList.Add(newApplication);
                // The filtered provider views are repointed on every iteration, so after the loop
                // they show the last app's elements; with no apps they keep their previous source.
                AppInProviders.Source = newApplication.AppElements;
                AppOutProviders.Source = newApplication.AppElements;
            }

            foreach (var threadApp in sortedList.OrderBy(el => el.Position))
            {
                DeviceApps.Add(threadApp);
                DeviceViewModelTypes.Add(threadApp);
                // Each app's own services view model is added after the app, unlike the add-app
                // paths which add the device-level one.
                DeviceViewModelTypes.Add(threadApp.DeviceServiceProvidersVm);
            }
            
            // Set last, and this setter also sets IsActive and validates each loaded app's
            // providers for the platform.
            Platform = model.GetPlatformType();
            _loading = false;
        }

        public void SaveToModel(BrivoViaDevice model)
        {
            model.Name = DeviceName;
            model.Type = DeviceType;
            model.IP = Ip;
            // Active and Position are written with the invariant culture so the text does not
            // depend on the user's locale when LoadDevice parses it back.
            model.Active = Active.ToString(CultureInfo.InvariantCulture);
            model.Platform = Platform.ToString();
            model.DeployPath = DeployPath;
            model.Comment = Comment;
            // Coordinates are truncated to integers, so a Left of 12.7 is stored as 12.
            model.Position = new Point((int)Left, (int)Top).ToString(CultureInfo.InvariantCulture);

            // Reorder applications path based on the list
            var counter = 0;
            // Apps are renumbered 0, 1, 2 in their current DeviceApps order, so the saved Position
            // values match what LoadDevice sorts by.
            foreach (var thrVm in DeviceApps)
            {
                thrVm.Position = counter;
                counter++;
            }

            // The model's app list is rebuilt from scratch, one App per DeviceAppVm, so apps
            // removed in the editor disappear from the model.
            model.Apps.Clear();
            foreach (var devApp in DeviceApps)
            {
                App newApp = new App();
                devApp.SaveToModel(ref newApp);
                model.Apps.Add(newApp);
            }

            // Each app's services view model writes into the same device model after the apps
            // themselves are saved.
            DeviceApps.ForEach(x => x.DeviceServiceProvidersVm.SaveToModel(model));

        }

        #endregion parameters & attributes public getter & setter
        public ObservableCollection<string> DeviceIcon { get; }

        /// <summary>
        /// Propagates to the apps present at the time of the assignment and to the device services
        /// view model; DeviceType also refuses changes while it is true.
        /// </summary>
        public bool ReadOnly { get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
                foreach (var app in DeviceApps)
                {
                    app.ReadOnly = _readOnly;
                }

                DeviceServiceProvidersVm.ReadOnly = _readOnly;
            }
        }

        /// <summary>
        /// Matches runtime blocks to apps by RuntimeName equal to AppName; apps without matching
        /// blocks are left untouched.
        /// </summary>
        public void RunningBlocksChanged(List<StartedAppBlocks> deviceBlocks)
        {
            foreach (var app in DeviceApps)
            {
                var appblocks = deviceBlocks.Where(appblock =>
                    appblock.RuntimeDetail.RuntimeName == app.AppName).ToList();
                if (appblocks.Count == 0)
                {
                    continue;
                }

                app.RunningBlocksChanged(appblocks);
                app.IsRunning = appblocks[0].Running;
                // The device's running flag is taken from the first block of each matched app, so
                // the last matching app in DeviceApps decides it.
                IsRunning = appblocks[0].Running;
            }
        }

        /// <summary>
        /// Shows the properties of the selected device element, if any
        /// </summary>
        private void ShowSelectionProperties()
        {
            // Only the first selected app is attached; with no selection the grid keeps whatever
            // it showed before.
            var selectedApp = DeviceApps.FirstOrDefault(element => element.IsSelected);
            if (selectedApp != null)
            {
                PropertyGrid.AttachToObject(selectedApp);
                return;
            }
        }

        /// <summary>
        /// Renames device and type from the file name, for example "Pump.dev" gives "Pump" for
        /// both, under _loading so the rename is neither published nor marked dirty and DeviceType
        /// accepts the value.
        /// </summary>
        public void UpdateType(string fileName)
        {
            _loading = true;
            DeviceName = Path.GetFileNameWithoutExtension(fileName);
            DeviceType = DeviceName;
            FileName = fileName;
            _loading = false;
        }

        #region Attributes -------------------------------- getters and setters of attributes
        private bool _isRunning;

        private bool _isdeviceSelected;

        /// <summary>
        /// Uses SetProperty rather than SetPropertyEx, so a change of runtime state never marks the
        /// editor dirty.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set { SetProperty(ref _isRunning, value, nameof(IsRunning)); }
        }
        #endregion Attributes -------------------------------- getters and setters of attributes

        #region IDocumentPage implementation -------------------------------- getters and setters of IDocumentPage
        /// <summary>
        /// Read by the name loop in OnLostFocusCommand and by the IDataErrorInfo indexer; nothing
        /// in this class sets it.
        /// </summary>
        public bool IsError { get; set; }

        public string FileName { get; set; }

        public bool IsInstance { get; set; }

        /// <summary>
        /// Keeps IsDeviceSelected in step, updating it before IsSelected raises its own
        /// notification.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                IsDeviceSelected = value;
                SetProperty(ref _isSelected, value, nameof(IsSelected));
            }
        }

        public bool IsDeviceSelected
        {
            get { return _isdeviceSelected; }
            set
            {
                SetProperty(ref _isdeviceSelected, value, nameof(IsDeviceSelected));
            }
        }


        public bool IsReadOnly => ReadOnly;

        #endregion IDocumentPage implementation -------------------------------- getters and setters of IDocumentPage


        private bool _active;
        private double _left;

        /// <summary>
        /// Goes through SetPropertyEx, so user changes mark the editor dirty while loads do not.
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set
            {
                SetPropertyEx(ref _active, value);
            }
        }

        /// <summary>
        /// Type of the device
        /// </summary>
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }
            // A value is only stored when not read-only and either a load is in progress or the
            // device is an instance; any other assignment is silently ignored, and it never marks
            // the editor dirty.
            set
            {
                if (ReadOnly)
                {
                    return;
                }

                if (!_loading && !IsInstance)
                {
                    return;
                }

                if (_loading || IsInstance)
                {
                    SetProperty(ref _deviceType, value, nameof(DeviceType));
                    return;
                }

            }
        }

        

        public double Left
        {
            get { return _left; }
            set { SetProperty(ref _left, value, nameof(Left));}
        }

        private double _top;

        public double Top
        {
            get { return _top; }
            set
            {
                SetProperty(ref _top, value, nameof(Top));
            }
        }

        /// <summary>
        /// Resolved from the lazily created service container on each read.
        /// </summary>
        public DevExpress.Mvvm.INavigationService NavigationService => ServiceContainer.GetService<DevExpress.Mvvm.INavigationService>();

        public CollectionViewSource AppInProviders { get; set; }

        public CollectionViewSource AppOutProviders { get; set; }


        /// <summary>
        /// Owns the apps of this device; its order is the saved app order, and changes mark the
        /// editor dirty outside of loads.
        /// </summary>
        public ObservableCollection<DeviceAppVm> DeviceApps { get; }

        /// <summary>
        /// Mixes app view models and services view models in the order they were added.
        /// </summary>
        public ObservableCollection<object> DeviceViewModelTypes { get; }

        /// <summary>
        /// Current list of types of apps belonging to this device
        /// </summary>
        public ObservableCollection<string> AppsTypes { get; }



        #region parameters with public getter and setters for the json serializer

        /// <summary>
        /// Assigning the current value does nothing; otherwise, outside loads, the new name is
        /// published as a rename before it is stored, and then copied to every app.
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                if (_deviceName == value)
                {
                    return;
                }

                if (!_loading)
                {
                    IsValidName(value);
                }
                SetPropertyEx(ref _deviceName, value);
                DeviceApps.ForEach(x =>
                {
                    x.DeviceName = _deviceName;
                });
            }
        }

        /// <summary>
        /// Goes through SetPropertyEx, so an edited comment marks the editor dirty outside loads.
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set { SetPropertyEx(ref _comment, value); }
        }
        #endregion parameters with public getter and setters for the json serializer

        /// <summary>
        /// Every read publishes ShowBootupOption with the current platform, so bindings that read
        /// it also trigger that event.
        /// </summary>
        public BrivoViaDevicePlatform Platform
        {
            get
            {
                _eventAggregator.GetEvent<ShowBootupOption>().Publish(_platform);
                return _platform;
            }
            set
            {
                SetPropertyEx(ref _platform, value);
                // Setting a platform also activates the view model, which refreshes the property
                // grid, and re-validates each app's providers and boot option for the new
                // platform.
                IsActive = true;
                DeviceApps.ForEach(x => x.DeviceServiceProvidersVm.ValidateForPlatform(_platform));
                DeviceApps.ForEach(x => x.OnBootOption(_platform));
            }
        }

        public string Ip
        {
            get { return _ip; }
            // Besides storing the address, the property grid is refreshed for the selected app.
            set
            {
                SetPropertyEx(ref _ip, value);
                ShowSelectionProperties();
            }
        }

        public string DeployPath
        {
            get { return _deployPath; }
            set { SetPropertyEx(ref _deployPath, value); }
        }

        /// <summary>
        /// Also pushed to the device services view model, which must already be imported when this
        /// is set.
        /// </summary>
        public Guid EditorId
        {
            get { return _editorId; }
            set
            {
                _editorId = value;
                DeviceServiceProvidersVm.EditorId = value;
            }
        }

        /// <summary>
        /// Also pushed to the device services view model; LoadDevice relies on this to give the
        /// services view model the new id.
        /// </summary>
        public Guid DeviceId
        {
            get { return _deviceId; }
            set
            {
                _deviceId = value;
                DeviceServiceProvidersVm.DeviceId = value;
            }
        }


        #region Personalized SetProperty -----------------
        /// <summary>
        /// Wraps SetProperty so that a real change, outside loads, also publishes EditorGotDirty
        /// with this editor's id; unchanged values publish nothing.
        /// </summary>
        protected bool SetPropertyEx<T>(ref T storage, T value, string propertyName = null)
        {
            var changed = SetProperty(ref storage, value, propertyName);
            if (changed)
            {
                if (!_loading)
                {
                    _eventAggregator.GetEvent<EditorGotDirty>().Publish(EditorId);
                }
            }

            return changed;
        }
        #endregion Personalized SetProperty.


        #region Filters

        /// <summary>
        /// Accepts only providers that are ModbusTCPClient or UDP and have at least one out point;
        /// any other item is rejected.
        /// </summary>
        private static void AppInProviders_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DeviceAppProviderVm providerVm)
            {
                e.Accepted = providerVm.OutPoints.Count > 0 && (providerVm.TypeName == "ModbusTCPClient" || providerVm.TypeName == "UDP");
                return;
            }

            e.Accepted = false;
        }

        /// <summary>
        /// Same type rule as the In filter, but requires at least one in point instead of out
        /// points.
        /// </summary>
        private static void AppOutProviders_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is DeviceAppProviderVm providerVm)
            {
                e.Accepted = providerVm.InPoints.Count > 0 && (providerVm.TypeName == "ModbusTCPClient" || providerVm.TypeName == "UDP");
                return;
            }

            e.Accepted = false;
        }
        #endregion Filters

        /// <summary>
        /// IDataErrorInfo lookup: only DeviceName reports an error, and only while IsError is true;
        /// every other column reports none.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "DeviceName" when IsError:
                        return "Wrong name";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Has no setter, so the object-level error text always stays at its default of null.
        /// </summary>
        public string Error { get; }
    }
}
