/*
 * Adapts a Prism region onto a ToolBarTray: toolbars added to the region go into the tray, and
 * toolbars removed from the region leave it. Toolbars of type ActiveToolbarView start collapsed.
 * They are shown or hidden when an EDocumentActive event reports that a document of their
 * ActiveFor type became active or inactive. CreateRegion keeps the region it builds in a field so
 * the event handler can walk its views, so the handler needs CreateRegion to have run before any
 * event arrives.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using Prism.Regions;
using BrivoVia.Infrastructure.Events;
using NorvaRio.Views;
using System.ComponentModel.Composition;

namespace JaldaVan.Regions
{
    [Export]
    public class ToolBarTrayRegionAdapter : RegionAdapterBase<ToolBarTray>
    {
        /// <summary>
        /// Set by CreateRegion and read by OnDocumentActiveChanged; it is the only link between the
        /// event subscription and the region's views.
        /// </summary>
        private Region _toolbarRegion;

        [ImportingConstructor]
        public ToolBarTrayRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory,
                IEventAggregator eventAggregator) : base(regionBehaviorFactory)
        {
            eventAggregator.GetEvent<EDocumentActive>().Subscribe(OnDocumentActiveChanged);
        }

        private void OnDocumentActiveChanged(EDocumentActivePayload obj)
        {
            // Active true shows the matching toolbars and false collapses them; toolbars whose
            // ActiveFor differs from the payload's DocumentType are left as they are.
            var vis = obj.Active ? Visibility.Visible : Visibility.Collapsed;
            foreach (ActiveToolbarView toolarea in _toolbarRegion.Views.OfType<ActiveToolbarView>())
            {
                if (obj.DocumentType == toolarea.ActiveFor)
                {
                    toolarea.Visibility = vis;
                }
            }
        }

        protected override IRegion CreateRegion()
        {
            // AllActiveRegion keeps every added view active at once, so all toolbars stay in the
            // tray together and only their Visibility changes.
            _toolbarRegion = new AllActiveRegion();
            return _toolbarRegion;
        }

        protected override void Adapt(IRegion region, ToolBarTray regionTarget)
        {
            // The lambda captures the tray so the static handler knows which ToolBarTray to change
            // on each collection change.
            region.Views.CollectionChanged += (sender, e) => OnViewsCollectionChanged(regionTarget, e);
        }

        private static void OnViewsCollectionChanged(ToolBarTray regionTarget, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only ToolBar items reach the tray; other view types are skipped, and
                    // Replace, Move and Reset actions change nothing.
                    foreach (ToolBar tb in e.NewItems.OfType<ToolBar>().Where(i => i != null))
                    {
                        if (tb is ActiveToolbarView)
                        {
                            // Stays collapsed until an EDocumentActive event with a matching
                            // document type makes it visible.
                            tb.Visibility = Visibility.Collapsed;
                        }
                        regionTarget.ToolBars.Add(tb);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ToolBar tb in e.OldItems.OfType<ToolBar>().Where(i => i != null))
                        regionTarget.ToolBars.Remove(tb);
                    break;
            }
        }
    }
}
