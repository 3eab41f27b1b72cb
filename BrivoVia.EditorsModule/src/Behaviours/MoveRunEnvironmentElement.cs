/*
 * Drags device elements inside the run environment through their IDeviceMoveBehaviour view model.
 * The press captures the mouse and records the start Left, Top and cursor point relative to the
 * nearest grid named "MainGrid". Moves update Left and Top once the offset reaches 3 units, unless
 * the element is read-only. Release tells the EnvironmentViewModel about the move only if one
 * happened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class MoveRunEnvironmentElement : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            SaveContext();

            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {

                if (Mouse.Captured is System.Windows.Controls.Primitives.ButtonBase)
                    return;
                if (!AssociatedObject.CaptureMouse())
                    return;

                // SaveContext reads the DataContext again on each press and move, so a DataContext
                // that changed since attaching is picked up.
                if (SaveContext() == null) return;
                _dragStartLeft = _iDMB.Left;
                _dragStartTop = _iDMB.Top;
                _startingPoint = e.GetPosition(HelperTools.FindAnchestor<Grid>((DependencyObject)e.OriginalSource,"MainGrid"));
                e.Handled = true;
            };

            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                if (!AssociatedObject.IsMouseCaptured)
                    return;
                AssociatedObject.ReleaseMouseCapture();
                e.Handled = true;
                _startingPoint = null;

                var runEnv = HelperTools.FindAnchestor<RunEnvironmentControl>((DependencyObject) e.OriginalSource);
                EnvironmentViewModel vm = runEnv?.DataContext as EnvironmentViewModel;
                if (vm == null) return;

                // DeviceMove receives the dragged element itself as sender.
                if (_isMoved)
                {
                    vm.DeviceMove(sender);
                }

                _isMoved = false;

            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                if (!AssociatedObject.IsMouseCaptured) return;



                if (SaveContext() == null || _iDMB.IsReadOnly) return;

                if (!_startingPoint.HasValue)
                    return;
                
                var pos = e.GetPosition(HelperTools.FindAnchestor<Grid>((DependencyObject) e.OriginalSource, "MainGrid"));
                double xchange = pos.X - _startingPoint.Value.X;
                double ychange = pos.Y - _startingPoint.Value.Y;

                // Only past the threshold is _isMoved set: a jitter of (2, 1) leaves the device in
                // place and sends no DeviceMove on release.
                if (Math.Abs(xchange) >= 3 || Math.Abs(ychange) >= 3)
                {
                    _iDMB.Left = _dragStartLeft + xchange;
                    _iDMB.Top = _dragStartTop + ychange;
                    _isMoved = true;
                }
                e.Handled = true;
            };
        }

        #region Memebr Data

        private FrameworkElement _item;
        private IDeviceMoveBehaviour _iDMB;
        private Point? _startingPoint;
        private double _dragStartLeft;
        private double _dragStartTop;
        private bool _isMoved;

        #endregion

        /// <summary>
        /// Returns the view model cast to IDeviceMoveBehaviour and caches it in _iDMB; null when
        /// the DataContext does not implement it.
        /// </summary>
        private IDeviceMoveBehaviour SaveContext()
        {
            _item = AssociatedObject as FrameworkElement;
            _iDMB = _item?.DataContext as IDeviceMoveBehaviour;

            if (_iDMB == null)
                return null;

            return _iDMB;
        }

    }
}
