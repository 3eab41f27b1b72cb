/*
 * Drags an element whose DataContext implements IMoveBehaviour. A left press captures the mouse
 * and records the cursor point relative to the parent panel, along with the element's starting
 * Left and Top. Moves write the offset, scaled by the zoom level, back to the view model, and
 * release calls MoveEnded with the starting position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Utils;
using ActiproSoftware.Windows.Controls.Navigation;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class MoveAppElement : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            // The context is read when attached, and again on a press while none has been found.
            SaveContext();

            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {
                
                // A press while a button holds mouse capture is left to the button, so clicking a
                // button inside the element never starts a drag.
                if (Mouse.Captured is System.Windows.Controls.Primitives.ButtonBase)
                   return;
                if (_imb == null)
                    SaveContext();
                if (_imb == null)
                    return;
                if (! AssociatedObject.CaptureMouse() )
                    return;
                // Anchoring to the parent panel keeps the offset independent of the element's own
                // movement during the drag.
                _dragPoint = e.GetPosition(_item.Parent as Panel);
                _dragStartLeft = _imb.Left;
                _dragStartTop = _imb.Top;
                e.Handled = true;
            };

            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                if (! AssociatedObject.IsMouseCaptured)
                    return; 
                
                AssociatedObject.ReleaseMouseCapture();
                e.Handled = true;
                _dragPoint = null;
                if (_imb == null)
                    return;
                // The starting position goes with MoveEnded on every release that ends a capture,
                // even when the element never passed the threshold.
                _imb.MoveEnded(sender, _dragStartLeft, _dragStartTop);
                _dragStartLeft = 0;
                _dragStartTop = 0;
            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                if (!AssociatedObject.IsMouseCaptured) return;

                if (!_dragPoint.HasValue || _zoom==null)
                    return;

                var ptCurs = e.GetPosition(_item.Parent as Panel);
                double xchange = ptCurs.X - _dragPoint.Value.X;
                double ychange = ptCurs.Y - _dragPoint.Value.Y;

                // Dividing by the zoom level turns screen distance into content distance: at zoom
                // 2, a 10 unit cursor move shifts Left by 5. The 3 unit threshold is measured from
                // the press point after scaling.
                xchange /= _zoom.ZoomLevel;
                ychange /= _zoom.ZoomLevel;

                if (Math.Abs(xchange) >= 3 || Math.Abs(ychange) >= 3)
                {
                    _imb.Left = _dragStartLeft + xchange;
                    _imb.Top = _dragStartTop + ychange;

                    _imb.PositionChanged(_dragStartLeft + xchange, _dragStartTop + ychange);
                    e.Handled = true;
                }

            };

        }

        /// <summary>
        /// When the DataContext is not an IMoveBehaviour, the method returns before looking up the
        /// zoom control, so moves stay disabled until a later press finds a context.
        /// </summary>
        private void SaveContext()
        {
            _item = AssociatedObject as FrameworkElement;
            _imb = _item?.DataContext as IMoveBehaviour;

            if (_imb == null)
                return;

            _iae = _item?.DataContext as IAppElement;

            _zoom=HelperTools.FindAnchestor<ZoomContentControl>(AssociatedObject);

        }

        #region Member Data
        private FrameworkElement _item;
        private IMoveBehaviour _imb;
        private IAppElement _iae;
        private Point? _dragPoint;
        private double _dragStartLeft;
        private double _dragStartTop;
        private ZoomContentControl _zoom;
        #endregion
    }
}
