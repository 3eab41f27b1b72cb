/*
 * Keeps a table of mapping records keyed by name and turns raw data and tag values reported for a
 * named mapping into MappingEvent and TagEvent publications that carry the mapping's id. A name
 * must be registered before DataReceived or TagUpdated is called for it, because both index the
 * table directly. The event aggregator and model provider are supplied through property imports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Cryptography;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Editors.Infrastructure.IEC61499;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Tag = BrivoVia.Editors.Infrastructure.MappingDefinition.Tag;

namespace BrivoVia.EditorsModule.Services
{
    [Export]
    public class MappingExecutorService
    {
        [Import] private IEventAggregator EventAggregator { get; set; }
        [Import] private IModelProvider ModelProvider { get; set; }

        /// <summary>
        /// Keyed by the caller-chosen mapping name; holds the id and runtime details given at
        /// registration.
        /// </summary>
        private readonly Dictionary<string,MappingRecord> _registeredMappings;
        private bool _initialized;

        public MappingExecutorService()
        {
            _registeredMappings = new Dictionary<string, MappingRecord>();
            // The flag is already true after construction, so registration works without a call to
            // Initialize.
            _initialized = true;
        }

        public void Initialize()
        {
            _initialized = true;
        }

        public bool RegisterMapping(string name, Guid mappingId, string runtimeIp,uint runtimePort, string processInterface)
        {
            if (!_initialized) return false;
            // A duplicate name reports success but keeps the first record; the new id and runtime
            // details are not stored.
            if (_registeredMappings.ContainsKey(name)) return true;
            _registeredMappings.Add(name,new MappingRecord{MappingId = mappingId, RuntimeIp = runtimeIp, RuntimePort = runtimePort, ProcessInterface = processInterface});
            return true;
        }

        public void UnRegisterMapping(string name)
        {
            if(!_registeredMappings.ContainsKey(name))return;
            _registeredMappings.Remove(name);
        }

        public bool UpdateMapping(string name,string newMapping)
        {
            if (!_initialized) return false;
            // Returns false for an unknown name; for a known name the stored record is left as it
            // was registered.
            if (!_registeredMappings.ContainsKey(name)) return false;
            return true;
        }

        public void DataReceived(string name, byte[] data)
        {
            // An unregistered name throws KeyNotFoundException here, and nothing is published.
            var record = _registeredMappings[name];
            // The byte payload is passed on unchanged; only the mapping id comes from the record.
            EventAggregator.GetEvent<MappingEvent>().Publish(new MappingEventInfo
                                                             {
                                                                 Type      = Infrastructure.Common.MappingEventType.DataUpdated,
                                                                 MappingId = record.MappingId,
                                                                 NewData   = data
                                                             });
        }

        public void TagUpdated(string mappingName,string tagName,string value)
        {
            var record = _registeredMappings[mappingName];
            // The mapping model is fetched on each call by the registered id, so tag lookups see
            // the current model.
            var mapping = ModelProvider.GetMappingModel(record.MappingId);
            var tag = mapping.Tags.Find(tag1 => tag1.Name == tagName);
            // An unknown tag name still publishes an update, with an empty tag id.
            var id = tag?.ID ?? Guid.Empty;
            EventAggregator.GetEvent<TagEvent>().Publish(new TagEventInfo
                                                         {
                                                             MappingId = record.MappingId,
                                                             TagId = id,
                                                             Type = Infrastructure.Common.TagEventType.TagValueUpdate,
                                                             NewValue = value
                                                         });
        }
    }

    /// <summary>
    /// Registration data for one mapping; within these services only MappingId is read back.
    /// </summary>
    public class MappingRecord
    {
        public Guid MappingId { get; set; }
        public string RuntimeIp { get; set; }
        public string ProcessInterface { get; set; }
        public uint RuntimePort { get; set; }
    }
}
