using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using BrivoVia.Infrastructure.Interfaces;
using JaldaVan.ViewModels;
using JaldaVan.Views;
using NorvaRio.Services;
using Prism.Logging;
using Prism.Mef;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using System.ComponentModel.Composition;

namespace JaldaVan
{
    /// <summary>
    /// Module for lifting the DLL's function for use by other modules.
    /// </summary>
    [ModuleExport( typeof( MainModule ), InitializationMode = InitializationMode.WhenAvailable )]
    public class MainModule : IModule
    {
        // IModule Property Importers
        [Import]
        private IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Each module exports its dictionaries under this contract name. They are merged into
        /// application resources in discovery order, so for a duplicate key the later dictionary
        /// wins.
        /// </summary>
        [ImportMany( "ModuleDictionary", AllowRecomposition = false )]
        private IEnumerable<ResourceDictionary> ModuleDefinedDictionaries { get; set; }

        /// <summary>
        /// Views registered here are created when a region of that name appears, whether or not the
        /// region exists yet.
        /// </summary>
        [Import]
        private IRegionViewRegistry RegionViewRegistry { get; set; }


        /// <summary>
        /// IModule Interface implementation.
        /// </summary>
        public void Initialize()
        {
            // Merge the ResourceDictionaries from the loaded modules.
            foreach ( ResourceDictionary Dictionary in ModuleDefinedDictionaries )
            {
                // Merged before the toolbar is registered, so the toolbar can find the module
                // resources.
                Application.Current.Resources.MergedDictionaries.Add( Dictionary );
            }

            // Determine which Views can be used for each registred Region.
            this.RegionViewRegistry.RegisterViewWithRegion( "ToolbarTrayRegion", typeof( ApplicationToolbar ) );
            this.RegionViewRegistry.RegisterViewWithRegion( "MainRegion", typeof( OutputViewModel ) );
            this.RegionViewRegistry.RegisterViewWithRegion( "StatusBarRegion", typeof( StatusBarView ) );
        }
    }

    /// <summary>
    /// Starting point 
    /// </summary>
    public class Bootstrapper : MefBootstrapper
    {
        /// <summary>
        /// Kept so InitializeShell can close the splash once the main window is showing.
        /// </summary>
        private readonly SplashBrivoVia _splashBrivoVia;

        public Bootstrapper()
        {
            _splashBrivoVia = new SplashBrivoVia();
            // Shown from the constructor so the splash is visible for the whole of Run, including
            // catalog scanning and module loading.
            _splashBrivoVia.Show();
            
         }

        /// <summary>
        /// Create the main application window (shell).
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            // Get the view and viewmodel from the MEF container.
            Shell View = base.Container.GetExportedValue<Shell>();
            // Both are taken from the container so their imports are satisfied. Shell is exported
            // as Window; the cast in InitializeShell depends on it.
            ShellViewModel ViewModel = base.Container.GetExportedValue<ShellViewModel>();


            // Initialized before it becomes the DataContext, so bindings first see a ready view
            // model.
            ViewModel.Initialize();

            // Assign the view model to the view as its data context.
            View.DataContext = ViewModel;

            // Return the view (shell window).
            return View;
        }

        /// <summary>
        /// Initialize the main window.
        /// </summary>
        protected override void InitializeShell()
        {
            // The base call runs before the window is shown, so the shell is set up before it
            // appears.
            base.InitializeShell();

            // The main window is set before the splash closes. WPF can shut the application down
            // when its last window closes, and this order avoids that.
            Application.Current.MainWindow = (Window)this.Shell;
            Application.Current.MainWindow.Show();
            // Closing the splash before the shell is shown could leave no open window.
            _splashBrivoVia.Close();
        }

        /// <summary>
        /// Configure the default region adapter mappings to use for the application.
        /// </summary>
        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            // Get our "registered" mappings.
            RegionAdapterMappings Mappings = base.ConfigureRegionAdapterMappings();

            // Register the custom region adapter for Actipro WPF docking panel regions.
            Mappings.RegisterMapping( typeof( DockSite ), base.Container.GetExportedValue<Regions.DockSiteRegionAdapter>() );


            // Register the custom region adapter for using MenuItems as a region host.
            Mappings.RegisterMapping( typeof( MenuItem ), base.Container.GetExportedValue<Regions.WindowMenuAdapter>() );


            // Register the custom region adapter for using ToolbarItemCollections as a region host.
            Mappings.RegisterMapping( typeof( ToolBarTray ), base.Container.GetExportedValue<Regions.ToolBarTrayRegionAdapter>() );


            // Register the custom region adapter for using a Panel as a region where things are added/removed
            Mappings.RegisterMapping( typeof( Grid ), base.Container.GetExportedValue<Regions.StatusBarRegionAdapter>() );


            // Return the new "complete" mappings.
            return Mappings;
        }

        /// <summary>
        /// Configure the MEF aggregate catalog.
        /// </summary>
        protected override void ConfigureAggregateCatalog()
        {
            // Allow base logic (configures MEF for Prism components).
            base.ConfigureAggregateCatalog();

            // Add the current assemble to the catalog so module classes are discovered.
            base.AggregateCatalog.Catalogs.Add( new AssemblyCatalog( typeof( MainModule ).Assembly ) );



            // Use DirectoryCatalog to discover modules (DLLs) in the same directory.
            base.AggregateCatalog.Catalogs.Add( new DirectoryCatalog( "." ) );
        }

        /// <summary>
        /// Create the module catalog (based on the application configuration).
        /// </summary>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Load the application configuration to find out what modules to load.
            return new ConfigurationModuleCatalog();
        }

        /// <summary>
        /// Configure the MEF container.
        /// </summary>
        protected override void ConfigureContainer()
        {
            // Allow base logic (configures MEF for Prism components).
            base.ConfigureContainer();

            // Export the MEF container for importing (when needed).
            AttributedModelServices.ComposeExportedValue( base.Container, base.Container );

            // The logger CreateLogger made is the one every part imports.
            AttributedModelServices.ComposeExportedValue( base.Container, (IBrivoViaLogger)base.Logger );
        }

        /// <summary>
        /// Prism calls this before the container exists, so the logger is built directly, not
        /// imported.
        /// </summary>
        protected override ILoggerFacade CreateLogger()
        {
            return new BrivoViaLogger();
        }


    }
}
