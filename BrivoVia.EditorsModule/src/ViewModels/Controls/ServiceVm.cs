/*
 * Holds one service of a service contract for editing: its name, type, map type, comment and an
 * ordered list of parameter rows. Initialize must run first, since it supplies the event
 * aggregator and resolver and fills the map type choices. LoadFrom then copies a stored Service in
 * with change events silenced, and SaveTo writes the fields back. After loading, edits to the
 * scalar fields publish ServiceActionChanged, and parameters added or removed publish a
 * ServiceContractEvent; both carry ModuleId as the contract id.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Models.SC;
using Prism.Events;
using Prism.Mvvm;


namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public class ServiceVm : BindableBase
    {
        /// <summary>
        /// True only while LoadFrom runs; ActionChanged and ServiceDefinitionChanged return without
        /// publishing while it is set.
        /// </summary>
        private bool _loading;
        private string _name;
        private bool _isReadOnly;
        private ServiceType _serviceType;
        private string _mapType;
        private string _comment;
        private IEventAggregator _eventAggregator;
        private IComponentResolver _componentResolver;

        public Guid Id { get; set; }

        public Guid ModuleId { get; set; }

        /// <summary>
        /// Choices for MapType, filled by Initialize from the resolver and extended by LoadFrom
        /// with any stored value the resolver lacks.
        /// </summary>
        public ObservableCollection<string> MapTypes { get; }
        public ObservableCollection<ParameterVm> Parameters { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                ActionChanged();
            }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                ActionChanged();
            }
        }

        public ServiceType ServiceType
        {
            get => _serviceType;
            set
            {
                SetProperty(ref _serviceType, value);
                ActionChanged();
            }
        }

        public string MapType
        {
            get => _mapType;
            set
            {
                SetProperty(ref _mapType, value);
                ActionChanged();
            }

        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetProperty(ref _isReadOnly, value);
        }

        public ServiceVm()
        {
            MapTypes = new ObservableCollection<string>();
            Parameters = new ObservableCollection<ParameterVm>();
            // The handler is attached once to the collection made here, so each Add or Remove on
            // it initialises new rows and may publish.
            Parameters.CollectionChanged += Parameters_CollectionChanged;
        }

        /// <summary>
        /// New parameters are initialised with this service's aggregator and ModuleId; a Reset,
        /// such as Clear(), publishes nothing.
        /// </summary>
        private void Parameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // NewItems that are not ParameterVm are skipped.
                    foreach (var newItem in e.NewItems.OfType<ParameterVm>())
                    {
                        // This passes ModuleId as the row's ParentId, replacing any earlier value;
                        // rows added before this service's Initialize get a null aggregator.
                        newItem.Initialize(_eventAggregator, ModuleId);
                    }

                    ServiceDefinitionChanged(ServiceContractEventType.ParametersChanged);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    ServiceDefinitionChanged(ServiceContractEventType.ParametersChanged);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    // Only an action value outside the five known kinds reaches this throw.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The argument is published as the event type, so the name matters only for readability;
        /// every shown call passes ParametersChanged.
        /// </summary>
        private void ServiceDefinitionChanged(ServiceContractEventType parametersChanged)
        {
            // While loading, added parameters raise no contract event.
            if (_loading)
                return;

            _eventAggregator.GetEvent<ServiceContractEvent>().Publish(new ServiceContractEventInfo{ EventType = parametersChanged, ServiceContractId = ModuleId});
        }

        /// <summary>
        /// Must run before LoadFrom, since loaded parameters take _eventAggregator from here. Map
        /// types already listed are not added twice.
        /// </summary>
        public void Initialize(IEventAggregator eventAggregator,IComponentResolver componentResolver)
        {
            _componentResolver = componentResolver;
            _eventAggregator = eventAggregator;
            // Each resolver type is added at most once, so calling Initialize again does not
            // duplicate entries.
            foreach (var custMapType in _componentResolver.GetTypesForElement(ProjectElementType.DataMap))
            {
                if (!MapTypes.Contains(custMapType))
                {
                    MapTypes.Add(custMapType);
                }
            }
        }

        /// <summary>
        /// The version number is handed to every parameter row, where it decides how its Range text
        /// is split for range checks.
        /// </summary>
        public void LoadFrom(Infrastructure.Models.SC.Service action, string versionNumber)
        {
            _loading = true;
            Id = action.ID;
            Name = action.Name;
            ServiceType = action.Type;
            Comment = action.Comment;
            // A map type absent from the resolver list is still added so the saved value can be
            // displayed.
            if (!MapTypes.Contains(action.MapType))
            {
                MapTypes.Add(action.MapType);

            }
            // Assigned only after the list holds the value, so MapType always names an entry of
            // MapTypes.
            MapType = action.MapType;

            foreach (var param in action.Parameters)
            {
                // ParentId is set here, and Initialize sets it again to ModuleId when the
                // parameter is added.
                var parameter = new ParameterVm{ParentId = ModuleId};
                parameter.LoadFrom(param, versionNumber);
                // Adding fires the collection handler, which initialises the row; because _loading
                // is still true, no contract event is published for loaded rows.
                Parameters.Add(parameter);
            }

            // From here on, setters and collection changes publish again.
            _loading = false;
        }

        public void SaveTo(ref Infrastructure.Models.SC.Service action)
        {
            action.Name = Name;
            action.Type = ServiceType;
            action.MapType = MapType;
            action.Comment = Comment;

            // The target list is cleared and rebuilt, so it always matches this view's parameters
            // in order.
            action.Parameters.Clear();

            foreach (var parameter in Parameters)
            {
                // Parameter here resolves to the SC model, so the overload that keeps an entered
                // TransferWebfiles value and otherwise writes the check box state is used.
                var entry = new Parameter();
                parameter.SaveTo(ref entry);
                action.Parameters.Add(entry);
            }
        }

        private void ActionChanged()
        {
            if (_loading)
                return;

            // Id identifies this service and ModuleId its contract, so listeners can tell which
            // service changed within which contract.
            _eventAggregator.GetEvent<ServiceActionChanged>()?.Publish( new ServiceActionInfo{Id = Id, ServiceContractId = ModuleId});
        }
    }
}
