using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// Code control for the gui for writing my scripts in.
    /// </summary>
    public partial class CodeControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Hosts the script editor; layout and bindings live in XAML.
        /// </summary>
        public CodeControl()
        {
            // Loads the XAML; code touching named elements must follow this call.
            InitializeComponent();
        }

        #endregion // Constructor

        /// <summary>
        /// A click on a variable selects it, which shows it in the properties window.
        /// </summary>
        private void OnVariableMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as InterfaceElementVm)?.ElementClicked();
        }

        /// <summary>
        /// Working on the algorithms again drops the variable selection.
        /// </summary>
        private void OnAlgorithmsGotFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as CodeViewModel)?.OnAlgorithmActive();
        }

        private void OnViewSearch(object sender, EditorViewSearchEventArgs e)
        {
            (DataContext as CodeViewModel)?.OnViewSearch(sender, e);
        }
    }
}
