/*
 * Tracks a left-button drag on the attached element, measuring positions against the application's
 * main window. A press records the start point and captures the mouse. Each move while captured
 * reports the offset from that start to the sender's data context. A release frees the capture and
 * reports the end of the move. Moves and releases are reported only when the sender is a Grid
 * whose DataContext implements IElementWithDragBehaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class DragBehavior : Behavior<UIElement>
    {

        private Point _mouseStartPosition;

        protected override void OnAttached()
        {

            Window parent = Application.Current.MainWindow;
            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {
                _mouseStartPosition = e.GetPosition(parent);
                AssociatedObject.CaptureMouse();
            };

            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                AssociatedObject.ReleaseMouseCapture();

                IElementWithDragBehaviour elementWithDragBehaviour = (sender as Grid)?.DataContext as IElementWithDragBehaviour;
                if (elementWithDragBehaviour == null)
                    return;

                var end = e.GetPosition(parent);
                // A click that releases exactly where it pressed does not call MoveEnded.
                if (_mouseStartPosition.X != end.X ||
                     _mouseStartPosition.Y != end.Y)
                    elementWithDragBehaviour.MoveEnded(sender);
            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                if (!AssociatedObject.IsMouseCaptured) return;

                // The offset is cumulative from the press, not the step since the last move: a
                // start of (10,10) and a pointer at (15,12) give (5,2).
                var p = e.GetPosition(parent) - _mouseStartPosition;

                IElementWithDragBehaviour elementWithDragBehaviour = (sender as Grid)?.DataContext as IElementWithDragBehaviour;
                if (elementWithDragBehaviour == null)
                    return;
                elementWithDragBehaviour.PozitionChanged(p.X, p.Y);
            };
        }
    }
}
