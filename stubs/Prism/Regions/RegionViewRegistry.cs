// Stand-in for Prism 6 (Prism.Regions): written from this project's callers; does the real work.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace Prism.Regions
{
    /// <summary>
    /// Registers views for regions by name.
    /// </summary>
    public interface IRegionViewRegistry
    {
        /// <summary>
        /// A view of <paramref name="viewType"/>, taken from the MEF container, is added to the
        /// region named <paramref name="regionName"/> now if it exists, else when it appears.
        /// </summary>
        void RegisterViewWithRegion(string regionName, Type viewType);
    }

    [Export(typeof(IRegionViewRegistry))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegionViewRegistry : IRegionViewRegistry
    {
        private readonly List<KeyValuePair<string, Type>> _registrations = new List<KeyValuePair<string, Type>>();
        private readonly IRegionManager _regionManager;
        private readonly ExportProvider _exportProvider;

        /// <param name="exportProvider">The container; the bootstrapper exports it under this type.</param>
        [ImportingConstructor]
        public RegionViewRegistry(IRegionManager regionManager, ExportProvider exportProvider)
        {
            _regionManager = regionManager;
            _exportProvider = exportProvider;
            _regionManager.Regions.CollectionChanged += OnRegionsChanged;
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            _registrations.Add(new KeyValuePair<string, Type>(regionName, viewType));
            if (_regionManager.Regions.ContainsRegionWithName(regionName))
            {
                _regionManager.Regions[regionName].Add(CreateView(viewType));
            }
        }

        private void OnRegionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }
            foreach (IRegion region in e.NewItems)
            {
                foreach (var registration in _registrations.Where(r => r.Key == region.Name).ToList())
                {
                    region.Add(CreateView(registration.Value));
                }
            }
        }

        private object CreateView(Type viewType)
        {
            Lazy<object, object> export = _exportProvider.GetExports(viewType, null, null).FirstOrDefault();
            if (export == null)
            {
                throw new InvalidOperationException("The view " + viewType.FullName + " is not exported to the container.");
            }
            return export.Value;
        }
    }
}
