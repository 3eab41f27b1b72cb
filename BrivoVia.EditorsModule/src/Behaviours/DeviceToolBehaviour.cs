/*
 * Turns mouse input on a device application editor into either rubber-band selection or
 * connection-drawing tool events. Every handler first calls SaveAttachedContext, which finds the
 * DeviceAppConfigurator view, its DeviceAppVm and the grid named "MainGrid13" and then keeps them.
 * The same call subscribes to the enter and exit tool-mode events that flip _reportMouseCliks.
 * Outside tool mode, a left press on empty space stores an anchor, a move of more than 3 units
 * turns it into a selection rectangle on the view model, and release applies it. In tool mode,
 * presses and moves are published as path-point messages positioned relative to that grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.EditorsModule.Views.Controls;

namespace BrivoVia.EditorsModule.Behaviours
{
    public class DeviceToolBehaviour : Behavior<UIElement>
    {
        /// <summary>
        /// Decides whether clicks and moves become selection or DeviceToolEvent messages; set by
        /// the enter event and cleared by the exit event or a right click.
        /// </summary>
        private bool _reportMouseCliks;
        private DeviceAppConfigurator _deviceView;
        private DeviceAppVm _deviceControlVm;
        private Grid _abCanvas;

        private IAppElement _iae;
        
        public DeviceToolBehaviour()
        {
            _reportMouseCliks = false;
        }

        /// <summary>
        /// Any mouse capture held by the associated element is released, so later clicks go back to
        /// selection handling.
        /// </summary>
        private void ExitToolModeHandler(ToolEventInfo obj)
        {
            AssociatedObject.ReleaseMouseCapture();
            _reportMouseCliks = false;
        }

        private void EnterToolModeHandler(object obj)
        {
            _reportMouseCliks = true;
        }

        /// <summary>
        /// The early return makes the lookups and the two subscriptions run once; later events
        /// reuse the cached objects whatever element they come from. If the view or the grid is not
        /// found, false is returned and the next event searches again.
        /// </summary>
        private bool SaveAttachedContext(DependencyObject obj)
        {
            //Do this once
            if (_deviceView != null && _deviceControlVm != null)
                return true;

            _deviceView = HelperTools.FindAnchestor<DeviceAppConfigurator>(obj);
            if (_deviceView == null)
                return false;

            _abCanvas = HelperTools.FindAnchestor<Grid>(obj, "MainGrid13");

            if (_abCanvas == null)
                return false;

            _deviceControlVm = (DeviceAppVm)_deviceView.DataContext;

            _deviceControlVm.EventAggregator.GetEvent<DeviceEnterToolMode>().Subscribe(EnterToolModeHandler);
            _deviceControlVm.EventAggregator.GetEvent<DeviceExitToolMode>().Subscribe(ExitToolModeHandler);

            return _deviceControlVm != null;
        }


        #region Private Functions

        /// <summary>
        /// Walks up from the element actually hit to the nearest Grid named "AppBlockGrid" and
        /// returns its DataContext as an IAppElement, also kept in _iae; null means no application
        /// block was pressed.
        /// </summary>
        private IAppElement IsAppElmentSelected(object source, MouseButtonEventArgs e)
        {
            Grid grid = HelperTools.FindAnchestor<Grid>(((DependencyObject) e.OriginalSource), "AppBlockGrid");

            if (grid == null)
                return null;
            _iae = grid?.DataContext as IAppElement;

            return _iae;
        }

        /// <summary>
        /// Hit-tests at the mouse position relative to the sender, and if the hit lies inside a
        /// DeviceConnector backed by a DeviceConnectorVm, marks it selected and returns true, so
        /// selection is a side effect of the check.
        /// </summary>
        private bool IsConnectorSelected(object source, MouseEventArgs e)
        {
            UIElement viewSource = source as UIElement;
            bool result = false;
            IInputElement htgrid = viewSource?.InputHitTest(e.GetPosition(viewSource));
            if (htgrid == null)
                return result;
            DeviceConnector connector = HelperTools.FindAnchestor<DeviceConnector>(htgrid as DependencyObject);
            DeviceConnectorVm deviceConnectorVm = connector?.DataContext as DeviceConnectorVm;
            if (deviceConnectorVm != null)
                result = deviceConnectorVm.Selected = true;
            return result;
        }

        #endregion

        //Protected Overrides Functions
        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                    return;

                if (!_reportMouseCliks)
                {

                    // Because of &&, the connector test and its selection side effect run only
                    // when no application block was hit; a press on neither starts a possible
                    // rectangle.
                    if ((IsAppElmentSelected(sender, e)==null)&& !IsConnectorSelected(sender, e))
                    {
                        //We are in selection mode and window is clicked.
                        var p = e.GetPosition(AssociatedObject);
                        origMouseDownPoint = e.GetPosition( _abCanvas );
                        isLeftMouseButtonDownOnWindow = true;
                    }
                    return;
                }

                // In tool mode each left press adds a connection path point, tagged with this
                // app's Id.
                _deviceControlVm.EventAggregator.GetEvent<DeviceToolEvent>().Publish(new ToolEventInfo
                {
                    appId = _deviceControlVm.Id,
                    Type = ToolType.AddConnectionPathPoint,
                    MousePoint = e.GetPosition(_abCanvas)
                });
            };

            AssociatedObject.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                    return;

                if (isDraggingSelectionRect)
                {
                    _deviceControlVm.ApplyDragSelectionRect();
                    isDraggingSelectionRect = false;
                }
                if (isLeftMouseButtonDownOnWindow)
                {
                    isLeftMouseButtonDownOnWindow = false;
                }
            };

            // A right click always leaves tool mode; the exit event that ends connection drawing
            // goes out once the context has been found.
            AssociatedObject.PreviewMouseRightButtonDown += (sender, e) =>
            {
                if (SaveAttachedContext((DependencyObject)e.OriginalSource))
                    _deviceControlVm.EventAggregator.GetEvent<DeviceExitToolMode>().Publish(new ToolEventInfo { Type = ToolType.EndConnection });
                _reportMouseCliks = false;
            };

            AssociatedObject.PreviewMouseMove += (sender, e) =>
            {

                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                    return;


                if (!_reportMouseCliks)
                {

                    if (isDraggingSelectionRect)
                    {
                        var p1 = e.GetPosition(_abCanvas);
                        _deviceControlVm.UpdateDragSelectionRect(origMouseDownPoint, p1);
                        return;
                    }
                    if (isLeftMouseButtonDownOnWindow)
                    {
                        var p2 = e.GetPosition(_abCanvas);
                        // From a press at (10,10), a move to (12,12) is about 2.83 away and is
                        // ignored; (13,12) is about 3.61 away, so dragging starts and the drag
                        // canvas is shown.
                        if ((p2 - origMouseDownPoint).Length > 3)
                        {

                            isDraggingSelectionRect = true;
                            _deviceControlVm.UpdateDragSelectionRect(origMouseDownPoint, p2);
                            _deviceControlVm.DragCanvas = Visibility.Visible;
                        }
                    }                      
                    return;
                }

                // Every move in tool mode publishes MovePathPoint, so the path being drawn follows
                // the cursor.
                _deviceControlVm.EventAggregator.GetEvent<DeviceToolEvent>().Publish(new ToolEventInfo
                {
                    appId = _deviceControlVm.Id,
                    Type = ToolType.MovePathPoint,
                    MousePoint = e.GetPosition(_abCanvas)
                });
            };
        }

        /// <summary>
        /// Rubber-band state shared by the press, move and release handlers: the anchor in grid
        /// coordinates, whether a rectangle is being dragged, and whether a press on empty space is
        /// pending.
        /// </summary>
        private Point origMouseDownPoint;
        private bool isDraggingSelectionRect;
        bool isLeftMouseButtonDownOnWindow = false;
    }
}
