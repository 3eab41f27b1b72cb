/*
 * Holds one mapping tag for editing, which may be a plain tag, an array tag or one element of an
 * array. An array tag owns child TagViewModels in ArrayValues, named "Name [i]", placed at Offset
 * + i * DataType.SizeOf() and sharing the parent's data type and value source. Most property
 * setters call TagUpdated, which passes the change down to the children and then publishes a
 * TagEvent carrying MappingId and TagId. The _loading flag stops both steps while LoadFromModel
 * copies in a Tag. Initialize must supply the aggregator and services before any setter runs
 * outside loading, since TagUpdated publishes through that aggregator and renames go to the
 * document service. SaveToModel turns the values back into a Tag with invariant-culture strings.
 */
using ActiproSoftware.Windows.Extensions;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using BrivoVia.Editors.Infrastructure.IEC61499;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TagViewModel : BindableBase
    {
        #region Private Fields

        /// <summary>
        /// Holds the previous name so the setter can tell a real rename from the first assignment.
        /// </summary>
        string _oldName;
        private string _name;
        private string _comment;
        private int _offset;
        private int _bitOffset;
        private StandardDataTypes _dataType;
        private int _arraySize;
        Brush _color;
        private bool _selected;
        private bool _isExpanded;
        TagItemType _itemType;
        private bool _mappingError;
        private bool _isVisible;
        private TagValueSource _valueSource;
        private string _mappingValue;
        private object _providedValue;
        /// <summary>
        /// True only inside LoadFromModel; while set, TagUpdated neither propagates nor publishes.
        /// </summary>
        bool _loading;
        private IEventAggregator _eventAggregator;

        #endregion

        #region Public Properties

        public Guid MappingId { get; set; }
        public Guid TagId { get; private set; }

        [ReadOnly(false)]
        [Description("Name associated with this tag.")]
        [Category("Definition")]
        [DisplayName("Tag name")]
        public string Name
        {
            get => _name;
            set
            {
                // TagUpdated renames array elements before the old-name check below. Each element
                // is then renamed too, and an element whose old name differs reports its own
                // rename.
                _oldName = _name;
                SetProperty(ref _name, value);
                TagUpdated(TagEventType.TagRenamed);

                // The first assignment starts from a null name, so it is not reported as a rename
                // to the document service.
                if (_oldName != null && _oldName != _name)
                {
                    var info = new ApplicationElementInfo()
                    {
                        OldName = _oldName,
                        NewName = value,
                        parentElementName = ParentElement,
                        EditorType = RenameEditorType.Mapping
                    };
                    UpdateDoucment.AppBlockConnectorsUpdate(info);
                }
            }
        }

        [ReadOnly(false)]
        [Description("Tag description.")]
        [Category("Definition")]
        [DisplayName("Comment")]
        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                // Comment changes are reported as a TagRenamed event, which also renames array
                // elements to the same names.
                TagUpdated(TagEventType.TagRenamed);
            }
        }

        [ReadOnly(false)]
        [Description("Memory offset for this tag.")]
        [Category("Definition")]
        [DisplayName("Offset")]
        public int Offset
        {
            get => _offset;
            set
            {
                SetProperty(ref _offset, value);
                TagUpdated(TagEventType.TagOffsetChanged);
            }
        }

        /// <summary>
        /// Starts at 1 in the constructor, and LoadFromModel falls back to 1 when the stored text
        /// does not parse.
        /// </summary>
        public int BitOffset
        {
            get => _bitOffset;
            set
            {
                SetProperty(ref _bitOffset, value);
                TagUpdated(TagEventType.TagBitOffsetChanged);
            }
        }

        [ReadOnly(false)]
        [Description("Tag data type")]
        [Category("Definition")]
        [DisplayName("Type")]
        public StandardDataTypes DataType
        {
            get => _dataType;
            set
            {


                SetProperty(ref _dataType, value);
                TagUpdated(TagEventType.TagDataTypeChanged);
            }
        }

        [ReadOnly(false)]
        [Description("Number of elements in array")]
        [Category("Definition")]
        [DisplayName("Array size")]
        public int ArraySize
        {
            get => _arraySize;
            set
            {
                // TagUpdated resizes ArrayValues before ItemType changes. An element keeps its
                // type even when its own ArraySize is set to 0; any other tag becomes Tag at size
                // 0 and TagArray otherwise.
                SetProperty(ref _arraySize, value);
                TagUpdated(TagEventType.TagArraySizeChanged);
                if (ItemType != TagItemType.TagArrayElement)
                {
                    ItemType = ArraySize == 0 ? TagItemType.Tag : TagItemType.TagArray;
                }
            }
        }


        public Brush Color
        {
            get => _color;
            set
            {
                SetProperty(ref _color, value);
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                SetProperty(ref _selected, value);
                TagUpdated(TagEventType.TagSelected);
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                SetProperty(ref _isExpanded, value);
                // Showing or hiding an array's elements follows the parent's expanded state.
                foreach (var item in ArrayValues)
                {
                    item.IsVisible = IsExpanded;
                }
            }
        }

        public TagItemType ItemType
        {
            get => _itemType;
            set => SetProperty(ref _itemType, value);
        }

        public TagStatus Status { get; set; }

        public bool MappingError
        {
            get => _mappingError;
            set => SetProperty(ref _mappingError, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public TagValueSource ValueSource
        {
            get => _valueSource;
            set
            {
                SetProperty(ref _valueSource, value);
                TagUpdated(TagEventType.TagSourceChanged);
            }
        }

        public string MappingValue
        {
            get => _mappingValue;
            set => SetProperty(ref _mappingValue, value);
        }

        public object ProvidedValue
        {
            get => _providedValue;
            set
            {
                SetProperty(ref _providedValue, value);
                TagUpdated(TagEventType.TagValueProvided);
            }
        }

        #endregion

        /// <summary>
        /// Gets parent element ie MappingBase model name
        /// </summary>
        public string ParentElement
        {
            get
            {
                if (ModelProvider == null)
                    return "";
                // Returns an empty string when Initialize has not supplied a model provider.
                return ModelProvider.GetMappingModel(MappingId).Name;
            }

        }
        #region Dependency Injected Properties
        public ObservableCollection<TagViewModel> ArrayValues { get; }
        public ICommand ChangeTypeCommand { get; set; }
        public ICommand LostFocusCommand { get; set; }
        private IModelProvider ModelProvider { get; set; }
        private IUpdateDocumentService UpdateDoucment { get; set; }
        #endregion


        #region Constructor
        public TagViewModel()
        {
            _color = System.Windows.Media.Brushes.LightSkyBlue;
            _bitOffset = 1;
            IsVisible = true;
            ItemType = TagItemType.Tag;
            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
            ChangeTypeCommand = new DelegateCommand<TagValueSource?>(ChangeTypeCommandHandler);
            ArrayValues = new ObservableCollection<TagViewModel>();
        }

        private void OnLostFocusCommand(string obj)
        {

        }
        #endregion


        /// <summary>
        /// Dependency injection method
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="mappingId"></param>
        /// <param name="modelProvider"></param>
        public void Initialize(IEventAggregator eventAggregator, Guid mappingId, IModelProvider modelProvider, IUpdateDocumentService documentManager)
        {
            _eventAggregator = eventAggregator;
            MappingId = mappingId;
            ModelProvider = modelProvider;
            UpdateDoucment = documentManager;
        }

        private void ChangeTypeCommandHandler(TagValueSource? obj)
        {
            // A null command parameter selects the enum's default value.
            ValueSource = obj ?? default(TagValueSource);
        }

        private void TagUpdated(TagEventType tagEventType)
        {
            if (_loading)
                return;
            switch (tagEventType)
            {
                case TagEventType.TagRenamed:
                    if (_itemType == TagItemType.TagArray)
                    {
                        var index = 0;
                        foreach (var item in ArrayValues)
                        {
                            // Array element names follow the pattern "Name [index]". Renaming the
                            // parent "T" to "X" gives elements "X [0]", "X [1]" and so on.
                            item.Name = string.Format("{0} [{1}]", Name, index);
                            index++;
                        }
                    }

                    break;

                case TagEventType.TagOffsetChanged:
                case TagEventType.TagDataTypeChanged:
                    //update array elements if any
                    var offset = Offset;

                    // Offsets are laid out back to back. With Offset 100 and a data type whose
                    // SizeOf is 4, elements land at 100, 104, 108.
                    foreach (var item in ArrayValues)
                    {
                        // Setting an element's DataType runs its own TagUpdated, which publishes
                        // an event but has no children to change.
                        item.DataType = DataType;

                        item.Offset = offset;
                        offset += DataType.SizeOf();
                    }
                    break;

                case TagEventType.TagSourceChanged:
                    //update array elements if any
                    foreach (var item in ArrayValues)
                    {
                        item.ValueSource = ValueSource;
                    }
                    break;

                case TagEventType.TagArraySizeChanged:
                    // Growing appends elements from the current count up to ArraySize. Shrinking
                    // from 5 to 3 marks indices 3 and 4 ToRemove and then removes them.
                    if (ArrayValues.Count < ArraySize)
                    {
                        for (var index = ArrayValues.Count; index < ArraySize; index++)
                        {
                            // ItemType is set here before ArraySize = 0 below, so the ArraySize
                            // setter leaves the element as TagArrayElement instead of turning it
                            // into a plain Tag.
                            var newTt = new TagViewModel
                            {
                                ItemType = TagItemType.TagArrayElement,
                                IsVisible = IsExpanded,
                                Status = TagStatus.JustAdded
                            };
                            newTt.Initialize(_eventAggregator, MappingId, ModelProvider, UpdateDoucment);
                            newTt.TagId = Guid.NewGuid();
                            newTt.Name = string.Format("{0} [{1}]", Name, index);
                            newTt.ArraySize = 0;
                            newTt.ValueSource = ValueSource;
                            newTt.Offset = Offset + index * DataType.SizeOf();
                            newTt.DataType = DataType;
                            ArrayValues.Add(newTt);
                        }
                    }
                    else if (ArrayValues.Count > ArraySize)
                    {
                        for (var index = ArraySize; index < ArrayValues.Count; index++)
                        {
                            ArrayValues[index].Status = TagStatus.ToRemove;
                        }

                        //Remove all tags with ToRemove status from list
                        ArrayValues.RemoveAll(entry => entry.Status == TagStatus.ToRemove);
                    }
                    break;

                case TagEventType.TagSelected:
                case TagEventType.TagBitOffsetChanged:
                case TagEventType.TagValueProvided:
                    break;

                default:
                    // Any event type not listed above throws, so a new TagEventType must get a
                    // case here.
                    throw new ArgumentOutOfRangeException(nameof(tagEventType), tagEventType, null);
            }
            //signal editor that tag has been updated
            _eventAggregator.GetEvent<TagEvent>()?.Publish(new TagEventInfo()
            {
                MappingId = MappingId,
                TagId = TagId,
                Type = tagEventType
            });
        }

        /// <summary>
        /// Load data from underlying model.
        /// </summary>
        /// <param name="tag"></param>
        public void LoadFromModel(Tag tag)
        {
            // While loading, every setter below skips TagUpdated, so no TagEvents are published
            // and no children are created by the ArraySize setter. The loop further down builds
            // them instead.
            _loading = true;
            TagId = tag.ID;
            Name = tag.Name;
            Comment = tag.Comment;
            ValueSource = tag.ValueSource;
            MappingValue = string.Empty;
            ProvidedValue = tag.Value;
            // Offset, bit offset and array size are stored as text; text that does not parse falls
            // back to 0, 1 and 0.
            Offset = int.TryParse(tag.Offset, out var offset) ? offset : 0;
            BitOffset = int.TryParse(tag.BitOffset, out var bitOffset) ? bitOffset : 1;
            ArraySize = int.TryParse(tag.ArraySize, out var arraySize) ? arraySize : 0;
            // The data type name is matched case-insensitively, and an unknown name becomes
            // STRING.
            DataType = Enum.TryParse<StandardDataTypes>(tag.DataType, true, out var dType) ? dType : StandardDataTypes.STRING;
 


            if (ArraySize > 0)
            {
                ItemType = TagItemType.TagArray;

                for (var index = 0; index < arraySize; index++)
                {
                    // The elements are new view models whose own _loading is false, so each setter
                    // call here publishes a TagEvent even though the parent is loading.
                    var newTt = new TagViewModel();
                    newTt.Initialize(_eventAggregator, MappingId, ModelProvider, UpdateDoucment);
                    newTt.TagId = Guid.NewGuid();
                    newTt.ItemType = TagItemType.TagArrayElement;
                    newTt.IsVisible = false;
                    newTt.Name = string.Format("{0} [{1}]", Name, index);
                    newTt.ValueSource = ValueSource;
                    newTt.Offset = Offset + index * DataType.SizeOf();
                    newTt.DataType = DataType;
                    newTt.ArraySize = 0;
                    ArrayValues.Add(newTt);
                }

                //populate from saved values
                if (!string.IsNullOrEmpty(tag.Value))
                {
                    // Saved array values are one semicolon-separated string, one entry per element
                    // in order.
                    var items = tag.Value.Split(';');
                    var index = 0;
                    // TakeWhile reads index lazily and the loop body advances it, so at most
                    // ArrayValues.Count entries are used. For "1;2;3;4" with three elements, the 4
                    // is ignored; with fewer entries, the later elements keep no provided value.
                    var valueEntries = items.TakeWhile(_ => ArrayValues.Count > index);
                    foreach (var valueEntry in valueEntries)
                    {
                        ArrayValues[index].MappingValue = string.Empty;
                        ArrayValues[index].ProvidedValue = valueEntry;
                        index++;
                    }
                }

            }

            // Loading ends here; later property changes propagate and publish again.
            _loading = false;
        }

        /// <summary>
        /// Save View model data to underlying data model.
        /// </summary>
        /// <returns></returns>
        public Tag SaveToModel()
        {
            // Only the parent's own properties are written, and array elements are not saved one
            // by one.
            var tag = new Tag
            {
                Name = Name,
                Comment = Comment,
                Offset = Offset.ToString(CultureInfo.InvariantCulture),
                ArraySize = ArraySize.ToString(CultureInfo.InvariantCulture),
                DataType = DataType.ToString(),
                BitOffset = BitOffset.ToString(CultureInfo.InvariantCulture),
                ValueSource = ValueSource,
            };

            // A value is saved only for a Fixed source with a provided value; otherwise the Tag's
            // Value is not assigned here.
            if (ValueSource == TagValueSource.Fixed && ProvidedValue != null)
            {
                tag.Value = ProvidedValue.ToString();
            }

            return tag;
        }
    }
}
