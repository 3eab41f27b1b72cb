/*
 * Declares application-block endpoints, found by qualified name or screen point, with each
 * endpoint's connection point.
 */
using System.Collections.ObjectModel;
using System.Windows;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Services.Controls
{
    public interface IAppEndPoints
    {
        ObservableCollection<ApplicationBlockEndPointVm> EndPoints { get; set; }

        ApplicationBlockEndPointVm GetEndPoint(string qName);
        ApplicationBlockEndPointVm GetEndPointAtLocation(Point point);
        Point GetEndPointConnectionPoint(string qName);
    }
}
