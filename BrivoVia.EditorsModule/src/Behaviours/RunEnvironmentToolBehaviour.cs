/*
 * Provides rubber-band selection on a run environment control. Each handler first calls
 * SaveAttachedContext, which finds the RunEnvironmentControl, its EnvironmentViewModel and the
 * grid named "Grid" and keeps them. A left press outside any device records an anchor in grid
 * coordinates. A move of more than 3 units from it starts a selection rectangle on the view model,
 * and release applies it. Unlike the device editor there is no tool mode, and the handlers use
 * bubbling rather than preview events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class RunEnvironmentToolBehaviour : Behavior<UIElement>
    {

        /// <summary>
        /// Selection state shared by the press, move and release handlers: the anchor point,
        /// whether a rectangle is being dragged, and whether a press on empty space is pending.
        /// </summary>
        private Point origMouseDownPoint;
        private bool isDraggingSelectionRect;
        bool isLeftMouseButtonDownOnWindow = false;
        #region Private Variables

        private EnvironmentViewModel _runEnvModel;
        private RunEnvironmentControl _runEnvControl;
        private IDeviceMoveBehaviour _iDMB;
        private Grid _runEnvGrid;
        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += (sender,  e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                    return;
                
                // A press inside a grid named "DeviceGrid" backed by an IDeviceMoveBehaviour is
                // left to the device's own move handling, so only empty space starts a selection.
                if ((IsEnvElmentSelected(sender, e) == null))
                {
                    //We are in selection mode and window is clicked.
                    isLeftMouseButtonDownOnWindow = true;
                    origMouseDownPoint = e.GetPosition(_runEnvGrid);
                }
            };
            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject) e.OriginalSource))
                    return;

                if (isDraggingSelectionRect)
                {
                    _runEnvModel.ApplyDragSelectionRect();
                    isDraggingSelectionRect = false;
                }
                if (isLeftMouseButtonDownOnWindow)
                {
                    isLeftMouseButtonDownOnWindow = false;
                }
            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject) e.OriginalSource))
                    return;

                if (isDraggingSelectionRect)
                {
                    var p1 = e.GetPosition(_runEnvGrid);
                    _runEnvModel.UpdateDragSelectionRect(origMouseDownPoint, p1);
                    return;
                }
                if (isLeftMouseButtonDownOnWindow)
                {
                    var p2 = e.GetPosition(_runEnvGrid);
                    // The distance is a vector length: from (0,0), a move to (2,2) is about 2.83
                    // and is ignored, while (3,1) is about 3.16 and starts the rectangle and shows
                    // the drag canvas.
                    if ((p2 - origMouseDownPoint).Length > 3)
                    {

                        isDraggingSelectionRect = true;
                        _runEnvModel.UpdateDragSelectionRect(origMouseDownPoint, p2);
                        _runEnvModel.DragCanvas = Visibility.Visible;
                    }
                }


            };

        #region Private Functions
        }

        /// <summary>
        /// Returns the DataContext of the nearest "DeviceGrid" ancestor as an IDeviceMoveBehaviour,
        /// also cached in _iDMB; null means no device was pressed.
        /// </summary>
        private IDeviceMoveBehaviour IsEnvElmentSelected(object source, MouseButtonEventArgs e)
        {
            Grid grid = HelperTools.FindAnchestor<Grid>(((DependencyObject)e.OriginalSource), "DeviceGrid");

            if (grid == null)
                return null;
            _iDMB = grid?.DataContext as IDeviceMoveBehaviour;

            return _iDMB;
        }


        #endregion
        #region Protected Methods
        /// <summary>
        /// The early return makes the lookup run only until it succeeds. If the control or grid is
        /// missing, false is returned and the event is ignored, and the next event searches again.
        /// </summary>
        private bool SaveAttachedContext(DependencyObject obj)
        {
            //Do this once
            if (_runEnvControl != null && _runEnvModel != null)
                return true;

            _runEnvControl = HelperTools.FindAnchestor<RunEnvironmentControl>(obj);
            if (_runEnvControl == null)
                return false;

            _runEnvGrid = HelperTools.FindAnchestor<Grid>(obj, "Grid");

            if (_runEnvGrid == null)
                return false;

            _runEnvModel = (EnvironmentViewModel)_runEnvControl.DataContext;

            return _runEnvModel != null;
        }
        #endregion


    }
}
