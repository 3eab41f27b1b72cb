using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views
{
    /// <summary>
    /// The views of the function block, application and monitor documents, merged into the
    /// application resources by the shell.
    /// </summary>
    [Export("ModuleDictionary", typeof(ResourceDictionary))]
    public partial class FunctionBlockTemplates : ResourceDictionary
    {
        public FunctionBlockTemplates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a click on the canvas itself, not on a state or transition, clears the selection.
        /// </summary>
        private void OnStateMachineMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource != sender)
            {
                return;
            }
            ((sender as FrameworkElement)?.DataContext as StateMachineViewModel)?.ResetSelection(sender, e);
        }
    }
}
