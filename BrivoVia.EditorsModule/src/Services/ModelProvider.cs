/*
 * Keeps one in-memory copy of each device, mapping, application block, run environment and service
 * contract file that has been loaded. Each kind has two dictionaries: one keyed by file path and
 * one keyed by the model's ID. Load* methods fill both and return the ID, and Get*Model methods
 * read the ID-keyed one. Event handlers subscribed in the constructor re-key or drop path entries
 * when project documents are renamed or removed. They also track the path of the active run
 * environment, which GetActiveRunEnvironment loads on demand.
 */
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Models.SC;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace BrivoVia.EditorsModule.Services
{
    /// <summary>
    /// Exported to MEF as IModelProvider; the importing constructor subscribes the document and
    /// configuration handlers, and Logger is filled in by property import after construction.
    /// </summary>
    [Export(typeof(IModelProvider))]
    public class ModelProvider : IModelProvider
    {
        #region Properties

        /// <summary>
        /// Used only inside the catch blocks of the loaders, so its import must be satisfied before
        /// any load fails.
        /// </summary>
        [Import]
        IBrivoViaLogger Logger { get; set; }

        #endregion Properties

        #region Private Members

        /// <summary>
        /// Each path map and its ID map hold the same model objects, so a rename that changes Name
        /// through one is seen through the other.
        /// </summary>
        private readonly Dictionary<string, BrivoViaDevice> _loadedDevices;
        private readonly Dictionary<Guid, BrivoViaDevice> _guidDevices;

        private readonly Dictionary<string, BrivoViaMapping> _loadedMappings;
        private readonly Dictionary<Guid, BrivoViaMapping> _guidMappings;

        private readonly Dictionary<string, BrivoViaServiceContract> _loadedContracts;
        private readonly Dictionary<Guid, BrivoViaServiceContract> _guidContracts;

        private readonly Dictionary<string, ApplicationBlock> _loadedApplications;
        private readonly Dictionary<Guid, ApplicationBlock> _guidApplications;

        private readonly Dictionary<string, RunEnvironment> _loadedEnvironments;
        private readonly Dictionary<Guid, RunEnvironment> _guidEnvironments;

        /// <summary>
        /// Path of the active run environment file; it follows renames and is replaced only by
        /// ActiveConfiguration events.
        /// </summary>
        private string _activeRunEnvironment;
        #endregion Private Members

        #region Peuplic Methods

        [ImportingConstructor]
        public ModelProvider(IEventAggregator eventAggregator)
        {
            // Empty rather than null, so GetActiveRunEnvironment passes its null check and
            // LoadEnvironment returns Guid.Empty until an ActiveConfiguration event arrives.
            _activeRunEnvironment = string.Empty;
             
            _loadedDevices = new Dictionary<string, BrivoViaDevice>();
            _guidDevices = new Dictionary<Guid, BrivoViaDevice>();

            _loadedMappings = new Dictionary<string, BrivoViaMapping>();
            _guidMappings = new Dictionary<Guid, BrivoViaMapping>();

            _loadedApplications = new Dictionary<string, ApplicationBlock>();
            _guidApplications = new Dictionary<Guid, ApplicationBlock>();

            _loadedEnvironments = new Dictionary<string, RunEnvironment>();
            _guidEnvironments = new Dictionary<Guid, RunEnvironment>();

            _loadedContracts = new Dictionary<string, BrivoViaServiceContract>();
            _guidContracts = new Dictionary<Guid, BrivoViaServiceContract>();

            //Attach to the existing project events
            eventAggregator.GetEvent<DocumentRenamed>().Subscribe(DocumentRenamedHandler);
            eventAggregator.GetEvent<DocumentRemoved>().Subscribe(DocumentRemovedHandler);
            eventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(ActiveConfigurationChanged);
        }

        /// <summary>
        /// Empties all ten caches so later loads read the files again; the active run environment
        /// path and the event subscriptions are left in place.
        /// </summary>
        public void DeInitialize()
        {
            _loadedDevices.Clear();
            _guidDevices.Clear();

            _loadedMappings.Clear();
            _guidMappings.Clear();

            _loadedApplications.Clear();
            _guidApplications.Clear();

            _loadedEnvironments.Clear();
            _guidEnvironments.Clear();   
            
            _loadedContracts.Clear();
            _guidContracts.Clear();
        }

        /// <summary>
        /// Only ActiveConfiguration events move the active path; other configuration events
        /// are ignored.
        /// </summary>
        private void ActiveConfigurationChanged(ConfigurationInfo data)
        {
            if (data.EventType == ConfigurationEventType.ActiveConfiguration)
                _activeRunEnvironment = data.Path;
        }

        public RunEnvironment GetActiveRunEnvironment()
        {
            // _activeRunEnvironment becomes null only if an ActiveConfiguration event carries a
            // null Path.
            if (_activeRunEnvironment == null) return null;

            // A cache hit returns the stored ID; otherwise the file is read, and an unreadable
            // file yields Guid.Empty, so this method returns null.
            Guid res = LoadEnvironment(_activeRunEnvironment);

            if (res != Guid.Empty)
                return GetEnvironmentModel(res);

            return null;
        }

        private void DocumentRemovedHandler(DocumentInfo obj)
        {
            // Only the path-keyed maps are touched, so the next Load* call for this path reads the
            // file again instead of using the cache.
            if (_loadedDevices.ContainsKey(obj.DocumentPath))
            {
                _loadedDevices.Remove(obj.DocumentPath);
            }

            if (_loadedMappings.ContainsKey(obj.DocumentPath))
            {
                _loadedMappings.Remove(obj.DocumentPath);
            }

            if (_loadedApplications.ContainsKey(obj.DocumentPath))
            {
                _loadedApplications.Remove(obj.DocumentPath);
            }

            if (_loadedEnvironments.ContainsKey(obj.DocumentPath))
            {
                _loadedEnvironments.Remove(obj.DocumentPath);
            }

            if (_loadedContracts.ContainsKey(obj.DocumentPath))
            {
                _loadedContracts.Remove(obj.DocumentPath);
            }
        }

        private void DocumentRenamedHandler(DocumentInfo obj)
        {
            // Each matching model keeps its object identity: its Name becomes the new file name
            // without extension and it is moved from the old path key to the new one.
            if (_loadedDevices.ContainsKey(obj.DocumentPath))
            {
                BrivoViaDevice val = _loadedDevices[obj.DocumentPath];
                val.Name = Path.GetFileNameWithoutExtension(obj.NewPath);
                _loadedDevices.Remove(obj.DocumentPath);
                _loadedDevices.Add(obj.NewPath, val);
            }

            if (_loadedMappings.ContainsKey(obj.DocumentPath))
            {
                BrivoViaMapping val = _loadedMappings[obj.DocumentPath];
                val.Name = Path.GetFileNameWithoutExtension(obj.NewPath);
                _loadedMappings.Remove(obj.DocumentPath);
                _loadedMappings.Add(obj.NewPath, val);
            }

            if (_loadedApplications.ContainsKey(obj.DocumentPath))
            {
                ApplicationBlock val = _loadedApplications[obj.DocumentPath];
                val.Name = Path.GetFileNameWithoutExtension(obj.NewPath);
                _loadedApplications.Remove(obj.DocumentPath);
                _loadedApplications.Add(obj.NewPath, val);
            }

            if (_loadedEnvironments.ContainsKey(obj.DocumentPath))
            {
                RunEnvironment val = _loadedEnvironments[obj.DocumentPath];
                val.Name = Path.GetFileNameWithoutExtension(obj.NewPath);
                _loadedEnvironments.Remove(obj.DocumentPath);
                _loadedEnvironments.Add(obj.NewPath, val);
            }

            if (_loadedContracts.ContainsKey(obj.DocumentPath))
            {
                BrivoViaServiceContract val = _loadedContracts[obj.DocumentPath];
                val.Name = Path.GetFileNameWithoutExtension(obj.NewPath);
                _loadedContracts.Remove(obj.DocumentPath);
                _loadedContracts.Add(obj.NewPath, val);
            }

            // Keeps the active run environment pointing at the same document after a rename;
            // without this, GetActiveRunEnvironment would try to load the old path.
            if (_activeRunEnvironment == obj.DocumentPath)
                _activeRunEnvironment = obj.NewPath;
        }


        public Guid LoadDevice(string deviceFile)
        {
            // The value is fetched again with TryGetValue after ContainsKey, and a null value maps
            // to Guid.Empty.
            if (_loadedDevices.ContainsKey(deviceFile))
            {
                BrivoViaDevice val;
                _loadedDevices.TryGetValue(deviceFile, out val);
                return val != null ? val.ID : Guid.Empty;
            }

            try
            {
                // Name is taken from the path rather than the file contents, for example
                // "C:\proj\Door.dev" gives "Door".
                var model = BrivoViaDevice.LoadFromFile(deviceFile);
                model.Name = Path.GetFileNameWithoutExtension(deviceFile);
                _loadedDevices.Add(deviceFile, model);
                _guidDevices.Add(model.ID, model);
                return model.ID;

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller gets Guid.Empty, which no
                // Get*Model lookup will match unless a model has that ID.
                Logger.LogError(ex.Message);
                return Guid.Empty;
            }
        }

        public BrivoViaDevice GetDeviceModel(Guid deviceId)
        {
            BrivoViaDevice returnValue;
            // Unknown IDs, including Guid.Empty from a failed load, give null.
            if (!_guidDevices.TryGetValue(deviceId, out returnValue)) return null;
            return returnValue;
        }

        public Guid LoadMapping(string mappingFile)
        {
            if (_loadedMappings.ContainsKey(mappingFile))
            {
                BrivoViaMapping val;
                _loadedMappings.TryGetValue(mappingFile, out val);
                return val != null ? val.ID : Guid.Empty;
            }

            try
            {
                var model = BrivoViaMapping.LoadFromFile(mappingFile);
                model.Name = Path.GetFileNameWithoutExtension(mappingFile);
                _loadedMappings.Add(mappingFile, model);
                _guidMappings.Add(model.ID, model);
                return model.ID;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
                return Guid.Empty;
            }
        }

        public BrivoViaMapping GetMappingModel(Guid mappingId)
        {
            BrivoViaMapping returnValue;
            if (!_guidMappings.TryGetValue(mappingId, out returnValue)) return null;
            return returnValue;
        }

        public Guid LoadApplicationBlock(string applicationFile)
        {
            if (_loadedApplications.ContainsKey(applicationFile))
            {
                ApplicationBlock val;
                _loadedApplications.TryGetValue(applicationFile, out val);
                return val != null ? val.ID : Guid.Empty;
            }

            try
            {
                var model = ApplicationBlock.LoadFromFile(applicationFile);
                model.Name = Path.GetFileNameWithoutExtension(applicationFile);
                _loadedApplications.Add(applicationFile, model);
                _guidApplications.Add(model.ID, model);
                return model.ID;

            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
                return Guid.Empty;
            }
        }

        public ApplicationBlock GetApplicationBlockModel(Guid applicationId)
        {
            ApplicationBlock returnValue;
            if (!_guidApplications.TryGetValue(applicationId, out returnValue)) return null;
            return returnValue;
        }

        /// <summary>
        /// Reads the file on every call and does not add the result to any cache.
        /// </summary>
        public bool GetApplicationBlockTarget(string applicationFile, ref ApplicationBlockTarget target)
        {
            try
            {
                var model = ApplicationBlock.LoadFromFile(applicationFile);
                if (model == null)
                    return false;

                // Parsing ignores case, so "Controller" and "controller" give the same value. If
                // the text does not parse, target is overwritten with the enum's default and false
                // is returned. A null model or an exception leaves target unchanged.
                return Enum.TryParse(model.Target, true, out target);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Reverse lookup: the ID gives the model, then the path map is scanned for that same
        /// object. An unknown ID gives string.Empty; a model whose path entry was removed gives the
        /// default key, null.
        /// </summary>
        public string GetApplicationBlockFile(Guid applicationId)
        {
            ApplicationBlock returnValue;
            if (!_guidApplications.TryGetValue(applicationId, out returnValue)) return string.Empty;
            return _loadedApplications.FirstOrDefault(item => item.Value == returnValue).Key;
        }

        public Guid LoadEnvironment(string environmentFile)
        {
            // The guard tests the active path, not environmentFile, so no environment file loads,
            // whatever path is passed, until an ActiveConfiguration event has set a non-empty
            // path.
            if (string.IsNullOrEmpty(_activeRunEnvironment))
                return Guid.Empty;

            if (_loadedEnvironments.ContainsKey(environmentFile))
            {
                RunEnvironment val;
                _loadedEnvironments.TryGetValue(environmentFile, out val);
                return val != null ? val.ID : Guid.Empty;
            }

            // Unlike the other loaders, a failure here returns Guid.Empty without logging.
            try
            {
                var model = RunEnvironment.LoadFromFile(environmentFile);
                model.Name = Path.GetFileNameWithoutExtension(environmentFile);
                _loadedEnvironments.Add(environmentFile, model);
                _guidEnvironments.Add(model.ID, model);
                return model.ID;
        
            }
            catch (Exception) { return Guid.Empty; }
        }

        public RunEnvironment GetEnvironmentModel(Guid environmentId)
        {
            RunEnvironment returnValue;
            if (!_guidEnvironments.TryGetValue(environmentId, out returnValue)) return null;
            return returnValue;
        }

        public Guid LoadServiceContract(string contractFile)
        {
            // Null or empty paths are rejected before any dictionary lookup, since a null key
            // would make ContainsKey throw.
            if (string.IsNullOrEmpty(contractFile))
                return Guid.Empty;

            if (_loadedContracts.ContainsKey(contractFile))
            {
                BrivoViaServiceContract val;
                _loadedContracts.TryGetValue(contractFile, out val);
                return val != null ? val.ID : Guid.Empty;
            }

            try
            {
                var model = BrivoViaServiceContract.LoadFromFile(contractFile);
                model.Name = Path.GetFileNameWithoutExtension(contractFile);
                _loadedContracts.Add(contractFile, model);
                _guidContracts.Add(model.ID, model);
                return model.ID;

            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
                return Guid.Empty;
            }
        }

        public BrivoViaServiceContract GetServiceContractModel(Guid deviceId)
        {
            BrivoViaServiceContract returnValue;
            if (!_guidContracts.TryGetValue(deviceId, out returnValue)) return null;
            return returnValue;
        }

        #endregion Peuplic Methods
    }
}
