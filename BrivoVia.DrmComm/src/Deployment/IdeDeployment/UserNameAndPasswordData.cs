/*
 * Shows two WPF dialogs, each on its own STA thread, and blocks the caller until the dialog
 * closes. OnUserPasswordShow asks for credentials for a platform and copies the entered name,
 * password and save choice into this object's properties. LicenseExpiryDateInformationHandling
 * shows the license expiry notice unless a marker file named after the platform already exists in
 * the given directory. Both methods set their thread property back to null afterwards, so the next
 * call can show the dialog again.
 */
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using System.Threading;
using BrivoVia.DrmComm.Views;
using System.Windows;
using BrivoVia.DrmComm.ViewsModels;
using System.IO;

namespace BrivoVia.DrmComm.Deployment.IdeDeployment
{
    public class UserNameAndPasswordData
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool SaveCheck { get; set; }

        public string RemoteDeviceSerialNumber { get; set; }

        public Thread STAThread { get; set; }
        public Thread ExpirywindowThread { get; set; }
        #region
        public void OnUserPasswordShow(string platform)
        {
            if (STAThread == null)
            {
                // The properties are assigned inside the thread body, after ShowDialog returns
                // with the user's entries.
                STAThread = new Thread(() =>
                {
                    UserAndPassword _userAndPassword = new UserAndPassword(platform);
                    _userAndPassword.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    _userAndPassword.Activate();
                    _userAndPassword.ShowDialog();

                    UserAndPasswordViewModel data = _userAndPassword.GetUserData();
                    UserName = data.UserName;
                    Password = data.UserPassword;
                    SaveCheck = data.SaveCheckBox;
                });
                // WPF windows need an STA thread. Join makes the call synchronous, so the
                // properties are already filled when this method returns.
                STAThread.SetApartmentState(ApartmentState.STA);
                STAThread.Start();
                STAThread.Join();
            }
            // If STAThread was already set on entry, no dialog is shown, the properties keep their
            // old values, and the thread reference is only cleared.
            STAThread = null;
        }
        public void LicenseExpiryDateInformationHandling(string directoryPath, BrivoViaDevice device)
        {
            // The marker file path is directoryPath combined with the platform name. If that file
            // exists, the notice is not shown.
            if (ExpirywindowThread == null && !File.Exists(Path.Combine(directoryPath, device.Platform)))
            {
                ExpirywindowThread = new Thread(() =>
                {
                    LicenseExpiryDate _licenseExpiryDate = new LicenseExpiryDate(device.Platform);
                    _licenseExpiryDate.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    _licenseExpiryDate.Activate();
                    _licenseExpiryDate.ShowDialog();
                    if (_licenseExpiryDate.IsMessageShowChecked().MessageShowCheckBox)
                    {
                        // Creating the marker file means later calls for this platform skip the
                        // dialog.
                        File.Create(Path.Combine(directoryPath, device.Platform));
                    }
                });
                ExpirywindowThread.SetApartmentState(ApartmentState.STA);
                ExpirywindowThread.Start();
                ExpirywindowThread.Join();
            }
            ExpirywindowThread = null;
        }
    }
    #endregion
}
