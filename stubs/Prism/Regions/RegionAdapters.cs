// Stand-in for Prism 6 (Prism.Regions): written from this project's callers; does the real work.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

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
        }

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
}
