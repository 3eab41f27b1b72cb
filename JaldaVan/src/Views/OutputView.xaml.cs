using System.Windows.Controls;

namespace JaldaVan.Views
{
    /// <summary>
    /// The output tool window's view; the shell's data template shows it for OutputViewModel.
    /// </summary>
    public partial class OutputView : UserControl
    {
        public OutputView()
        {
            InitializeComponent();
        }
    }
}
