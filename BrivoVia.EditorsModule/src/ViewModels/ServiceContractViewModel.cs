/*
 * Edits a service contract as a sub-document holding a version, a comment, services and
 * parameters. It tells other view models of changes by publishing ServiceContractEvent with the
 * contract id. Changes come from the Version setter, from adding or removing services or
 * parameters, and from ServiceActionChanged or ParameterChanged events for this contract.
 * ServiceViewModel listens to that event and marks its document dirty. While LoadFromFile fills
 * the collections, _loading stops these notifications. OnSave copies the edited state back into
 * the model object held by ModelProvider; it writes nothing to disk itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Models.SC;
using NorvaRio.ViewModels;
using Prism.Events;
using System.ComponentModel.Composition;
using DevExpress.Mvvm;
using BrivoVia.Infrastructure.Interfaces;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ServiceContractViewModel : ActiveDocumentViewModel
    {
        private Guid _contractId;
        /// <summary>
        /// True only while LoadFromFile fills the properties; ContractDefinitionChanged publishes
        /// nothing while it is set.
        /// </summary>
        private bool _loading;
        private string _version;

        public string Version
        {
            get => _version;
            set
            {
                // Every assignment publishes VersionChanged, including one that does not change
                // the value, unless loading is in progress.
                SetProperty(ref _version, value);
                ContractDefinitionChanged(ServiceContractEventType.VersionChanged);
            }
        }

        public string Comment { get; set; }
        public ObservableCollection<ServiceVm> Services { get; set; }
        public ObservableCollection<ParameterVm> Parameters { get; set; }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        [Import]
        private IComponentResolver ComponentResolver { get; set; }

        [ImportingConstructor]
        public ServiceContractViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            DocumentType = DocumentType.InterfaceSi;
            IsSubDocument = true;
            Title = "Contract";
            Services = new ObservableCollection<ServiceVm>();
            Services.CollectionChanged += Services_CollectionChanged;
            Parameters = new ObservableCollection<ParameterVm>();
            Parameters.CollectionChanged += Parameters_CollectionChanged;
            eventAggregator.GetEvent<ServiceActionChanged>().Subscribe(SegmentEventHandler);
            eventAggregator.GetEvent<ParameterChanged>().Subscribe(ParameterEventHandler);
        }

        /// <summary>
        /// Action changes from services count only when they belong to this contract's id.
        /// </summary>
        private void SegmentEventHandler(ServiceActionInfo obj)
        {
            if (obj.ServiceContractId != _contractId)
                return;

            ContractDefinitionChanged(ServiceContractEventType.ActionsChanged);
        }

        private void ParameterEventHandler(ParameterInfo obj)
        {
            if (obj.ParentId != _contractId)
                return;

            ContractDefinitionChanged(ServiceContractEventType.ParametersChanged);
        }

        /// <summary>
        /// New services get the event aggregator, component resolver, this document's read-only
        /// state and the contract id, so items added by the user behave like loaded ones. Only
        /// adding and removing publish ActionsChanged. Replace, Move and Reset neither publish nor
        /// initialize, and any other action throws.
        /// </summary>
        private void Services_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems.OfType<ServiceVm>())
                    {
                        item.Initialize(EventAggregator, ComponentResolver);
                        item.IsReadOnly = IsReadOnly;
                        item.ModuleId = _contractId;
                    }

                    ContractDefinitionChanged(ServiceContractEventType.ActionsChanged);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    ContractDefinitionChanged(ServiceContractEventType.ActionsChanged);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same handling as for services: added parameters are initialized with the contract id,
        /// only Add and Remove publish ParametersChanged, and an unknown action throws.
        /// </summary>
        private void Parameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems.OfType<ParameterVm>())
                    {
                        item.Initialize(EventAggregator, _contractId);
                    }

                    ContractDefinitionChanged(ServiceContractEventType.ParametersChanged);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    ContractDefinitionChanged(ServiceContractEventType.ParametersChanged);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Single place where contract changes are published; ServiceViewModel receives the event
        /// and marks its document dirty when the ids match.
        /// </summary>
        private void ContractDefinitionChanged(ServiceContractEventType type)
        {
            if (_loading)
                return;

            EventAggregator.GetEvent<ServiceContractEvent>().Publish(new ServiceContractEventInfo()
            {
                EventType = type,
                ServiceContractId = _contractId
            });
        }

        public override void LoadFromFile(string documentPath)
        {
            base.LoadFromFile(documentPath);

            // Guid.Empty means the contract could not be loaded; the view model is then left empty
            // and _contractId stays unchanged.
            var id = ModelProvider.LoadServiceContract(documentPath);
            if (id == Guid.Empty)
                return;

            var contract = ModelProvider.GetServiceContractModel(id);

            // Set before Version and the collections are filled, so none of the setters or
            // CollectionChanged handlers below publish during the load.
            _loading = true;
            _contractId = contract.ID;

            Comment = contract.Comment;
            Version = contract.VersionInfo.Number;

            foreach (var item in contract.Services)
            {
                var model = new ServiceVm() { ModuleId = _contractId };
                model.Initialize(EventAggregator, ComponentResolver);
                // Version has already been set from the contract, so each service is loaded
                // against the contract's version.
                model.LoadFrom(item, Version);
                // Adding also runs Services_CollectionChanged, which calls Initialize again and
                // applies IsReadOnly and ModuleId to the item.
                Services.Add(model);
            }

            foreach (var item in contract.Parameters)
            {
                var model = new ParameterVm();
                model.Initialize(EventAggregator, _contractId);
                model.LoadFrom(item, Version);
                Parameters.Add(model);
            }

            _loading = false;
        }

        /// <summary>
        /// Returns without calling base.OnSave when the model is no longer available. Otherwise
        /// services and parameters are cleared and rebuilt in the order of the collections, so the
        /// model ends up matching the editor exactly.
        /// </summary>
        public override void OnSave()
        {
            var c = ModelProvider.GetServiceContractModel(_contractId);
            if (c == null)
                return;

            base.OnSave();
            var contract = c;
            contract.Comment = Comment;
            contract.VersionInfo.Number = Version;

            contract.Services.Clear();
            foreach (var item in Services)
            {
                var segment = new Service();
                item.SaveTo(ref segment);
                contract.Services.Add(segment);
            }

            contract.Parameters.Clear();
            foreach (var item in Parameters)
            {
                var parameter = new Parameter();
                item.SaveTo(ref parameter);
                contract.Parameters.Add(parameter);
            }

        }
    }
}
