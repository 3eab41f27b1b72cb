/*
 * Simulates a runtime that feeds mappings with data. Registering a mapping deserializes its XML,
 * stores it, publishes a mapping request and starts a generator thread. Every two seconds, that
 * thread fills a random buffer for each stored mapping, sized by the mapping's memory size, and
 * hands it to MappingExecutorService.DataReceived. It then decodes each internal-memory tag from
 * that buffer into a string for TagUpdated. The same names must already be registered with
 * MappingExecutorService, since its lookups throw otherwise. The mapping table is shared with the
 * generator thread under a lock, and the running flag stops the loop once the last mapping is
 * unregistered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading;
using BrivoVia.Editors.Infrastructure.IEC61499;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.Infrastructure.Events.Mapping;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Tag = BrivoVia.Editors.Infrastructure.MappingDefinition.Tag;

namespace BrivoVia.EditorsModule.Services
{
    [Export]
    public class MockRuntimeMappingService
    {
        [Import] private IEventAggregator EventAggregator { get; set; }
        [Import] private MappingExecutorService Mex { get; set; }

        /// <summary>
        /// Shared between caller threads and the generator thread; every access here locks on the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<string, BrivoViaMapping> _mappings;

        /// <summary>
        /// Set by the generator thread when it starts and cleared by UnRegisterMapping; the loop
        /// checks it once per pass.
        /// </summary>
        private bool _serviceRunning = false;

        public MockRuntimeMappingService()
        {
            _mappings = new Dictionary<string, BrivoViaMapping>();
            _serviceRunning = false;
        }

        public void RegisterMapping(string name, string mapping)
        {
            var data = BrivoViaMapping.Deserialize(mapping);
            // XML that does not deserialize is ignored: nothing is stored, published or started.
            if(data == null)return;
            // Add throws if the name is already registered, and that happens before the request is
            // published. The generator thread copies the mappings under the same lock.
            lock (_mappings)
                _mappings.Add(name,data);
            // The request carries the original XML string unchanged.
            var message = new Infrastructure.Types.MapMonitorService.MappingRequest
            {
                MapRequestType = Infrastructure.Types.MapMonitorService.MapRequestType.UpdateTags,
                ProcessInterfaceName = "",
                RuntimeDetail = new Infrastructure.Types.Runtime.RuntimeDetail
                {
                    Ip = "localhost",
                    Port = 31499
                },
                XmlData = mapping
            };
            EventAggregator.GetEvent<MappingRequestGeneratedEvent>().Publish(message);
            StartDataGenerator();
        }

        private void StartDataGenerator()
        {
            // Does nothing while the flag is set, so later registrations reuse the running loop.
            if(_serviceRunning)return;
            // A default, non-background thread, so it keeps running until the flag is cleared.
            var thread = new Thread(GenerateData);
            thread.Start();
        }

        public void UpdatedMapping(string name, string mapping)
        {
            var data = BrivoViaMapping.Deserialize(mapping);
            if(data == null)return;
            lock (_mappings)
            {
                // Unknown names are ignored. Unlike RegisterMapping, no request is published, and
                // the replacement is picked up on the generator's next pass.
                if(!_mappings.ContainsKey(name))return;
                _mappings[name] = data;
            }
        }

        public void GenerateData()
        {
            _serviceRunning = true;
            // A fixed seed makes the generated values repeat in the same sequence on every run.
            var random = new Random(12345);
            while (_serviceRunning)
            {
                // _mappings is also changed from caller threads, so the loop runs over a copy taken
                // under the lock.
                List<KeyValuePair<string, BrivoViaMapping>> mappings;
                lock (_mappings)
                    mappings = _mappings.ToList();
                foreach (var keyValuePair in mappings)
                {
                    // Memory.Size must be an invariant unsigned integer or this throws on the
                    // generator thread; for example, "16" gives 16 random bytes per pass.
                    var byteData = new byte[uint.Parse(keyValuePair.Value.Memory.Size,NumberFormatInfo.InvariantInfo)];
                    random.NextBytes(byteData);
                    Mex.DataReceived(keyValuePair.Key, byteData);
                    // Only tags whose value comes from internal memory are decoded; other tags get
                    // no update.
                    foreach (var tag in keyValuePair.Value.Tags.Where(t => t.ValueSource == TagValueSource.InternalMemory))
                    {
                        var isValidOffset = int.TryParse(tag.Offset, out var intOffset);
                        // An unparsable offset falls back to 0, so the tag reads from the start of
                        // the buffer.
                        var offset = isValidOffset ? intOffset : 0;
                        var isValidType = Enum.TryParse<StandardDataTypes>(tag.DataType, true, out var typeValue);
                        // An unknown or unparsable type name is decoded as SINT, one signed byte.
                        var dataType = isValidType ? typeValue : StandardDataTypes.SINT;
                        // Each case reads its type's width at the offset, in machine byte order.
                        // For example, DINT at offset "4" reads bytes 4 to 7 of the buffer. An
                        // offset plus width beyond the buffer size throws.
                        switch (dataType)
                        {
                            // BOOL and the date and time types produce no tag update.
                            case StandardDataTypes.BOOL:break;
                            case StandardDataTypes.BYTE:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, ((sbyte) byteData[offset]).ToString());
                                break;
                            case StandardDataTypes.SINT:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, ((sbyte) byteData[offset]).ToString());
                                break;
                            case StandardDataTypes.INT:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToInt16(byteData, offset).ToString());
                                break;
                            case StandardDataTypes.DINT:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToInt32(byteData, offset).ToString());
                                break;
                            case StandardDataTypes.WORD:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToUInt16(byteData, offset).ToString());
                                break;
                            case StandardDataTypes.USINT:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, byteData[offset].ToString());
                                break;
                            case StandardDataTypes.UINT:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToUInt16(byteData, offset).ToString());
                                break;
                            case StandardDataTypes.UDINT:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToUInt32(byteData, offset).ToString());
                                break;
                            case StandardDataTypes.REAL:
                                // Floating values use the invariant culture, so the decimal
                                // separator is always '.'. Integer cases use the current culture's
                                // default formatting.
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToSingle(byteData, offset).ToString(CultureInfo.InvariantCulture));
                                break;
                            case StandardDataTypes.LREAL:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToDouble(byteData, offset).ToString(CultureInfo.InvariantCulture));
                                break;
                            case StandardDataTypes.DT:break;
                            case StandardDataTypes.DATE_AND_TIME:break;
                            case StandardDataTypes.TIME:break;
                            case StandardDataTypes.TOD:break;
                            case StandardDataTypes.CHAR:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, byteData[offset].ToString());
                                break;
                            case StandardDataTypes.WCHAR:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToUInt16(byteData, offset).ToString());
                                break;
                            case StandardDataTypes.DWORD:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToUInt32(byteData, offset).ToString());
                                break;
                            case StandardDataTypes.LWORD:
                                Mex.TagUpdated(keyValuePair.Key, tag.Name, BitConverter.ToUInt64(byteData, offset).ToString());
                                break;
                            default:
                                // Any StandardDataTypes member without a case throws here, on the
                                // generator thread.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                // The running flag is only rechecked after this pause, so a stop takes effect at
                // the end of the current pass.
                Thread.Sleep(2000);
            }
        }

        public void UnRegisterMapping(string name)
        {
            lock (_mappings)
                _mappings.Remove(name);
            // Clearing the flag ends the loop after its current pass; a later RegisterMapping
            // starts a new thread.
            if(_mappings.Count == 0)
                _serviceRunning = false;
        }
    }
}
