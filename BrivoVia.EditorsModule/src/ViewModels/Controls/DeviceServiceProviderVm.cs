/*
 * View model for one service provider in a device definition editor. It loads the provider from a
 * stored model and from its service contract, lets the editor rename it and add services, and
 * writes the result back to the model. LoadProvider and LoadFromContract fill the service types
 * before the provider's own services, so each loaded service can copy its input/output flag from a
 * matching type. Renames and edits travel through the event aggregator: names are sent for
 * checking with AppElementRename, and edits made outside loading publish EditorGotDirty for the
 * owning editor. The shared _loading flag turns off both while data is loaded or a name is fixed
 * up on focus loss.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// Exported as non-shared, so each import gets its own instance with its own subscription and
    /// collections.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceServiceProviderVm : BindableBase, IDataErrorInfo
    {
        #region Fields
        private readonly IEventAggregator _eventAggregator;

        private string _name;
        private string _contract;
        private string _extension;
        private string _comment;
        private bool _isSelected;
        private bool _readOnly;
        /// <summary>
        /// While true, Name changes skip validation and SetPropertyEx publishes no EditorGotDirty,
        /// so loading or renaming in code does not mark the editor dirty.
        /// </summary>
        private bool _loading;
        private string _status;
        private int _statusNumber;
        private string _oldName;
        #endregion Fields

        #region Public Properties
        public Guid Id { get; set; }

        public Guid DeviceId { get; set; }

        public Guid EditorId { get; set; }

        public string Uid { get; set; }

        public string VersionNumber { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;

                // Validation only publishes the candidate name; IsError is changed by whatever
                // handles that event, not here.
                if (!_loading)
                {
                    IsValidName(value);
                }
                SetPropertyEx(ref _name, value);
            }
        }

        public string Contract
        {
            get => _contract;
            set => SetPropertyEx(ref _contract, value);
        }

        public string Extension
        {
            get => _extension;
            set => SetPropertyEx(ref _extension, value);
        }

        public string Comment
        {
            get => _comment;
            set => SetPropertyEx(ref _comment, value);
        }


        /// <summary>
        /// Set by LoadProvider and ValidateForPlatform with StatusNumber: 0 for "Extension not
        /// found", 1 for "Incompatible", 2 for "Compatible".
        /// </summary>
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public int StatusNumber
        {
            get => _statusNumber;
            set => SetProperty(ref _statusNumber, value);

        }

        /// <summary>
        /// Pushes the flag to the services held at the time of the call; services added afterwards
        /// keep their own value.
        /// </summary>
        public bool ReadOnly
        {
            get => _readOnly;
            set
            {
                SetProperty(ref _readOnly, value);
                foreach (var service in Services)
                {
                    service.ReadOnly = value;
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Read by the Name column validation and by the retry loop in OnLostFocusCommand.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// LoadProvider and LoadFromContract add each parameter object to both this collection and
        /// ServiceParameters, so both hold the same instances.
        /// </summary>
        public ObservableCollection<ParameterVm> Parameters { get; set; }

        public ParametersVm ServiceParameters { get; set; }

        public ObservableCollection<DeviceServiceVm> Services { get; set; }

        /// <summary>
        /// Serices from the contract
        /// </summary>
        public ObservableCollection<DeviceServiceVm> ServiceTypes { get; set; }

        /// <summary>
        /// Each read filters ServiceTypes into a new collection, so a collection read earlier does
        /// not follow later changes to ServiceTypes.
        /// </summary>
        public ObservableCollection<DeviceServiceVm> InPutServiceTypes => FiltrService(true);

        public ObservableCollection<DeviceServiceVm> OutPutServiceTypes => FiltrService(false);
        #endregion Public Properties

        [Import]
        private ExportFactory<DeviceServiceVm> ServiceFactory { get; set; }

        [Import]
        private IPropertyGrid PropertyGrid { get; set; }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        [Import]
        private IExtensionsService ExtensionsService { get; set; }

        public ICommand LostFocusCommand { get; set; }

        /// <summary>
        /// Subscribes to rename events for the instance's lifetime; DeInitialize removes that
        /// subscription.
        /// </summary>
        [ImportingConstructor]
        public DeviceServiceProviderVm(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            Parameters = new ObservableCollection<ParameterVm>();
            ServiceParameters = new ParametersVm();

            Services = new ObservableCollection<DeviceServiceVm>();
            ServiceTypes = new ObservableCollection<DeviceServiceVm>();

            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);

            _eventAggregator.GetEvent<AppElementRename>()?.Subscribe(OnReNameElementHandler);
        }

        public void DeInitialize()
        {
            _eventAggregator.GetEvent<AppElementRename>()?.Unsubscribe(OnReNameElementHandler);
        }

        /// <summary>
        /// Ignores other devices and handles only service renames. Example: renaming a service to
        /// "Door" flags it when another service of this provider is already named "Door", or when
        /// the new name is null or empty.
        /// </summary>
        private void OnReNameElementHandler(AppElementInfo obj)
        {
            if (obj.DeviceId != DeviceId) return;

            if (obj.ElementType == AppElementName.Service)
            {
                var service = Services.FirstOrDefault(x => x.ServiceId == obj.ElementId);
                if (service == null) return;

                service.IsError = Services.Where(x => x.ServiceId != obj.ElementId).Any(x => x.Name == obj.NewName)
                                  || string.IsNullOrEmpty(obj.NewName);
            }
        }
        /// <summary>
        /// The published info carries no ElementType, so OnReNameElementHandler in this class
        /// ignores it.
        /// </summary>
        private void IsValidName(string value)
        {
            var newElem = new AppElementInfo
            {
                DeviceId = DeviceId,
                NewName = value,
                ElementId = Id
            };
            _eventAggregator.GetEvent<AppElementRename>().Publish(newElem);

        }


        /// <summary>
        /// Runs with _loading set, so the Name assignment below neither re-validates nor marks the
        /// editor dirty.
        /// </summary>
        private void OnLostFocusCommand(string obj)
        {
            _loading = true;
            var parName = obj;
            // Example: for "Pump" with IsError set, the names "Pump_1", "Pump_2" and so on are
            // published in turn. The loop stops once the handling of a published name leaves
            // IsError false.
            if (IsError)
            {
                var prefix = obj + "_";
                var i = 1;
                do
                {
                    parName = prefix + i;
                    IsValidName(parName);
                    i++;
                } while (IsError);

            }

            Name = parName;

            // Services and ServiceTypes store the provider name, so both are updated to match the
            // final name.
            UpdateServiceProviderName(Name);

            var newElem = new AppElementInfo
            {
                DeviceId = DeviceId,
                ElementId = Id,
                ElementType = AppElementName.ServiceProvider
            };
            // Publishes a provider-type rename without a NewName so that other listeners can react
            // to the change.
            _eventAggregator.GetEvent<AppElementRename>().Publish(newElem);

            _loading = false;
        }

        private ObservableCollection<DeviceServiceVm> FiltrService(bool IsInput)
        {
            return !IsInput ? new ObservableCollection<DeviceServiceVm>(ServiceTypes.Where(x => !x.IsInput).ToList())
                            : new ObservableCollection<DeviceServiceVm>(ServiceTypes.Where(x => x.IsInput).ToList());
        }

        /// <summary>
        /// Runs under _loading, so filling the properties neither validates names nor marks the
        /// editor dirty. Id and Name are set first because LoadFromContract stamps them into every
        /// service type.
        /// </summary>
        public void LoadProvider(ServiceProvider provider)
        {
            _loading = true;

            Id = provider.ID;
            Name = provider.Name;
            Comment = provider.Comment;
            Uid = provider.Uid;
            Extension = provider.Extension;
            Contract = provider.Contract;

            // With servicesOnly set to true, only the service types come from the contract;
            // parameters come from the provider model below.
            var contract = ExtensionsService.GetContract(Extension, Contract);

            if (contract != null)
            {
                LoadFromContract(contract.ContractFile, true);
            }
            else
            {
                StatusNumber = 0;
                Status = @"Extension not found";
            }

            // Overwrites any version taken from the contract, so parameters and services load with
            // the provider's stored version.
            VersionNumber = provider.VersionNumber;

            foreach (var param in provider.Parameter)
            {
                var parameter = new ParameterVm();
                parameter.Initialize(_eventAggregator, EditorId);
                parameter.LoadFrom(param, VersionNumber);
                ServiceParameters.Add(parameter);
                Parameters.Add(parameter);
            }

            foreach (var service in provider.Services)
            {
                var newservice = ServiceFactory.CreateExport().Value;
                newservice.EditorId = EditorId;
                newservice.DeviceId = DeviceId;

                newservice.ProviderId = Id;
                // Each load gives services new ServiceId values, so the ids are not kept between
                // sessions.
                newservice.ServiceId = Guid.NewGuid();

                newservice.LoadFromModel(service, VersionNumber);

                // The service types are loaded first so this lookup can find them; when no type
                // has the same TypeName, the service keeps its own IsInput.
                var tmpModel = ServiceTypes.FirstOrDefault(s => s.TypeName == newservice.TypeName);
                if (tmpModel != null)
                {
                    newservice.IsInput = tmpModel.IsInput;
                }

                Services.Add(newservice);
            }

            _loading = false;
        }
        /// <summary>
        /// Returns without changes when the contract fails to load (empty id) or has no model.
        /// Service types are appended, not replaced, so loading twice duplicates them.
        /// </summary>
        public void LoadFromContract(string contractFile, bool servicesOnly)
        {
            var cntId = ModelProvider.LoadServiceContract(contractFile);
            if (cntId == Guid.Empty) return;

            var scModel = ModelProvider.GetServiceContractModel(cntId);
            if (scModel == null) return;

            // Parameters and service types read from this contract are loaded with the contract's
            // version number.
            VersionNumber = scModel.VersionInfo.Number;

            foreach (var item in scModel.Services)
            {
                var serviceType = ServiceFactory.CreateExport().Value;
                serviceType.EditorId = EditorId;
                serviceType.DeviceId = DeviceId;

                serviceType.ProviderId = Id;

                serviceType.LoadFromModel(item, Name, VersionNumber);

                ServiceTypes.Add(serviceType);
            }
            if (servicesOnly)
            {
                return;
            }
            foreach (var service in scModel.Parameters)
            {
                var parameter = new ParameterVm();
                parameter.Initialize(_eventAggregator, EditorId);
                parameter.LoadFrom(service, VersionNumber);

                ServiceParameters.Add(parameter);
                Parameters.Add(parameter);
            }
        }
        /// <summary>
        /// Overwrites the provider's scalar fields and rebuilds its parameter and service lists
        /// from ServiceParameters and Services.
        /// </summary>
        public void SaveToModel(ref ServiceProvider provider)
        {
            provider.Name = Name;
            provider.Comment = Comment;
            provider.Uid = Uid;
            provider.Extension = Extension;
            provider.Contract = Contract;
            provider.VersionNumber = VersionNumber;

            provider.Parameter.Clear();
            foreach (var item in ServiceParameters)
            {
                var param = new BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Parameter();
                item.SaveTo(ref param);
                provider.Parameter.Add(param);
            }

            provider.Services.Clear();
            foreach (var service in Services)
            {
                var model = new Service();
                service.SaveToModel(ref model);
                provider.Services.Add(model);
            }
        }

        /// <summary>
        /// Creates a service instance of the given type, gives it a new ServiceId, copies the
        /// type's parameters into fresh ParameterVm objects and adds it to Services. The created
        /// service is also returned to the caller.
        /// </summary>
        public DeviceServiceVm GenerateService(DeviceServiceVm serviceType, string versionNumber)
        {
            var newService = ServiceFactory.CreateExport().Value;
            newService.EditorId = EditorId;
            newService.DeviceId = DeviceId;

            newService.Provider = Name;
            newService.ProviderId = serviceType.ProviderId;
            newService.TypeName = serviceType.TypeName;
            newService.IsInput = serviceType.IsInput;
            newService.ServiceId = Guid.NewGuid();

            foreach (var item in serviceType.ServiceParameters)
            {
                var newParam = new ParameterVm();
                newParam.Initialize(_eventAggregator, EditorId);

                newParam.LoadFromType(item, versionNumber);
                newService.ServiceParameters.Add(newParam);
            }

            Services.Add(newService);

            return newService;
        }

        private void UpdateServiceProviderName(string name)
        {
            foreach (DeviceServiceVm service in Services)
            {
                service.UpdateProvider(name);
            }

            foreach (DeviceServiceVm service in ServiceTypes)
            {
                service.UpdateProvider(name);
            }
        }

        /// <summary>
        /// Works like SetProperty, and also publishes EditorGotDirty with EditorId when the value
        /// actually changed and no load is running. Name, Contract, Extension and Comment use it;
        /// Status, StatusNumber, ReadOnly and IsSelected use SetProperty and so never mark the
        /// editor dirty.
        /// </summary>
        protected bool SetPropertyEx<T>(ref T storage, T value, string propertyName = null)
        {
            var changed = SetProperty(ref storage, value, propertyName);

            if (changed && !_loading)
            {
                _eventAggregator.GetEvent<EditorGotDirty>().Publish(EditorId);
            }
            return changed;
        }

        /// <summary>
        /// Matches only on the contract name among the platform's contracts; any match sets
        /// Compatible, and no match sets Incompatible.
        /// </summary>
        public void ValidateForPlatform(string platform)
        {
            var cnt = ExtensionsService.GetContractsForPlatform(platform).FirstOrDefault(ct => ct.Name == Contract);
            if (cnt == null)
            {
                StatusNumber = 1;
                Status = @"Incompatible";
            }
            else
            {
                    StatusNumber = 2;
                    Status = @"Compatible";
            }
        }

        /// <summary>
        /// IDataErrorInfo check: only the Name column can report an error, and only while IsError
        /// is true.
        /// </summary>
        public string this[string columnName] => columnName == nameof(Name) ? IsError ? "Wrong name" : null : null;

        /// <summary>
        /// Never assigned, so it always reads null.
        /// </summary>
        public string Error { get; }
    }
}
