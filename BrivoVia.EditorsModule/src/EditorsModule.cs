/*
 * Prism module that, once loaded, places the shared tool windows, the properties menu entry and
 * the function block sub-editor toolbars into their named regions, and then listens for monitoring
 * state changes. Each change becomes open or close monitor requests for the active run
 * environment, whose document path is looked up by name through the component resolver.
 */
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Monitoring;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.ComponentModel.Composition;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.EditorsModule.Views;

namespace BrivoVia.EditorsModule
{
    /// <summary>
    /// WhenAvailable makes Prism initialize the module as soon as it is available rather than on
    /// demand; the imported services below are filled by MEF before Initialize runs.
    /// </summary>
    [ModuleExport(typeof(EditorsModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class EditorsModule : IModule
    {
        [Import] private IRegionViewRegistry RegionViewRegistry { get; set; }
        [Import] private IEventAggregator EventAggregator { get; set; }
        [Import] private IModelProvider ModelProvider { get; set; }
        [Import] private IComponentResolver ComponentResolver { get; set; }
        [Import] private ActiveSyntaxEditorService ActiveSyntaxEditorService { get; set; }

        /// <summary>
        /// Registering a view with a region name only records it; the view is created when a region
        /// of that name appears, so these names have to match the region names the shell defines.
        /// </summary>
        public void Initialize()
        {
            /* Register Common Tool Windows */
            RegionViewRegistry.RegisterViewWithRegion("MainRegion", typeof(SearchAndReplaceViewModel));
            RegionViewRegistry.RegisterViewWithRegion("MainRegion", typeof(SearchResultsViewModel));
            RegionViewRegistry.RegisterViewWithRegion("MainRegion", typeof(PropertiesViewModel));
            
            /* Register Common Menu Windows */
            RegionViewRegistry.RegisterViewWithRegion("ViewMenuRegion", typeof(ViewPropertiesMenu));

            /* Register Toolbars for SubEditors */
            RegionViewRegistry.RegisterViewWithRegion("ToolbarTrayRegion", typeof(ToolbarFbInterface));
            RegionViewRegistry.RegisterViewWithRegion("ToolbarTrayRegion", typeof(ToolbarFbStateMachine));
            RegionViewRegistry.RegisterViewWithRegion("ToolbarTrayRegion", typeof(ToolbarFbCode));

            /* Event Registration */
            EventAggregator.GetEvent<MonitoringStateChangedEvent>().Subscribe(MonitoringChangedEvent,
                ThreadOption.UIThread);
        }

        /// <summary>
        /// Runs on the UI thread because the subscription asks for ThreadOption.UIThread. With no
        /// active run environment it returns before looking at the state, so nothing is opened or
        /// closed and even an unknown state does not throw.
        /// </summary>
        private void MonitoringChangedEvent(MonitoringState state)
        {
            var runEnv = ModelProvider.GetActiveRunEnvironment();
            if (runEnv == null)
            {
                return;
            }

            var runEnvName = runEnv.Name;

            // The run environment's name is mapped to its file, and that path identifies the
            // monitor document; On and Off use the same path so that Off names the same document
            // On opened.
            var fileName = ComponentResolver.GetFileForType(runEnvName, ProjectElementType.RunEnvironment);

            switch (state)
            {
                case MonitoringState.On:
                    EventAggregator.GetEvent<OpenMonitor>().Publish(
                        new MonitorInfo
                        {
                            Type = MonitorDocumentType.RunEnvironment,
                            DocumentPath = fileName
                        });
                    break;

                // Off means monitoring has stopped: the run environment leaves monitor mode, and
                // then the debug output monitor, which is identified by type only, is closed.
                case MonitoringState.Off:
                    EventAggregator.GetEvent<CloseMonitor>().Publish(
                        new MonitorInfo
                        {
                            Type = MonitorDocumentType.RunEnvironment,
                            DocumentPath = fileName
                        });
                    EventAggregator.GetEvent<CloseMonitor>().Publish(
                        new MonitorInfo
                        {
                            Type = MonitorDocumentType.DebugOutputMonitor
                        });
                    break;

                default:
                    // Any state other than On or Off throws, so adding a new
                    // MonitoringState value requires a case here.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}
