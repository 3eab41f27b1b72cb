/*
 * Lets service providers be dropped onto the device services view. DragOver allows Copy only when
 * the "40ServiceProvider" format is present. Drop additionally requires the IToolInfo to be of
 * type ServiceProvider before handing its source file to the view model.
 */
using System.Windows;
using System.Windows.Interactivity;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Views.Controls;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class DropOnDeviceServices : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.DragOver += (sender, e) =>
            {
                e.Effects = e.Data.GetDataPresent("40ServiceProvider") ? DragDropEffects.Copy : DragDropEffects.None;
                e.Handled = true;
            };

            AssociatedObject.Drop += (sender, e) =>
            {
                if (!e.Data.GetDataPresent("40ServiceProvider"))
                    return;

                var elmType = e.Data.GetData("40ServiceProvider") as IToolInfo;

                if (elmType == null || elmType.ToolType != ApplicationToolType.ServiceProvider)
                    return;

                AddServiceProvider(e, elmType.SourceFile);
            };
        }

        /// <summary>
        /// Walks up from the drop target to a DeviceServicesView and passes the file to its
        /// DeviceServicesViewModel; when either is missing, the drop does nothing.
        /// </summary>
        private static void AddServiceProvider(RoutedEventArgs e, string elementFile)
        {
            DeviceServicesView view = (HelperTools.FindAnchestor<DeviceServicesView>((DependencyObject)e.OriginalSource));
            DeviceServicesViewModel deviceServices = view?.DataContext as DeviceServicesViewModel;
            deviceServices?.AddServiceProvider(elementFile);
        }
    }
}
