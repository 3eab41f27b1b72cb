// Stand-in for Actipro's ZoomContentControl (ActiproSoftware.Windows.Controls.Navigation): written
// from this project's callers. A plain WPF content control that scales its content; Ctrl+wheel
// zooms.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/navigation", "ActiproSoftware.Windows.Controls.Navigation")]

namespace ActiproSoftware.Windows.Controls.Navigation
{
    public class ZoomContentControl : ContentControl
    {
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            nameof(ZoomLevel), typeof(double), typeof(ZoomContentControl),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ZoomContentControl)d).ApplyZoom(), (d, value) => Math.Max(0.05, Math.Min(20.0, (double)value))));

        private readonly ScaleTransform _scale = new ScaleTransform();

        public ZoomContentControl()
        {
            // Content scaled past the control's edges is only clipped, because this stub has no
            // panning or scrolling; Actipro's ZoomContentControl lets the user pan the zoomed
            // content.
            ClipToBounds = true;
            Focusable = true;
        }

        /// <summary>The scale of the content: 1 shows it at its own size.</summary>
        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        /// <summary>Zooms so the whole content fits the control. Nothing is animated here, whatever
        /// is asked.</summary>
        public void ZoomToFit(bool animated)
        {
            if (!(Content is FrameworkElement content) || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            var transform = content.LayoutTransform;
            content.LayoutTransform = Transform.Identity;
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = content.DesiredSize;
            content.LayoutTransform = transform;
            if (size.Width <= 0 || size.Height <= 0)
                return;
            ZoomLevel = Math.Min(ActualWidth / size.Width, ActualHeight / size.Height);
        }

        /// <summary>Shows the zoom cursor while Ctrl (Ctrl+wheel zooms) is held, else the content's own.</summary>
        public void UpdateCursor()
        {
            Cursor = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? Cursors.ScrollNS : null;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is FrameworkElement old)
                old.LayoutTransform = Transform.Identity;
            ApplyZoom();
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                return;
            ZoomLevel *= e.Delta > 0 ? 1.1 : 1 / 1.1;
            e.Handled = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            UpdateCursor();
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            UpdateCursor();
        }

        private void ApplyZoom()
        {
            _scale.ScaleX = _scale.ScaleY = ZoomLevel;
            if (Content is FrameworkElement content)
                content.LayoutTransform = _scale;
        }
    }
}
