using System.Windows;

namespace JaldaVan
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        ///     Raises the <see cref="Application.Startup"/> event.
        /// </summary>
        /// <param name="e">
        ///     A <see cref="StartupEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call raises the Startup event before the bootstrapper runs, so Startup
            // handlers see no container, modules or shell yet.
            base.OnStartup(e);

            // The catalog scans ".", and logger.config and the Actipro language files are read
            // from there: the program's own folder.
            System.Environment.CurrentDirectory = System.AppContext.BaseDirectory;

#pragma warning disable CA2000 // Dispose objects before losing scope
            // The bootstrapper is kept by no field; Run builds the container, loads the modules
            // and shows the shell before returning.
            new Bootstrapper().Run();
#pragma warning restore CA2000 // Dispose objects before losing scope
        }
    }
}
