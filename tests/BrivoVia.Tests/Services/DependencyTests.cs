using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.ProjectCommands;
using BrivoVia.ProjectCommands.Interfaces;
using BrivoVia.Tests.Support;
using Prism.Modularity;
using Xunit;

namespace BrivoVia.Tests.Services
{
    [Collection("Settings")]
    public class DependencyTests
    {
        /// <summary>
        /// ProjectCommandsModule picks the transferer by EnableDrm and registers it under
        /// IAppTransferer's full name; every later Resolve&lt;IAppTransferer&gt;() must get it.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheTransfererTheModuleRegistersIsTheOneResolvedByType(bool enableDrm)
        {
            Settings.Set("EnableDrm", enableDrm.ToString());
            var container = Compose(typeof(ProjectCommandsModule));
            var ide = Stand.In<IIdeAppTransferer>();
            var drm = Stand.In<IDrmAppTransferer>();
            var launcher = Stand.In<IIdeAppLauncher>();
            container.ComposeExportedValue(ide);
            container.ComposeExportedValue(drm);
            container.ComposeExportedValue(launcher);
            container.ComposeExportedValue(Stand.In<IAppKiller>());
            container.ComposeExportedValue(Stand.In<ITransferCleaner>());

            container.GetExportedValue<IModule>().Initialize();

            var dependency = container.GetExportedValue<IDependency>();
            Assert.Same(enableDrm ? drm : (IAppTransferer)ide, dependency.Resolve<IAppTransferer>());
            Assert.Same(launcher, dependency.Resolve<IAppLauncher>());
            Settings.Remove("EnableDrm");
        }

        /// <summary>
        /// The runtime parts register one provider per runtime under "Device.Runtime" once, and
        /// look it up by that name; the editors register two objects of different types under
        /// one id. A name nothing is registered under gives null.
        /// </summary>
        [Fact]
        public void InstancesRegisteredUnderANameAreFoundByTypeAndName()
        {
            var dependency = Compose(typeof(Provider)).GetExportedValue<IDependency>();
            var name = dependency.GetInstanceName(new RuntimeDetail { DeviceName = "Dev", RuntimeName = "App", Ip = "127.0.0.1" });
            Assert.Equal("Dev.App", name);
            Assert.False(dependency.ContainsInstance<IProvider>(name));

            var provider = dependency.Resolve<IProvider>();
            dependency.RegisterInstance(name, provider);
            dependency.RegisterInstance(name, "other type");

            Assert.True(dependency.ContainsInstance<IProvider>(name));
            Assert.Same(provider, dependency.Resolve<IProvider>(name));
            Assert.Equal("other type", dependency.Resolve<string>(name));
            Assert.NotSame(provider, dependency.Resolve<IProvider>());
            Assert.Null(dependency.Resolve<IProvider>("Dev.Other"));

            var replacement = dependency.Resolve<IProvider>();
            dependency.RegisterInstance(name, replacement);
            Assert.Same(replacement, dependency.Resolve<IProvider>(name));
        }

        /// <summary>
        /// The container as the bootstrapper builds it: the parts, and the container exported
        /// into itself.
        /// </summary>
        private static CompositionContainer Compose(params System.Type[] parts)
        {
            var container = new CompositionContainer(new TypeCatalog(parts.Concat(new[] { typeof(Dependency), typeof(SettingsProvider) })), true);
            AttributedModelServices.ComposeExportedValue(container, container);
            return container;
        }


        public interface IProvider
        {
        }

        [Export(typeof(IProvider))]
        [PartCreationPolicy(CreationPolicy.NonShared)]
        public class Provider : IProvider
        {
        }
    }
}
