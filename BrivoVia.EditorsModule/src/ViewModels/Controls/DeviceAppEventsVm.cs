namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// DeviceAppEventsVm
    /// </summary>
    /// <seealso cref="System.Collections.ObjectModel.ObservableCollection{BrivoVia.EditorsModule.ViewModels.Controls.DeviceAppEventVm}" />
    public class DeviceAppEventsVm : ObservableCollection<DeviceAppEventVm>
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DeviceAppEventsVm"/> is readonly.
        /// </summary>
        public bool ReadOnly
        {
            // Only stored here; the collection's contents do not check it.
            get;
            set;
        }
    }
}
