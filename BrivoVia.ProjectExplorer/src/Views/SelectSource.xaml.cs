using System.ComponentModel.Composition;
using System.Windows;
using BrivoVia.ProjectExplorer.ViewModels;
using Microsoft.Win32;

namespace BrivoVia.ProjectExplorer.Views
{
    /// <summary>
    /// The "new project" / "new application block" dialog over the shared SelectSourceViewModel,
    /// which the project manager sets up before and reads after ShowDialog. A new window each time.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SelectSource : Window
    {
        private readonly SelectSourceViewModel _viewModel;

        [ImportingConstructor]
        public SelectSource(SelectSourceViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            Owner = Application.Current?.MainWindow;
        }

        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = _viewModel.Location };
            if (dialog.ShowDialog() == true)
                _viewModel.Location = dialog.FolderName;
        }

        /// <summary>
        /// Answers only once a template and a name are given.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_viewModel.ProvidedName) || _viewModel.TemplatePath == null)
                return;
            DialogResult = true;
        }
    }
}
