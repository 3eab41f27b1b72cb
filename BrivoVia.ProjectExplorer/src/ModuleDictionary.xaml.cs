using System.ComponentModel.Composition;
using System.Windows;

namespace BrivoVia.ProjectExplorer
{
    /// <summary>
    /// The module's view templates, merged into the application's resources by the shell.
    /// </summary>
    [Export("ModuleDictionary", typeof(ResourceDictionary))]
    public partial class ModuleDictionary : ResourceDictionary
    {
        public ModuleDictionary()
        {
            InitializeComponent();
        }
    }
}
