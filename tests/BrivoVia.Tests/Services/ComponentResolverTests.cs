using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using Xunit;

namespace BrivoVia.Tests.Services
{
    public class ComponentResolverTests
    {
        /// <summary>
        /// Build, the editors and the model providers turn a block's type name into the project
        /// file that defines it; a name the project lacks gives an empty path. Event map types
        /// are the project's maps plus the standard library's.
        /// </summary>
        [Fact]
        public void TypeNamesResolveToTheOpenProjectsFiles()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(ComponentResolver), typeof(Dependency)), true);
            AttributedModelServices.ComposeExportedValue(container, container);
            var projectManager = DispatchProxy.Create<IProjectManagerService, ProjectFiles>();
            AttributedModelServices.ComposeExportedValue(container, projectManager);
            var resolver = container.GetExportedValue<IComponentResolver>();
            Directory.CreateDirectory(resolver.StandardDataMapFolder);
            File.WriteAllText(Path.Combine(resolver.StandardDataMapFolder, "INT.map"), "");
            File.WriteAllText(Path.Combine(resolver.StandardDataMapFolder, "motor.map"), "");

            Assert.Equal("/p/Application Blocks/Pump.fza", resolver.GetFileForType("pump", ProjectElementType.ApplicationBlock));
            Assert.Equal(string.Empty, resolver.GetFileForType("Valve", ProjectElementType.ApplicationBlock));
            Assert.Equal(new[] { "Motor", "INT" }, resolver.GetTypesForAllDataMaps());
        }

        public class ProjectFiles : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return (ProjectElementType)args[0] == ProjectElementType.ApplicationBlock
                    ? new List<string> { "/p/Application Blocks/Pump.fza" }
                    : new List<string> { "/p/Data Maps/Motor.map" };
            }
        }
    }
}
