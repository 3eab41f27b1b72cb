// Stand-in for Actipro's docking (ActiproSoftware.Windows.Controls.Docking): written from this
// project's callers. A plain WPF dock panel: tool windows in tab panes on their dock side, documents
// (and tool windows in the Document state) in tabs in the middle. It opens, activates and closes
// windows and reports the closing; it does no floating, dragging or layout saving.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public enum DockingWindowState
    {
        Docked,
        Document,
        /// <summary>
        /// In this stub, AutoHide is laid out exactly like Docked, as a tab in the DefaultDockSide
        /// pane. Actipro's docking instead shows the window as an edge tab that slides out.
        /// </summary>
        AutoHide
    }

    public class DockingWindowEventArgs : EventArgs
    {
        public DockingWindowEventArgs(DockingWindow window)
        {
            Window = window;
        }

        public DockingWindow Window { get; }
    }

    /// <summary>Raised before a window closes; Cancel keeps it open.</summary>
    public class DockingWindowClosingEventArgs : DockingWindowEventArgs
    {
        public DockingWindowClosingEventArgs(DockingWindow window) : base(window) { }

        public bool Cancel { get; set; }
    }

    /// <summary>A window of a dock site; its Content is the view shown.</summary>
    public abstract class DockingWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(DockingWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty SerializationIdProperty = DependencyProperty.Register(
            nameof(SerializationId), typeof(string), typeof(DockingWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DockingWindow),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLayoutChanged));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(DockingWindow),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DockingWindow)d).DockSite?.OnIsActiveChanged((DockingWindow)d, (bool)e.NewValue)));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            nameof(State), typeof(DockingWindowState), typeof(DockingWindow),
            new FrameworkPropertyMetadata(DockingWindowState.Docked, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLayoutChanged));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>Names the window in a layout, e.g. a document's path.</summary>
        public string SerializationId
        {
            get => (string)GetValue(SerializationIdProperty);
            set => SetValue(SerializationIdProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public DockingWindowState State
        {
            get => (DockingWindowState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        /// <summary>The site whose DocumentWindows or ToolWindows hold this window.</summary>
        public DockSite DockSite { get; internal set; }

        public void Open() => IsOpen = true;

        /// <summary>Opens the window if needed and makes it the site's active window.</summary>
        public void Activate()
        {
            Open();
            DockSite?.ActivateWindow(this);
        }

        /// <summary>Asks the site's WindowClosing handlers, then closes: a document leaves the site, a
        /// tool window is hidden.</summary>
        public void Close()
        {
            if (DockSite != null)
                DockSite.CloseWindow(this);
            else
                IsOpen = false;
        }

        protected static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((DockingWindow)d).DockSite?.UpdateLayoutOfWindows();
    }

    public class DocumentWindow : DockingWindow
    {
        static DocumentWindow()
        {
            StateProperty.OverrideMetadata(typeof(DocumentWindow),
                new FrameworkPropertyMetadata(DockingWindowState.Document, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLayoutChanged));
        }
    }

    public class ToolWindow : DockingWindow
    {
        public static readonly DependencyProperty DefaultDockSideProperty = DependencyProperty.Register(
            nameof(DefaultDockSide), typeof(Side), typeof(ToolWindow),
            new FrameworkPropertyMetadata(Side.Right, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLayoutChanged));

        /// <summary>The side whose pane shows the window while it is docked or auto-hidden.</summary>
        public Side DefaultDockSide
        {
            get => (Side)GetValue(DefaultDockSideProperty);
            set => SetValue(DefaultDockSideProperty, value);
        }
    }

    /// <summary>Hosts document and tool windows.</summary>
    public class DockSite : DockPanel
    {
        private readonly Dictionary<Side, TabControl> _sidePanes = new Dictionary<Side, TabControl>();
        private readonly TabControl _documentPane = new TabControl();
        private readonly StackPanel _closedWindows = new StackPanel { Visibility = Visibility.Collapsed };
        private readonly Dictionary<DockingWindow, TabItem> _tabs = new Dictionary<DockingWindow, TabItem>();
        private bool _updating;

        public DockSite()
        {
            // Closed windows stay in the tree, hidden, so styles and bindings reach them.
            Children.Add(_closedWindows);
            SetDock(_closedWindows, Dock.Top);
            foreach (var side in new[] { Side.Left, Side.Right, Side.Top, Side.Bottom })
            {
                var pane = new TabControl { Visibility = Visibility.Collapsed, TabStripPlacement = Dock.Bottom };
                // Side panes get a fixed size and no splitter in this stub, so the user cannot
                // resize them, unlike Actipro's docked containers.
                if (side == Side.Left || side == Side.Right)
                    pane.Width = 260;
                else
                    pane.Height = 200;
                SetDock(pane, (Dock)Enum.Parse(typeof(Dock), side.ToString()));
                pane.SelectionChanged += OnPaneSelectionChanged;
                _sidePanes[side] = pane;
                Children.Add(pane);
            }
            _documentPane.SelectionChanged += OnPaneSelectionChanged;
            Children.Add(_documentPane);
            DocumentWindows.CollectionChanged += OnWindowsChanged;
            ToolWindows.CollectionChanged += OnWindowsChanged;
        }

        public ObservableCollection<DocumentWindow> DocumentWindows { get; } = new ObservableCollection<DocumentWindow>();

        public ObservableCollection<ToolWindow> ToolWindows { get; } = new ObservableCollection<ToolWindow>();

        public DockingWindow ActiveWindow { get; private set; }

        /// <summary>The document activated last that is still open, whichever window is active now.</summary>
        public DocumentWindow PrimaryDocument { get; private set; }

        public event EventHandler<DockingWindowClosingEventArgs> WindowClosing;

        public event EventHandler<DockingWindowEventArgs> WindowClosed;

        private IEnumerable<DockingWindow> AllWindows => DocumentWindows.Cast<DockingWindow>().Concat(ToolWindows);

        internal void ActivateWindow(DockingWindow window)
        {
            if (ActiveWindow == window)
                return;
            ActiveWindow = window;
            if (window is DocumentWindow document)
                PrimaryDocument = document;
            foreach (var other in AllWindows.Where(w => w != window).ToList())
                other.IsActive = false;
            window.IsActive = true;
            if (_tabs.TryGetValue(window, out var tab))
                tab.IsSelected = true;
        }

        internal void OnIsActiveChanged(DockingWindow window, bool isActive)
        {
            if (isActive)
                window.Activate();
            else if (ActiveWindow == window)
                ActiveWindow = null;
        }

        internal bool CloseWindow(DockingWindow window)
        {
            var closing = new DockingWindowClosingEventArgs(window);
            WindowClosing?.Invoke(this, closing);
            if (closing.Cancel)
                return false;
            window.IsActive = false;
            window.IsOpen = false;
            if (PrimaryDocument == window)
                PrimaryDocument = null;
            if (window is DocumentWindow document)
                DocumentWindows.Remove(document);
            WindowClosed?.Invoke(this, new DockingWindowEventArgs(window));
            // The document whose tab is now shown becomes the active window.
            if (ActiveWindow == null && _documentPane.SelectedItem is TabItem tab && tab.Content is DockingWindow next)
                ActivateWindow(next);
            return true;
        }

        private void OnWindowsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var current = new HashSet<DockingWindow>(AllWindows);
            foreach (var gone in _tabs.Keys.Concat(_closedWindows.Children.OfType<DockingWindow>())
                         .Where(w => !current.Contains(w)).ToList())
            {
                Detach(gone);
                _tabs.Remove(gone);
                gone.DockSite = null;
                if (ActiveWindow == gone)
                    ActiveWindow = null;
                if (PrimaryDocument == gone)
                    PrimaryDocument = null;
            }
            foreach (var window in current)
                window.DockSite = this;
            UpdateLayoutOfWindows();
        }

        /// <summary>Puts each window in the pane its state and side call for, or among the closed ones.</summary>
        internal void UpdateLayoutOfWindows()
        {
            if (_updating)
                return;
            _updating = true;
            try
            {
                foreach (var window in AllWindows.ToList())
                {
                    Detach(window);
                    if (!window.IsOpen)
                    {
                        _closedWindows.Children.Add(window);
                        continue;
                    }
                    var pane = window.State == DockingWindowState.Document || !(window is ToolWindow tool)
                        ? _documentPane
                        : _sidePanes[tool.DefaultDockSide];
                    if (!_tabs.TryGetValue(window, out var tab))
                        _tabs[window] = tab = CreateTab(window);
                    tab.Content = window;
                    pane.Items.Add(tab);
                    if (window.IsActive)
                        tab.IsSelected = true;
                }
                foreach (var pane in _sidePanes.Values)
                    pane.Visibility = pane.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            finally
            {
                _updating = false;
            }
        }

        private void Detach(DockingWindow window)
        {
            _closedWindows.Children.Remove(window);
            if (_tabs.TryGetValue(window, out var tab))
            {
                tab.Content = null;
                (tab.Parent as TabControl)?.Items.Remove(tab);
            }
        }

        private static TabItem CreateTab(DockingWindow window)
        {
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(DockingWindow.Title)) { Source = window });
            var close = new Button { Content = "\u00D7", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
            close.Click += (sender, e) => window.Close();
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(close);
            return new TabItem { Header = header };
        }

        private void OnPaneSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updating || !ReferenceEquals(e.OriginalSource, sender))
                return;
            if ((sender as TabControl)?.SelectedItem is TabItem tab && tab.Content is DockingWindow window)
                ActivateWindow(window);
        }
    }
}
