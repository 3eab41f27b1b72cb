/*
 * View model for one interface data entry of a function block. It is edited in the interface and
 * application editors and watched or forced in the application monitor. Definition setters publish
 * element updates through the base class, while LoadData and LoadFromTag fill the entry from a
 * variable declaration or a tag under the Loading flag. A rename is detected by remembering the
 * name when the entry is selected and comparing it on focus loss, after any invalid name has been
 * replaced with a generated one. Monitoring runs as request and response pairs over Prism events;
 * responses drive WatchSet, the shown value and its source type, and the source type sets the
 * colour.
 */
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using PMModels = BrivoVia.Editors.Infrastructure.MappingDefinition;
using FBModels = BrivoVia.Editors.Infrastructure.FBDefinition;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using Prism.Commands;
using System.Windows.Input;
using System.Windows;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Editors.Infrastructure.FBDefinition;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InterfaceVariableModel : InterfaceElementVm, IDataErrorInfo
    {
        #region Imports
        /// <summary>
        /// Imported separately from the base class's FunctionBlockService; name validation and the
        /// parent name lookup use this one.
        /// </summary>
        [Import]
        IFunctionBlockService _functionBlockService;
        #endregion

        #region Data
        private string _oldName;
        private string _dataName;
        private FBModels.AllDataTypes _dataType;
        private string _comment;
        private string _arraySize;
        private string _initialValue;
        private string _dataValue;
        private string _forcedValue;
        private bool _sealed;
        private bool _fromConfiguration;
        #endregion

        #region Commands
        public DelegateCommand<object> SealCommand { get; set; }
        public ICommand LostFocusCommand { get; set; }
        #endregion

        #region Properties
        [DisplayName("Name")]
        [Description("Interface data name")]
        [Category("Definition")]
        [ReadOnly(false)]
        public string DataName
        {
            get
            {
                return _dataName; 
            }
            set
            {
                // Each accepted assignment publishes a name update at once, including the
                // generated names tried while an invalid name is being replaced on focus loss.
                if(_dataName == value)
                    return;
                SetProperty(ref _dataName, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Name, value);
            }
        }

        /// <summary>
        /// True when the service rejects the name for this entry within its block, or when the name
        /// is null or empty. The same rule backs the DataName validation message.
        /// </summary>
        private bool IsError => !_functionBlockService.IsNameValid(FunctionBlockId, Id, DataName) || string.IsNullOrEmpty(DataName);

        [DisplayName("Type")]
        [Description("Interface data type")]
        [Category("Definition")]
        [ReadOnly(false)]
        public FBModels.AllDataTypes DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                if (_dataType == value)
                    return;
                SetProperty(ref _dataType, value);

                // The enum is published by its ToString name.
                UpdateInterfaceElement(InterfaceEntryFieldType.Type, value.ToString());
            }
        }

        [DisplayName("Comment")]
        [Description("Data comment")]
        [Category("Definition")]
        [ReadOnly(false)]
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                if (_comment == value)
                    return;
                SetProperty(ref _comment, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Comment, value);
            }
        }

        [DisplayName("Array Size")]
        [Description("Array size")]
        [Category("Definition")]
        [ReadOnly(false)]
        public string ArraySize
        {
            get
            {
                return _arraySize;
            }
            set
            {
                if (_arraySize == value)
                    return;
                SetProperty(ref _arraySize, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.ArraySize, value);
            }
        }

        [DisplayName("Initial value")]
        [Description("Initial value")]
        [Category("Definition")]
        [ReadOnly(false)]
        public string InitialValue
        {
            get
            {
                return _initialValue;
            }
            set
            {
                if (_initialValue == value)
                    return;
                SetProperty(ref _initialValue, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.InitialValue, value);
            }
        }

        public string DataValue
        {
            get
            {
                return _dataValue;
            }
            set
            {
                if (_dataValue == value)
                    return;
                SetProperty(ref _dataValue, value);
                // The value is pushed as an element update only in the application editor, which
                // stores it as the input's setting; other editors keep it local.
                if (EditorType == EditorType.ApplicationEditor)
                    UpdateInterfaceElement(InterfaceEntryFieldType.DataValue, value);
            }
        }

        public string ForceValue
        {
            get
            {
                return _forcedValue;
            }
            set
            {
                if (_forcedValue == value)
                    return;
                SetProperty(ref _forcedValue, value);

                // In the application monitor, changing the forced value sends a force request
                // straight away.
                if (EditorType == EditorType.ApplicationMonitor)
                    MonitorRequestHandler(MonitorRequestType.ForceValue);
            }
        }

        public bool Sealed
        {
            get
            {
                return _sealed;
            }
            set
            {
                SetProperty(ref _sealed, value);
            }
        }

        /// <summary>
        /// Looked up from the function block service on every read; an unknown block yields an
        /// empty string.
        /// </summary>
        public string ParentElement
        {
            get
            {
                #region Preconditions
                if(_functionBlockService.GetFunctionBlock(FunctionBlockId) == null)
                {
                    return "";
                }
                #endregion

                return _functionBlockService.GetFunctionBlock(FunctionBlockId).Name;
            }
        }

        [Import]
        private IModelProvider ModelProvider { get; set; }

        [Import]
        private IUpdateDocumentService UpdateDoucment { get; set; }

        /// <summary>
        /// Set from the constructor argument, so unlike the imported base EventAggregator it is
        /// available during construction and in DeInitialize.
        /// </summary>
        private IEventAggregator _eventAggregator { get; set; }
        #endregion

        #region Constructors
        [ImportingConstructor]
        public InterfaceVariableModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            _eventAggregator = eventAggregator;
            SealCommand = new DelegateCommand<object>(SealCommandHandler);
            // LostFocusCommand is typed on string; its parameter is used as the prefix for
            // generated names.
            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
            // Subscribe to events
            eventAggregator.GetEvent<InterfaceSelectionChanged>().Subscribe(OnSelectionChanged);
        }

        /// <summary>
        /// Undoes the constructor's subscription; afterwards, selection changes no longer refresh
        /// the rename baseline.
        /// </summary>
        public void DeInitialize()
        {
            _eventAggregator.GetEvent<InterfaceSelectionChanged>().Unsubscribe(OnSelectionChanged);
        }

        /// <summary>
        /// Selecting this entry records its current name as the baseline that OnLostFocusCommand
        /// compares against to detect a rename.
        /// </summary>
        private void OnSelectionChanged(BrivoVia.EditorsModule.Events.SelectionInfo obj)
        {
            if (obj.Id == Id)
            {
                _oldName = _dataName;
            }
        }
        #endregion

        #region Event Handlers

        private void OnLostFocusCommand(string obj)
        {
            // Example: with prefix IN and IN_1 already taken, the loop tries IN_1 and then IN_2,
            // and stops at the first name the service accepts. Each try publishes a name update.
            // The loop ends only when a valid name is found.
            if (IsError)
            {
                // Generate custom name
                var prefix = obj + "_";
                var counter = 1;
                do
                {
                    DataName = prefix + counter;
                    counter++;
                } while (IsError);
            }

            // Renamed after it has been changed
            if (_oldName != null && _oldName != DataName)
            {
                // Update document
                var info = new ApplicationElementInfo();
                // The rename goes first to the document update service and then out as
                // RenameElement, described in both cases as a function block data input.
                info.OldName = _oldName;
                info.NewName = _dataName;
                info.parentElementName = ParentElement;
                info.EditorType = RenameEditorType.FunctionBlock;
                info.ElementType = RenamedElementType.DataIn;
                UpdateDoucment.AppBlockConnectorsUpdate(info);

                // Fire event to update application view
                _eventAggregator?.GetEvent<RenameElement>().Publish(info);
            }

            // The current name becomes the new baseline, so a later focus loss without a change
            // reports no rename.
            _oldName = _dataName;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Most values are written straight to the fields, raising no change notification and
        /// publishing nothing. Only DataType goes through its setter, and Loading holds back that
        /// setter's update. The forced value starts as the initial value. A type string that does
        /// not parse, ignoring case, leaves the previous DataType in place, and a null source is
        /// ignored.
        /// </summary>
        internal void LoadData(FBModels.VarDeclaration source)
        {
            if (source == null)
                return;

            Loading = true;
            Id = source.ID;
            _dataName = source.Name;
            _comment = source.Comment;
            _arraySize = source.ArraySize;
            _initialValue = source.InitialValue;
            _forcedValue = source.InitialValue;
            if (Enum.TryParse(source.Type, true, out FBModels.AllDataTypes parsedEnum))
            {
                DataType = parsedEnum;
            }

            Loading = false;
        }

        /// <summary>
        /// Works like LoadData but reads from a mapping tag, whose Value seeds both the initial and
        /// the forced value.
        /// </summary>
        public void LoadFromTag(PMModels.Tag tag)
        {
            if (tag == null)
                return;

            Loading = true;
            Id = tag.ID;
            _dataName = tag.Name;
            _comment = tag.Comment;
            _arraySize = tag.ArraySize;
            _initialValue = tag.Value;
            _forcedValue = tag.Value;
            if (Enum.TryParse(tag.DataType, true, out FBModels.AllDataTypes parsedEnum))
            {
                DataType = parsedEnum;
            }

            Loading = false;
        }

        /// <summary>
        /// Parameters that are not booleans are ignored.
        /// </summary>
        private void SealCommandHandler(object obj)
        {
            if (!(obj is bool))
                return;

            Sealed = (bool)obj;
        }

        /// <summary>
        /// Accepts only a MonitorRequestType parameter. A request that BuildMonitorRequest declines
        /// is not sent; an accepted one is published as a single-element list.
        /// </summary>
        public override void MonitorRequestHandler(object obj)
        {
            if (!(obj is MonitorRequestType))
                return;

            MonitorRequestType reqType = (MonitorRequestType)obj;
            InterfaceMonitorInfo info = BuildMonitorRequest(reqType);
            if (info != null)
            {
                EventAggregator?.GetEvent<InterfaceMonitorRequest>().Publish(new List<InterfaceMonitorInfo>() { info });
            }
        }

        public InterfaceMonitorInfo BuildMonitorRequest(MonitorRequestType reqType)
        {
            // Adding a watch that is already set, or removing one that is not, yields null, so no
            // duplicate request goes out. Every other request type is always built.
            if ((reqType == MonitorRequestType.AddWatch && WatchSet) ||
                (reqType == MonitorRequestType.RemoveWatch && !WatchSet))
                return null;

            // Entries are named by DataName rather than Id, and the current forced value is
            // included whatever the request type.
            InterfaceMonitorInfo info = new InterfaceMonitorInfo()
            {
                RequestType = reqType,
                FunctionBlockId = FunctionBlockId,
                EntryName = DataName,
                Value = ForceValue
            };
            return info;
        }

        public override void MonitorResponseHandler(InterfaceMonitorInfo obj)
        {
            // Responses are matched by block id and entry name, so a response for a name that has
            // since changed is ignored.
            if (obj.FunctionBlockId != FunctionBlockId)
                return;
            if (obj.EntryName != DataName)
                return;

            switch (obj.RequestType)
            {
                case MonitorRequestType.AddWatch:
                    // WatchSet follows the outcome, so after a failed add a later AddWatch passes
                    // BuildMonitorRequest again.
                    WatchSet = obj.Succeded;
                    break;
                case MonitorRequestType.RemoveWatch:
                    if (obj.Succeded)
                    {
                        WatchSet = false;
                        // After a watch is removed, the source falls back to Configuration or
                        // Default according to the last SetDefaultValue call, and the shown value
                        // returns to DataValue.
                        ValueSourceType = _fromConfiguration ? ValueSourceType.Configuration
                                                             : ValueSourceType.Default;
                        MonitorValue = DataValue;
                    }
                    break;
                case MonitorRequestType.ForceValue:
                    if (!obj.Succeded)
                    {
                        // A rejected force clears the forced value. This runs through the setter,
                        // so in the application monitor it sends a new force request carrying the empty value.
                        ForceValue = string.Empty;
                    }
                    break;
                case MonitorRequestType.RemoveValue:
                    if (obj.Succeded)
                    {
                        MonitorValue = DataValue;
                    }
                    break;
                case MonitorRequestType.ValueReceived:
                    if (obj.Succeded)
                    {
                        MonitorValue = obj.Value;
                        // A received value marks the source as Forced or Monitor, which recolours
                        // the entry through ValueSourceType.
                        ValueSourceType = obj.Forced ? ValueSourceType.Forced
                                                     : ValueSourceType.Monitor;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the stored value without going through the DataValue setter, so no element update
        /// is published in any editor. _fromConfiguration records whether the value came from
        /// configuration, for the RemoveWatch fallback. Example: a Configuration call with the
        /// value already held returns early and leaves the source type and monitor value unchanged.
        /// </summary>
        public void SetDefaultValue(string value, ValueSourceType sourceType)
        {
            // We want to preserve InitValue
            if (sourceType == ValueSourceType.Configuration && value == _dataValue)
                return;
            _fromConfiguration = sourceType == ValueSourceType.Configuration;
            SetProperty(ref _dataValue, value);
            MonitorValue = _dataValue;
            ValueSourceType = sourceType;
        }
        #endregion

        #region Error Handling
        /// <summary>
        /// IDataErrorInfo indexer: only DataName is validated, returning Wrong name under the same
        /// rule as IsError, and every other column reports no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "DataName")
                {
                    if (_functionBlockService.IsNameValid(FunctionBlockId, Id, DataName) && !string.IsNullOrEmpty(DataName))
                        return null;
                    return "Wrong name";
                }
                return null;
            }
        }


        /// <summary>
        /// No object-level error is ever reported.
        /// </summary>
        public string Error => null;
        #endregion
    }
}
