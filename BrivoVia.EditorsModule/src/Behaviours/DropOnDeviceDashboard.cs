/*
 * Accepts devices and application blocks dragged onto the device dashboard. DragOver signals Copy
 * only for those two formats. A device drop goes to the EnvironmentViewModel of the enclosing
 * RunEnvironmentControl with a position, while an application block drop goes to the
 * DeviceExViewModel of the enclosing DeviceDashboardView with only its source file.
 */
using System.Windows;
using System.Windows.Interactivity;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Views.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.EditorsModule.Events;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class DropOnDeviceDashboard : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.DragOver += (sender, e) =>
            {
                if (e.Data.GetDataPresent("40Device") || e.Data.GetDataPresent("40ApplicationBlock"))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            };

            AssociatedObject.Drop += (sender, e) =>
            {
                // Application blocks are checked first, so a payload carrying both formats is
                // added as an app.
                if (e.Data.GetDataPresent("40ApplicationBlock"))
                {
                    var elmType = e.Data.GetData("40ApplicationBlock") as IToolInfo;

                    if (elmType == null || elmType.ToolType != ApplicationToolType.ApplicationBlock)
                        return;

                    AddAppElement(e, elmType.SourceFile);
                }
                else 
                if (e.Data.GetDataPresent("40Device"))
                {
                    var devElmType = e.Data.GetData("40Device") as IToolInfo;

                    if (devElmType == null || devElmType.ToolType != ApplicationToolType.Device)
                        return;

                    AddDevice(e, devElmType.SourceFile);
                }
            };
        }

        /// <summary>
        /// The payload uses the environment's EditorId as DeviceId, and the drop X is shifted 80
        /// units left while Y is kept: a drop at (200, 50) becomes (120, 50). Nothing happens
        /// without an EnvironmentViewModel.
        /// </summary>
        private void AddDevice(DragEventArgs e, string elementFile)
        {
            var runEnv =HelperTools.FindAnchestor<RunEnvironmentControl>((DependencyObject)e.OriginalSource);
            EnvironmentViewModel vm = runEnv?.DataContext as EnvironmentViewModel;
            if (vm == null) return;

            Point dropPoint = e.GetPosition(AssociatedObject);
            DeviceEventPayload payload = new DeviceEventPayload
            {
                DeviceId = vm.EditorId,
                SourceFile = elementFile,
                DropX = dropPoint.X - 80,
                DropY = dropPoint.Y
            };
            vm?.AddDeviceByDragAndDrop(payload);
        }

        /// <summary>
        /// No drop position is passed, so the view model alone decides where the app goes; a
        /// missing view or view model silently ignores the drop.
        /// </summary>
        private static void AddAppElement(RoutedEventArgs e, string elementFile)
        {
            DeviceDashboardView view = HelperTools.FindAnchestor<DeviceDashboardView>((DependencyObject) e.OriginalSource);

            var vm= view?.DataContext as DeviceExViewModel;

            vm?.AddDeviceApp(elementFile);
        }
    }


}
