/*
 * Accepts application blocks and services dragged onto a device application editor and turns a
 * drop into an AppEvent on that editor's event aggregator. DragOver signals Copy only for the two
 * accepted formats. Drop checks the tool type of the dragged IToolInfo, and AddAppElement finds
 * the owning DeviceAppVm and publishes the element file, its kind and the drop position.
 */
using System;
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
    public class DropOnAppEditor : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.DragOver += (sender, e) =>
            {
                // Marking the event handled keeps parent elements from overriding the effect
                // chosen here.
                if (e.Data.GetDataPresent("40ApplicationBlock") || e.Data.GetDataPresent("40Service"))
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
                // When both formats are present, the application block wins because of the
                // else-if. A payload whose ToolType does not match its format is ignored.
                if (e.Data.GetDataPresent("40ApplicationBlock"))
                {
                    var elmType = e.Data.GetData("40ApplicationBlock") as IToolInfo;


                    if (elmType == null || elmType.ToolType != ApplicationToolType.ApplicationBlock)
                        return;

                    AddAppElement(e, AppEventType.Add, elmType.SourceFile , string.Empty);
                }
                else
                if (e.Data.GetDataPresent("40Service"))
                {
                    var elmType = e.Data.GetData("40Service") as IToolInfo;

                    if (elmType == null || elmType.ToolType != ApplicationToolType.Service)
                        return;

                    // Only service drops pass the tool name as Element; block drops send an empty
                    // string.
                    AddAppElement(e, AppEventType.Service, elmType.SourceFile, elmType.ToolName);
                }
            };
        }

        /// <summary>
        /// The view model is found by walking up from the drop target to a DeviceAppConfigurator.
        /// The drop point is taken relative to the associated element, so DropX and DropY are in
        /// that element's coordinates. Nothing is published if no DeviceAppVm is found.
        /// </summary>
        private void AddAppElement(DragEventArgs e, AppEventType eventType, string elementFile, string element)
        {

            var traceabilityView = HelperTools.FindAnchestor<DeviceAppConfigurator>((DependencyObject)e.OriginalSource);

            DeviceAppVm traceabilityViewModel = traceabilityView?.DataContext as DeviceAppVm;
            if (traceabilityViewModel == null) return;

            Point dropPoint = e.GetPosition(AssociatedObject);
            AppEventPayload payload = new AppEventPayload
            {
                AppId = traceabilityViewModel.Id,
                Type=eventType,
                SourceFile = elementFile,
                Element= element,
                DropX =dropPoint.X,
                DropY = dropPoint.Y
            };
            traceabilityViewModel.EventAggregator.GetEvent<AppEvent>()?.Publish( payload);

        }
    }


}
