/*
 * Keeps application block files and run-environment files consistent after an element is renamed
 * or deleted in another editor. Each entry point asks the project manager for every file of one
 * kind, loads each file through the model provider, edits the in-memory model, and writes it back
 * to the same file. A file whose model fails to load is skipped and never saved. Renames rewrite
 * names and paths in place, while deletes remove connectors, blocks, bindings and events. Deleting
 * a data map from application blocks also calls the device-level cleanup, so that one call changes
 * both kinds of file. ProjectManager is a property import, so it must be composed before any
 * public method runs.
 */
namespace NorvaRio.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;

    using BrivoVia.Editors.Infrastructure.ABDefinition;
    using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
    using BrivoVia.Infrastructure.Common;
    using BrivoVia.Infrastructure.Events.Editors;
    using BrivoVia.Infrastructure.Events.ProjectExplorer;
    using BrivoVia.Infrastructure.Interfaces;
    using Setting = BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Setting;

    using Prism.Events;

    /// <summary>
    /// Update Document Service Class
    /// </summary>
    [Export(typeof(IUpdateDocumentService))]
    public class UpdateDocumentService : IUpdateDocumentService
    {
        /// <summary>
        /// Gets or sets Wixh Interface Dependency. A property import: the project manager imports
        /// the document manager, which imports this service, so MEF can't hand it to the
        /// constructor.
        /// </summary>
        [Import]
        IProjectManagerService ProjectManager { get;  set; }

        /// <summary>
        /// Gets or sets Providers
        /// </summary>
        IModelProvider ModelProvider { get;  set; }

        /// <summary>
        /// Gets or sets Interface Dependency
        /// </summary>

        IComponentResolver ComponentResolver { get; set; }
        /// <summary>
        ///  MEF constructor
        /// </summary>
        /// <param name="modelProvider">Model Provider Object</param>
        /// <param name="componentResolver">Component Resolver</param>
        [ImportingConstructor]
        public UpdateDocumentService(IModelProvider modelProvider, IComponentResolver componentResolver)
        {
            // Only the constructor imports are stored here; ProjectManager stays null until MEF
            // sets the property, so calling any public method on an instance built outside
            // composition fails at the first GetProjectFiles call.
            this.ModelProvider = modelProvider;
            this.ComponentResolver = componentResolver;
        }

        /// <summary>
        /// App Block Renaming Connectors Update
        /// </summary>
        /// <param name="aeInfo">Application Information</param>
        public void AppBlockConnectorsUpdate(ApplicationElementInfo aeInfo)
        {
           // Every application block in the project is visited, and each one that loads is saved
           // again even when none of its connectors matched.
           var files = this.ProjectManager.GetProjectFiles(ProjectElementType.ApplicationBlock);
            foreach (var file in files)
            {
                // The provider returns a document id, and the model is then fetched by that id; a
                // null model means the file is skipped without a save.
                var documentId = this.ModelProvider.LoadApplicationBlock(file);
                var applicationModel = this.ModelProvider.GetApplicationBlockModel(documentId);
                if (applicationModel != null)
                {
                    // The editor-type test sits inside the predicate, so the list is empty unless
                    // the rename came from the function block editor. For example, with
                    // parentElementName "Pid" a block whose Path is "Pid.x" matches, because only
                    // the file name without extension is compared.
                    var functionBlocks = applicationModel.FunctionBlocks.Where(x => Path.GetFileNameWithoutExtension(x.Path) == aeInfo.parentElementName && aeInfo.EditorType == RenameEditorType.FunctionBlock).ToList();
                    foreach(var fun in functionBlocks)
                    {
                       // A connector has two ends, Terminal and Terminal1, and each end is checked
                       // and renamed separately. With OldName "In1", NewName "Input", an end on
                       // block "Pid1" pointing at "In1" becomes "Input"; ends on other blocks keep
                       // "In1".
                       applicationModel.Connectors.Where(x => x.Terminal.InterfaceElement == aeInfo.OldName && x.Terminal.FunctionBlock == fun.Name).ToList().ForEach(x => { x.Terminal.InterfaceElement = aeInfo.NewName; });
                       applicationModel.Connectors.Where(x => x.Terminal1.InterfaceElement == aeInfo.OldName && x.Terminal1.FunctionBlock == fun.Name).ToList().ForEach(x => { x.Terminal1.InterfaceElement = aeInfo.NewName; });
                    }
                    // Same pattern for IO blocks, which only match when the rename came from the
                    // mapping editor; a single call can therefore touch function blocks or IO
                    // blocks, not both.
                    var ioBlocks = applicationModel.IOBlocks.Where(x => Path.GetFileNameWithoutExtension(x.Path) == aeInfo.parentElementName && aeInfo.EditorType == RenameEditorType.Mapping).ToList();
                    foreach (var ioBlock in ioBlocks)
                    {
                        applicationModel.Connectors.Where(x => x.Terminal.InterfaceElement == aeInfo.OldName && x.Terminal.FunctionBlock == ioBlock.Name).ToList().ForEach(x => { x.Terminal.InterfaceElement = aeInfo.NewName; });
                        applicationModel.Connectors.Where(x => x.Terminal1.InterfaceElement == aeInfo.OldName && x.Terminal1.FunctionBlock == ioBlock.Name).ToList().ForEach(x => { x.Terminal1.InterfaceElement = aeInfo.NewName; });

                    }
                    // The file is written after both loops, so all renamed ends in one application
                    // block are saved together.
                    applicationModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// Propagates a rename or delete of an application block element to every run environment.
        /// Blocks are found by TypeName equal to parentElementName as given, with no extension
        /// stripped, unlike the delete paths below.
        /// </summary>
        public void DeviceConnectorUpdate(ApplicationElementInfo obj, bool deleteConnections)
        {
            var files = this.ProjectManager.GetProjectFiles(ProjectElementType.RunEnvironment);
            foreach (var file in files)
            {
                var documentId = this.ModelProvider.LoadEnvironment(file);
                var deviceModel = this.ModelProvider.GetEnvironmentModel(documentId);
                if (deviceModel != null)
                {
                    foreach (var brivoViaDevice in deviceModel.BrivoViaDevice)
                    {
                        foreach (var app in brivoViaDevice.Apps)
                        {
                            // Only blocks whose type is the changed application block are
                            // affected; the list is built first so the block collection is not
                            // read while it is later changed.
                            var blocks = app.Blocks.Where(x => x.TypeName == obj.parentElementName).ToList();
                            foreach (var block in blocks)
                            {
                                if (!deleteConnections)
                                {
                                    // Bindings address an element as "Block.Element". For block
                                    // "B1", OldName "Temp" and NewName "Level", a binding
                                    // targeting "B1.Temp" is changed to "B1.Level".
                                    app.Bindings.Where(x => x.Target == string.Format("{0}.{1}", block.Name, obj.OldName)).ToList().ForEach(x => { x.Target = string.Format("{0}.{1}", block.Name, obj.NewName); });
                                    app.DeviceConnectors.Where(x => x.Terminal.AppBlock == block.Name && x.Terminal.Element == obj.OldName).ToList().ForEach(x => { x.Terminal.Element = obj.NewName; });
                                    app.DeviceConnectors.Where(x => x.Terminal1.AppBlock == block.Name && x.Terminal1.Element == obj.OldName).ToList().ForEach(x => { x.Terminal1.Element = obj.NewName; });
                                }
                                else
                                {
                                    // The delete branch removes only connectors; bindings that
                                    // name the element are left as they are.
                                    var connectorsToBeRemoved = app.DeviceConnectors.Where(x => x.Terminal.AppBlock == block.Name && x.Terminal.Element == obj.OldName).ToList();
                                    // A connector whose both ends match this block and element is
                                    // added to the list twice.
                                    connectorsToBeRemoved.AddRange(app.DeviceConnectors.Where(x => x.Terminal1.AppBlock == block.Name && x.Terminal1.Element == obj.OldName).ToList());
                                    // Removal runs over the separate list, so DeviceConnectors is
                                    // never changed while a query over it is still being
                                    // enumerated.
                                    foreach (var connectorObj in connectorsToBeRemoved)
                                    {
                                        app.DeviceConnectors.Remove(connectorObj);
                                    }
                                }
                            }
                        }
                    }

                    // Saved once per environment file, after every device and app in it has been
                    // handled.
                    deviceModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// Routes a delete event by editor and element type. Any combination not listed below, such
        /// as a project-item delete of another element type, does nothing.
        /// </summary>
        public void UpdateAfterDeleteEvent(ModifiedElementInfo meInfo)
        {
            switch (meInfo.EditorType)
            {
                // A project item is a whole file deleted from the project, so the element type
                // says which kind of file went away.
                case ModifiedEditorType.ProjectItems:
                    switch (meInfo.ElementType)
                    {
                        // A deleted application block file affects only run environments, which
                        // hold instances of it.
                        case ModifiedElementType.ApplicationBlock:
                            this.DeviceConnectorDelete(meInfo);
                            break;

                        // Data maps and function blocks are referenced from application blocks, so
                        // both take the application block path.
                        case ModifiedElementType.DataMap:
                        case ModifiedElementType.FunctionBlock:
                            this.AppBlockConnectorsDelete(meInfo);
                            break;
                    }

                    break;
                // An element deleted inside the application block editor is cleaned from device
                // connectors; DeviceConnectorDelete only acts when ElementType is ApplicationBlock
                // or DataMap.
                case ModifiedEditorType.ApplicationBlock:
                    this.DeviceConnectorDelete(meInfo);
                    break;
                // A tag deleted in a map or an internal variable deleted in a function block
                // removes only the connectors that used it.
                case ModifiedEditorType.Mapping:
                case ModifiedEditorType.InternalVariable:
                    this.DeleteApplicationBlockElements(meInfo);
                    break;
            }
        }

        /// <summary>
        /// When a map's tag is deleted, the IO blocks of that map are searched. When an internal
        /// variable is deleted, the function blocks are searched. Matching compares file names
        /// without their extension on both sides.
        /// </summary>
        private void DeleteApplicationBlockElements(ModifiedElementInfo meInfo)
        {
            // Each application block in the project is checked, and each one that loads is saved
            // again.
            var files = this.ProjectManager.GetProjectFiles(ProjectElementType.ApplicationBlock);
            foreach (var file in files)
            {
                var documentId = this.ModelProvider.LoadApplicationBlock(file);
                var applicationModel = this.ModelProvider.GetApplicationBlockModel(documentId);
                if (applicationModel != null)
                {
                    if (meInfo.EditorType == ModifiedEditorType.Mapping)
                    {
                        // The matching IO blocks stay in the model; only their connectors whose
                        // end names OldName are removed.
                        foreach (var functionBlockObj in applicationModel.IOBlocks.Where(x => Path.GetFileNameWithoutExtension(x.Path) == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList())
                        {
                            this.ApplicationBlockConnectorDelete(applicationModel, functionBlockObj.Name, meInfo.OldName);
                        }
                    }

                    if (meInfo.EditorType == ModifiedEditorType.InternalVariable)
                    {
                        foreach (var functionBlockObj in applicationModel.FunctionBlocks.Where(x => Path.GetFileNameWithoutExtension(x.Path) == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList())
                        {
                            this.ApplicationBlockConnectorDelete(applicationModel, functionBlockObj.Name, meInfo.OldName);
                        }
                    }

                    // Written even when no block matched.
                    applicationModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// Removes connectors of one function or IO block whose end uses a given interface element;
        /// ends are matched by block name and element name together.
        /// </summary>
        private void ApplicationBlockConnectorDelete(ApplicationBlock applicationmodel, string FunctionBlockName, string InterfaceName)
        {
            // Matches are collected from both ends before removal, so the connector list is not
            // changed during the queries.
            var connectionstoBeDeleted = applicationmodel.Connectors.Where(x => x.Terminal.FunctionBlock == FunctionBlockName && x.Terminal.InterfaceElement == InterfaceName).ToList();
            connectionstoBeDeleted.AddRange(applicationmodel.Connectors.Where(x => x.Terminal1.FunctionBlock == FunctionBlockName && x.Terminal1.InterfaceElement == InterfaceName).ToList());
            foreach (var connectorElement in connectionstoBeDeleted)
            {
                applicationmodel.Connectors.Remove(connectorElement);
            }
        }
        /// <summary>
        /// Removes every connector touching the named block on either end, whatever the element,
        /// and is used before the block itself is removed.
        /// </summary>
        private void ApplicationBlockConnectorDelete(ApplicationBlock applicationmodel, string FunctionBlockName)
        {
            var connectionstoBeDeleted = applicationmodel.Connectors.Where(x => x.Terminal.FunctionBlock == FunctionBlockName).ToList();
            connectionstoBeDeleted.AddRange(applicationmodel.Connectors.Where(x => x.Terminal1.FunctionBlock == FunctionBlockName).ToList());
            foreach (var connectorElement in connectionstoBeDeleted)
            {
                applicationmodel.Connectors.Remove(connectorElement);
            }
        }

        /// <summary>
        /// Device connector Delete
        /// </summary>
        /// <param name="meinfo">Model changed Event arguments</param>
        private void DeviceConnectorDelete(ModifiedElementInfo meinfo)
        {
            // Every run environment is checked; each one that loads is saved again.
            var files = this.ProjectManager.GetProjectFiles(ProjectElementType.RunEnvironment);
            foreach (var file in files)
            {
                var documentId = this.ModelProvider.LoadEnvironment(file);
                var deviceModel = this.ModelProvider.GetEnvironmentModel(documentId);
                if (deviceModel != null)
                {
                    foreach (var brivoViaDevice in deviceModel.BrivoViaDevice)
                    {
                        foreach (var app in brivoViaDevice.Apps)
                        {
                            // Device blocks refer to an application block by its file name without
                            // extension, so "Pump.x" as parentElementName matches blocks whose
                            // TypeName is "Pump".
                            var blocks = app.Blocks.Where(x => x.TypeName == Path.GetFileNameWithoutExtension(meinfo.parentElementName)).ToList();
                            if (meinfo.ElementType == ModifiedElementType.ApplicationBlock)
                            {
                                foreach (var block in blocks)
                                {
                                    // A deleted block file removes the whole block from the app,
                                    // together with all of its connectors and the bindings and
                                    // events for each of its IO maps.
                                    var connectorsToBeRemoved = app.DeviceConnectors.Where(x => x.Terminal.AppBlock == block.Name).ToList();
                                    connectorsToBeRemoved.AddRange(app.DeviceConnectors.Where(x => x.Terminal1.AppBlock == block.Name).ToList());
                                    // Bindings and events are removed per map of the deleted
                                    // block; this call is repeated for each matching block in the
                                    // same app, and calls after the first find nothing left to
                                    // remove.
                                    this.SelectBindings(meinfo, app);
                                    foreach (var connectorObj in connectorsToBeRemoved)
                                    {
                                        app.DeviceConnectors.Remove(connectorObj);
                                    }

                                    // The block is removed while looping over the separate blocks
                                    // list, so app.Blocks can be changed safely inside this loop.
                                    app.Blocks.Remove(block);
                                }
                            }

                            // Here OldName names the block element being deleted; when called from
                            // AppBlockConnectorsDelete, parentElementName holds the application
                            // block's Name and OldName holds the removed IO block's Name.
                            if (meinfo.ElementType == ModifiedElementType.DataMap)
                            {
                                foreach (var block in blocks)
                                {
                                    var connectorsToBeRemoved = app.DeviceConnectors.Where(x => x.Terminal.AppBlock == block.Name && x.Terminal.Element == meinfo.OldName).ToList();
                                    connectorsToBeRemoved.AddRange(app.DeviceConnectors.Where(x => x.Terminal1.AppBlock == block.Name && x.Terminal1.Element == meinfo.OldName).ToList());
                                    // Bindings and events are matched by map type equal to
                                    // OldName.
                                    this.DeleteBindings(app, meinfo.OldName);
                                    foreach (var connectorObj in connectorsToBeRemoved)
                                    {
                                        app.DeviceConnectors.Remove(connectorObj);
                                    }
                                }
                            }
                        }
                    }

                    // Written after all devices in the file are processed.
                    deviceModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// Reads the application block named by parentElementName directly, rather than going
        /// through the project file list, to find which maps it uses.
        /// </summary>
        private void SelectBindings(ModifiedElementInfo meinfo, App app)
        {
            var documentId = this.ModelProvider.LoadApplicationBlock(meinfo.parentElementName);
            var applicationBlockModel = this.ModelProvider.GetApplicationBlockModel(documentId);
            // If the block can't be loaded, no bindings or events are removed, but the caller
            // still removes the connectors and the block.
            if (applicationBlockModel == null)
            {
                return;
            }
            foreach (var ioBlock in applicationBlockModel.IOBlocks)
            {
                // Map types are compared by the IO block's file name without extension, so Path
                // "Tank.x" clears bindings and events with MapType "Tank".
                this.DeleteBindings(app, Path.GetFileNameWithoutExtension(ioBlock.Path));
            }
        }

        /// <summary>
        /// Removes every binding and every event of the app whose MapType equals mapName exactly.
        /// </summary>
        private void DeleteBindings(App app, string mapName)
        {
            // Both lists are built before any removal so neither collection changes while it is
            // queried.
            var bindings = app.Bindings.Where(x => x.MapType == mapName).ToList();
            var events = app.Events.Where(x => x.MapType == mapName).ToList();
            foreach (var bindingsObj in bindings)
            {
                app.Bindings.Remove(bindingsObj);
            }
            foreach (var eventsObj in events)
            {
                app.Events.Remove(eventsObj);
            }
        }
        /// <summary>
        /// Removes a deleted function block or data map from every application block that uses it,
        /// along with all of that block's connectors.
        /// </summary>
        private void AppBlockConnectorsDelete(ModifiedElementInfo meInfo)
        {
            var files = this.ProjectManager.GetProjectFiles(ProjectElementType.ApplicationBlock);
            foreach (var file in files)
            {
                var documentId = this.ModelProvider.LoadApplicationBlock(file);
                var applicationModel = this.ModelProvider.GetApplicationBlockModel(documentId);
                if (applicationModel != null)
                {
                    // The function block branch only removes connectors inside the application
                    // block. Device-level cleanup happens only in the DataMap branch.
                    if (meInfo.ElementType == ModifiedElementType.FunctionBlock)
                    {
                        foreach (var functionBlockObj in applicationModel.FunctionBlocks.Where(x => Path.GetFileNameWithoutExtension(x.Path) == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList())
                        {
                            // Connectors are removed before the block so that none is left
                            // pointing at a block that no longer exists.
                            this.ApplicationBlockConnectorDelete(applicationModel, functionBlockObj.Name);
                            applicationModel.FunctionBlocks.Remove(functionBlockObj);
                        }
                    }

                    if (meInfo.ElementType == ModifiedElementType.DataMap)
                    {
                        // A data map appears in an application block as an IO block whose Path
                        // names the map file.
                        foreach (var functionBlockObj in applicationModel.IOBlocks.Where(x => Path.GetFileNameWithoutExtension(x.Path) == Path.GetFileNameWithoutExtension(meInfo.parentElementName)).ToList())
                        {
                            this.ApplicationBlockConnectorDelete(applicationModel, functionBlockObj.Name);
                            applicationModel.IOBlocks.Remove(functionBlockObj);
                            // For each removed IO block, every run environment is loaded, cleaned
                            // and saved at once, before this application block file is saved
                            // below.
                            this.DeviceConnectorDelete(new ModifiedElementInfo { ElementType = ModifiedElementType.DataMap, parentElementName = applicationModel.Name, OldName = functionBlockObj.Name });
                        }
                    }
                    // Saved after both branches, whether or not anything matched.
                    applicationModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// App Block Renaming Resolve
        /// </summary>
        /// <param name="doc">Changed Application info</param>
        public void RenameProjectElementAutoUpdate(ProjectElementInfo doc)
        {
            // Routes a file rename. An application block rename updates run environments, function
            // block and data map renames update application blocks, and all other types do
            // nothing.
            switch (doc.DocumentType)
            {
                case ProjectElementType.ApplicationBlock:
                    this.RenameAutoUpdateRunEnvirmentDevices(doc);
                    break;
                case ProjectElementType.FunctionBlock:
                case ProjectElementType.DataMap:
                    this.RenameAutoUpdateApplicationBlock(doc);
                    break;
            }


        }

        /// <summary>
        /// Renaming Auto Update Application Block
        /// </summary>
        /// <param name="doc">Project Element Info</param>
        private void RenameAutoUpdateApplicationBlock(ProjectElementInfo doc)
        {
            var files = this.ProjectManager.GetProjectFiles(ProjectElementType.ApplicationBlock);
            foreach (var file in files)
            {
                var documentId = this.ModelProvider.LoadApplicationBlock(file);
                var applicationModel = this.ModelProvider.GetApplicationBlockModel(documentId);
                if (applicationModel != null)
                {
                    if (doc.DocumentType == ProjectElementType.FunctionBlock)
                    {
                        // Application blocks store function blocks by file name with extension, so
                        // "dir\Old.x" gives "Old.x" and only an exact match is rewritten.
                        var oldFuncitonBlockName = Path.GetFileName(doc.OldFilePath);
                        var newFunctionBlockName = Path.GetFileName(doc.NewFilePath);
                        foreach (var fabObj in applicationModel.FunctionBlocks.Where(fb => fb.Path == oldFuncitonBlockName).ToList())
                        {
                            fabObj.Path = newFunctionBlockName;
                        }

                        // The save sits inside each branch, so a file is written only for the two
                        // document types handled here.
                        applicationModel.SaveToFile(file);
                    }
                    else if (doc.DocumentType == ProjectElementType.DataMap)
                    {
                        var oldIOBlockName = Path.GetFileName(doc.OldFilePath);
                        var newIOBlockName = Path.GetFileName(doc.NewFilePath);
                        // Same rewrite for IO blocks referencing the renamed map file.
                        foreach (var iobObj in applicationModel.IOBlocks.Where(fb => fb.Path == oldIOBlockName).ToList())
                        {
                            iobObj.Path = newIOBlockName;
                        }

                        applicationModel.SaveToFile(file);
                    }
                }
            }
        }

        /// <summary>
        /// Renaming Auto Update Run Envirment Devices
        /// </summary>
        /// <param name="doc">Project Element Arguments</param>
        private void RenameAutoUpdateRunEnvirmentDevices(ProjectElementInfo doc)
        {
            // Every run environment that loads is saved, even when no block had the old type.
            var files = this.ProjectManager.GetProjectFiles(ProjectElementType.RunEnvironment);
            foreach (var file in files)
            {
                var documentId = this.ModelProvider.LoadEnvironment(file);
                var deviceModel = this.ModelProvider.GetEnvironmentModel(documentId);
                if (deviceModel != null)
                {
                    foreach (var brivoViaDevice in deviceModel.BrivoViaDevice)
                    {
                        foreach (var brivoViaApp in brivoViaDevice.Apps)
                        {
                            // Device blocks use the name without extension, so "dir\Pump.x"
                            // renamed to "dir\Tank.x" turns type "Pump" into "Tank".
                            var oldApplicationName = Path.GetFileNameWithoutExtension(doc.OldFilePath);
                            var newApplicationName = Path.GetFileNameWithoutExtension(doc.NewFilePath);
                            foreach (var block in brivoViaApp.Blocks.Where(block => block.TypeName == oldApplicationName).ToList())
                            {
                                block.TypeName = newApplicationName;
                            }
                        }
                    }

                    deviceModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// Renaming Auto Update Run Environment
        /// </summary>
        /// <param name="doc">Project Element Info</param>
        private void RenameAutoUpdateRunEnvironment(ProjectElementInfo doc)
        {
            // The device file is read at its new path, so the file must already be renamed on disk
            // when this runs.
            var deviceDocumentId = this.ModelProvider.LoadDevice(doc.NewFilePath);
            var deviceModel = this.ModelProvider.GetDeviceModel(deviceDocumentId);
            if (deviceModel != null)
            {
                // The device's own Type is set from its new file name, so "dir\Valve2.x" gives
                // "Valve2".
                deviceModel.Type = Path.GetFileNameWithoutExtension(doc.NewFilePath);
                deviceModel.SaveToFile(doc.NewFilePath);
            }

            var files = this.ProjectManager.GetProjectFiles(ProjectElementType.RunEnvironment);
            foreach (var file in files)
            {
                var documentId = this.ModelProvider.LoadEnvironment(file);
                var runenvModel = this.ModelProvider.GetEnvironmentModel(documentId);
                if (runenvModel != null)
                {
                    foreach (var brivoViaDevice in runenvModel.BrivoViaDevice)
                    {
                        // Each device in an environment whose Type equals the old name gets the
                        // new name; other devices are untouched.
                        var oldNamewoExt = Path.GetFileNameWithoutExtension(doc.OldFilePath);
                        var newNamewoExt = Path.GetFileNameWithoutExtension(doc.NewFilePath);
                        if (brivoViaDevice.Type == oldNamewoExt)
                        {
                            brivoViaDevice.Type = newNamewoExt;
                        }
                    }

                    // Saved whether or not any device matched.
                    runenvModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// Brings every device block's settings in line with its application block, for each run
        /// environment in the project.
        /// </summary>
        public void AllDocumentsUpdate()
        {
            var runEnvfiles = this.ProjectManager.GetProjectFiles(ProjectElementType.RunEnvironment);
            foreach (var file in runEnvfiles)
            {
                var documentId = this.ModelProvider.LoadEnvironment(file);
                var deviceModel = this.ModelProvider.GetEnvironmentModel(documentId);
                if (deviceModel != null)
                {
                    foreach (var brivoViaDevice in deviceModel.BrivoViaDevice)
                    {
                        // All devices in the file are refreshed in memory before the single save
                        // below.
                        this.AutoUpdateApplicationBlockToDevice(brivoViaDevice);
                    }

                    // Written after all devices in this environment are updated.
                    deviceModel.SaveToFile(file);
                }
            }
        }

        /// <summary>
        /// For each block in each app, finds the application block file by the block's type name
        /// and rebuilds the block's settings from it.
        /// </summary>
        private void AutoUpdateApplicationBlockToDevice(BrivoViaDevice deviceModel)
        {
            foreach (var brivoViaApp in deviceModel.Apps)
            {
                foreach (var block in brivoViaApp.Blocks)
                {
                    // The resolver maps the block's TypeName to its application block file.
                    var file = this.ComponentResolver.GetFileForType(block.TypeName, ProjectElementType.ApplicationBlock);
                    var documentId = this.ModelProvider.LoadApplicationBlock(file);
                    var applicationModel = this.ModelProvider.GetApplicationBlockModel(documentId);
                    if (applicationModel != null)
                    {
                        // Existing settings are cleared first, so values set on the device side
                        // are replaced by the application block's values; if the model fails to
                        // load, the block keeps its old settings.
                        block.Setting.Clear();
                        for(int counter = 0; counter < applicationModel.Settings.Count; counter++)
                        {
                            // Only Set settings (not sealed ones) are copied, named
                            // "FB.Element". For example, function block "Pid" with element "Kp"
                            // gives "Pid.Kp".
                            if (applicationModel.Settings[counter].Type ==BrivoVia.Editors.Infrastructure.ABDefinition.SettingType.Set)
                            {
                                // The value is taken from the application block setting as it is.
                                block.Setting.Add(new Setting() { Name = string.Format("{0}.{1}", applicationModel.Settings[counter].FunctionBlock, applicationModel.Settings[counter].InterfaceElement), Value = applicationModel.Settings[counter].Value });
                            }
                        }
                    }
                }
            }
        }
    }
}
