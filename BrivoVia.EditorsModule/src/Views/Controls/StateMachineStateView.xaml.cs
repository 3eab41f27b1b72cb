using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// A click toggles the element's selection through its view model.
    /// </summary>
    public partial class StateMachineStateView : UserControl
    {
        public StateMachineStateView()
        {
            InitializeComponent();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as StateMachineElementVm)?.ChangeSelection();
        }
    }
}
