// Stand-in for Prism.Mef 6.3 (Prism.Mef): written from this project's callers; does the real work.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.IO;
using System.Linq;
using System.Windows;
using Prism.Events;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Mef
{
    /// <summary>
    /// Starts a Prism application on MEF: logger, module catalog, MEF catalogs and container,
    /// region adapters, shell, then the modules.
    /// </summary>
    public abstract class MefBootstrapper
    {
        protected ILoggerFacade Logger { get; set; }

        protected IModuleCatalog ModuleCatalog { get; set; }

        protected AggregateCatalog AggregateCatalog { get; set; }

        protected CompositionContainer Container { get; set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Logger = CreateLogger() ?? throw new InvalidOperationException("CreateLogger returned no logger.");
            ModuleCatalog = CreateModuleCatalog() ?? throw new InvalidOperationException("CreateModuleCatalog returned no catalog.");
            ModuleCatalog.Initialize();

            AggregateCatalog = new AggregateCatalog();
            ConfigureAggregateCatalog();
            // Assemblies that the module catalog names are composed like the others.
            foreach (ModuleInfo module in ModuleCatalog.Modules.Where(m => !string.IsNullOrEmpty(m.Ref)))
            {
                AggregateCatalog.Catalogs.Add(new AssemblyCatalog(Path.GetFullPath(module.Ref)));
            }

            Container = CreateContainer();
            ConfigureContainer();
            ConfigureRegionAdapterMappings();

            CreateAndShowShell();
            InitializeModules();
            Logger.Log("Bootstrapper sequence completed.", Category.Debug, Priority.Low);
        }

        protected abstract ILoggerFacade CreateLogger();

        protected abstract IModuleCatalog CreateModuleCatalog();

        /// <summary>
        /// Adds Prism's own parts: the event aggregator, region manager, region view registry,
        /// adapter mappings and region behaviour factory.
        /// </summary>
        protected virtual void ConfigureAggregateCatalog()
        {
            AggregateCatalog.Catalogs.Add(new TypeCatalog(typeof(EventAggregator), typeof(RegionManager),
                typeof(RegionViewRegistry), typeof(RegionAdapterMappings), typeof(RegionBehaviorFactory)));
        }

        /// <summary>
        /// A container over the aggregate catalog in which each part type counts once, although
        /// two catalogs may reach the same assembly (a directory scan also finds the exe's own
        /// assembly and this one). Thread-safe, as background tasks also resolve parts.
        /// </summary>
        protected virtual CompositionContainer CreateContainer()
        {
            return new CompositionContainer(new DistinctPartsCatalog(AggregateCatalog), true);
        }

        /// <summary>
        /// Exports the logger, the module catalog, the aggregate catalog and the container itself
        /// (as <see cref="ExportProvider"/>, which the region view registry creates views from).
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.ComposeExportedValue<ILoggerFacade>(Logger);
            Container.ComposeExportedValue<IModuleCatalog>(ModuleCatalog);
            Container.ComposeExportedValue<AggregateCatalog>(AggregateCatalog);
            Container.ComposeExportedValue<ExportProvider>(Container);
        }

        /// <summary>
        /// The shared adapter mappings, to which the application adds an adapter for each kind of
        /// control it names as a region.
        /// </summary>
        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            return Container.GetExportedValue<RegionAdapterMappings>();
        }

        /// <summary>
        /// The main window; when there is none, no shell step runs.
        /// </summary>
        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// Initialises, in catalog order, every exported module whose mode is WhenAvailable, unless
        /// the module catalog marks a module of that name OnDemand.
        /// </summary>
        protected virtual void InitializeModules()
        {
            var onDemand = new HashSet<string>(ModuleCatalog.Modules
                .Where(m => m.InitializationMode == InitializationMode.OnDemand)
                .Select(m => m.ModuleName));
            foreach (Lazy<IModule, IDictionary<string, object>> export in Container.GetExports<IModule, IDictionary<string, object>>())
            {
                export.Metadata.TryGetValue(nameof(InitializationMode), out object mode);
                export.Metadata.TryGetValue("ModuleName", out object name);
                if ((mode == null || (InitializationMode)mode == InitializationMode.WhenAvailable)
                    && !(name is string moduleName && onDemand.Contains(moduleName)))
                {
                    Logger.Log("Initializing module " + (name ?? export.Value.GetType().Name) + ".", Category.Debug, Priority.Low);
                    export.Value.Initialize();
                }
            }
        }

        // Kept apart from Run so that the steps before and after it name no WPF type.
        private void CreateAndShowShell()
        {
            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.GetExportedValue<IRegionManager>());
                RegionManager.UpdateRegions();
                InitializeShell();
            }
        }

        private sealed class DistinctPartsCatalog : ComposablePartCatalog
        {
            private readonly ComposablePartCatalog _inner;
            private List<ComposablePartDefinition> _parts;

            public DistinctPartsCatalog(ComposablePartCatalog inner)
            {
                _inner = inner;
            }

            public override IQueryable<ComposablePartDefinition> Parts
            {
                get
                {
                    if (_parts == null)
                    {
                        _parts = _inner.Parts
                            .GroupBy(part => ReflectionModelServices.GetPartType(part).Value.AssemblyQualifiedName)
                            .Select(group => group.First())
                            .ToList();
                    }
                    return _parts.AsQueryable();
                }
            }
        }
    }
}
