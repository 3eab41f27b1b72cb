/*
 * Drags an element with positions measured against an ancestor Grid named "MainGrid13". On each
 * press it finds that grid from the clicked element, then records the start point and captures the
 * mouse. Each move while captured reports the offset from the start to the sender's
 * IElementWithDragBehaviour data context. A release reports the end of the move only if the
 * pointer ended somewhere else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using BrivoVia.EditorsModule.Utils;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class DragOnGridBehavior : Behavior<UIElement>
    {
        private Point _mouseStartPosition;
        private UIElement _actualParent;

        protected override void OnAttached()
        {
           
            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                _mouseStartPosition = e.GetPosition(_actualParent);
                AssociatedObject.CaptureMouse();
            };

            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                AssociatedObject.ReleaseMouseCapture();

                IElementWithDragBehaviour elementWithDragBehaviour = (sender as Grid)?.DataContext as IElementWithDragBehaviour;
                if (elementWithDragBehaviour == null)
                    return;

                var end = e.GetPosition(_actualParent);
                if (_mouseStartPosition.X != end.X || _mouseStartPosition.Y != end.Y)
                    elementWithDragBehaviour.MoveEnded(sender);
            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                if (!AssociatedObject.IsMouseCaptured) return;

                // Cumulative offset from the press point in grid coordinates, not a per-move
                // delta.
                var p = e.GetPosition(_actualParent) - _mouseStartPosition;

                IElementWithDragBehaviour elementWithDragBehaviour = (sender as Grid)?.DataContext as IElementWithDragBehaviour;
                if (elementWithDragBehaviour == null)
                    return;
                elementWithDragBehaviour.PozitionChanged(p.X, p.Y);
            };
        }

        /// <summary>
        /// Unlike the canvas variant, this is not cached: the grid is looked up again on every
        /// press. A press with no such ancestor is ignored, so no capture starts.
        /// </summary>
        private bool SaveAttachedContext(DependencyObject originalSource)
        {
            _actualParent = originalSource.FindAnchestor<Grid>("MainGrid13");
            return _actualParent != null;
        }
    }
}
