using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.ProjectExplorer.ViewModels;

namespace BrivoVia.ProjectExplorer.Views
{
    /// <summary>
    /// The project tree; its data context is the ProjectViewModel it is the template of.
    /// </summary>
    public partial class ProjectExplorerView : UserControl
    {
        public ProjectExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click outside the rename box ends renaming.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as ProjectViewModel)?.MouseLeftButtonClick(sender, e);
        }

        /// <summary>
        /// Return renames the element to the text typed, then ends renaming.
        /// </summary>
        private void OnEditKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (e.Key == Key.Return)
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            (textBox.DataContext as ProjectItemViewModel)?.KeyPressed(sender, e);
        }
    }
}
