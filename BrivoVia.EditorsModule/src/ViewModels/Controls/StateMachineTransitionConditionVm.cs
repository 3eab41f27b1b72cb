/*
 * View model for a transition's condition, held in Code as text of the form EVENT&expression,
 * EVENT alone, or an expression with no event. Code is split lazily into InputEvent and Expresion
 * the first time either is read, using the event list that is loaded on first access from the
 * function block service. Setting either part rebuilds Code in UpdateCode, and every Code
 * assignment publishes the condition through UpdateStateMachineElement. Initialize must run first
 * to supply the block and transition ids, and subscriptions to interface add, rename and delete
 * events keep the event list in step with the block.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using ActiproSoftware.Windows.Extensions;
using DevExpress.Mvvm;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class StateMachineTransitionConditionVm: BindableBase
    {
        /// <summary>
        /// Placeholder event named None, not tied to any block; UpdateCode compares against it by
        /// reference to mean no event, and it heads the event list.
        /// </summary>
        private readonly InterfaceEventModel _noEvent;
        /// <summary>
        /// Expression used when none is given; an event paired with this expression is written as
        /// the bare event name.
        /// </summary>
        private const string TrueString = "1";
        private Guid _functionBlockId;
        private Guid _transitionId;
        private string _code;

        private InterfaceEventModel _inputEvent;
        private ObservableCollection<InterfaceEventModel> _inputEventNames;
        private string _expresion;
        private readonly IEventAggregator _eventAggregator;
        private readonly ExportFactory<InterfaceEventModel> _eventFactory;

        [Import]
        IFunctionBlockService _functionBlockService;

        public string Code
        {
            get { return _code; }
            set
            {
                // Publishes on every assignment, even when SetProperty finds the value unchanged.
                SetProperty(ref _code, value);
                PublishTransitionCode();
            }
        }

        public InterfaceEventModel InputEvent
        {
            get
            {
                // Reading triggers parsing while no expression is known yet, so this getter can
                // itself rewrite and publish Code.
                if (string.IsNullOrEmpty(_expresion))
                    LateParsing();
                return _inputEvent;
            }
            set
            {
                SetProperty(ref _inputEvent, value);
                UpdateCode();
            }
        }

        public ObservableCollection<InterfaceEventModel> InputEventNames
        {
            get
            {
                if (_inputEventNames == null)
                {
                    LateLoadEvents();
                }
                return _inputEventNames;
            }
        }

        public string Expresion
        {
            get
            {
                if (string.IsNullOrEmpty(_expresion))
                {
                    LateParsing();
                }
                return _expresion;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    // An empty expression is stored as TrueString, so the expression is never
                    // empty after a set.
                    SetProperty(ref _expresion, TrueString);
                }
                else
                {
                    SetProperty(ref _expresion, value);
                }

                UpdateCode();
            }
        }


        public bool ReadOnly
        {
            get
            {

                return _functionBlockService.IsReadOnly(_functionBlockId);
            }
        }

        [ImportingConstructor]
        public StateMachineTransitionConditionVm(IEventAggregator eventAggregator,
            ExportFactory<InterfaceEventModel> eventFactory
            )
        {
            _eventFactory = eventFactory;
            _eventAggregator = eventAggregator;
            _noEvent = _eventFactory.CreateExport().Value;
            _noEvent.EntryType = InterfaceEntryType.InEvent;
            _noEvent.FunctionBlockId = Guid.Empty;
            _noEvent.EventName = "None";
            _inputEvent = _noEvent;

            _eventAggregator.GetEvent<UpdateInterfaceElement>().Subscribe(EventRenamedHandler);
            _eventAggregator.GetEvent<AddInterfaceElement>().Subscribe(EventAddedHandler);
            _eventAggregator.GetEvent<DeleteInterfaceEntry>().Subscribe(EventDeletedHandler);
        }

        /// <summary>
        /// Sets Code's field directly, so initializing does not publish; parsing waits until a part
        /// is read.
        /// </summary>
        public void Initialize(Guid functionBlockId, Guid transitionId, string code)
        {
            _functionBlockId = functionBlockId;
            _code = code;
            _transitionId = transitionId;
        }

        private void EventDeletedHandler(InterfaceElementInfo obj)
        {
            if (obj.ParentId != _functionBlockId) return;
            if (obj.EntryType != InterfaceEntryType.InEvent) return;

            // If the selected event is deleted, None is selected first, which rebuilds Code
            // without that event, and only then is the entry removed from the list.
            if (obj.EntryId == InputEvent.Id)
            {
                InputEvent = _noEvent;
            }

            InputEventNames.RemoveAll(entry => entry.Id == obj.EntryId);

        }

        private void EventAddedHandler(InterfaceElementInfo obj)
        {
            if (obj.ParentId != _functionBlockId) return;
            if (obj.EntryType != InterfaceEntryType.InEvent) return;


            // The new entry takes its id and name from the payload and is appended after the
            // existing events.
            var newEvent = _eventFactory.CreateExport().Value;
            newEvent.EntryType = InterfaceEntryType.InEvent;
            newEvent.FunctionBlockId = _functionBlockId;
            newEvent.Id = obj.EntryId;
            newEvent.EventName = obj.NewValue;
            InputEventNames.Add(newEvent);

        }

        private void EventRenamedHandler(InterfaceElementInfo obj)
        {
            if (obj.ParentId != _functionBlockId) return;
            if (obj.EntryType != InterfaceEntryType.InEvent) return;
            if (obj.FiedType != InterfaceEntryFieldType.Name) return;

            var selectedEvent = InputEvent;
            var existingEvent = InputEventNames.FirstOrDefault(entry => entry.Id == obj.EntryId);
            if (existingEvent != null)
            {
                // do not publish since this is a event added from the event bus
                if (existingEvent.EventName == obj.NewValue) return;
                existingEvent.EventName = obj.NewValue;
                // Only a rename of the selected event changes Code; the matching entry object is
                // renamed in place either way.
                if (selectedEvent.Id == obj.EntryId)
                {
                    UpdateCode();
                }
            }
        }

        /// <summary>
        /// Example: Code "REQ&amp;x&gt;5" splits at the first &amp; into REQ and x&gt;5; if REQ
        /// names an event, Expresion becomes everything after that first &amp; and InputEvent
        /// becomes REQ. Code "REQ" alone matches an event and gives TrueString. Code
        /// "x&gt;5&amp;y&lt;3", where x&gt;5 names no event, becomes the whole expression with no
        /// event.
        /// </summary>
        private void LateParsing()
        {
            if (string.IsNullOrEmpty(Code))
            {
                _expresion = TrueString;
                InputEvent = _noEvent;
                
                return;
            }

            var idcValue = Regex.Split(Code, "&");
            if (idcValue.Length >= 2)
            {
                var cleanName = idcValue[0].Trim();
                var eVent = InputEventNames.FirstOrDefault(entry => entry.EventName == cleanName);
                if (eVent != null)
                {
                    // The expression is stored before InputEvent is assigned because that setter
                    // runs UpdateCode, which would replace an empty expression with TrueString.
                    // The assignment rebuilds and publishes Code, dropping spaces between the
                    // event name and the &.
                    _expresion = Code.Substring(idcValue[0].Length + "&".Length);
                    InputEvent = eVent;
                    return;
                }
            }

            var cleanEventName = _code.Trim();
            var justOneEvent = InputEventNames.FirstOrDefault(entry => entry.EventName == cleanEventName);
            if (justOneEvent != null)
            {
                _expresion = TrueString;
                InputEvent = justOneEvent;
            }
            else
            {
                _expresion = Code;
                InputEvent = _noEvent;
            }

        }


        /// <summary>
        /// If the block or its interface list is missing, the list stays empty, without even the
        /// None entry.
        /// </summary>
        private void LateLoadEvents()
        {
            _inputEventNames = new ObservableCollection<InterfaceEventModel>();

            var fb = _functionBlockService.GetFunctionBlock(_functionBlockId);
            if (fb?.InterfaceList == null) return;

            _inputEventNames.Add(_noEvent);

            foreach (var evt in fb.InterfaceList.EventInputs)
            {
                var newItem = _eventFactory.CreateExport().Value;
                newItem.EntryType = InterfaceEntryType.InEvent;
                newItem.FunctionBlockId = _functionBlockId;
                newItem.LoadEvent(evt, null);
                _inputEventNames.Add(newItem);
            }
        }

        private void UpdateCode()
        {
            // An empty expression is first set to TrueString through the property, whose setter
            // calls back here to compose Code.
            if (string.IsNullOrEmpty(_expresion))
            {
                Expresion = TrueString;
                return;
            }

            // Example: with event REQ, expression TrueString gives Code REQ and x>5 gives REQ&x>5;
            // with None or no event, Code is just the expression.
            if (_inputEvent == _noEvent || _inputEvent == null)
            {
                Code = Expresion;
            }
            else if (Expresion == TrueString)
            {
                Code = _inputEvent.EventName;
            }
            else
            {
                Code = _inputEvent.EventName + "&" + Expresion;
            }
        }

        public void PublishTransitionCode()
        {
            // Published as the Condition property of this transition, carrying the whole composed
            // text.
            var elementArgs = new StateMachineElementInfo
            {
                FunctionBlockId = _functionBlockId,
                EntryType = StateMachineElementType.Transition,
                EntryId = _transitionId,
                PropertyType = StateMachineElementPropertyType.Condition,
                NewValue = _code
            };

            _eventAggregator.GetEvent<UpdateStateMachineElement>().Publish(elementArgs);
        }
    }
}
