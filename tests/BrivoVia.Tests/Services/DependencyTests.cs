using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Runtime;
using Xunit;

namespace BrivoVia.Tests.Services
{
    public class DependencyTests
    {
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
