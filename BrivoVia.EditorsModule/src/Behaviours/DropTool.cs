/*
 * Accepts tool items dropped onto the attached element and turns them into ApplicationEvent
 * messages. DragEnter sets the drop effect to None according to four data formats. Drop handles
 * only the "40FunctionBlock" and "40Map" formats. It checks that the carried IToolInfo has the
 * matching tool type, finds the enclosing ApplicationBlock's view model, and publishes a payload
 * with the application id, event type, source file and drop point through that view model's event
 * aggregator.
 */
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Utils;
using System.Windows;
using System.Windows.Interactivity;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Views.Controls;

namespace BrivoVia.EditorsModule.Behaviours
{

    public class DropTool : Behavior<UIElement>
    {
     

        protected override void OnAttached()
        {
            // Each check runs on its own, so the effect becomes None if any one of the four
            // formats is absent, or if the sender is the event source.
            AssociatedObject.DragEnter += (sender, e) =>
                {
                    if (!e.Data.GetDataPresent("40FunctionBlock") || sender == e.Source)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    if (!e.Data.GetDataPresent("40ApplicationBlock") || sender == e.Source)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    if (!e.Data.GetDataPresent("40Device") || sender == e.Source)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    if (!e.Data.GetDataPresent("40Map") || sender == e.Source)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                };

            AssociatedObject.Drop += (sender, e) =>
            {
                // Function blocks are checked first, so a payload carrying both formats adds a
                // function block; device and application block formats are not handled here.
                if (e.Data.GetDataPresent("40FunctionBlock"))
                {
                    IToolInfo item = e.Data.GetData("40FunctionBlock") as IToolInfo;
                    // A null or non-IToolInfo item also returns, since its null ToolType never
                    // equals the enum value.
                    if (item?.ToolType != ApplicationToolType.FunctionBlock)
                    {
                        return;
                    }
                    AddApplicationElement(e,ApplicationEventType.AddFunctionBlock, item.SourceFile);
                }
                else if (e.Data.GetDataPresent("40Map"))
                {
                    IToolInfo item = e.Data.GetData("40Map") as IToolInfo;
                    if (item?.ToolType != ApplicationToolType.Map)
                    {
                        return;
                    }
                    AddApplicationElement(e, ApplicationEventType.AddDataMapBlock, item.SourceFile);
                }
            };
        }

        /// <summary>
        /// Walks up from the drop target to an ApplicationBlock. It returns without publishing if
        /// none is found, if its DataContext is null, or if the original source is not a UIElement.
        /// A DataContext of another type makes the cast throw.
        /// </summary>
        private void AddApplicationElement(DragEventArgs e,ApplicationEventType elementType,string elementFile)
        {
   
            var appMain = (((DependencyObject)e.OriginalSource).FindAnchestor<ApplicationBlock>() as ApplicationBlock);
            if (appMain == null)
            {
                return;
            }
            var appMainCtx = (ApplicationBlockVm)appMain.DataContext    ;
            if (appMainCtx == null)
            {
                return;
            }

            var pt = e.OriginalSource as UIElement;
            if (pt == null)
            {
                return;
            }
            // The drop position is relative to the block's canvas, where its elements are placed.
            var dropPos=e.GetPosition(AssociatedObject);
            // Subscribers get the target application id, so the new element can be placed at
            // DropX/DropY in that block.
            var eventPayload = new ApplicationEventPayload
                {
                    AppId = appMainCtx.ApplicationId,
                    Type = elementType,
                    SourceFile = elementFile,
                    DropX = dropPos.X,
                    DropY = dropPos.Y
                };
            appMainCtx.EventAggregator.GetEvent<ApplicationEvent>().Publish(eventPayload);
        }

    }
}
