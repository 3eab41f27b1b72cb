using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using BrivoVia.Build;
using BrivoVia.Build.Services;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Output;
using BrivoVia.ProjectCommands.Commands;
using BrivoVia.Tests.Support;
using NorvaRio.Interfaces;
using NorvaRio.Services;
using Prism.Events;
using Prism.Modularity;

namespace BrivoVia.Tests.Build
{
    /// <summary>
    /// The build module and the services it resolves, composed once as the program composes them:
    /// AppBuilder and AppCleaner register on the static Commands.BuildApps/DeleteApps, so a second
    /// composition would register a second builder. The project explorer, document manager, model
    /// provider and extension service are WPF-bound or do not compile yet: they are stand-ins that
    /// answer with the open project's folders and the run environment the explorer announces.
    /// IMessageService names WPF's MessageBoxResult, so no stand-in can implement it: it is null,
    /// and no test reaches a question.
    /// </summary>
    public class BuildJob
    {
        public static readonly BuildJob Instance = new BuildJob();

        public readonly CompositionContainer Container;
        public readonly IEventAggregator Events;
        public readonly ConcurrentQueue<OutputMessage> Output = new ConcurrentQueue<OutputMessage>();
        public readonly ConcurrentQueue<StatusBarMessage> StatusBar = new ConcurrentQueue<StatusBarMessage>();
        public string ProjectDirectory;
        private readonly Dictionary<string, RunEnvironment> _environments = new Dictionary<string, RunEnvironment>();
        private string _activeRunEnvironment;

        private BuildJob()
        {
            Container = new CompositionContainer(new TypeCatalog(typeof(BuildModule), typeof(AppBuilder), typeof(AppCleaner),
                typeof(MelrevioBuildService), typeof(FbrtBuildService), typeof(BootDirectoryBuilder), typeof(StartFileCreator),
                typeof(AppBuilder).Assembly.GetType("BrivoVia.Build.Services.ExtensionBuilder"), typeof(CommandsProxy),
                typeof(FileSystem), typeof(ComponentPathProvider), typeof(ComponentResolver), typeof(RuntimeModelProvider), typeof(Dependency),
                typeof(SettingsProvider), typeof(OutputMessageManager), typeof(StatusBarNotifier), typeof(EventAggregator)), true);
            Container.ComposeExportedValue(Container);
            Container.ComposeExportedValue<IBrivoViaLogger>(new BrivoViaLogger());
            Container.ComposeExportedValue<IMessageService>(null);
            Container.ComposeExportedValue(Stand.In<IDocumentManager>());
            Container.ComposeExportedValue(Stand.In<IExtensionsService>());
            Container.ComposeExportedValue(Stand.In<IProjectManagerService>(
                ("GetProjectDirectory", _ => ProjectDirectory),
                ("GetProjectName", _ => Path.GetFileName(ProjectDirectory)),
                ("GetProjectFiles", _ => new List<string>()),
                ("GetMapsDirectory", _ => Path.Combine(ProjectDirectory, "Data Maps")),
                ("GetLuaLibrariesDirectory", _ => Path.Combine(ProjectDirectory, "Lua Libraries"))));
            Container.ComposeExportedValue(Stand.In<IModelProvider>(("GetActiveRunEnvironment", _ => ActiveRunEnvironment())));

            Events = Container.GetExportedValue<IEventAggregator>();
            Events.GetEvent<ConfigurationChangedEvent>().Subscribe(info => _activeRunEnvironment = info.Path, true);
            Events.GetEvent<OutputPostedEvent>().Subscribe(Output.Enqueue, true);
            Events.GetEvent<StatusBarMessageEvent>().Subscribe(StatusBar.Enqueue, true);
            Container.GetExportedValue<IModule>().Initialize();
        }

        /// <summary>
        /// Opens the project and makes the run environment active, as the project explorer does.
        /// </summary>
        public void Open(string projectDirectory, string runEnvironmentFile)
        {
            ProjectDirectory = projectDirectory;
            Events.GetEvent<ConfigurationChangedEvent>().Publish(new ConfigurationInfo
            {
                EventType = ConfigurationEventType.ActiveConfiguration,
                Path = runEnvironmentFile
            });
        }

        /// <summary>
        /// As 004's model provider: the file is read once, and named after the file.
        /// </summary>
        private RunEnvironment ActiveRunEnvironment()
        {
            if (!_environments.TryGetValue(_activeRunEnvironment, out var environment))
            {
                environment = RunEnvironment.LoadFromFile(_activeRunEnvironment);
                environment.Name = Path.GetFileNameWithoutExtension(_activeRunEnvironment);
                _environments[_activeRunEnvironment] = environment;
            }
            return environment;
        }
    }

}
