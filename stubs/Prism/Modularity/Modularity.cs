// Stand-in for Prism 6 (Prism.Modularity): written from this project's callers; does the real work.
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Prism.Modularity
{
    /// <summary>
    /// A module: initialised by the bootstrapper once the shell is up.
    /// </summary>
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>
    /// When a module is initialised.
    /// </summary>
    public enum InitializationMode
    {
        /// <summary>At start-up.</summary>
        WhenAvailable,
        /// <summary>Only when asked for; not at start-up.</summary>
        OnDemand
    }

    /// <summary>
    /// A module known to a module catalog.
    /// </summary>
    public class ModuleInfo
    {
        public string ModuleName { get; set; }

        /// <summary>Path of the assembly that holds the module, if it must be loaded.</summary>
        public string Ref { get; set; }

        public InitializationMode InitializationMode { get; set; }
    }

    /// <summary>
    /// The modules the application knows of beside those its MEF catalogs export.
    /// </summary>
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        /// <summary>Loads the catalog's modules; only the first call does.</summary>
        void Initialize();
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();
        private bool _loaded;

        public IEnumerable<ModuleInfo> Modules => _modules;

        public void Initialize()
        {
            if (!_loaded)
            {
                _loaded = true;
                Load();
            }
        }

        public void AddModule(ModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
        }

        protected virtual void Load()
        {
        }
    }

    /// <summary>
    /// Reads its modules from the section "modules" of the application configuration, declared
    /// with <see cref="ModulesConfigurationSectionHandler"/>. Without that section it is empty.
    /// </summary>
    public class ConfigurationModuleCatalog : ModuleCatalog
    {
        public string SectionName { get; set; } = "modules";

        protected override void Load()
        {
            if (ConfigurationManager.GetSection(SectionName) is IEnumerable<ModuleInfo> modules)
            {
                foreach (ModuleInfo module in modules)
                {
                    AddModule(module);
                }
            }
        }
    }

    /// <summary>
    /// Reads <c>&lt;module assemblyFile="..." moduleName="..." startupLoaded="true|false"/&gt;</c>
    /// entries; a module with startupLoaded="false" is OnDemand.
    /// </summary>
    public class ModulesConfigurationSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            var modules = new List<ModuleInfo>();
            foreach (XmlElement element in section.SelectNodes("module"))
            {
                modules.Add(new ModuleInfo
                {
                    ModuleName = element.GetAttribute("moduleName"),
                    Ref = element.GetAttribute("assemblyFile"),
                    InitializationMode = element.GetAttribute("startupLoaded") == "false"
                        ? InitializationMode.OnDemand
                        : InitializationMode.WhenAvailable
                });
            }
            return modules;
        }
    }
}
