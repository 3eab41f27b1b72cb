/*
 * Resolves the on-disk paths of the project files an application needs: function block files, data
 * map files, application block files, Lua libraries and the local deployment folder. It matches
 * project file names (without extension) against names taken from the application and its block
 * models. Its three collaborators are resolved once in the constructor and reused by every call.
 * Results are plain lists, and a file can appear more than once when several blocks or events
 * match it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.IO;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Services
{
    [Export(typeof(IComponentPathProvider))]
    public class ComponentPathProvider : IComponentPathProvider
    {
        #region member variables
        private readonly IProjectManagerService _projectManagerService;
        private readonly IRuntimeModelProvider _runtimeModelProvider;
        private readonly IModelProvider _modelProvider;
        #endregion

        #region constructors
        [ImportingConstructor]
        public ComponentPathProvider(IDependency dependency)
        {
            // All three services are resolved at construction, so composition fails early if any
            // of them is not registered.
            _projectManagerService = dependency.Resolve<IProjectManagerService>();
            _runtimeModelProvider = dependency.Resolve<IRuntimeModelProvider>();
            _modelProvider = dependency.Resolve<IModelProvider>();
        }
        #endregion

        #region public methods
        public List<string> GetEnvFbPaths(App app)
        {
            var fbFilePaths = _projectManagerService.GetProjectFiles(ProjectElementType.FunctionBlock);

            var fbPaths = new List<string>();

            foreach (var block in app.Blocks)
            {
                // Pairs every function block of this block's model with every project function
                // block file, and keeps a file when its name without extension equals the block's
                // Path file name, compared case-sensitively. Two blocks of the same type add the
                // same files twice.
                var fbs = _runtimeModelProvider
                    .GetApplicationBlockModelFromApplicationBlockType(block.TypeName).FunctionBlocks
                    .SelectMany(appFb => fbFilePaths, (appFb, fbFilePath) => new { appFb, fbFilePath })
                    .Where(c => Path.GetFileNameWithoutExtension(c.fbFilePath) == Path.GetFileNameWithoutExtension(c.appFb.Path))
                    .Select(c => c.fbFilePath);
                fbPaths.AddRange(fbs);
            }
            return fbPaths;
        }

        public List<string> GetEnvDataMapPaths(App app)
        {
            var fbFilePaths = _projectManagerService.GetProjectFiles(ProjectElementType.FunctionBlock);
            // Lists only the top level of the maps directory, so map files in subfolders are never
            // matched.
            var dataMapFilePaths = Directory.GetFiles(_projectManagerService.GetMapsDirectory());

            var strClassPaths = new List<string>();

            //add app events map files
            foreach (var appEvent in app.Events)
            {
                //find project data map file corresponding to this app event
                var fbs = dataMapFilePaths.Where(dataMapFilePath => Path.GetFileNameWithoutExtension(dataMapFilePath).Equals(appEvent.MapType, StringComparison.CurrentCultureIgnoreCase));
                strClassPaths.AddRange(fbs);
            }

            //add io app block map files
            foreach (var block in app.Blocks)
            {
                // IO blocks are matched against map files with a case-sensitive comparison, unlike
                // the event match above, which ignores case. A block path "x/Door.lua" and a map
                // "Door.map" match, but "door.map" does not.
                var fbs = _runtimeModelProvider
                    .GetApplicationBlockModelFromApplicationBlockType(block.TypeName).IOBlocks
                    .SelectMany(appFb => dataMapFilePaths, (appFb, fbFilePath) => new { appFb, fbFilePath })
                    .Where(c => Path.GetFileNameWithoutExtension(c.fbFilePath) == Path.GetFileNameWithoutExtension(c.appFb.Path))
                    .Select(c => c.fbFilePath);
                strClassPaths.AddRange(fbs);
            }

            return strClassPaths;
        }

        public List<string> GetEnvAppBlockPaths(App app)
        {
            var appBlocksFilePaths = _projectManagerService.GetProjectFiles(ProjectElementType.ApplicationBlock);
            // Cross join of project application block files with the app's blocks. A file is
            // returned once for each block whose TypeName equals its base name exactly, so the
            // output follows project file order and repeats for duplicate block types.
            return appBlocksFilePaths
                .SelectMany(projectApplicationFilePath => app.Blocks, (projectApplicationFilePath, block) => new { projectApplicationFilePath, block })
                .Where(c => Path.GetFileNameWithoutExtension(c.projectApplicationFilePath) == c.block.TypeName)
                .Select(c => c.projectApplicationFilePath)
                .ToList();
        }

        public List<string> GetEnvLuaLibraries(App app)
        {
            // Returns the top-level files of the Lua libraries directory whatever the app
            // contains, because the app argument is not read.
            return Directory.GetFiles(_projectManagerService.GetLuaLibrariesDirectory()).ToList();
        }

        /// <summary>
        /// Same event-to-map matching as the first part of GetEnvDataMapPaths, without the IO block
        /// maps.
        /// </summary>
        public List<string> GetEnvDataMapsPaths(App app)
        {
            var dataMapFilePaths = Directory.GetFiles(_projectManagerService.GetMapsDirectory());

            var strClassPaths = new List<string>();

            //add app events map files
            foreach (var appEvent in app.Events)
            {
                //find project data map file corresponding to this app event
                var fbs = dataMapFilePaths.Where(dataMapFilePath => Path.GetFileNameWithoutExtension(dataMapFilePath).Equals(appEvent.MapType, StringComparison.CurrentCultureIgnoreCase));
                strClassPaths.AddRange(fbs);
            }
            return strClassPaths;
        }

        public string GetLocalAppDeploymentPath(BrivoViaDevice device, string appName)
        {
            // An unset deploy path means no local deployment, and callers get an empty string
            // instead of a path.
            if (string.IsNullOrEmpty(device.DeployPath))
            {
                return string.Empty;
            }
            var appPath = "";

            //Get the root directory for the local deployment:
            // A rooted deploy path is used as it is.
            // Otherwise, the local application data temp directory will be prepended.
            var localTempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
            if (Path.IsPathRooted(device.DeployPath))
            {
                // GetFullPath normalises a rooted path, for example resolving "..\" segments.
                appPath = Path.GetFullPath(Path.Combine(device.DeployPath));
            }
            else
            {
                appPath = Path.Combine(localTempPath, device.DeployPath);
            }
            // Example: relative DeployPath "Deploy", active environment "Test", device "Dev1" and
            // app "MyApp" give LocalAppData\Temp\Deploy\Test\Dev1\MyApp.
            return Path.Combine(appPath, _modelProvider.GetActiveRunEnvironment().Name, device.Name, appName);
        }
        #endregion
    }
}
