using System.ComponentModel.Composition;
using System.Windows;
using BrivoVia.ProjectExplorer.ViewModels;
using Microsoft.Win32;

namespace BrivoVia.ProjectExplorer.Views
{
    /// <summary>
    /// The export dialog over the shared ExportProjectViewModel, which the project manager fills
    /// before and reads after ShowDialog. A new window each time.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExportProject : Window
    {
        private readonly ExportProjectViewModel _viewModel;

        [ImportingConstructor]
        public ExportProject(ExportProjectViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            Owner = Application.Current?.MainWindow;
        }

        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = _viewModel.ExportPath };
            if (dialog.ShowDialog() == true)
                _viewModel.ExportPath = dialog.FolderName;
        }

        /// <summary>
        /// Answers only once a name and a folder are given.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_viewModel.TemplateName) || string.IsNullOrWhiteSpace(_viewModel.ExportPath))
                return;
            DialogResult = true;
        }
    }
}
