/*
 * Declares device binding points, found by qualified name or screen point, with each point's
 * connection point.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public interface IDeviceBindingEndPoints
    {
        ObservableCollection<DeviceAppBindingPointVm> EndPoints { get; set; }

        DeviceAppBindingPointVm GetEndPoint(string qName);
        DeviceAppBindingPointVm GetEndPointAtLocation(Point point);
        Point GetEndPointConnectionPoint(string qName);
    }
}
