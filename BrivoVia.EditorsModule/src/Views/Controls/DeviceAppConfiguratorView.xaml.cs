using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.WindowsUI.Navigation;

namespace BrivoVia.EditorsModule.Views.Controls
{
    public partial class DeviceAppConfigurator : NavigationPage
    {
        public DeviceAppConfigurator()
        {
            InitializeComponent();
            // ZoomControl is only assigned by InitializeComponent, so the cursor can only be
            // updated after it.
            ZoomControl.UpdateCursor();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Set even when the parameter is null, which clears any earlier context.
            DataContext = e.Parameter;
        }

        /// <summary>
        /// Opens the flyout at the element that raised the event.
        /// </summary>
        private void OpenFlyout(object sender, RoutedEventArgs e)
        {
            // Ignore this event if sender isn't a UI element
            if (!(sender is FrameworkElement parent))
            {
                return;
            }

            // Open the flyout
            FlyoutControl.PlacementTarget = parent;
            FlyoutControl.IsOpen = true;
        }

        private void NavigationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Also wired to the expander's Expanded event, so opening the side panel refits the
            // canvas.
            ZoomControl.ZoomToFit(true);
        }

        private void ResizableContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Shared by the outer grid and the resizable content, so the canvas refits when either
            // changes size.
            ZoomControl.ZoomToFit(true);
        }

        /// <summary>
        /// Hands a press on a placed block or provider to its view model, which selects it.
        /// </summary>
        private void OnElementMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as DeviceAppElementVm)?.SelectElementCommand(sender, e);
        }

        private void OnPointLoaded(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as DeviceAppBindingPointVm)?.Loaded(sender, e);
        }

        private void OnPointMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as DeviceAppBindingPointVm)?.Connect(sender, e);
        }
    }
}
