/*
 * Supplies the application's document editors through MEF: each class exported under the
 * "EditorFactory" contract builds one kind of editor view model for the DocumentType it reports,
 * and each class exported under "SubEditorFactory" builds a panel that a composite editor embeds.
 * Every factory asks an imported ExportFactory for an instance, calls Initialize on it and returns
 * it as a DocumentItemViewModel. The function block and service interface factories then walk all
 * imported sub-editor factories and attach those whose FactoryType matches their own, so the
 * DocumentType value is the only link between a sub-editor and its host.
 */
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.Interfaces;
using NorvaRio.ViewModels;
using Prism.Events;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using BrivoVia.EditorsModule.ViewModels;

namespace BrivoVia.EditorsModule
{
    /// <summary>
    /// All editor factories share the "EditorFactory" contract name and the IEditorFactory type, so
    /// the FactoryType each one reports is what tells them apart.
    /// </summary>
    [Export("EditorFactory", typeof(IEditorFactory))]
    public class MappingEditorFactory : IEditorFactory
    {
        /// <summary>
        /// MEF fills this by property injection; each CreateExport call on it yields a separate
        /// lifetime context wrapping a mapping editor view model.
        /// </summary>
        [Import] private ExportFactory<MappingEditorViewModel> Factory { get; set; }

        public DocumentType FactoryType => DocumentType.Mapping;

        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            // Initialize runs before the view model is handed back, so callers of
            // CreateDocumentEditor receive an initialized editor; every factory in this file keeps
            // the same order.
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }

    [Export("EditorFactory", typeof(IEditorFactory))]
    public class RunEnvironmentEditorFactory : IEditorFactory
    {
        [Import] private ExportFactory<RunEnvironmentEditorViewModel> Factory { get; set; }

        public DocumentType FactoryType => DocumentType.RunEnvironment;

        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }

    [Export("EditorFactory", typeof(IEditorFactory))]
    public class DeviceEditorFactory : IEditorFactory
    {
        [Import] private ExportFactory<DeviceEditorExViewModel> Factory { get; set; }

        public DocumentType FactoryType => DocumentType.Device;

        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }

    [Export("EditorFactory", typeof(IEditorFactory))]
    public class ApplicationBlockEditorFactory : IEditorFactory
    {
        [Import] private ExportFactory<ApplicationEditorViewModel> Factory { get; set; }

        public DocumentType FactoryType => DocumentType.ApplicationBlock;

        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }

    [Export("EditorFactory", typeof(IEditorFactory))]
    public class ApplicationBlockMonitorFactory : IEditorFactory
    {
        /// <summary>
        /// The application block monitor is registered as an editor too, under its own
        /// ApplicationBlockMonitor document type, separate from the ApplicationBlock editor above.
        /// </summary>
        [Import] private ExportFactory<ApplicationMonitorViewModel> Factory { get; set; }

        public DocumentType FactoryType => DocumentType.ApplicationBlockMonitor;

        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }

    [Export("EditorFactory", typeof(IEditorFactory))]
    public class FunctionBlockEditorFactory : IEditorFactory
    {
        [Import] private ExportFactory<FunctionBlockEditorViewModel> Factory { get; set; }
        
        /***************************** SubEditors (FB) ******************************/
        [ImportMany("SubEditorFactory", typeof(ISubEditorFactory))]
        private IEnumerable<ISubEditorFactory> SubEditorFactories { get; set; }

        public DocumentType FactoryType => DocumentType.FunctionBlock;

        /// <summary>
        /// Builds the host editor first, then adds sub-editors. The imported list holds every
        /// "SubEditorFactory" export, including the one meant for service interfaces, so the type
        /// check below is what keeps foreign panels out.
        /// </summary>
        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            /* Prepare Sub Editors */
            foreach (var factory in SubEditorFactories)
            {
                // Example: of the sub-editor factories in this file, FunctionBlockInterface,
                // FunctionBlockStateMachine and FunctionBlockCode report FunctionBlock and pass,
                // while ServiceInterfaceInterface reports ServiceInterface and is skipped, so the
                // host receives three sub-editors in the order the container enumerates them.
                if (factory.FactoryType == FactoryType)
                {
                    // Each sub-editor is created and initialized by its own factory before it is
                    // added, and AddSubEditor is called only after the host's Initialize has run.
                    exportLifetimeContext.Value.AddSubEditor(factory.CreateDocumentSubEditor());
                }
            }

            return exportLifetimeContext.Value;
        }
    }

    [Export("SubEditorFactory", typeof(ISubEditorFactory))]
    public class FunctionBlockInterface : ISubEditorFactory
    {
        [Import] private ExportFactory<FunctionBlockInterfaceEditorViewModel> Factory { get; set; }

        /// <summary>
        /// This value must equal FunctionBlockEditorFactory.FactoryType for the panel to be
        /// attached to function block editors; changing it moves the panel to whichever host
        /// reports the new type, or to none.
        /// </summary>
        public DocumentType FactoryType => DocumentType.FunctionBlock;

        public DocumentItemViewModel CreateDocumentSubEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();
            
            return exportLifetimeContext.Value;
        }
    }

    [Export("SubEditorFactory", typeof(ISubEditorFactory))]
    public class FunctionBlockStateMachine : ISubEditorFactory
    {
        [Import] private ExportFactory<FunctionBlockStateMachineEditorViewModel> Factory { get; set; }

        public DocumentType FactoryType => DocumentType.FunctionBlock;

        public DocumentItemViewModel CreateDocumentSubEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }

    [Export("SubEditorFactory", typeof(ISubEditorFactory))]
    public class FunctionBlockCode : ISubEditorFactory
    {
        [Import] private ExportFactory<FunctionBlockCodeEditorViewModel> Factory { get; set; }

        /// <summary>
        /// Same pairing rule as the other function block sub-editors: matching
        /// DocumentType.FunctionBlock is the only link to the host.
        /// </summary>
        public DocumentType FactoryType => DocumentType.FunctionBlock;

        public DocumentItemViewModel CreateDocumentSubEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }

    [Export("EditorFactory", typeof(IEditorFactory))]
    public class ServiceInterfaceEditorFactory : IEditorFactory
    {
        [Import] private ExportFactory<ServiceViewModel> Factory { get; set; }

        /***************************** SubEditors (SI) ******************************/
        [ImportMany("SubEditorFactory", typeof(ISubEditorFactory))]
        private IEnumerable<ISubEditorFactory> SubEditorFactories { get; set; }

        public DocumentType FactoryType => DocumentType.ServiceInterface;

        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            /* Prepare Sub Editors */
            foreach (var factory in SubEditorFactories)
            {
                // Same filtering as the function block host; with the factories in this file only
                // ServiceInterfaceInterface matches, so the service editor gets one sub-editor.
                if (factory.FactoryType == FactoryType)
                {
                    exportLifetimeContext.Value.AddSubEditor(factory.CreateDocumentSubEditor());
                }
            }

            return exportLifetimeContext.Value;
        }
    }

    [Export("SubEditorFactory", typeof(ISubEditorFactory))]
    public class ServiceInterfaceInterface : ISubEditorFactory
    {
        [Import] private ExportFactory<ServiceContractViewModel> Factory { get; set; }

        /// <summary>
        /// Reporting ServiceInterface attaches this panel to ServiceInterfaceEditorFactory rather
        /// than to the function block host.
        /// </summary>
        public DocumentType FactoryType => DocumentType.ServiceInterface;

        public DocumentItemViewModel CreateDocumentSubEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();
           
            return exportLifetimeContext.Value;
        }
    }

    [Export("EditorFactory", typeof(IEditorFactory))]
    public class TextEditorFactory : IEditorFactory
    {
        /// <summary>
        /// The Text document type is served by a CodeEditorViewModel, so text documents open in the
        /// code editor view model.
        /// </summary>
        [Import] private ExportFactory<CodeEditorViewModel> Factory { get; set; }
        
        /// <summary>
        /// The plain text editor is registered under the Text document type.
        /// </summary>
        public DocumentType FactoryType => DocumentType.Text;
        
        public DocumentItemViewModel CreateDocumentEditor()
        {
            var exportLifetimeContext = Factory.CreateExport();
            exportLifetimeContext.Value.Initialize();

            return exportLifetimeContext.Value;
        }
    }
}
