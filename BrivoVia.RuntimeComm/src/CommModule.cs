/*
 * Loads a Prism module through MEF once it is available. Its six imports make MEF compose the
 * start, stop, monitoring and mapping services when the module is created, so their constructors
 * run even though the module never uses them. For example, AppMonitoringStart registers its
 * command and event subscription at that point. Initialize itself does nothing.
 */
using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using Prism.Mef.Modularity;
using Prism.Modularity;


namespace BrivoVia.RuntimeComm
{
    [ModuleExport(typeof(CommModule), InitializationMode = InitializationMode.WhenAvailable)]
    internal class CommModule : IModule
    {
       
        #region Import

        /// <summary>
        /// The imported properties are only ever assigned by MEF; no member of this class reads
        /// them.
        /// </summary>
        [Import]
        private IApplicationStartManager ApplicationStartManager { get; set; }

        [Import]
        private IApplicationStopper ApplicationStopper { get; set; }

        [Import]
        private IAppMonitoringStart AppMonitoringStart { get; set; }

        [Import]
        private IAppMonitoringStop AppMonitoringStop { get; set; }
        
        [Import]
        private IMappingMonitoringService MappingMonitoringService { get; set; }

        [Import]
        private IMonitoringServiceManager MonitoringServiceManager { get; set; }

       

        #endregion

        /// <summary>
        /// Initialize the comm module.
        /// </summary>
        public void Initialize()
        {                                    
        }


    }
}
