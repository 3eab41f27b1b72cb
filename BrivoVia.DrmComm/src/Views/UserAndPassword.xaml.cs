/*
 * Asks for a device login and returns what was typed. The password is copied into the view model
 * only when OK is pressed, and GetUserData returns an empty view model unless the dialog closed
 * with OK.
 */
using System.Windows;
using BrivoVia.DrmComm.ViewsModels;

namespace BrivoVia.DrmComm.Views
{
    /// <summary>
    /// Asks for the login of a device; cancelling leaves user name and password empty.
    /// </summary>
    public partial class UserAndPassword : Window
    {
        private readonly UserAndPasswordViewModel _viewModel = new UserAndPasswordViewModel();

        public UserAndPassword(string platform)
        {
            InitializeComponent();
            Title = $"Login for {platform}";
            DataContext = _viewModel;
        }

        public UserAndPasswordViewModel GetUserData()
        {
            return DialogResult == true ? _viewModel : new UserAndPasswordViewModel();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // The password box is read here directly, just before closing, so the view model holds
            // the password only after OK.
            _viewModel.UserPassword = PasswordInput.Password;
            DialogResult = true;
        }
    }
}
