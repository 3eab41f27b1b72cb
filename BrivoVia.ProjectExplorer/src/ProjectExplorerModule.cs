using System.ComponentModel.Composition;
using BrivoVia.ProjectExplorer.ViewModels;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;

namespace BrivoVia.ProjectExplorer
{
    /// <summary>
    /// Puts the project explorer and the toolbox into the shell's main region as tool windows;
    /// their views are the data templates of ModuleDictionary.
    /// </summary>
    [ModuleExport(typeof(ProjectExplorerModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class ProjectExplorerModule : IModule
    {
        [Import] private IRegionViewRegistry RegionViewRegistry { get; set; }

        public void Initialize()
        {
            RegionViewRegistry.RegisterViewWithRegion("MainRegion", typeof(ProjectViewModel));
            RegionViewRegistry.RegisterViewWithRegion("MainRegion", typeof(ToolBoxViewModel));
        }
    }
}
