/*
 * Selects which app transferer and launcher the program uses and publishes them in the shared
 * dependency container when the Prism module is initialized. The "EnableDrm" setting chooses the
 * IDE or DRM transferer. The launcher resolves to the IDE implementation in both branches. Both
 * are then registered under their interface's full name.
 */
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.ProjectCommands.Interfaces;
using Prism.Mef.Modularity;
using Prism.Modularity;
using System.ComponentModel.Composition;

namespace BrivoVia.ProjectCommands
{
    [ModuleExport(typeof(ProjectCommandsModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class ProjectCommandsModule : IModule
    {
        [Import]
        public ISettingsProvider SettingsProvider;

        [Import]
        public IDependency Dependency;

        /// <summary>
        /// Not imported; these stay null until Initialize assigns them.
        /// </summary>
        public IAppTransferer AppTransferer { get; set; }
        public IAppLauncher AppLauncher { get; set; }

        [Import]
        private IAppKiller KillService { get; set; }

        [Import]
        private ITransferCleaner TransferCleaner { get; set; }

        public void Initialize()
        {
            // ReadBool falls back to false, so a missing setting takes the IDE path.
            if (!SettingsProvider.ReadBool("EnableDrm", false))
            {
                AppTransferer = Dependency.Resolve<IIdeAppTransferer>();
                AppLauncher = Dependency.Resolve<IIdeAppLauncher>();
            }
            else
            {
                AppTransferer = Dependency.Resolve<IDrmAppTransferer>();

                //Launcher seems to be the same for both drm and ide?
                AppLauncher = Dependency.Resolve<IIdeAppLauncher>();
            }

            // The instance name is the interface's full type name, e.g. the full name of
            // IAppTransferer.
            Dependency.RegisterInstance(typeof(IAppTransferer).FullName, AppTransferer);
            Dependency.RegisterInstance(typeof(IAppLauncher).FullName, AppLauncher);

            Dependency.Resolve<IAppTransferer>();
            Dependency.Resolve<IAppLauncher>();
        }
    }
}
