/*
 * Adapts a Prism region onto a MenuItem and fills its submenu from the region's views; the
 * region's name decides how. For "WindowMenuRegion", each added DocumentItemViewModel gets a
 * WindowMenuEntry whose DataContext is that document. Removing the document takes the entry out
 * again, found through that DataContext. For "ViewMenuRegion", added items go straight into the
 * menu and nothing here removes them. Regions of any other name leave the menu untouched.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorvaRio.ViewModels;
using JaldaVan.Views;
using Prism.Regions;

namespace JaldaVan.Regions
{
    [Export]
    public class WindowMenuAdapter : RegionAdapterBase<MenuItem>
    {
        [ImportingConstructor]
        public WindowMenuAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, MenuItem regionTarget)
        {
            // Both arguments are checked up front because the handler below captures them and runs
            // later, on every change to the views.
            if (region == null)
            {
                throw new ArgumentNullException("region");
            }

            if (regionTarget == null)
            {
                throw new ArgumentNullException("regionTarget");
            }

            region.Views.CollectionChanged += (sender, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (region.Name == "WindowMenuRegion")
                        {
                            foreach (var item in e.NewItems)
                            {
                                if (item is DocumentItemViewModel)
                                {
                                    var document = item as DocumentItemViewModel;
                                    // The entry's DataContext stays the document itself, which is
                                    // the key the Remove branch uses to find this entry again.
                                    regionTarget.Items.Add(new WindowMenuEntry { DataContext = document });
                                }
                            }
                        }
                        if (region.Name == "ViewMenuRegion")
                        {
                            foreach (var item in e.NewItems)
                            {
                                // Items are added as they are, with no wrapper and no type filter;
                                // the Remove branch has no case for this region.
                                regionTarget.Items.Add(item);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (region.Name == "WindowMenuRegion")
                        {
                            foreach (var item in e.OldItems)
                            {
                                if (item is DocumentItemViewModel)
                                {
                                    var document = item as DocumentItemViewModel;
                                    // Matched by reference on DataContext; if no entry matches,
                                    // for example because it was already removed, nothing happens.
                                    var win =
                                            regionTarget.Items.OfType<WindowMenuEntry>().FirstOrDefault(
                                                item2 => item2.DataContext == document);
                                    if (win != null)
                                        regionTarget.Items.Remove(win);
                                }
                            }
                        }
                        break;
                    // These actions leave the menu unchanged; only an action value outside the
                    // enum reaches the throw below.
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            // SingleActiveRegion allows one active view at a time; activating a view does not
            // change the menu items built above.
            return new SingleActiveRegion();
        }
    }
}
