// Stand-in for DevExpress WPF controls (DevExpress.Xpf.Core, .Editors, .WindowsUI,
// .WindowsUI.Navigation, and the namespaces .Docking, .Grid, .Grid.TreeList the project imports
// without using): written from this project's callers. Plain WPF controls; the frame's navigation
// does the real work.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.WindowsUI.Navigation;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/windowsui", "DevExpress.Xpf.WindowsUI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]

namespace DevExpress.Xpf.Core
{
    public class DXBorder : Border
    {
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>A popup shown at its placement target; it closes when the user clicks elsewhere.</summary>
    public class FlyoutControl : Popup
    {
        public FlyoutControl()
        {
            StaysOpen = false;
            Placement = PlacementMode.Bottom;
        }
    }
}

namespace DevExpress.Xpf.WindowsUI.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        /// <summary>What the caller handed to Navigate, or what the page was shown with before when
        /// going back.</summary>
        public object Parameter { get; }
    }
}

namespace DevExpress.Xpf.WindowsUI
{
    /// <summary>A view a navigation frame shows.</summary>
    public class NavigationPage : UserControl
    {
        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
    }

    /// <summary>
    /// Shows one view at a time, created by name through its ViewLocator, and keeps the views shown
    /// before for going back. On loading it shows the view named by Source. Its navigation service is
    /// registered with ServicesClient, the view model that navigates it.
    /// </summary>
    public class NavigationFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(string), typeof(NavigationFrame), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewLocatorProperty = DependencyProperty.Register(
            nameof(ViewLocator), typeof(ViewLocator), typeof(NavigationFrame), new PropertyMetadata(null));

        public static readonly DependencyProperty ServicesClientProperty = DependencyProperty.Register(
            nameof(ServicesClient), typeof(ISupportServices), typeof(NavigationFrame),
            new PropertyMetadata(null, (d, e) => ((ISupportServices)e.NewValue)?.ServiceContainer
                .RegisterService(((NavigationFrame)d).NavigationService)));

        private readonly List<KeyValuePair<object, object>> _journal = new List<KeyValuePair<object, object>>();
        private int _index = -1;

        public NavigationFrame()
        {
            NavigationService = new FrameNavigationService(this);
            Loaded += (sender, e) =>
            {
                if (_index < 0 && !string.IsNullOrEmpty(Source))
                    Navigate(Source, null);
            };
        }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ViewLocator ViewLocator
        {
            get => (ViewLocator)GetValue(ViewLocatorProperty);
            set => SetValue(ViewLocatorProperty, value);
        }

        public ISupportServices ServicesClient
        {
            get => (ISupportServices)GetValue(ServicesClientProperty);
            set => SetValue(ServicesClientProperty, value);
        }

        public INavigationService NavigationService { get; }

        public bool CanGoBack => _index > 0;

        /// <summary>Drops the views after the current one, then shows the new one.</summary>
        public void Navigate(string viewName, object parameter)
        {
            var locator = ViewLocator ?? throw new InvalidOperationException("The navigation frame has no ViewLocator.");
            var view = locator.ResolveView(viewName);
            _journal.RemoveRange(_index + 1, _journal.Count - _index - 1);
            _journal.Add(new KeyValuePair<object, object>(view, parameter));
            Show(++_index);
        }

        public void GoBack()
        {
            if (CanGoBack)
                Show(--_index);
        }

        private void Show(int index)
        {
            var entry = _journal[index];
            Content = entry.Key;
            (entry.Key as NavigationPage)?.RaiseNavigatedTo(new NavigationEventArgs(entry.Value));
        }
    }

    /// <summary>The navigation service of a frame.</summary>
    public class FrameNavigationService : INavigationService
    {
        public FrameNavigationService(NavigationFrame frame)
        {
            Frame = frame ?? throw new ArgumentNullException(nameof(frame));
        }

        public NavigationFrame Frame { get; }

        public bool CanGoBack => Frame.CanGoBack;

        public object Current => (Frame.Content as FrameworkElement)?.DataContext ?? Frame.Content;

        public void Navigate(string viewType, object param, object parentViewModel) => Frame.Navigate(viewType, param);

        public void GoBack() => Frame.GoBack();
    }
}

namespace DevExpress.Xpf.Docking
{
    /// <summary>Only holds this namespace, which the project imports and takes nothing from.</summary>
    public static class DockingNamespace
    {
    }
}

namespace DevExpress.Xpf.Grid
{
    /// <summary>Only holds this namespace, which the project imports and takes nothing from.</summary>
    public static class GridNamespace
    {
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    /// <summary>Only holds this namespace, which the project imports and takes nothing from.</summary>
    public static class TreeListNamespace
    {
    }
}
