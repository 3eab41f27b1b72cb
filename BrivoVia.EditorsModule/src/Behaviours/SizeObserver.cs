/*
 * Provides attached properties that mirror an element's rendered size into ObservedWidth and
 * ObservedHeight. Setting Observe to true subscribes to the element's SizeChanged and Loaded
 * events and copies the current size at once. Setting it to false unsubscribes, and the observed
 * values keep their last contents. Each copy uses the larger of the actual size and the minimum
 * size.
 */
using System.Windows;
using System;

namespace BrivoVia.EditorsModule.Behaviours
{
    #region
    public static class SizeObserver
    {
        /// <summary>
        /// The change callback does the subscribing, so Observe only works on FrameworkElements.
        /// </summary>
        public static readonly DependencyProperty ObserveProperty = DependencyProperty.RegisterAttached(
           "Observe", typeof(bool), typeof(SizeObserver), new FrameworkPropertyMetadata(
              OnObserveChanged));
        /// <summary>
        /// Registered without metadata, so the observed width and height default to 0 until the
        /// first update.
        /// </summary>
        public static readonly DependencyProperty ObservedWidthProperty = DependencyProperty.RegisterAttached(
           "ObservedWidth", typeof(double), typeof(SizeObserver));
        public static readonly DependencyProperty ObservedHeightProperty = DependencyProperty.RegisterAttached(
           "ObservedHeight", typeof(double), typeof(SizeObserver));

        public static bool GetObserve(FrameworkElement frameworkElement)
        {
            return (bool)frameworkElement.GetValue(ObserveProperty);
        }

        public static void SetObserve(FrameworkElement frameworkElement, bool observe)
        {
            frameworkElement.SetValue(ObserveProperty, observe);
        }

        public static double GetObservedWidth(FrameworkElement frameworkElement)
        {
            return (double)frameworkElement.GetValue(ObservedWidthProperty);
        }

        public static void SetObservedWidth(FrameworkElement frameworkElement, double observedWidth)
        {
            frameworkElement.SetValue(ObservedWidthProperty, observedWidth);
        }

        public static double GetObservedHeight(FrameworkElement frameworkElement)
        {
            return (double)frameworkElement.GetValue(ObservedHeightProperty);
        }

        public static void SetObservedHeight(FrameworkElement frameworkElement, double observedHeight)
        {
            frameworkElement.SetValue(ObservedHeightProperty, observedHeight);
        }

        private static void OnObserveChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // A direct cast, so attaching Observe to a non-FrameworkElement throws here.
            var frameworkElement = (FrameworkElement)dependencyObject;
            if ((bool)e.NewValue)
            {
                frameworkElement.SizeChanged += OnFrameworkElementSizeChanged;
                frameworkElement.Loaded += OnFrameworkElementLoaded;
                // Copies the size at once so the observed values are set even before any size
                // change or load occurs.
                UpdateObservedSizesForFrameworkElement(frameworkElement);
            }
            else
            {
                // Unsubscribing stops further updates.
                frameworkElement.SizeChanged -= OnFrameworkElementSizeChanged;
                frameworkElement.Loaded -= OnFrameworkElementLoaded;
            }
        }

        private static void OnFrameworkElementLoaded(object sender, RoutedEventArgs e)
        {
            UpdateObservedSizesForFrameworkElement((FrameworkElement)sender);
        }

        private static void OnFrameworkElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateObservedSizesForFrameworkElement((FrameworkElement)sender);
        }

        private static void UpdateObservedSizesForFrameworkElement(FrameworkElement frameworkElement)
        {
            // SetCurrentValue changes the value without replacing a binding on the property, so
            // bindings on ObservedWidth/Height stay in place. Before layout, ActualWidth is 0, so
            // with MinWidth 50 the observed width is 50.
            frameworkElement.SetCurrentValue(ObservedWidthProperty, Math.Max(frameworkElement.ActualWidth, frameworkElement.MinWidth));
            frameworkElement.SetCurrentValue(ObservedHeightProperty, Math.Max(frameworkElement.ActualHeight, frameworkElement.MinHeight));
        }
    }
    #endregion
}
