// Stand-in for Prism.Mef 6.3 (Prism.Mef.Modularity): written from this project's callers; does the real work.
using System;
using System.ComponentModel.Composition;
using Prism.Modularity;

namespace Prism.Mef.Modularity
{
    /// <summary>
    /// Exports a module to MEF as an <see cref="IModule"/>, with its name and initialisation mode as
    /// metadata, so that the bootstrapper finds and initialises it.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute
    {
        public ModuleExportAttribute(Type moduleType) : base(typeof(IModule))
        {
            ModuleName = (moduleType ?? throw new ArgumentNullException(nameof(moduleType))).Name;
        }

        public string ModuleName { get; private set; }

        public InitializationMode InitializationMode { get; set; } = InitializationMode.WhenAvailable;
    }
}
