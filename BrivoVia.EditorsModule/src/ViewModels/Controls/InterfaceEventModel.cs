/*
 * View model for one event entry of a function block interface, shown in a property grid through
 * the attributes on its properties. Edits to name, type and comment go through setters that raise
 * change notification and pass the new value to the base UpdateInterfaceElement. The With text
 * lists the names of linked variables kept in ConnectedWith, keyed by variable id. That text is
 * rebuilt on load, on link add or remove, and when a linked variable is renamed. A rename is
 * committed on lost focus: an invalid name is replaced by a numbered one, and a change from the
 * name captured at selection updates document connectors and publishes RenameElement. The model
 * also builds and answers watch requests, and DeInitialize drops the two subscriptions made in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Commands;
using Prism.Events;
using IEventAggregator = Prism.Events.IEventAggregator;
using ICommand = System.Windows.Input.ICommand;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// NonShared creation gives every import its own instance, so each event entry has separate
    /// state and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InterfaceEventModel : InterfaceElementVm, IDataErrorInfo
    {
        /// <summary>
        /// Baseline name used to detect a rename; set on selection of this entry and after every
        /// lost focus.
        /// </summary>
        private string _oldName;
        private string _eventName;

        [ReadOnly(false)]
        [Description("Interface event name")]
        [Category("Definition")]
        [DisplayName("Name")]
        public string EventName { get => _eventName;
            set
            {
                // Skipping equal values keeps an unchanged name from being broadcast again.
                if (_eventName == value) return;
                SetProperty(ref _eventName, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Name, value);
            }
        }

        private string _eventType;
        [ReadOnly(false)]
        [Description("Interface event type")]
        [Category("Definition")]
        [DisplayName("Type")]
        public string EventType
        {
            get => _eventType;
            set
            {
                if (_eventType == value) return;
                SetProperty(ref _eventType, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Type, value);
            }
        }

        private string _eventComment;
        [ReadOnly(false)]
        [Description("Event comment")]
        [Category("Definition")]
        [DisplayName("Comment")]
        public string EventComment
        {
            get => _eventComment;
            set
            {
                if (_eventComment == value) return;
                SetProperty(ref _eventComment, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Comment, value);
            }
        }

        /// <summary>
        /// Filled by MEF after the constructor runs, so IsError, ParentElement and the indexer only
        /// work once composition is done.
        /// </summary>
        [Import]
        IFunctionBlockService _functionBlockService;

        private string _with;
        [ReadOnly(true)]
        [Description("Interface event is connected with.")]
        [Category("Definition")]
        [DisplayName("With")]
        public string With
        {
            get => _with;
            set
            {
                if (_with == value) return;
                SetProperty(ref _with, value);
            }
        }


        /// <summary>
        /// True when the service rejects the name for this block and entry, or the name is null or
        /// empty; the indexer applies the same test.
        /// </summary>
        private bool IsError => !_functionBlockService.IsNameValid(FunctionBlockId, Id, EventName) || string.IsNullOrEmpty(EventName);
        



        public Dictionary<Guid, string> ConnectedWith { get; set; }
        /// <summary>
        /// Yields an empty string when the service finds no block for FunctionBlockId.
        /// </summary>
        public string ParentElement => _functionBlockService.GetFunctionBlock(FunctionBlockId) == null ? "" : _functionBlockService.GetFunctionBlock(FunctionBlockId).Name;

        public ICommand LostFocusCommand { get; set; }

        private IEventAggregator _eventAggregator { get; set; }
        [Import]
        private IUpdateDocumentService UpdateDoucment { get; set; }

        [ImportingConstructor]
        public InterfaceEventModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            Error = null;
            _eventAggregator = eventAggregator;
            ConnectedWith = new Dictionary<Guid, string>();
            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
            // These subscriptions stay in place until DeInitialize removes them.
            eventAggregator.GetEvent<UpdateInterfaceElement>().Subscribe(DataNameChanged);
            eventAggregator.GetEvent<InterfaceSelectionChanged>().Subscribe(OnSelectionChanged);
        }

        public void DeInitialize()
        {
            _eventAggregator.GetEvent<UpdateInterfaceElement>().Unsubscribe(DataNameChanged);
            _eventAggregator.GetEvent<InterfaceSelectionChanged>().Unsubscribe(OnSelectionChanged);
        }

        private void OnSelectionChanged(SelectionInfo obj)
        {
            // Selections of other entries are ignored; selecting this one records the current name
            // as the rename baseline.
            if (obj.Id != Id)
                return;
            _oldName = _eventName;
        }

        private void OnLostFocusCommand(string obj)
        {
            // For example, with obj "Event" and "Event_1" already taken, the loop tries Event_1,
            // then Event_2, and stops at the first valid name; every candidate passes through the
            // EventName setter and is broadcast. The loop only ends when a valid name is found.
            if (IsError)
            {
                var prefix = obj + "_";
                var i = 1;
                do
                {
                    EventName = prefix + i;
                    i++;
                } while (IsError);
            }

            // A null baseline means this entry was never selected and focus was never lost before,
            // so no rename is reported.
            if (_oldName != null && _oldName != _eventName)
            {
                var renamedElement = new ApplicationElementInfo
                {
                    OldName = _oldName,
                    NewName = _eventName,
                    parentElementName = ParentElement,
                    EditorType = RenameEditorType.FunctionBlock,
                    ElementType = RenamedElementType.EventIn
                };
                UpdateDoucment.AppBlockConnectorsUpdate(renamedElement);

                _eventAggregator?.GetEvent<RenameElement>().Publish(renamedElement);
            }

            // Resetting the baseline keeps a later focus loss from reporting the same rename
            // twice.
            _oldName = _eventName;
        }

        internal void LoadEvent(Event item, ObservableCollection<InterfaceVariableModel> availableData)
        {
            Loading = true;
            Id = item.ID;
            // Fields are written directly, bypassing the setters and their UpdateInterfaceElement
            // calls.
            _eventName = item.Name;
            _eventComment = item.Comment;
            _eventType = item.Type;
            // With no available data, ConnectedWith and With are left as they were.
            if (availableData!=null)
            {
                if (item.With != null)
                {
                    foreach (var with in item.With)
                    {
                        var id = FindDataWithName(with.Var, availableData);
                        // Names with no matching variable are dropped; a repeated name maps to the
                        // same id, and the second Dictionary.Add for it throws.
                        if (id != Guid.Empty)
                        {
                            ConnectedWith.Add(id, with.Var);
                        }
                    }
                }
                UpdateWith();
            }
            Loading = false;
        }

        /// <summary>
        /// Keeps the With text in step when a linked input or output variable of the same
        /// function block is renamed; other entries, fields and blocks are ignored.
        /// </summary>
        private void DataNameChanged(InterfaceElementInfo obj)
        {
            // The filters pass only a Name change to an input or output variable of this block
            // that is already linked.
            if (obj.ParentId != FunctionBlockId)
                return;
            if ((obj.EntryType != InterfaceEntryType.OutputVariable) && (obj.EntryType != InterfaceEntryType.InputVariable))
                return;
            if (obj.FiedType != InterfaceEntryFieldType.Name)
                return;
            if (!ConnectedWith.ContainsKey(obj.EntryId))
                return;

            ConnectedWith[obj.EntryId] = obj.NewValue;
            UpdateWith();
        }

        private Guid FindDataWithName(string dataName, ObservableCollection<InterfaceVariableModel> availableData)
        {
            // The first variable whose DataName matches wins; Guid.Empty tells the caller there
            // was no match.
            foreach (var data in availableData.Where(data => data.DataName == dataName))
            {
                return data.Id;
            }
            return Guid.Empty;
        }


        internal void RemoveLinkTo(Guid dataId)
        {
            // Removing an id that is not linked changes nothing, but With is still rebuilt.
            ConnectedWith.Remove(dataId);
            UpdateWith();

        }

        internal void AddLinkTo(Guid dataId, string name)
        {
            // Adding an id that is already linked makes Dictionary.Add throw.
            ConnectedWith.Add(dataId,name);
            UpdateWith();

        }

         internal  void UpdateWith()
        {
            // For entries "Start" and "Stop" this builds "Start, Stop, ", and the trim gives
            // "Start, Stop"; with no links the result is an empty string. Order follows dictionary
            // enumeration.
            var newWith = ConnectedWith.Aggregate(string.Empty, (current, entry) => current + (entry.Value + ", "));
            With = newWith.TrimEnd(',', ' ');
        }

        public override void MonitorRequestHandler(object obj)
        {
            // Arguments that are not a MonitorRequestType are ignored.
            if (!(obj is MonitorRequestType))
                return;
            var reqType = (MonitorRequestType)obj;
            var monitorRequest = BuildMonitorRequest(reqType);
            if (monitorRequest != null)
            {
                EventAggregator?.GetEvent<InterfaceMonitorRequest>().Publish(new List<InterfaceMonitorInfo> { monitorRequest });
            }
        }

        public InterfaceMonitorInfo BuildMonitorRequest(MonitorRequestType reqType)
        {
            // A redundant AddWatch or RemoveWatch yields null, so nothing is published; any other
            // request type always builds a request.
            if (reqType == MonitorRequestType.AddWatch && WatchSet)
                return null;
            if (reqType == MonitorRequestType.RemoveWatch && !WatchSet)
                return null;
            return new InterfaceMonitorInfo()
            {
                RequestType = reqType,
                FunctionBlockId = FunctionBlockId,
                EntryName = EventName
            };
        }

        public override void MonitorResponseHandler(InterfaceMonitorInfo obj)
        {
            // Responses are matched on block id and the current EventName, so a reply for a name
            // changed since the request is ignored.
            if (obj.FunctionBlockId != FunctionBlockId)
                return;
            if (obj.EntryName != EventName)
                return;
            switch (obj.RequestType)
            {
                case MonitorRequestType.AddWatch:
                    // A failed add clears WatchSet as well as a successful one setting it.
                    WatchSet = obj.Succeded;
                    break;
                case MonitorRequestType.RemoveWatch:
                    if (obj.Succeded)
                    {
                        WatchSet = false;
                        // A successful removal restores the default value source and clears the
                        // shown value.
                        ValueSourceType = ValueSourceType.Default;
                        MonitorValue = string.Empty;
                    }
                    break;
                case MonitorRequestType.ValueReceived:
                    if (obj.Succeded)
                    {
                        // A successful value marks the value as coming from the monitor.
                        ValueSourceType = ValueSourceType.Monitor;
                        MonitorValue = obj.Value;
                    }
                    break;
            }
        }
        #region IDataErrorInfo
        public string this[string columnName]
        {
            get
            {
                // Only EventName is validated; a null return means no error for any other column.
                if (columnName != "EventName")
                    return null;
                return this._functionBlockService.IsNameValid(FunctionBlockId, this.Id, this.EventName) && !string.IsNullOrEmpty(this.EventName) ? null : "Wrong name";
            }
        }

        /// <summary>
        /// Get-only and set to null in the constructor, so the object-level error is always null.
        /// </summary>
        public string Error { get; }
        #endregion
    }
}
