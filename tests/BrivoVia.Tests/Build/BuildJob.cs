using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using BrivoVia.Build;
using BrivoVia.Build.Services;
using BrivoVia.DrmComm.Deployment.DrmDeployment;
using BrivoVia.DrmComm.Deployment.IdeDeployment;
using BrivoVia.DrmComm.FDMP;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.Infrastructure.BrivoViaCommands;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.ProjectCommands;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.ProjectExplorer.Models;
using BrivoVia.ProjectExplorer.Services;
using BrivoVia.ProjectExplorer.ViewModels;
using BrivoVia.RuntimeComm.Services.Management;
using NorvaRio.Services;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;

namespace BrivoVia.Tests.Build
{
    /// <summary>
    /// The program's parts composed once, as the program composes them: the build, deploy (with
    /// the project commands module that picks the transferer and launcher) and runtime modules,
    /// the project manager, the model provider and extensions of the editors module, the document
    /// manager and the services they resolve. Their commands are static, so a
    /// second composition would register a second handler.
    /// </summary>
    public class BuildJob
    {
        public static readonly BuildJob Instance = new BuildJob();

        public readonly CompositionContainer Container;
        public readonly IEventAggregator Events;
        public readonly ConcurrentQueue<OutputMessage> Output = new ConcurrentQueue<OutputMessage>();
        public readonly ConcurrentQueue<StatusBarMessage> StatusBar = new ConcurrentQueue<StatusBarMessage>();

        private BuildJob()
        {
            var deployment = typeof(UserNameAndPassword).Assembly;
            Container = new CompositionContainer(new TypeCatalog(typeof(ApplicationStartManager).Assembly.GetTypes().Concat(new[]
            {
                typeof(BuildModule), typeof(AppBuilder), typeof(AppCleaner), typeof(MelrevioBuildService), typeof(FbrtBuildService),
                typeof(BootDirectoryBuilder), typeof(StartFileCreator), typeof(AppBuilder).Assembly.GetType("BrivoVia.Build.Services.ExtensionBuilder"),
                typeof(ProjectCommandsModule), typeof(CommandsProxy), deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.IdeAppTransferer"),
                deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.IdeAppLauncher"),
                deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.IdeAppKiller"),
                deployment.GetType("BrivoVia.DrmComm.Deployment.IdeDeployment.TransferCleaner"),
                typeof(UserNameAndPassword), typeof(DrmAppTransferer), typeof(DrmCommHandler),
                typeof(ProjectManagerService), typeof(ProjectItemViewModel), typeof(ExportProjectViewModel), typeof(SelectSourceViewModel),
                typeof(ModelProvider), typeof(ExtensionsService), typeof(PropertiesViewModel), typeof(DocumentManager), typeof(UpdateDocumentService),
                typeof(ApplicationCommandsProxy), typeof(FileSystem), typeof(ComponentPathProvider), typeof(ComponentResolver),
                typeof(RuntimeModelProvider), typeof(ComponentModelProvider), typeof(Dependency), typeof(SettingsProvider),
                typeof(OutputMessageManager), typeof(StatusBarNotifier), typeof(EventAggregator)
            })), true);
            Container.ComposeExportedValue(Container);
            Container.ComposeExportedValue<IBrivoViaLogger>(new BrivoViaLogger());
            // IMessageService: AskForSave returns WPF's MessageBoxResult; no test reaches a question.
            Container.ComposeExportedValue<IMessageService>(null);
            // IRegionManager: Prism's RegionManager names WPF's DependencyProperty; no document opens.
            Container.ComposeExportedValue<IRegionManager>(null);

            Events = Container.GetExportedValue<IEventAggregator>();
            Events.GetEvent<OutputPostedEvent>().Subscribe(Output.Enqueue, true);
            Events.GetEvent<StatusBarMessageEvent>().Subscribe(StatusBar.Enqueue, true);
            Container.GetExportedValues<IModule>().ToList().ForEach(module => module.Initialize());
        }

        /// <summary>
        /// Writes the project file of the folder, with the run environment active and the given
        /// application blocks, and opens it as File > Open does, but for closing the open documents
        /// first: DocumentManager.CloseAllDocuments names WPF's MessageBoxResult.
        /// </summary>
        public void Open(string projectDirectory, string runEnvironmentFile, params string[] applicationBlocks)
        {
            var project = new BrivoViaProject();
            project.RunEnvironments.Add(new RunEnvironment { IsActive = bool.TrueString, ProjectElement = Element(projectDirectory, runEnvironmentFile) });
            applicationBlocks.ToList().ForEach(file => project.ApplicationBlocks.Add(new ApplicationBlock { ProjectElement = Element(projectDirectory, file) }));
            var file = Path.Combine(projectDirectory, Path.GetFileName(projectDirectory) + ".fz");
            project.SaveToFile(file);
            Events.GetEvent<ProjectOpenEvent>().Publish();
            Container.GetExportedValue<IProjectManagerService>().LoadProject(file);
        }

        private static ProjectElement Element(string projectDirectory, string file)
        {
            return new ProjectElement { Name = Path.GetFileNameWithoutExtension(file), Path = Path.GetRelativePath(projectDirectory, file) };
        }
    }

}
