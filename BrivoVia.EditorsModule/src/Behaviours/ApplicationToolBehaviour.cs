/*
 * Turns mouse input on an application block into either rubber-band selection or connection-path
 * editing. Each mouse handler first calls SaveAttachedContext, which finds and caches the block,
 * its canvas and its view model from the event's source, and the handler does nothing until that
 * lookup succeeds. The _connectorEditMode flag picks which path runs, and it is switched by the
 * aggregator's EnterToolMode and ExitToolMode events and by a right click. With the flag off, a
 * left press on empty space arms a drag, moves past a small threshold draw the band through the
 * view model, and the release applies it. With the flag on, presses and moves are published as
 * ToolEvent points in canvas coordinates.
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
    /// <summary>
    /// Drives rubber-band selection on an application block. In connector edit mode, which
    /// EnterToolMode and ExitToolMode toggle, it turns clicks and moves into connection path
    /// events.
    /// </summary>
    public class ApplicationToolBehaviour : Behavior<UIElement>
    {

        /// <summary>
        /// Set only by the two tool mode handlers and the right-click handler, and the left-press
        /// and move handlers branch on it.
        /// </summary>
        private bool _connectorEditMode;
        /// <summary>
        /// Press position in _abCanvas coordinates, and the band always runs from here to the
        /// current pointer.
        /// </summary>
        private Point origMouseDownPoint;
        private bool isDraggingSelectionRect;
        /// <summary>
        /// Armed by a left press on empty space before the threshold is crossed, and cleared on
        /// left release.
        /// </summary>
        private bool isLeftMouseButtonDownOnWindow;
        /// <summary>
        /// These three fields are filled by SaveAttachedContext and then reused by every later
        /// event.
        /// </summary>
        private ApplicationBlock _appBlock;
        private ApplicationBlockVm _appControlVm;
        private Canvas _abCanvas;


        public ApplicationToolBehaviour()
        {
            _connectorEditMode = false;
        }

        /// <summary>
        /// Runs when ExitToolMode is published on the view model's aggregator, and this behaviour's
        /// own right-click handler publishes that event.
        /// </summary>
        private void ExitToolModeHandler(ToolEventInfo obj)
        {
            AssociatedObject.ReleaseMouseCapture();
            _connectorEditMode = false;
        }

        private void EnterToolModeHandler(ToolEventInfo obj)
        {
            _connectorEditMode = true;
        }

        /// <summary>
        /// Hit-tests at the pointer position relative to source and returns true only when
        /// FindAnchestor yields an ApplicationBlockConnector for the hit element whose DataContext
        /// is an ApplicationBlockConnectorVm.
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
                // The assignment marks the hit connector as selected, so this test also changes
                // selection state.
                retVal = ctx.Selected=true;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the IElementBase data context of the InterfaceControl found from the hit
        /// element, falls back to a MapControl, and returns null when neither matches.
        /// </summary>
        private IElementBase IsAppElmentSelected(object source, MouseEventArgs e)
        {
            var src = source as UIElement;
            IElementBase ctx = null;
            var hit = src?.InputHitTest(e.GetPosition(src));
            if (hit == null)
            {
                return null;
            }
            ctx = ((hit as DependencyObject)?.FindAnchestor<InterfaceControl>() as InterfaceControl)?.DataContext as IElementBase;
            if (ctx == null)
            {
                ctx = ((hit as DependencyObject)?.FindAnchestor<MapControl>() as MapControl)?.DataContext as IElementBase;
            }
            

            return ctx;
        }

        /// <summary>
        /// Returns true once the block, its canvas named ApplicationBlockCanvas and its view model
        /// are cached, while a failed lookup returns false and is tried again on the next event.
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

            _appControlVm = (ApplicationBlockVm)_appBlock.DataContext;
            // The subscriptions are made only on the first call that finds a context, because
            // later calls return early.
            _appControlVm.EventAggregator.GetEvent<EnterToolMode>().Subscribe(EnterToolModeHandler);
            _appControlVm.EventAggregator.GetEvent<ExitToolMode>().Subscribe(ExitToolModeHandler);
            return _appControlVm != null;
        }

        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                if (!_connectorEditMode)
                {
                    // A rubber band can start only from a press that hits neither an element nor a
                    // connector.
                    if ((IsAppElmentSelected(sender, e)== null) && !IsConnectorSelected(sender, e))
                    {
                        // Measured on _abCanvas, like the move positions it is later compared
                        // with.
                        this.origMouseDownPoint = e.GetPosition(_abCanvas);
                        this.isLeftMouseButtonDownOnWindow = true;
                    }
                    
                     return;
                }

                // In connector mode each left press adds a path point at the canvas position and
                // leaves the selection flags untouched.
                _appControlVm.EventAggregator.GetEvent<ToolEvent>().Publish(new ToolEventInfo
                {
                    Type = ToolType.AddConnectionPathPoint,
                    MousePoint = e.GetPosition(_abCanvas)
                });
                
             };
        
            // A right click ends connector mode and publishes EndConnection once the context has
            // been found.
            AssociatedObject.PreviewMouseRightButtonDown += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                // ExitToolModeHandler is subscribed to this same event in SaveAttachedContext, and
                // the flag is also cleared directly below.
                _appControlVm.EventAggregator.GetEvent<ExitToolMode>().Publish(new ToolEventInfo
                {
                    Type = ToolType.EndConnection
                });
                _connectorEditMode = false;

            };

            AssociatedObject.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                // The band is applied before the flags are cleared, and a press that never crossed
                // the threshold only disarms.
                if (isDraggingSelectionRect)
                {
                    _appControlVm.ApplyDragSelectionRect();
                    isDraggingSelectionRect = false;
                }
                if (isLeftMouseButtonDownOnWindow)
                {
                    isLeftMouseButtonDownOnWindow = false;
                }
            };

            AssociatedObject.PreviewMouseMove += (sender, e) =>
            {
                if (!SaveAttachedContext((DependencyObject)e.OriginalSource))
                {
                    return;
                }
                if (!_connectorEditMode)
                {
                    // Once dragging has started, every move redraws the band from the press point
                    // to the pointer.
                    if (isDraggingSelectionRect)
                    {
                        Point currentPoint = e.GetPosition(_abCanvas);
                        _appControlVm.UpdateDragSelectionRect(origMouseDownPoint, currentPoint);
                    }
                    else
                    {
                        if (isLeftMouseButtonDownOnWindow)
                        {
                            Point currentPos = e.GetPosition(_abCanvas);
                            // The pointer must move more than 3 units from the press before a
                            // rubber band appears, so ordinary clicks do not start a selection.
                            if ((currentPos - origMouseDownPoint).Length > 3d)
                            {
                                // For a press at (10,10), a move to (12,12) is about 2.83 away and
                                // is ignored, while a move to (13,13) is about 4.24 away and
                                // starts the band.
                                isDraggingSelectionRect = true;
                                // The band is sized before the drag canvas is made visible.
                                _appControlVm.UpdateDragSelectionRect(origMouseDownPoint, currentPos);
                                _appControlVm.DragCanvas=Visibility.Visible;
                            }

                        }

                    }
                    // Returning here keeps selection moves from also publishing path points.
                    return;
                }
                // In connector mode every move publishes the cursor position, even with no button
                // held.
                _appControlVm.EventAggregator.GetEvent<ToolEvent>().Publish(new ToolEventInfo
                {
                    Type = ToolType.MovePathPoint,
                    MousePoint = e.GetPosition(_abCanvas)
                });
            };
        }
    }
}
