using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Docking;
using BrivoVia.Infrastructure.BrivoViaCommands;
using NorvaRio.Interfaces;
using NorvaRio.ViewModels;
using Prism.Commands;
using Prism.Regions;

namespace JaldaVan.Regions
{
    /// <summary>
    /// Shows the view models of a region on a DockSite: a document view model in a DocumentWindow,
    /// a tool view model in a ToolWindow. The view model is the window's content, drawn by the
    /// modules' data templates, and the window's title, id, state and activation are bound to it.
    /// Closing a document window goes through the document manager.
    /// </summary>
    [Export]
    public class DockSiteRegionAdapter : RegionAdapterBase<DockSite>
    {
        /// <summary>
        /// Lazy, so that the document manager is created at the first close, not with the adapter.
        /// </summary>
        [Import]
        private Lazy<IDocumentManager> DocumentManager { get; set; }

        [ImportingConstructor]
        public DockSiteRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, DockSite regionTarget)
        {
            region.Views.CollectionChanged += (sender, e) => OnViewsChanged(regionTarget, e);
            // A view activated in the region becomes the active window, which sets its IsActive.
            region.ActiveViews.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var view in e.NewItems)
                    {
                        FindWindow(regionTarget, view)?.Activate();
                    }
                }
            };
            regionTarget.WindowClosing += OnWindowClosing;
            regionTarget.WindowClosed += OnWindowClosed;

            ApplicationCommands.CloseActiveDocument.RegisterCommand(
                new DelegateCommand(() => regionTarget.PrimaryDocument?.Close()));
            ApplicationCommands.CloseAllDocuments.RegisterCommand(new DelegateCommand(() =>
            {
                foreach (var window in regionTarget.DocumentWindows.ToList())
                {
                    window.Close();
                }
            }));
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }

        private static void OnViewsChanged(DockSite dockSite, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var view in e.NewItems)
                    {
                        if (view is DocumentItemViewModel)
                        {
                            var window = new DocumentWindow { Content = view, DataContext = view, IsOpen = true };
                            // Added before binding, so that an already active view activates its
                            // window on the site.
                            dockSite.DocumentWindows.Add(window);
                            BindWindow(window, view);
                        }
                        else if (view is ToolItemViewModel)
                        {
                            var window = new ToolWindow { Content = view, DataContext = view };
                            dockSite.ToolWindows.Add(window);
                            Bind(window, DockingWindow.IsOpenProperty, view, "IsOpen", BindingMode.TwoWay);
                            Bind(window, DockingWindow.StateProperty, view, "State", BindingMode.OneWay, new ToolItemStateConverter());
                            Bind(window, ToolWindow.DefaultDockSideProperty, view, "DefaultDockSide", BindingMode.OneWay, new ToolItemDockSideConverter());
                            BindWindow(window, view);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // A document closed on the site has left it already; one removed from the
                    // region alone leaves it here.
                    foreach (var view in e.OldItems)
                    {
                        var window = FindWindow(dockSite, view);
                        if (window is DocumentWindow document)
                        {
                            dockSite.DocumentWindows.Remove(document);
                        }
                        else if (window is ToolWindow tool)
                        {
                            dockSite.ToolWindows.Remove(tool);
                        }
                    }
                    break;
            }
        }

        private static void BindWindow(DockingWindow window, object view)
        {
            Bind(window, DockingWindow.TitleProperty, view, "Title", BindingMode.OneWay);
            Bind(window, DockingWindow.SerializationIdProperty, view, "SerializationId", BindingMode.OneWay);
            Bind(window, DockingWindow.IsActiveProperty, view, "IsActive", BindingMode.TwoWay);
        }

        private static void Bind(DockingWindow window, DependencyProperty property, object view, string path,
            BindingMode mode, IValueConverter converter = null)
        {
            window.SetBinding(property, new Binding(path) { Source = view, Mode = mode, Converter = converter });
        }

        private static DockingWindow FindWindow(DockSite dockSite, object view)
        {
            return dockSite.DocumentWindows.Cast<DockingWindow>().Concat(dockSite.ToolWindows)
                .FirstOrDefault(window => window.DataContext == view);
        }

        /// <summary>
        /// A dirty document asks whether to save it; Cancel keeps the window open.
        /// </summary>
        private void OnWindowClosing(object sender, DockingWindowClosingEventArgs e)
        {
            if (e.Window.DataContext is DocumentItemViewModel document && e.Window is DocumentWindow)
            {
                var cancel = new CancelEventArgs();
                DocumentManager.Value.DocumentsBeforeClose(new List<string> { document.SerializationId }, ref cancel);
                e.Cancel = cancel.Cancel;
            }
        }

        private void OnWindowClosed(object sender, DockingWindowEventArgs e)
        {
            if (e.Window.DataContext is DocumentItemViewModel document && e.Window is DocumentWindow)
            {
                DocumentManager.Value.DocumentsAfterClose(new List<string> { document.SerializationId });
            }
        }
    }
}
