using System.ComponentModel.Composition;
using System.Windows.Controls;
using JaldaVan.ViewModels;

namespace JaldaVan.Views
{
    /// <summary>
    /// The status bar, shown in the shell's StatusBarRegion; exported under its own type, as the
    /// region registry takes it from the container.
    /// </summary>
    [Export]
    public partial class StatusBarView : UserControl
    {
        [ImportingConstructor]
        public StatusBarView(StatusBarViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
