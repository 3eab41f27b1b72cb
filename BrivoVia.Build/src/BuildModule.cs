/*
 * Prism module that MEF loads as soon as it is available; it imports the app builder and app
 * cleaner services, so composing the module also composes them, and its Initialize does nothing.
 */
using Prism.Mef.Modularity;
using Prism.Modularity;
using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Interfaces.Build;

namespace BrivoVia.Build
{
    [ModuleExport(typeof(BuildModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class BuildModule : IModule
    {
        #region Properties

        [Import]
        private IAppBuilder AppBuilder { get; set; }

        [Import]
        private IAppCleaner AppCleaner { get; set; }


        #endregion

        #region Interface Implementations

        #region IModule
        public void Initialize()
        {
        }
        #endregion

        #endregion
    }
}
