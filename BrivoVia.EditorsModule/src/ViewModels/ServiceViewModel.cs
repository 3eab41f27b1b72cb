/*
 * Composite document for a service interface file that loads the file's service contract through
 * ModelProvider and saves it back to FileName. It subscribes to ServiceContractEvent and marks
 * itself dirty when the event carries its contract id. The sub-document ServiceContractViewModel
 * publishes that event. Activation is passed on to the selected sub-editor.
 */
using System;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.ViewModels;
using Prism.Events;
using System.ComponentModel.Composition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Events.Editors;

// ReSharper disable PossibleMultipleEnumeration

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ServiceViewModel : CompositeDocumentViewModel
    {
        private Guid _serviceContractId;

        [Import]
        private IModelProvider ModelProvider { get; set; }

        [Import]
        private IBrivoViaLogger Logger { get; set; }


        [ImportingConstructor]
        public ServiceViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            DocumentType = DocumentType.ServiceInterface;
            
            eventAggregator.GetEvent<ServiceContractEvent>().Subscribe(ContractEventHandler);
            
        }

        private void ContractEventHandler(ServiceContractEventInfo obj)
        {
            if (obj.ServiceContractId != _serviceContractId)
                return;

            IsDirty = true;
        }

        public override void OnActiveChanged()
        {
            base.OnActiveChanged();
            if (SelectedSubEditor != null)
                SelectedSubEditor.IsActive = IsActive;
        }

        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            // Loading the contract first gives the id used to filter contract events; base
            // loading, and with it the sub-documents, happens only when that id is not empty.
            _serviceContractId = ModelProvider.LoadServiceContract(documentPath);

            if (_serviceContractId != Guid.Empty)
            {
                base.LoadFromFile(documentPath);
            }
            Loading = false;
        }

        public override void OnSave()
        {
            // base.OnSave runs first, then the contract model is written to FileName. Any
            // exception, including a missing model, is logged by message and not passed to the
            // caller.
            base.OnSave();
            try
            {
                ModelProvider.GetServiceContractModel(_serviceContractId).SaveToFile(FileName);
            }
            catch (Exception e)
            {
                Logger.LogError(e.Message);
            }
         
        }
    }
}
