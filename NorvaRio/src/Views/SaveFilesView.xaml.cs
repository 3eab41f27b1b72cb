/*
 * Shows a modal save prompt in which each button writes its answer to the view model and closes
 * the window. Each import creates a new window, but the view model is the one shared instance, so
 * its Result is still readable after this window is gone.
 */
using System.ComponentModel.Composition;
using System.Windows;
using NorvaRio.ViewModels;

namespace NorvaRio.Views
{
    /// <summary>
    /// The save prompt; each button stores its answer in the shared view model and closes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SaveFilesView : Window
    {
        private readonly SaveFilesViewModel _viewModel;

        [ImportingConstructor]
        public SaveFilesView(SaveFilesViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            // When Application.Current is null, the window gets no owner instead of throwing.
            Owner = Application.Current?.MainWindow;
        }

        private void OnYes(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.Yes);
        }

        private void OnNo(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.No);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Answer(MessageBoxResult.Cancel);
        }

        private void Answer(MessageBoxResult result)
        {
            // The answer is stored before Close, so it is already in place while the window
            // closes.
            _viewModel.Result = result;
            Close();
        }
    }
}
