// Stand-in for Prism 6 (Prism.Regions): written from this project's callers; does the real work.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;

namespace Prism.Regions
{
    /// <summary>
    /// Creates the region for a control and keeps the control in step with it.
    /// </summary>
    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    /// <summary>
    /// Handed to every region adapter. The regions here carry no extra behaviours, so it has no
    /// members of its own.
    /// </summary>
    public interface IRegionBehaviorFactory
    {
    }

    [Export(typeof(IRegionBehaviorFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
    }

    /// <summary>
    /// Base of the adapters for controls of type <typeparamref name="T"/>: creates the region,
    /// names it and lets the adapter tie it to the control.
    /// </summary>
    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
            RegionBehaviorFactory = regionBehaviorFactory;
        }

        public IRegionBehaviorFactory RegionBehaviorFactory { get; }

        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionTarget == null)
            {
                throw new ArgumentNullException(nameof(regionTarget));
            }
            IRegion region = CreateRegion();
            region.Name = regionName;
            Adapt(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName)
        {
            if (regionTarget != null && !(regionTarget is T))
            {
                throw new InvalidOperationException("The adapter for " + typeof(T).Name + " cannot adapt a " + regionTarget.GetType().Name + ".");
            }
            return Initialize((T)regionTarget, regionName);
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>
    /// Which adapter serves which control type. A control without a mapping of its own uses the
    /// mapping of its nearest base type.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (controlType == null)
            {
                throw new ArgumentNullException(nameof(controlType));
            }
            if (_mappings.ContainsKey(controlType))
            {
                throw new InvalidOperationException("An adapter is already registered for " + controlType.Name + ".");
            }
            _mappings.Add(controlType, adapter ?? throw new ArgumentNullException(nameof(adapter)));
        }

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type type = controlType; type != null; type = type.BaseType)
            {
                if (_mappings.TryGetValue(type, out IRegionAdapter adapter))
                {
                    return adapter;
                }
            }
            throw new KeyNotFoundException("No region adapter is registered for " + controlType.Name + ".");
        }
    }

    /// <summary>
    /// A ContentControl shows the one active view of its region; the first view added becomes
    /// active when none is.
    /// </summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            region.ActiveViews.CollectionChanged += (sender, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                {
                    region.Activate(e.NewItems[0]);
                }
            };
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }

    /// <summary>
    /// An ItemsControl lists every view of its region.
    /// </summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            regionTarget.ItemsSource = region.Views;
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}
