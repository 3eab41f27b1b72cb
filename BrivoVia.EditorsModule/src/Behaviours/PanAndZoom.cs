/*
 * Adds wheel zoom and left-drag panning to content inside a ScrollViewer whose DataContext
 * implements IPanAndZoom. The first event that can find that ScrollViewer caches it and its view
 * model, and every handler uses them afterwards. Wheel zoom asks the view model for a new zoom
 * factor and rescrolls so the point under the cursor stays put. Panning starts on a press the view
 * model allows and scrolls by each mouse step. After focus, zoom or pan, the view model's Center
 * is set to the visible middle in unzoomed units.
 */
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace BrivoVia.EditorsModule.Behaviours
{

    public class PanAndZoom : Behavior<UIElement>
    {


        ScrollViewer _scrollViewer;
        IPanAndZoom _panZoomInterface;
        /// <summary>
        /// Holds the last pointer position while a pan is in progress and is null otherwise; the
        /// move handler pans only when it is set.
        /// </summary>
        Point? _lastDragPoint;

        protected override void OnAttached()
        {
           
            AssociatedObject.GotFocus += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                UpdateCenter();
             };

            AssociatedObject.PreviewMouseWheel += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                Point p = e.GetPosition(_scrollViewer);
                var actZoom = _panZoomInterface.ZoomFactor;
                var absoluteX = p.X + _scrollViewer.HorizontalOffset;
                var absoluteY = p.Y + _scrollViewer.VerticalOffset;

                // The cursor's position as a percentage of the zoomed content size, taken as
                // viewport size times zoom. With a viewport of 500, zoom 2, offset 300 and cursor
                // X 100, absoluteX is 400 and the percentage is 400/1000*100 = 40.
                double achievedPercentageX = absoluteX / (_scrollViewer.ViewportWidth * actZoom) * 100.0;
                double achievedPercentageY = absoluteY / (_scrollViewer.ViewportHeight * actZoom) * 100.0;

                // A positive delta (wheel forward) calls ZoomOut and a negative one calls ZoomIn,
                // and the returned factor is used from here on.
                actZoom = e.Delta > 0 ? _panZoomInterface.ZoomOut() : _panZoomInterface.ZoomIn();
                var newAbsoluteWidth = _scrollViewer.ViewportWidth * actZoom;
                var newAbsoluteHeight = _scrollViewer.ViewportHeight * actZoom;

                double newAbsoluteSpotX = (newAbsoluteWidth * achievedPercentageX) / 100.0;
                double newAbsoluteSpotY = (newAbsoluteHeight * achievedPercentageY) / 100.0;

                // Continuing the example, a new zoom of 3 gives width 1500 and spot 600, so the
                // offset becomes 600-100 = 500 and the same content point stays under the cursor.
                var newPositionX = newAbsoluteSpotX - p.X;
                var newPositionY = newAbsoluteSpotY - p.Y;

                _scrollViewer.ScrollToHorizontalOffset(newPositionX);
                _scrollViewer.ScrollToVerticalOffset(newPositionY);

                UpdateCenter();
                // Marking the wheel event handled keeps the ScrollViewer from also scrolling by
                // it.
                e.Handled = true;
           };

            AssociatedObject.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                // The view model decides from the pressed element whether a press may start a pan.
                if (!_panZoomInterface.CanPan((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                Point p = e.GetPosition(_scrollViewer);
                // Presses past the viewport's right edge or at or past its bottom edge start no
                // pan.
                if (p.X > _scrollViewer.ViewportWidth || p.Y >= _scrollViewer.ViewportHeight)
                    return;
                _scrollViewer.Cursor = Cursors.SizeAll;
                _lastDragPoint = p;
                AssociatedObject.CaptureMouse();
            };

            AssociatedObject.PreviewMouseMove += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                if (_lastDragPoint == null)
                    return;
                Point p = e.GetPosition(_scrollViewer);
                double dX = p.X - _lastDragPoint.Value.X;
                double dY = p.Y - _lastDragPoint.Value.Y;
                // Stores the new point so each move scrolls only by the step since the last one.
                // Scrolling against the delta makes the content follow the pointer.
                _lastDragPoint = p;
                _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - dX);
                _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - dY);
                UpdateCenter();
            };

            AssociatedObject.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                _scrollViewer.Cursor = Cursors.Arrow;
                _lastDragPoint = null;
                AssociatedObject.ReleaseMouseCapture();
            };
        }

        /// <summary>
        /// Returns without effect until the context is cached. For example, an offset of 500, a
        /// viewport of 500 and zoom 2 give 250 + 125 = 375.
        /// </summary>
        private void UpdateCenter()
        {
            if (_panZoomInterface == null)
            {
                return;
            }
            // Half of the viewport divided by the zoom, so Center is the offset divided by the
            // zoom plus that half-size, taken in unzoomed units.
            double w = _scrollViewer.ViewportWidth / _panZoomInterface.ZoomFactor / 2;
            double h = _scrollViewer.ViewportHeight / _panZoomInterface.ZoomFactor / 2;
            _panZoomInterface.Center = new Point(_scrollViewer.HorizontalOffset / _panZoomInterface.ZoomFactor + w, _scrollViewer.VerticalOffset / _panZoomInterface.ZoomFactor + h);
        }


        /// <summary>
        /// Once cached, the first ScrollViewer found is kept for good. Until then the nearest
        /// ancestor ScrollViewer is tried, and it succeeds only if its DataContext implements
        /// IPanAndZoom.
        /// </summary>
        private bool SaveAttachedContext(DependencyObject obj)
        {
            if (_panZoomInterface != null)
            {
                return true;
            }
            _scrollViewer = obj.FindAnchestor<ScrollViewer>();
            if (_scrollViewer == null)
            {
                return false;
            }

            if ((_scrollViewer.DataContext) == null)
            {
                return false;
            }

            _panZoomInterface = (_scrollViewer.DataContext) as IPanAndZoom;
            if (_panZoomInterface == null)
            {
                return false;
            }

            return true;
        }
    }
}
