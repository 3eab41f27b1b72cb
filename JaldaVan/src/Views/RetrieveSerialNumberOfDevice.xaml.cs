/*
 * Dialog that passes a device name to its DataContext view model and lets the caller read that
 * view model back once either button closes it.
 */
using JaldaVan.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace JaldaVan.Views
{
    /// <summary>
    /// Interaction logic for RetrieveSerialNumberOfDevice.xaml
    /// </summary>
    public partial class RetrieveSerialNumberOfDevice : Window
    {

        #region constructors

        public RetrieveSerialNumberOfDevice( string deviceName )
        {
            // Loads the XAML, which must set the DataContext, or the cast below fails.
            InitializeComponent();

            ( (RetrieveSerialNumberOfDeviceVm)this.DataContext ).DeviceName = deviceName;
        }
        #endregion

        #region public API
        /// <summary>
        /// Returns the whole view model rather than a serial number string.
        /// </summary>
        public RetrieveSerialNumberOfDeviceVm GetSerialNumber()
        {
            return (RetrieveSerialNumberOfDeviceVm)this.DataContext;
        }

        #endregion

        private void button_Click( object sender, RoutedEventArgs e )
        {
            this.Close();
        }

        private void button1_Click( object sender, RoutedEventArgs e )
        {
            this.Close();
        }
    }
}
