/*
 * Backs one block placed on an application editor canvas and wraps its element model of type T.
 * Left and Top hold the shown position, while ElementLeft and ElementTop hold the recorded origin
 * that a drag is measured from. PozitionChanged moves every selected function and IO block by the
 * drag offset from its own origin, with snapping. MoveEnded then reports the delta to
 * IAppConnectors and records the new origins. Property edits publish an ApplicationEvent of type
 * Changed for the app id, except while LoadFromModel runs. Initialize must run before Name is set
 * or any drag method is called, because those use ElementDetails and the connectors.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using BrivoVia.EditorsModule.Behaviours;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.Infrastructure.Common;
using Microsoft.Expression.Interactivity.Core;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// MEF creates a new instance for each import instead of sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ApplicationBlockElementVm<T> : BindableBase, IElementWithDragBehaviour where T: IElementBase
    {
     
        private double _left;
        private double _top;
        /// <summary>
        /// Recorded origin on the horizontal axis; during a drag the new Left is computed from this
        /// value and not from the current position.
        /// </summary>
        private double _elementLeft;
        private double _elementTop;
        private string _comment;
        private string _name;
        private bool _locked;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISnapService _snapService;
        /// <summary>
        /// Set only on the block the user drags, and cleared in MoveEnded; while set, position
        /// changes are not recorded as origins.
        /// </summary>
        private bool _moving;
        /// <summary>
        /// Set on every selected block during a drag, so that their Left and Top setters do not
        /// overwrite their origins.
        /// </summary>
        private bool _multidrag;
        private IAppConnectors _appConnectors;
        private Guid _appId;
        /// <summary>
        /// While true, ApplicationChanged publishes nothing, so loading from the model does not
        /// mark the application as changed.
        /// </summary>
        private bool _loading;

        #region Properties
        public T ElementDetails { get; set; }
        public double Left
        {
            get => _left;
            set
            {
                // RecordPosition runs even when SetProperty finds the value unchanged.
                SetProperty(ref _left, value);
                RecordPosition();
            }
        }

        public double Top
        {
            get => _top;
            set
            {
                SetProperty(ref _top, value);
                RecordPosition();
            }
        }

        public double ElementLeft
        {
            get => _elementLeft;
            set => SetProperty(ref _elementLeft, value);
        }

        public double ElementTop
        {
            get => _elementTop;
            set => SetProperty(ref _elementTop, value);
        }

        [ReadOnly(true)]
        [Description("Element source")]
        [Category("Definition")]
        [DisplayName("Source")]
        public FunctionBlockTypeSource TypeSource { get; set; }

        [ReadOnly(true)]
        [Description("Relative path to definition file")]
        [Category("Definition")]
        [DisplayName("Path")]
        public string RelativePath { get; set; }

        [ReadOnly(true)]
        [Description("Relative path to definition file")]
        [Category("Definition")]
        [DisplayName("MapType")]
        public DataMapType MapType { get; set; }

        [ReadOnly(false)]
        [Description("Element description")]
        [Category("Definition")]
        [DisplayName("Comment")]
        public string Comment
        {
            get => _comment;
            set
            {
                // This compares against the name, not the current comment. With the name "Pump1",
                // assigning "Pump1" as the comment keeps the old comment and publishes no event.
                if (_name == value) // to prevent recursive call when comment is auto filled with same value as name
                    return;
                SetProperty(ref _comment, value);
                ApplicationChanged();
            }
        }

        [ReadOnly(false)]
        [Description("Element name")]
        [Category("Definition")]
        [DisplayName("Name")]
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;

                SetProperty(ref _name, value);
                // Keeps the model's instance name in step with the view model, so ElementDetails
                // must already be set.
                ElementDetails.InstanceName = value;
                ApplicationChanged();
            }
        }

        [ReadOnly(false)]
        [Description("While locked element cannot be deleted")]
        [Category("Definition")]
        [DisplayName("Locked")]
        public bool Locked
        {
            get => _locked;
            set
            {
                if (_locked == value) 
                    return;

                SetProperty(ref _locked, value); 
                ApplicationChanged();
            }
        }
        

        #endregion Properties

        [ImportingConstructor]
        public ApplicationBlockElementVm(IEventAggregator eventAggregator, ISnapService snapService)
        {
            _eventAggregator = eventAggregator;
            _snapService = snapService;
        }

        public void Initialize(IAppConnectors appc, Guid appId, T fbm)
        {
            // Called after construction; this clears _loading, so later edits publish change
            // events.
            _appConnectors = appc;
            _appId = appId;
            _loading = false;
            ElementDetails = fbm;
        }

        #region Methods
        /// <summary>
        /// Record current position to element left/top so we can move/save block later
        /// </summary>
        private void RecordPosition()
        {
            if (_moving) // moving is done in MoveEnded event
                return;

            if (_multidrag)
                return;

            // Example: outside a drag, setting Left to 120 makes ElementLeft 120 and publishes one
            // change event.
            ElementLeft = _left;
            ElementTop = _top;
            ApplicationChanged();
        }

        /// <summary>
        /// Record current position to element left/top so we can move/save block later
        /// </summary>
        private void RecordDragPosition()
        {
            if (_moving) // moving is done in MoveEnded event
                return;

            // Each selected block's current position becomes its new origin, so the next drag
            // starts from where it was dropped. The ElementLeft and ElementTop setters raise no
            // event, so a single event is published after both loops.
            foreach (var elementVm in _appConnectors.SelectedFunctionBlocks)
            {
                elementVm.ElementLeft = elementVm._left;
                elementVm.ElementTop = elementVm._top;
            }
            foreach (var elementVm in _appConnectors.SelectedIoBlocks)
            {
                elementVm.ElementLeft = elementVm._left;
                elementVm.ElementTop = elementVm._top;
            }
            ApplicationChanged();
        }

        /// <summary>
        /// Report application changed to screen presenter
        /// </summary>
        public void MoveEnded(object sender)
        {
            if (_appConnectors.EditMode)
                return;

            _moving = false;
            // The delta is this block's current position minus its origin. With origin (100,50)
            // and position (140,50), the delta is (40,0).
            var delta = new Vector(_left - _elementLeft, _top - _elementTop);

            // The flag is cleared on every drag end, a click included, so that later single-block
            // Left and Top edits record their position again.
            foreach (var elementVm in _appConnectors.SelectedFunctionBlocks)
                elementVm._multidrag = false;
            foreach (var elementVm in _appConnectors.SelectedIoBlocks)
                elementVm._multidrag = false;
            // A move of 3 units or less on both axes is treated as a click: nothing is reported
            // and the origins stay.
            if (Math.Abs(delta.X) > 3 || Math.Abs(delta.Y) > 3)
            {
                foreach (var elementVm in _appConnectors.SelectedFunctionBlocks)
                {
                    // Every selected block, IO blocks included, is reported through
                    // FunctionBlockMoved with the same delta as the dragged block.
                    _appConnectors.FunctionBlockMoved(elementVm.ElementDetails.Id, delta);
                }
                foreach (var elementVm in _appConnectors.SelectedIoBlocks)
                {
                    _appConnectors.FunctionBlockMoved(elementVm.ElementDetails.Id, delta);
                }
                RecordDragPosition();
            }
        }

        /// <summary>
        /// Element drag position
        /// </summary>
        public void PozitionChanged(double x, double y)
        {
            // Selection happens before the edit-mode check, so a block is marked selected even in
            // edit mode.
            ElementDetails.Selected = true;
            if (_appConnectors.EditMode) // NOT in edit mode! Edit mode is for internal movement of elements in same editor
                return;

            // x and y are offsets from the drag start; offsets under 1 on both axes are ignored.
            if (Math.Abs(x) < 1 && Math.Abs(y) < 1)
                return;

            _moving = true;
            foreach (var elementVm in _appConnectors.SelectedFunctionBlocks)
            {
                elementVm._multidrag = true;
                // Example: with origin 100 and x of 37, Left becomes the snapped value of 137. The
                // setter's RecordPosition returns because _multidrag is set, so the origin stays
                // fixed for the whole drag.
                elementVm.Left = _snapService.SnapHorizontalValue(elementVm._elementLeft + x);
                elementVm.Top = _snapService.SnapVerticalValue(elementVm._elementTop + y);
            }
            foreach (var elementVm in _appConnectors.SelectedIoBlocks)
            {
                elementVm._multidrag = true;
                elementVm.Left = _snapService.SnapHorizontalValue(elementVm._elementLeft + x);
                elementVm.Top = _snapService.SnapVerticalValue(elementVm._elementTop + y);
            }
        }

        private void ApplicationChanged()
        {
            if (_loading)
                return;

            // Listeners learn only which application changed, not which property changed.
            _eventAggregator.GetEvent<ApplicationEvent>()
                .Publish(new ApplicationEventPayload { AppId = _appId, Type = ApplicationEventType.Changed});
        }
        #endregion Methods

        /// <summary>
        /// Load data <paramref name="entry"/> from model
        /// </summary>
        public void LoadFromModel(FunctionBlock entry, string name)
        {
            // The setters below still run their own logic, and Left and Top still record their
            // origins; only the change events are suppressed.
            _loading = true;
            
            Name = name;
            Comment = entry.Comment;
            // The parse ignores case. If it fails, typeSource keeps the enum's default value.
            Enum.TryParse(entry.TypeSource, true, out FunctionBlockTypeSource typeSource);
            TypeSource = typeSource;
            RelativePath = entry.Path;
            // The location strings must be integer text in invariant format, or int.Parse throws.
            // The value is snapped before it is stored.
            Left = _snapService.SnapHorizontalValue(int.Parse(entry.Location.X, CultureInfo.InvariantCulture));
            Top = _snapService.SnapVerticalValue(int.Parse(entry.Location.Y, CultureInfo.InvariantCulture));
            // Locked is true unless the text parses as false. A missing or unreadable value gives
            // true, and "False" gives false.
            Locked = !bool.TryParse(entry.Locked, out var locked) || locked;

            _loading = false;
        }

        /// <summary>
        /// Load data <paramref name="ioBlock"/> from model
        /// </summary>
        internal void LoadFromModel(IOBlock ioBlock, string name)
        {
            _loading = true;
            
            Name = name;
            Comment = ioBlock.Comment;
            RelativePath = ioBlock.Path;
            Left = _snapService.SnapHorizontalValue(int.Parse(ioBlock.Location.X, CultureInfo.InvariantCulture));
            Top = _snapService.SnapVerticalValue(int.Parse(ioBlock.Location.Y, CultureInfo.InvariantCulture));
            // IO blocks are always loaded unlocked, and their TypeSource is left as it is.
            Locked = false;
            _loading = false;
        }
    }
}
