using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;

namespace JaldaVan.Regions
{
    /// <summary>
    /// Hosts a region's views as the children of a Grid: views added to the region are added to
    /// the grid, views removed from it are removed.
    /// </summary>
    [Export]
    public class StatusBarRegionAdapter : RegionAdapterBase<Grid>
    {
        [ImportingConstructor]
        public StatusBarRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, Grid regionTarget)
        {
            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (var view in e.NewItems.OfType<UIElement>())
                        regionTarget.Children.Add(view);
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    foreach (var view in e.OldItems.OfType<UIElement>())
                        regionTarget.Children.Remove(view);
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            // Every status-bar view is shown at once.
            return new AllActiveRegion();
        }
    }
}
