using Prism.Mvvm;

namespace JaldaVan.ViewModels
{
    /// <summary>
    /// The serial-number dialog's view model: the device the dialog asks about.
    /// </summary>
    public class RetrieveSerialNumberOfDeviceVm : BindableBase
    {
        private string _deviceName;

        public string DeviceName
        {
            get => _deviceName;
            set => SetProperty(ref _deviceName, value);
        }
    }
}
