using System.Windows;

namespace BrivoVia.DrmComm.Views
{
    /// <summary>
    /// Tells that the runtime licence of a platform's devices is limited in time.
    /// </summary>
    public partial class LicenseExpiryDate : Window
    {
        public LicenseExpiryDate(string platform)
        {
            InitializeComponent();
            Title = "Runtime licence";
            Notice.Text = $"The runtime licence of the {platform} device expires. Register the device to keep its runtime running.";
        }

        /// <summary>
        /// Whether the user ticked "Do not show this again".
        /// </summary>
        public bool MessageShowCheckBox => DontShowAgain.IsChecked == true;

        public LicenseExpiryDate IsMessageShowChecked()
        {
            return this;
        }
    }
}
