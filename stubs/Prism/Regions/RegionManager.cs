// Stand-in for Prism 6 (Prism.Regions): written from this project's callers; does the real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Prism.Regions
{
    /// <summary>
    /// Holds the regions of the shell by name.
    /// </summary>
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    /// <summary>
    /// The regions of a region manager; it reports added regions.
    /// </summary>
    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        /// <summary>
        /// The region of that name; throws KeyNotFoundException when there is none.
        /// </summary>
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool ContainsRegionWithName(string regionName);
    }

    /// <summary>
    /// The application's region manager, shared through MEF. Its attached property RegionName
    /// turns a control into a region: the adapter mapped for the control's type creates the region
    /// once a region manager is found on the control or one of its ancestors (set with
    /// SetRegionManager), and the region is added to that manager.
    /// </summary>
    [Export(typeof(IRegionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

        /// <summary>
        /// Controls named as regions before a region manager could be found for them.
        /// </summary>
        private static readonly List<DependencyObject> PendingTargets = new List<DependencyObject>();

        private readonly RegionAdapterMappings _regionAdapterMappings;

        [ImportingConstructor]
        public RegionManager(RegionAdapterMappings regionAdapterMappings)
        {
            _regionAdapterMappings = regionAdapterMappings;
            Regions = new RegionCollection();
        }

        public IRegionCollection Regions { get; }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        /// <summary>
        /// Creates the regions still waiting for a region manager, for those that now find one.
        /// </summary>
        public static void UpdateRegions()
        {
            foreach (DependencyObject target in PendingTargets.ToList())
            {
                TryCreateRegion(target);
            }
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null || DesignerProperties.GetIsInDesignMode(target) || TryCreateRegion(target))
            {
                return;
            }
            // Set while the XAML is read, before the control is in a tree: retried by UpdateRegions
            // and when the control is loaded.
            PendingTargets.Add(target);
            if (target is FrameworkElement element)
            {
                element.Loaded += OnPendingTargetLoaded;
            }
        }

        private static void OnPendingTargetLoaded(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            element.Loaded -= OnPendingTargetLoaded;
            if (PendingTargets.Contains(element))
            {
                TryCreateRegion(element);
            }
        }

        private static bool TryCreateRegion(DependencyObject target)
        {
            if (!(FindRegionManager(target) is RegionManager manager))
            {
                return false;
            }
            PendingTargets.Remove(target);
            IRegionAdapter adapter = manager._regionAdapterMappings.GetMapping(target.GetType());
            manager.Regions.Add(adapter.Initialize(target, GetRegionName(target)));
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject target)
        {
            for (DependencyObject current = target; current != null; current = GetParent(current))
            {
                IRegionManager manager = GetRegionManager(current);
                if (manager != null)
                {
                    return manager;
                }
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(element);
            if (parent == null && (element is Visual || element is Visual3D))
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            return parent;
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly List<IRegion> _regions = new List<IRegion>();

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public IRegion this[string regionName]
            {
                get
                {
                    IRegion region = _regions.FirstOrDefault(r => r.Name == regionName);
                    if (region == null)
                    {
                        throw new KeyNotFoundException("There is no region named " + regionName + ".");
                    }
                    return region;
                }
            }

            public void Add(IRegion region)
            {
                if (region?.Name == null)
                {
                    throw new ArgumentException("A region needs a name to be added.", nameof(region));
                }
                if (ContainsRegionWithName(region.Name))
                {
                    throw new ArgumentException("A region named " + region.Name + " is already registered.", nameof(region));
                }
                _regions.Add(region);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region, _regions.Count - 1));
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return _regions.Any(r => r.Name == regionName);
            }

            public IEnumerator<IRegion> GetEnumerator() => _regions.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
