/*
 * Edits a memory mapping document, which is a block of bytes of configurable size plus a list of
 * tags that each claim a typed region of it. On load, the mapping model is read from the model
 * provider into private fields; the byte buffer is then expanded into unit view models (one per
 * byte or per bit), and the units are grouped into rows. Tag changes arrive as aggregated events
 * and are used to revalidate bounds, recolor the selected tag's units and mark the document dirty.
 * Live memory snapshots arrive on the UI thread and refresh the unit values in place. Saving
 * writes the settings and the top-level tags back to the model and then to the file.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using BrivoVia.Editors.Infrastructure.IEC61499;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using NorvaRio.ViewModels;
using Prism.Commands;
using Prism.Events;
using System.Windows.Input;
using ActiproSoftware.Windows.Extensions;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Extensions;

namespace BrivoVia.EditorsModule.ViewModels
{
    /// <summary>
    /// A ViewModel class that exposes the API of the Editors View.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MappingEditorViewModel : ActiveDocumentViewModel
    {
        #region private members

        /// <summary>
        /// Identifies this editor's mapping; events and delete commands carrying another mapping id
        /// are ignored.
        /// </summary>
        private Guid _mappingId;
        private ulong _memorySize;
        private MappingMemoryViewType _viewType;
        private uint _columnCount;

        private string _runtimeIp;
        private uint _runtimePort;
        private string _processInterface;
        private bool _liveData;
        private bool _memoryFocus;

        /// <summary>
        /// Raw memory contents shown in the grid; its length tracks _memorySize, and missing or
        /// out-of-range bytes read as zero through GetByteAt.
        /// </summary>
        private byte[] _memorySpace;
        /// <summary>
        /// Set while LoadMapping runs so that ColumnCount's setter does not mark a freshly loaded
        /// document dirty.
        /// </summary>
        private bool _loading;

        #endregion

        #region properties

        public ulong MemorySize
        {
            get => _memorySize;
            set
            {
                // Resizing keeps the common prefix: growing from 16 to 32 copies 16 bytes and
                // leaves the rest zero, while shrinking from 32 to 8 keeps only the first 8.
                var memorySpace = new byte[value];
                Array.Copy(_memorySpace, memorySpace, (long)Math.Min(value, _memorySize));
                _memorySpace = memorySpace;

                // The size is stored before the units are rebuilt because ReCreateUnits and
                // CheckTagsMapping both read _memorySize.
                SetProperty(ref _memorySize, value);
                ReCreateUnits();
                ReCreateRows();

                CheckTagsMapping();
                IsDirty = true;
            }
        }

        public MappingMemoryViewType ViewType
        {
            get => _viewType;
            set
            {
                // Switching view type changes the unit count (eight per byte in bit view), so the
                // units, rows and tag coloring are all rebuilt.
                SetProperty(ref _viewType, value);
                ReCreateUnits();
                ReCreateRows();
                UpdateTagsLayout();
                IsDirty = true;
            }
        }

        public uint ColumnCount
        {
            get => _columnCount;
            set
            {
                // Zero is raised to 1 because ReCreateRows divides the unit index by the column
                // count.
                if (value == 0) value = 1;
                SetProperty(ref _columnCount, value);
                ReCreateRows();

                // LoadMapping assigns this property, so the loading flag keeps that assignment
                // from counting as an edit.
                if (!_loading) IsDirty = true;
            }
        }


        public string RuntimeIp
        {
            get => _runtimeIp;
            set => SetProperty(ref _runtimeIp, value);
        }

        public uint RuntimePort
        {
            get => _runtimePort;
            set => SetProperty(ref _runtimePort, value);
        }

        public string ProcessInterface
        {
            get => _processInterface;
            set => SetProperty(ref _processInterface, value);
        }

        public bool LiveData
        {
            get => _liveData;
            set
            {
                SetProperty(ref _liveData, value);
                // Toggling live data registers or unregisters the mapping with the executor, keyed
                // by the file name without its extension.
                LiveDataChanged();
            }
        }

        public bool MemoryFocus
        {
            get => _memoryFocus;
            set
            {
                _memoryFocus = value;

                // Only gaining focus switches the property grid to the memory settings; losing
                // focus leaves the grid as it is.
                if (_memoryFocus)
                {
                    ShowSelectionProperties(true);
                }
            }
        }

        /// <summary>
        /// Rows only group the same unit objects held in Units, so updating a unit's value is
        /// reflected in both.
        /// </summary>
        public ObservableCollection<MemoryRowVm> MemoryRows { get; }
        public ObservableCollection<MemoryUnitVm> Units { get; }

        public ObservableCollection<TagViewModel> Tags { get; }

        public ICommand DeleteTagCommand { get; set; }

        #endregion

        #region import services

        /// <summary>
        /// These imports are set by MEF after the constructor runs, so the constructor does not use
        /// them.
        /// </summary>
        [Import]
        private MappingExecutorService MappingExecutor { get; set; }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        [Import]
        private IUpdateDocumentService UpdateDoucment { get; set; }

        private IEventAggregator _eventAggregator { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// Constructor that is called on MEF's composition.
        /// </summary>
        [ImportingConstructor]
        public MappingEditorViewModel(MappingCommandsProxy mappingCommands, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            // Starts at 1 rather than 0 so that ReCreateRows never divides by zero before a
            // mapping is loaded.
            _columnCount = 1;
            _eventAggregator = eventAggregator;

            RuntimeIp = "127.0.0.1";
            RuntimePort = 61499;
            ProcessInterface = "mockRandom";
            MemoryRows = new ObservableCollection<MemoryRowVm>();
            Units = new ObservableCollection<MemoryUnitVm>();
            Tags = new ObservableCollection<TagViewModel>();
            Tags.CollectionChanged += Tags_CollectionChanged;

            eventAggregator.GetEvent<TagEvent>().Subscribe(TagEventHandler);
            // Memory snapshots are handled on the UI thread because the handler updates units
            // bound to the view.
            eventAggregator.GetEvent<MappingEvent>().Subscribe(MappingEventHandler, ThreadOption.UIThread);

            // The delete command proxy is shared, so every editor registers its own handler, and
            // DeleteTagHandler filters by mapping id.
            mappingCommands.DeleteTag.RegisterCommand(new DelegateCommand<object>(DeleteTagHandler));
        }

        #endregion

        #region baseClass overrides
        /// <summary>
        /// Load mapping
        /// </summary>
        /// <param name="documentPath"></param>
        public override void LoadFromFile(string documentPath)
        {
            Loading = true;
            base.LoadFromFile(documentPath);
            // An empty Guid means no mapping was loaded; in that case the editor keeps its default
            // empty state.
            var mappingId = ModelProvider.LoadMapping(documentPath);

            if (mappingId != Guid.Empty)
            {
                LoadMapping(mappingId);
            }
            Loading = false;
        }

        public override void OnActiveChanged()
        {
            if (IsActive)
            {
                // Restores whichever object the property grid showed before: the memory settings
                // if memory had focus, otherwise the selected tag.
                ShowSelectionProperties(_memoryFocus);
            }

            base.OnActiveChanged();
        }

        public override void OnSave()
        {
            var mapping = ModelProvider.GetMappingModel(_mappingId);

            mapping.Memory.Size = MemorySize.ToString(CultureInfo.InvariantCulture);
            mapping.Memory.ViewColums = ColumnCount.ToString(CultureInfo.InvariantCulture);
            // The view-model view type is converted back to the model enum; any unrecognized value
            // is saved as a byte view.
            mapping.Memory.ViewType = ToMemoryViewType(ViewType);
            
            mapping.Tags.Clear();

            // Array elements are left out because LoadMapping recreates them from each parent
            // tag's ArrayValues; saving them too would duplicate them.
            foreach (var tag in Tags.Where(tag => tag.ItemType != TagItemType.TagArrayElement))
            {
                mapping.Tags.Add(tag.SaveToModel());
            }

            // save to file
            if (!mapping.SaveToFile(FileName, out var error)) return;

            //publish saved event;
            base.OnSave();
        }

        public override bool CanDeleteSelection => Tags.FirstOrDefault(tag => tag.Selected) != null;

        public override void OnDeleteSelection()
        {
            base.OnDeleteSelection();

            // Removing tags raises CollectionChanged, where the delete notification is published
            // for each removed tag.
            Tags.RemoveAll(tag => tag.Selected);
            IsDirty = true;
        }

        #endregion

        #region private methods

        #region event handlers
        private void Tags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New tags are bound to this mapping and its services here; a tag with no name
                    // gets one that is unique among the current names, based on "value".
                    foreach (var tag in e.NewItems.OfType<TagViewModel>())
                    {
                        tag.Initialize(base.EventAggregator, _mappingId, ModelProvider, UpdateDoucment);

                        if(string.IsNullOrEmpty(tag.Name))
                            tag.Name = HelperTools.GenerateUniqueName(Tags.Select(entry => entry.Name).ToList(), "value");
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var tag in e.OldItems.OfType<TagViewModel>())
                    {
                        if (tag.ItemType == TagItemType.TagArrayElement)
                        {
                            Tags.Insert(e.OldStartingIndex, tag);
                        }

                        // Other editors and the document updater are told about the deleted tag by
                        // its name and parent element.
                        UpdateTagDeletedEvent(tag);
                        IsDirty = true;
                        break;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void DeleteTagHandler(object obj)
        {
            // Ignores anything that is not a tag, and tags that belong to other open mappings.
            if (!(obj is TagViewModel tag))
                return;

            if (tag.MappingId != _mappingId)
                return;

            Tags.Remove(tag);
        }

        private void LiveDataChanged()
        {
            if (_liveData)
            {
                // RuntimeIp, RuntimePort and ProcessInterface are read at registration time, so
                // changing them later does not affect an active registration.
                MappingExecutor.RegisterMapping(Path.GetFileNameWithoutExtension(FileName), _mappingId, RuntimeIp, RuntimePort, ProcessInterface);
            }
            else
            {
                MappingExecutor.UnRegisterMapping(Path.GetFileNameWithoutExtension(FileName));
            }
        }

        private void MappingEventHandler(MappingEventInfo obj)
        {
            if (_mappingId != obj.MappingId)
                return;

            // The buffer is cleared first so that bytes not covered by the snapshot show as zero:
            // with a 16-byte memory and 10 bytes of data, bytes 10 to 15 become 0.
            Array.Clear(_memorySpace, 0, (int)MemorySize);
            Array.Copy(obj.NewData, _memorySpace, Math.Min((int) MemorySize, obj.NewData.Length));
            // Values are written into the existing units rather than rebuilding them, which keeps
            // the rows and the tag coloring intact.
            UpdateUnits();
        }

        private void TagEventHandler(TagEventInfo tagEventInfo)
        {
            if (_mappingId != tagEventInfo.MappingId)
                return;

            // Events for tags that are not in this editor's list are dropped.
            var tag = Tags.FirstOrDefault(record => record.TagId == tagEventInfo.TagId);
            
            if (tag == null)
                return;

            switch (tagEventInfo.Type)
            {
                case TagEventType.TagRenamed:
                    IsDirty = true;
                    break;
                case TagEventType.TagSelected:
                    // Selecting a tag moves the property grid to that tag and highlights its
                    // memory region.
                    ShowSelectionProperties(false);
                    UpdateTagsLayout();
                    break;
                case TagEventType.TagBitOffsetChanged:
                case TagEventType.TagOffsetChanged:
                case TagEventType.TagDataTypeChanged:
                case TagEventType.TagArraySizeChanged:
                    // Only a change of array size alters the element rows; the other layout
                    // changes just need a bounds check and recoloring.
                    if (tagEventInfo.Type == TagEventType.TagArraySizeChanged)
                    {
                        UpdateTagChilds(tag);
                    }
                    CheckTagMapping(tag);
                    UpdateTagsLayout();
                    IsDirty = true;
                    break;
                case TagEventType.TagSourceChanged:
                    UpdateTagsLayout();
                    IsDirty = true;
                    break;
                case TagEventType.TagValueUpdate:
                    //update tag value
                    var tagToUpdate = Tags.FirstOrDefault(entry => entry.TagId == tagEventInfo.TagId);
                    if (tagToUpdate != null)
                    {
                        tagToUpdate.MappingValue = tagEventInfo.NewValue;
                    }
                    break;
                case TagEventType.TagValueProvided:
                    // When an element's provided value changes, the parent's value is rebuilt as
                    // all element values joined by semicolons; elements 1, null and 3 give "1;;3".
                    if (tag.ItemType == TagItemType.TagArrayElement)
                    {
                        var arrayToUpdate = Tags.FirstOrDefault(element => (element.ArrayValues.Contains(tag)));
                        if (arrayToUpdate != null)
                        {
                            var providedValues = string.Empty;

                            foreach (var arrayElement in arrayToUpdate.ArrayValues)
                            {
                                // A separator is written before every element except the first, so
                                // the string has one field per element.
                                if (arrayElement != arrayToUpdate.ArrayValues[0])
                                {
                                    providedValues += ";";
                                }

                                if (arrayElement.ProvidedValue != null)
                                {
                                    providedValues += arrayElement.ProvidedValue.ToString();
                                }
                            }

                            arrayToUpdate.ProvidedValue = providedValues;
                        }
                    }

                    // A provided value is saved with its tag, so the edit marks the mapping dirty.
                    IsDirty = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateTagDeletedEvent(TagViewModel tag)
        {
            var tagModifiedInfo = new ModifiedElementInfo();
            tagModifiedInfo.parentElementName = tag.ParentElement;
            tagModifiedInfo.OldName = tag.Name;
            tagModifiedInfo.EventType = ModifiedEventType.Delete;
            tagModifiedInfo.EditorType = ModifiedEditorType.Mapping;
            tagModifiedInfo.ElementType = ModifiedElementType.Tag;

            _eventAggregator.GetEvent<ElementModified>().Publish(tagModifiedInfo);
            UpdateDoucment.UpdateAfterDeleteEvent(tagModifiedInfo);
        }
        #endregion

        private void UpdateTagChilds(TagViewModel changedTag)
        {
            // Handles a tag that has already changed its ArrayValues: entries marked ToRemove
            // leave the list, and entries marked JustAdded are inserted after the parent's
            // existing InUse elements.
            if (changedTag == null)
                return;

            Tags.RemoveAll(entry => entry.Status == TagStatus.ToRemove);
            var removedAmount = changedTag.ArrayValues.Count(tag => tag.Status == TagStatus.InUse);
            // For a parent at index 4 that has 2 elements in use, insertion starts at index 7, and
            // each inserted element advances the index by one.
            var addIndex = Tags.IndexOf(changedTag) + removedAmount + 1;

            foreach (var childTag in changedTag.ArrayValues.Where(tag => tag.Status == TagStatus.JustAdded))
            {
                // Marking the element InUse means a later call counts it as existing instead of
                // inserting it again.
                childTag.Status = TagStatus.InUse;
                Tags.Insert(addIndex++, childTag);
            }
        }

        private void CheckTagsMapping()
        {
            foreach (var tag in Tags)
            {
                CheckTagMapping(tag);
            }
        }

        private void CheckTagMapping(TagViewModel tag)
        {
            //check mapping error
            // As in UpdateTagsLayout, an ArraySize of 0 or less counts as a single element.
            var length = (ulong)Math.Max(tag.ArraySize, 1) * (ulong)tag.DataType.SizeOf();
            // Flags a tag that runs past the end of memory: at offset 10, four-byte elements and
            // ArraySize 3 give 12 bytes ending at 22, which is an error for a 20-byte memory.
            tag.MappingError = ((UInt64)(tag.Offset + (long) length) > _memorySize);
        }

        private void ShowSelectionProperties(bool showMemoryProps)
        {
            if (showMemoryProps)
            {
                PropertyGrid.AttachToObject(this);
            }
            else
            {
                // With no tag selected, FirstOrDefault yields null and that is what gets attached
                // to the grid.
                PropertyGrid.AttachToObject(Tags.FirstOrDefault(tag => tag.Selected));
            }
        }

        private void ReCreateUnits()
        {
            // Units are recreated from _memorySpace, so the buffer must already hold its final
            // size and contents.
            Units.Clear();

            switch (ViewType)
            {
                case MappingMemoryViewType.BitView:
                    for (uint i = 0; i < _memorySize; i++)
                    {
                        var val = GetByteAt(i);
                        // Bits are emitted most significant first, so a byte of 0xA0 becomes units
                        // 1,0,1,0,0,0,0,0.
                        byte mask = 0x80;
                        for (var index = 0; index < 8; index++)
                        {
                            Units.Add(new MemoryUnitVm { ByteValue = ((val & mask) == mask) ? (byte)0x1 : (byte)0x0 });
                            mask >>= 1;
                        }
                    }
                    break;
                case MappingMemoryViewType.ByteView:
                    for (uint i = 0; i < _memorySize; i++)
                    {
                        Units.Add(new MemoryUnitVm { ByteValue = GetByteAt(i) });
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ReCreateRows()
        {
            MemoryRows.Clear();

            MemoryRowVm currentRow = null;
            uint count = 0;

            foreach (var unit in Units)
            {
                // A new row starts every _columnCount units; with 8 columns, units 0 to 7 go in
                // row one and units 8 to 15 in row two.
                if ((count % _columnCount) == 0)
                {
                    // The address label is the unit index, so in bit view it counts bits rather
                    // than bytes.
                    currentRow = new MemoryRowVm { Address = string.Format("0x{0:X8}", count) };
                    MemoryRows.Add(currentRow);
                }

                // currentRow is always set on the first unit because 0 modulo any column count is
                // 0.
                currentRow?.Units.Add(unit);
                count++;
            }
        }

        private void UpdateUnits()
        {
            switch (ViewType)
            {
                case MappingMemoryViewType.BitView:
                    // Relies on Units having the bit layout built by ReCreateUnits: the mask moves
                    // to the next byte after every eight units.
                    byte mask = 0x80;
                    uint index = 0;
                    var val = GetByteAt(index);
                    foreach (var unit in Units)
                    {
                        unit.ByteValue = ((val & mask) == mask) ? (byte)0x1 : (byte)0x0;
                        mask >>= 1;

                        if (mask == 0)
                        {
                            mask = 0x80;
                            index++;
                            val = GetByteAt(index);
                        }
                    }
                    break;
                case MappingMemoryViewType.ByteView:
                    {
                        uint byteIndex = 0;
                        foreach (var unit in Units)
                        {
                            // Units beyond the buffer's length read as zero through GetByteAt.
                            unit.ByteValue = GetByteAt(byteIndex);
                            byteIndex++;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private byte GetByteAt(uint position)
        {
            if (_memorySpace == null)
                return 0x0;

            // Out-of-range positions return zero, which lets the unit builders run even when the
            // buffer is shorter than the unit list.
            return position >= (uint)_memorySpace.Length
                ? (byte)0x0
                : _memorySpace[position];
        }

        private void UpdateTagsLayout()
        {
            foreach (var unit in Units)
            {
                // All highlighting is cleared first so that a previously selected tag does not
                // stay colored.
                unit.SlotColor = null;
                unit.PartialSelection = false;
            }


            // Only selected tags whose value comes from the mapper are painted onto memory.
            foreach (var tag in Tags.Where(tag => tag.Selected 
                                                  && tag.ValueSource == TagValueSource.Mapper))
            {
                var length = tag.DataType.SizeOf();

                // An ArraySize of 0 or less is treated as a single element.
                if (tag.ArraySize > 0)
                {
                    length *= tag.ArraySize;
                }

                var offset = tag.Offset;
                if (ViewType == MappingMemoryViewType.BitView)
                {
                    // In bit view each byte has eight units, so offset 2 with length 4 covers
                    // units 16 to 47.
                    length *= 8;
                    offset *= 8;
                }

                for (var index = 0; index < length; index++)
                {
                    // Units past the end of memory are skipped, so a tag that overruns memory is
                    // only partly colored.
                    if (Units.Count > offset + index)
                        Units[offset + index].SlotColor = tag.Color;
                }
            }
        }

        //from datasource
        public void LoadMapping(Guid mappingId)
        {
            // Fields are assigned directly instead of through the setters, so that loading does
            // not copy the old buffer or mark the document dirty.
            _mappingId = mappingId;

            _loading = true;

            var mapping = ModelProvider.GetMappingModel(mappingId);

            //update memory settings
            _memorySize = ulong.TryParse(mapping.Memory.Size, out var value) ? value : 0;
            _memorySpace = new byte[_memorySize];

            ColumnCount = uint.TryParse(mapping.Memory.ViewColums, out var column) ? column : 1;

            // The view type is set before the units are built because ReCreateUnits branches on
            // it.
            _viewType = FromMemoryViewType(mapping.Memory.ViewType);

            //create grid
            ReCreateUnits();
            ReCreateRows();

            Tags.Clear();
            //add tags
            foreach (var tagModel in mapping.Tags)
            {
                var tag = new TagViewModel();
                tag.Initialize(EventAggregator, mappingId, ModelProvider, UpdateDoucment);
                tag.LoadFromModel(tagModel);

                // Each parent tag is followed directly by its array elements, which is the
                // ordering UpdateTagChilds depends on when it inserts new elements.
                Tags.Add(tag);

                foreach (var arrayElement in tag.ArrayValues)
                {
                    Tags.Add(arrayElement);
                }
            }

            _loading = false;
        }

        #region convert type
        
        private static MappingMemoryViewType FromMemoryViewType(MemoryViewType viewType)
        {
            switch (viewType)
            {
                case MemoryViewType.Bit:
                    return MappingMemoryViewType.BitView;
                case MemoryViewType.Byte:
                    return MappingMemoryViewType.ByteView;
                default:
                    // Any unrecognized model value opens as a byte view.
                    return MappingMemoryViewType.ByteView;
            }
        }

        private static MemoryViewType ToMemoryViewType(MappingMemoryViewType viewType)
        {
            switch (viewType)
            {
                case MappingMemoryViewType.BitView:
                    return MemoryViewType.Bit;
                case MappingMemoryViewType.ByteView:
                    return MemoryViewType.Byte;
                default:
                    return MemoryViewType.Byte;
            }
        }
        #endregion
        #endregion
    }
}
