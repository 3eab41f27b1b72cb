/*
 * Editor page for a device's services. It keeps an ObservableCollection of service providers and a
 * flat AllServices list of their services. Selection, clear and add requests arrive through
 * commands registered on DeviceCommandsProxy composite commands, so each handler first checks that
 * the request targets this instance. Collection changes publish provider or service change events
 * and EditorGotDirty, except while _loading is set during Load. The selected provider, otherwise
 * the selected service, otherwise the page itself is shown in the property grid. DeInitialize must
 * be called to detach the handlers, commands and event subscriptions set up in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Extensions;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public class DeviceServicesViewModel : BindableBase, NorvaRio.Interfaces.IDocumentPage
    {
        /// <summary>
        /// Platform name used to validate providers and to list contracts. It is set by Load or
        /// ValidateForPlatform.
        /// </summary>
        private string _devicePlatform;
        private bool _loading;

        private bool _readOnly;
        readonly IEventAggregator _eventAggregator;
        private readonly DelegateCommand<object> _addProvider;
        private readonly DelegateCommand<object> _addService;
        private bool _isActive;

        /// <summary>
        /// The setter does not raise PropertyChanged. Activating the page re-attaches the property
        /// grid to the current selection, and deactivating does nothing else.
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

        public bool HasSelection
        {
            get
            {
                if(ServiceProviders.Any(dev => dev.IsSelected))
                    return true;
                return AllServices.Any(service => service.IsSelected);
            }
        }

        /// <summary>
        /// Selected providers are removed together with all their services. Any services still
        /// selected are then detached from their remaining provider and removed. Example: provider
        /// P selected with services A and B, and service C of provider Q selected, leaves Q without
        /// C and AllServices without A, B and C.
        /// </summary>
        public void DeleteSelection()
        {
            var selectedElementsList = ServiceProviders.Where(pr => pr.IsSelected).ToList();
            var services = new List<DeviceServiceVm>();
            foreach (var provider in selectedElementsList)
            {
                services.AddRange(provider.Services);
                ServiceProviders.Remove(provider);
            }

            foreach (var service in services)
            {
                AllServices.Remove(service);
            }
            var selectedServices = AllServices.Where(service => service.IsSelected).ToList();
            foreach (var service in selectedServices)
            {
                var myProvider = ServiceProviders.FirstOrDefault(provider => provider.Services.Contains(service));
                myProvider?.Services.Remove(service);
                AllServices.Remove(service);
            }
            ShowSelectionProperties();
            _eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }
        
        public Guid EditorId { get; set; }
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Pushes the flag down to every provider and re-queries both add commands so their enabled
        /// state follows it.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                SetProperty(ref _readOnly, value);
                foreach (var p in ServiceProviders)
                {
                    p.ReadOnly = value;
                }
                _addProvider?.RaiseCanExecuteChanged();
                _addService?.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<DeviceServiceProviderVm> ServiceProviders { get; set; }
        public ObservableCollection<DeviceServiceVm> AllServices { get; set; }
        public ObservableCollection<BrivoVia.Infrastructure.Interfaces.IContract> ContractTypes { get; set; }
        public ICommand EditorActiveCommand { get; private set; }
        public string DeviceEditorType => "Service Editor";
        public EidtorTarget EditorTarget => EidtorTarget.Service;

        [Import]
        private IPropertyGrid PropertyGrid { get; set; }
        [Import]
        private BrivoVia.Infrastructure.Interfaces.IExtensionsService ExtensionsService { get; set; }
        [Import]
        private BrivoVia.Infrastructure.Interfaces.IProjectManagerService _projectManagerService { get; set; }
        [Import]
        private ExportFactory<DeviceServiceProviderVm> ProviderFactory { get; set; }
        /// <summary>
        /// The collections and their change handlers are set up before any command or event can add
        /// items. The add commands are registered on shared proxy commands, so every open editor
        /// receives each invocation.
        /// </summary>
        [ImportingConstructor]
        public DeviceServicesViewModel(IEventAggregator eventAggregator, DeviceCommandsProxy deviceCommands)
        {
            _eventAggregator = eventAggregator;
            ServiceProviders = new ObservableCollection<DeviceServiceProviderVm>();
            AllServices = new ObservableCollection<DeviceServiceVm>();
            ContractTypes = new ObservableCollection<BrivoVia.Infrastructure.Interfaces.IContract>();
            ServiceProviders.CollectionChanged += ProvidersCollectionChanged;
            AllServices.CollectionChanged += ServicesCollectionChanged;
            RegisterCommands(deviceCommands);
            _addProvider = new DelegateCommand<object>(AddProviderCmdHandler, CanAddProvider);
            deviceCommands.AddProvider.RegisterCommand(_addProvider);
            EditorActiveCommand = new DevExpress.Mvvm.DelegateCommand(MouseMoveHandler);
            _addService = new DelegateCommand<object>(AddServiceCmdHandler, CanAddService);
            deviceCommands.AddService.RegisterCommand(_addService);
            _eventAggregator.GetEvent<AppElementRename>()?.Subscribe(OnReNameElementHandler);
            _eventAggregator.GetEvent<ExtensionsChangedEvent>().Subscribe(ValidateForPlatformImpl);
        }

        private void RegisterCommands(DeviceCommandsProxy deviceCommands)
        {
            _ClearSelection = new DelegateCommand<object>(ClearSelectionCmdHandler);
            _SelectService = new DelegateCommand<object>(SelectServiceCmdHandler);
            _SelectElement = new DelegateCommand<object>(SelectElementCmdHandler);
            deviceCommands.SelectElement.RegisterCommand(_SelectElement);
            deviceCommands.SelectService.RegisterCommand(_SelectService);
            deviceCommands.ClearSelection.RegisterCommand(_ClearSelection);
        }

        private void UnregisterCommands()
        {
            DeviceCommands.ClearSelection.UnregisterCommand(_ClearSelection);
            DeviceCommands.SelectElement.UnregisterCommand(_SelectElement);
            DeviceCommands.SelectService.UnregisterCommand(_SelectService);
            DeviceCommands.AddService.UnregisterCommand(_addService);
            DeviceCommands.AddProvider.UnregisterCommand(_addProvider);
        }

        /// <summary>
        /// Undoes the constructor's wiring: provider clean-up, collection handlers, proxy command
        /// registrations and event subscriptions.
        /// </summary>
        public void DeInitialize()
        {
            ServiceProviders.ForEach(x => x.DeInitialize());
            ServiceProviders.CollectionChanged -= ProvidersCollectionChanged;
            AllServices.CollectionChanged -= ServicesCollectionChanged;
            UnregisterCommands();
            _eventAggregator.GetEvent<AppElementRename>()?.Unsubscribe(OnReNameElementHandler);
            _eventAggregator.GetEvent<ExtensionsChangedEvent>().Unsubscribe(ValidateForPlatformImpl);
        }
        /// <summary>
        /// Handles only provider (Element) renames for this device. The provider is marked in error
        /// when the new name is empty or another provider already uses it. Example: renaming to
        /// "Net" while another provider is called "Net" sets IsError to true. Every service of that
        /// provider then gets the new provider name through UpdateProvider, which does not mark the
        /// editor dirty.
        /// </summary>
        private void OnReNameElementHandler(AppElementInfo obj)
        {
            if (DeviceId != obj.DeviceId)
                return;

            if (obj.ElementType == AppElementName.Element)
            {
                var parent = ServiceProviders.FirstOrDefault(x => x.Id == obj.ElementId);
                if (parent == null)
                    return;
                parent.IsError =
                    !(!ServiceProviders.Where(x => x.Id != obj.ElementId).Any(x => x.Name == obj.NewName) &&
                      !string.IsNullOrEmpty(obj.NewName));
                AllServices.Where(x => x.ProviderId == obj.ElementId).ToList().ForEach(x => x.UpdateProvider(obj.NewName));
            }
        }
        private void MouseMoveHandler()
        {
        }
        #region Providers and Services

        /// <summary>
        /// Suppressed during Load, so loading a model does not announce changes or mark the editor
        /// dirty.
        /// </summary>
        private void ProvidersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_loading)
                return;

            _eventAggregator.GetEvent<DeviceProvidersChangedEvent>()
                .Publish(new DeviceProvidersChangedEventPayload() { DeviceId = DeviceId,Event = e});
            _eventAggregator.GetEvent<EditorGotDirty>().Publish(EditorId);
        }

        private void ServicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_loading)
                return;

            _eventAggregator.GetEvent<DeviceServicesChangedEvent>().Publish(new DeviceServicesChangedPayload(){DeviceId = DeviceId,Event = e});
            _eventAggregator.GetEvent<EditorGotDirty>().Publish(EditorId);
        }

        /// <summary>
        /// An inactive page always answers true, so it does not disable the command shared with
        /// other editors; the active page allows adds only when not read-only.
        /// </summary>
        private bool CanAddProvider(object arg)
        {
            if (!IsActive)
                return true;

            return !ReadOnly;
        }
        /// <summary>
        /// Only the active page acts on the command, and only when the parameter is a contract.
        /// </summary>
        private void AddProviderCmdHandler(object obj)
        {
            if (!IsActive)
                return;

            if (!(obj is BrivoVia.Infrastructure.Interfaces.IContract contract))
                return;
            AddServiceProvider(contract.ContractFile);
        }

        private bool CanAddService(object arg)
        {
            if (!IsActive)
                return true;

            return !ReadOnly;
        }

        /// <summary>
        /// The parameter is a template service. It must belong to this device and editor, and its
        /// Provider must match an existing provider's Name. The new instance is named uniquely
        /// among all services, starting from the template's TypeName.
        /// </summary>
        private void AddServiceCmdHandler(object obj)
        {
            if(!(obj is DeviceServiceVm serviceType))
                return;
            if(serviceType.DeviceId != DeviceId)
                return;
            if(serviceType.EditorId != EditorId)
                return;
            var myProvider = ServiceProviders.FirstOrDefault(p => p.Name == serviceType.Provider);
            if (myProvider == null)
                return;
            var iname = HelperTools.GenerateUniqueName(AllServices.Select(entry => entry.Name).ToList(), serviceType.TypeName);

            var service = myProvider.GenerateService(serviceType,myProvider.VersionNumber);
            service.Name = iname;
            AllServices.Add(service);
        }

        /// <summary>
        /// Selection is exclusive: every provider and service is cleared before the target is
        /// selected. Services not held by this page are ignored.
        /// </summary>
        private void SelectServiceCmdHandler(object obj)
        {
            if(!(obj is DeviceServiceVm service))
                return;
            if(!AllServices.Contains(service))
                return;
            AllServices.ForEach(dev => dev.IsSelected = false);
            ServiceProviders.ForEach(dev => dev.IsSelected = false);
            service.IsSelected = true;
            ShowSelectionProperties();
            _eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }
        private void SelectElementCmdHandler(object obj)
        {
            if(!(obj is DeviceServiceProviderVm service))
                return;
            if(!ServiceProviders.Contains(service))
                return;
            AllServices.ForEach(dev => dev.IsSelected = false);
            ServiceProviders.ForEach(dev => dev.IsSelected = false);
            service.IsSelected = true;
            // Sets the backing field directly, so the page becomes active without the setter's own
            // property grid refresh. The explicit refresh follows.
            _isActive = true;
            ShowSelectionProperties();
            _eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }

        private ICommand _ClearSelection { get; set; }
        private ICommand _SelectService { get; set; }
        private ICommand _SelectElement { get; set; }

        /// <summary>
        /// The parameter must be this very page, because every open editor receives the shared
        /// clear command.
        /// </summary>
        private void ClearSelectionCmdHandler(object obj)
        {
            if (!(obj is DeviceServicesViewModel target))
                return;

            if (!ReferenceEquals(obj, this))
                return;

            ServiceProviders.ForEach(element => element.IsSelected = false);
            AllServices.ForEach(element => element.IsSelected = false);
            ShowSelectionProperties();
            _eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
        }
        #endregion

        /// <summary>
        /// The provider's Name is made unique from the contract file's base name, while Contract
        /// keeps the base name unchanged. For example, "Foo.xml" with a "Foo" provider already
        /// present gets a different unique Name but Contract "Foo". Each provider gets a fresh
        /// Guid, is loaded from the contract and is validated for the current platform. Adding it
        /// fires ProvidersCollectionChanged, which marks the editor dirty.
        /// </summary>
        public void AddServiceProvider(string contractFile)
        {
            var ext = ExtensionsService.GetExtensionForContractFile(contractFile);

            var basicName = Path.GetFileNameWithoutExtension(contractFile);

            var provName = HelperTools.GenerateUniqueName(ServiceProviders.Select(entry => entry.Name).ToList(), basicName);

            var myProvider = ProviderFactory.CreateExport().Value;
            
            myProvider.EditorId = EditorId;
            myProvider.DeviceId = DeviceId;

            myProvider.Name = provName;
            myProvider.Contract = basicName;
            myProvider.Extension = ext.Name;
            myProvider.Id = Guid.NewGuid();
            myProvider.Uid = ext.Uid;
            myProvider.LoadFromContract(contractFile, false);
            myProvider.ValidateForPlatform(_devicePlatform);
            // This extension gets its first two parameters pointed at the WebServer "www" and
            // "WebSocket" folders under the project directory, so the provider must expose at
            // least two parameters.
            if (myProvider.Extension == "CivetWebServer")
            {
                myProvider.Parameters[0].Value = System.IO.Path.Combine(_projectManagerService?.GetProjectDirectory(), "WebServer", "www");
                myProvider.Parameters[1].Value = System.IO.Path.Combine(_projectManagerService?.GetProjectDirectory(), "WebServer", "WebSocket");
            }
            
            ServiceProviders.Add(myProvider);
        }

        /// <summary>
        /// Providers come from the model through the export factory, and each provider's services
        /// are appended to AllServices in provider order. _loading suppresses the change and dirty
        /// events for the whole load.
        /// </summary>
        public void Load(BrivoViaDevice model)
        {
            _loading = true;
            _devicePlatform = model.Platform;
            ServiceProviders.Clear();
            foreach (var p in model.ServiceProviders)
            {
                var myProvider = ProviderFactory.CreateExport().Value;
                myProvider.EditorId = EditorId;
                myProvider.DeviceId = DeviceId;
                myProvider.LoadProvider(p);
                ServiceProviders.Add(myProvider);
                foreach (var service in myProvider.Services)
                {
                    AllServices.Add(service);
                }

            }
            _loading = false;
        }
        /// <summary>
        /// The model's provider list is rebuilt from ServiceProviders. Services are saved through
        /// their providers, not through AllServices.
        /// </summary>
        public void SaveToModel(BrivoViaDevice model)
        {
            model.ServiceProviders.Clear();
            foreach (var p in ServiceProviders)
            {
                var prov = new ServiceProvider();
                p.SaveToModel(ref prov);
                model.ServiceProviders.Add(prov);
            }
        }

        /// <summary>
        /// The first selected provider takes priority over any selected service, and the page
        /// itself is shown when nothing is selected.
        /// </summary>
        private void ShowSelectionProperties()
        {
            var selection = ServiceProviders.FirstOrDefault(element => element.IsSelected);
            if (selection != null)
            {
                PropertyGrid.AttachToObject(selection);
                return;
            }

            var sselection = AllServices.FirstOrDefault(element => element.IsSelected);
            if (sselection != null)
            {
                PropertyGrid.AttachToObject(sselection);
                return;
            }
            PropertyGrid.AttachToObject(this);
        }

        /// <summary>
        /// Stores the platform as its string form, then revalidates.
        /// </summary>
        public void ValidateForPlatform(BrivoViaDevicePlatform platform)
        {
            _devicePlatform = platform.ToString();
            ValidateForPlatformImpl();
        }

        /// <summary>
        /// Also runs on ExtensionsChangedEvent. It revalidates every provider and replaces
        /// ContractTypes with the contracts available for the platform.
        /// </summary>
        private void ValidateForPlatformImpl()
        {
            foreach(var p in ServiceProviders)
                p.ValidateForPlatform(_devicePlatform);

            ContractTypes.Clear();
            foreach(var contract in ExtensionsService.GetContractsForPlatform(_devicePlatform))
                ContractTypes.Add(contract);

        }
    }
}
