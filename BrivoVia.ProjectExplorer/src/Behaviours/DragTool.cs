/*
 * Starts a copy drag-and-drop from an element when the left button is pressed on it and the
 * pointer then moves past the system minimum drag distance. The three mouse handlers share the
 * start point and two flags. Button-down records the position and arms a drag. Move checks the
 * distance and builds a DataObject whose format depends on the tool's type. Button-up releases
 * capture and disarms the drag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;

namespace BrivoVia.ProjectExplorer.Behaviours
{
    public class DragTool : Behavior<UIElement>
    {
        private Point _startPoint;
        private bool _dragging;
        /// <summary>
        /// Set once a drag has begun or the button is released, so at most one drag starts per
        /// press; only the next button-down clears it.
        /// </summary>
        private bool _dragProvided;

        #region "Overrides"
        
        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {
                _startPoint = e.GetPosition(null);
                _dragging = true;
                _dragProvided = false;
                // Capture keeps move and button-up events coming to this element while the pointer
                // is outside it.
                AssociatedObject.CaptureMouse();
            };
            
            AssociatedObject.MouseLeftButtonUp += (sender, e) =>
            {
                AssociatedObject.ReleaseMouseCapture();
                _dragging = false;
                _dragProvided = true;
            };

            AssociatedObject.MouseMove += (sender, e) =>
            {
                if (!_dragging) return;
                if (_dragProvided) return;
                
                var mousePos = e.GetPosition(null);
                var diff = _startPoint - mousePos;
                    
                // Either axis alone is enough: with a minimum of 4, moving 5 pixels left gives
                // diff.X = 5 and starts the drag, while moving 3 pixels on both axes does not.
                if (e.LeftButton == MouseButtonState.Pressed &&
                    (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                     Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    // Get the dragged element
                    var item = e.OriginalSource as FrameworkElement;

                    var toolInfo = item?.DataContext as IToolInfo;

                    // No drag starts and the flags stay armed, so a later move in the same press
                    // can still start one.
                    if (toolInfo == null) return;
                    DataObject data = null;
                    // Each tool type gets its own format string, so a drop target can accept only
                    // the formats it handles; None and any unlisted type leave data null and start
                    // nothing.
                    switch (toolInfo.ToolType)
                    {
                        case ApplicationToolType.None:
                            return;
                        case ApplicationToolType.FunctionBlock:
                            data = new DataObject("40FunctionBlock", toolInfo);
                            break;
                        case ApplicationToolType.ApplicationBlock:
                            data = new DataObject("40ApplicationBlock", toolInfo);
                            break;
                        case ApplicationToolType.Service:
                            data = new DataObject("40Service", toolInfo);
                            break;
                        case ApplicationToolType.Device:     
                            data = new DataObject("40Device", toolInfo);
                            break;
                        case ApplicationToolType.Map:
                            data = new DataObject("40Map", toolInfo);
                            break;
                        case ApplicationToolType.ServiceProvider:
                            data = new DataObject("40ServiceProvider", toolInfo);
                            break;
                    }

                    if (data == null) return;

                    // Initialize the drag & drop operation
                    _dragProvided = true;
                    DragDrop.DoDragDrop(item, data, DragDropEffects.Copy);
                }
            };
        }

        #endregion
    }
}
