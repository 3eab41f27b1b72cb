using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Xunit;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// The mapping editor loads and saves its .map through the model provider, and receives live
    /// memory and tag values from the mapping executor as events it handles by type.
    /// </summary>
    public class MappingEditorTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "edB-" + Guid.NewGuid() + ".map");
        private readonly EventAggregator _events = new EventAggregator();
        private readonly IModelProvider _models;
        private readonly MappingExecutorService _executor;
        private readonly MockRuntimeMappingService _generator;

        public MappingEditorTests()
        {
            File.WriteAllText(_path,
                "<BrivoViaMapping Name=\"m\"><Memory Size=\"8\" ViewColums=\"4\" ViewType=\"Byte\" />" +
                "<Tags><Tag Name=\"Speed\" DataType=\"INT\" Offset=\"2\" ValueSource=\"Mapper\" /></Tags></BrivoViaMapping>");
            var container = DeviceEditorTests.Compose(_events, typeof(ModelProvider), typeof(MappingExecutorService), typeof(MockRuntimeMappingService));
            _models = container.GetExportedValue<IModelProvider>();
            _executor = container.GetExportedValue<MappingExecutorService>();
            _generator = container.GetExportedValue<MockRuntimeMappingService>();
        }

        public void Dispose() => File.Delete(_path);

        /// <summary>
        /// Memory settings and tags edited in the model are written back to the same file.
        /// </summary>
        [Fact]
        public void MappingEditsReachTheMapFile()
        {
            var mapping = _models.GetMappingModel(_models.LoadMapping(_path));
            mapping.Memory.Size = "16";
            mapping.Memory.ViewType = MemoryViewType.Bit;
            mapping.Tags.Add(new Tag { Name = "Limit", DataType = "REAL", Offset = "4", ValueSource = TagValueSource.Fixed, Value = "2.5" });

            // The mapping editor's TagViewModel is made with a WPF Brush: its OnSave is followed here.
            Assert.True(mapping.SaveToFile(_path, out var error), error?.Message);

            var saved = BrivoViaMapping.LoadFromFile(_path);
            Assert.Equal(("16", MemoryViewType.Bit), (saved.Memory.Size, saved.Memory.ViewType));
            Assert.Equal(new[] { ("Speed", TagValueSource.Mapper, (string)null), ("Limit", TagValueSource.Fixed, "2.5") },
                saved.Tags.Select(t => (t.Name, t.ValueSource, t.Value)));
        }

        /// <summary>
        /// A registered mapping's memory frames arrive as DataUpdated and its tag values as
        /// TagValueUpdate for the tag's id, the types the mapping editor handles; a tag the map
        /// lacks comes with an empty id, and an unregistered mapping takes no data.
        /// </summary>
        [Fact]
        public void LiveValuesReachTheMappingEditorAsTheEventsItHandles()
        {
            var mappingId = _models.LoadMapping(_path);
            var speed = _models.GetMappingModel(mappingId).Tags.Single();
            var frames = new List<MappingEventInfo>();
            var values = new List<TagEventInfo>();
            _events.GetEvent<MappingEvent>().Subscribe(frames.Add, true);
            _events.GetEvent<TagEvent>().Subscribe(values.Add, true);

            Assert.True(_executor.RegisterMapping("m", mappingId, "127.0.0.1", 61501, "pi"));
            var data = new byte[] { 1, 2 };
            _executor.DataReceived("m", data);
            _executor.TagUpdated("m", "Speed", "42");
            _executor.TagUpdated("m", "Unknown", "1");

            var frame = Assert.Single(frames);
            Assert.Equal((MappingEventType.DataUpdated, mappingId, data), (frame.Type, frame.MappingId, frame.NewData));
            Assert.Equal(new[] { (TagEventType.TagValueUpdate, speed.ID, "42"), (TagEventType.TagValueUpdate, Guid.Empty, "1") },
                values.Select(v => (v.Type, v.TagId, v.NewValue)));

            _executor.UnRegisterMapping("m");
            Assert.Throws<KeyNotFoundException>(() => _executor.DataReceived("m", new byte[1]));
        }

        /// <summary>
        /// The editors' generator of runtime mapping data sends a memory frame, then each
        /// internal-memory tag's value read from the frame at its type's width, up to the
        /// memory's last byte.
        /// </summary>
        [Fact]
        public void GeneratedTagValuesAreReadAtTheWidthOfTheirType()
        {
            var xml = "<BrivoViaMapping Name=\"g\"><Memory Size=\"3\" /><Tags>" +
                "<Tag Name=\"Level\" DataType=\"INT\" Offset=\"0\" ValueSource=\"InternalMemory\" />" +
                "<Tag Name=\"Step\" DataType=\"SINT\" Offset=\"2\" ValueSource=\"InternalMemory\" /></Tags></BrivoViaMapping>";
            File.WriteAllText(_path, xml);
            var frames = new BlockingCollection<byte[]>();
            var values = new BlockingCollection<string>();
            _events.GetEvent<MappingEvent>().Subscribe(frame => frames.Add(frame.NewData), true);
            _events.GetEvent<TagEvent>().Subscribe(value => values.Add(value.NewValue), true);
            _executor.RegisterMapping("g", _models.LoadMapping(_path), "127.0.0.1", 61501, "pi");

            _generator.RegisterMapping("g", xml);
            try
            {
                Assert.True(frames.TryTake(out var data, 5000));
                Assert.True(values.TryTake(out var level, 5000));
                Assert.True(values.TryTake(out var step, 5000));
                Assert.Equal((BitConverter.ToInt16(data, 0).ToString(), ((sbyte)data[2]).ToString()), (level, step));
            }
            finally
            {
                _generator.UnRegisterMapping("g");
            }
        }
    }
}
