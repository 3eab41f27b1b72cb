/*
 * Drags elements inside an ApplicationBlock, measuring positions against its canvas named
 * "ApplicationBlockCanvas". On the first usable press it looks up the enclosing ApplicationBlock,
 * that canvas and the block's ApplicationBlockVm, and caches them for later events. A press that
 * lands on neither a selected element nor a selected connector clears the view model's selection
 * before the drag starts. Moves then report the offset from the press point, and a release reports
 * the end of the move if the pointer moved. These reports follow the same Grid DataContext rule as
 * the other drag behaviours.
 */
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Views.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class DragOnCanvasBehavior : Behavior<UIElement>
    {

        private Point _mouseStartPosition;
        /// <summary>
        /// Set together with _appBlock and _appControlVm by SaveAttachedContext;
        /// _mouseStartPosition and every later GetPosition call are relative to it.
        /// </summary>
        private UIElement _abCanvas;
        private ApplicationBlock _appBlock;
        private ApplicationBlockVm _appControlVm;

        protected override void OnAttached()
        {
           
            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {
                // If the context cannot be resolved, the press neither starts a capture nor
                // records a start point, so the later move handler exits on IsMouseCaptured.
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                // If the hit element or connector is already selected, the selection is kept;
                // otherwise it is cleared first.
                if (!IsAppElmentSelected(sender, e) && !IsConnectorSelected(sender, e))
                {
                    _appControlVm.ClearSelection();
                }
                _mouseStartPosition = e.GetPosition(_abCanvas);
                AssociatedObject.CaptureMouse();
            };

            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                AssociatedObject.ReleaseMouseCapture();

                IElementWithDragBehaviour elementWithDragBehaviour = (sender as Grid)?.DataContext as IElementWithDragBehaviour;
                if (elementWithDragBehaviour == null)
                    return;

                var end = e.GetPosition(_abCanvas);
                if (_mouseStartPosition.X != end.X || _mouseStartPosition.Y != end.Y)
                    elementWithDragBehaviour.MoveEnded(sender);
            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                if (!AssociatedObject.IsMouseCaptured) return;

                var p = e.GetPosition(_abCanvas) - _mouseStartPosition;

                IElementWithDragBehaviour elementWithDragBehaviour = (sender as Grid)?.DataContext as IElementWithDragBehaviour;
                if (elementWithDragBehaviour == null)
                    return;
                elementWithDragBehaviour.PozitionChanged(p.X, p.Y);
            };
        }

        /// <summary>
        /// Hit-tests the sender at the pointer and walks up from the hit to an InterfaceControl, or
        /// failing that a MapControl. It returns the Selected flag of that control's IElementBase
        /// context. It returns false when nothing is hit or no such context is found.
        /// </summary>
        private bool IsAppElmentSelected(object source, MouseEventArgs e)
        {
            var src=source as UIElement;
            bool retVal = false;
            var hit = src?.InputHitTest(e.GetPosition(src));
            if (hit == null)
            {
                return retVal;
            }
            IElementBase ctx = ((hit as DependencyObject)?.FindAnchestor<InterfaceControl>() as InterfaceControl)?.DataContext as IElementBase;
            if (ctx == null)
            {
                ctx = ((hit as DependencyObject)?.FindAnchestor<MapControl>() as MapControl)?.DataContext as IElementBase;
            }
            if (ctx != null)
            {
                retVal = ctx.Selected;
            }

            return retVal;
        }

        /// <summary>
        /// Works like IsAppElmentSelected, but looks for an enclosing ApplicationBlockConnector
        /// with an ApplicationBlockConnectorVm context.
        /// </summary>
        private bool IsConnectorSelected(object source, MouseEventArgs e)
        {
            var src = source as UIElement;
            bool retVal = false;
            var hit = src?.InputHitTest(e.GetPosition(src));
            if (hit == null)
            {
                return retVal;
            }
            
            ApplicationBlockConnectorVm ctx = ((hit as DependencyObject)?.FindAnchestor<ApplicationBlockConnector>() as ApplicationBlockConnector)?.DataContext as ApplicationBlockConnectorVm;
           
            if (ctx != null)
            {
                retVal = ctx.Selected;
            }

            return retVal;
        }

        /// <summary>
        /// Returns true at once after the block and its view model have been cached. Otherwise it
        /// searches upward from the clicked element. If the canvas is missing, it returns false and
        /// leaves _appControlVm null, so the next press searches again.
        /// </summary>
        private bool SaveAttachedContext(DependencyObject obj)
        {
            if (_appBlock != null && _appControlVm != null)
            {
                return true;
            }
            _appBlock = obj.FindAnchestor<ApplicationBlock>();
            if (_appBlock == null)
            {
                return false;
            }

            _abCanvas = obj.FindAnchestor<Canvas>("ApplicationBlockCanvas");
            if (_abCanvas == null)
            {
                return false;
            }

            // A direct cast, so a DataContext of another type throws; a null DataContext makes the
            // method return false.
            _appControlVm = (ApplicationBlockVm)_appBlock.DataContext;
            return _appControlVm != null;
        }
    }
}
