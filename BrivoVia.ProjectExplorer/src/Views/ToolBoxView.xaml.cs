using System.Windows.Controls;

namespace BrivoVia.ProjectExplorer.Views
{
    /// <summary>
    /// The toolbox tree and the description of the selected entry; its data context is the
    /// ToolBoxViewModel it is the template of.
    /// </summary>
    public partial class ToolBoxView : UserControl
    {
        public ToolBoxView()
        {
            InitializeComponent();
        }
    }
}
