/*
 * A left-button press on this control asks its view model to switch the connection; everything
 * else is defined in XAML.
 */
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    public partial class InterfaceEventConnectorView : UserControl
    {
    #region Constructor

        public InterfaceEventConnectorView()
        {
            this.InitializeComponent();
        }

    #endregion

        /// <summary>
        /// Ignored when DataContext is not an InterfaceEventConnectorVm.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as InterfaceEventConnectorVm)?.SwitchConnection();
        }
    }
}
