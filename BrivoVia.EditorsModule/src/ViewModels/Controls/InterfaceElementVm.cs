/*
 * Base view model for one entry of a function block interface, shared by the adapter and variable
 * view models. It carries the entry's identity, selection, monitoring and colour state. It talks
 * to the rest of the editor only through Prism events: edits go out as UpdateInterfaceElement,
 * deletions as DeleteInterfaceEntry, clicks as InterfaceSelectionChanged and on-screen positions
 * as ElementDiscovered. The constructor subscribes every instance to InterfaceMonitorResponse, and
 * the virtual monitor handlers here do nothing, so derived types override them. Setting Loading
 * holds back outgoing element updates while a derived type fills itself from stored data.
 */
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using FBModels = BrivoVia.Editors.Infrastructure.FBDefinition;
using PMModels = BrivoVia.Editors.Infrastructure.MappingDefinition;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;
using System.Windows.Shapes;
using BrivoVia.EditorsModule.Interfaces;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InterfaceElementVm : BindableBase
    {
        #region Imports
        /// <summary>
        /// MEF fills this after construction, and the ValueSourceType setter uses it, so that
        /// setter relies on imports being satisfied.
        /// </summary>
        [Import]
        private IColorCodingService _colorCodingService;

        /// <summary>
        /// Imported after construction, so publishing calls use a null-conditional and skip
        /// silently while it is unset. The constructor subscribes through its own parameter
        /// instead.
        /// </summary>
        [Import]
        protected IEventAggregator EventAggregator { get; set; }

        [Import]
        protected IFunctionBlockService FunctionBlockService { get; set; }
        #endregion

        #region Data
        private bool _selected;
        private EditorType _editorType;
        private string _monitorValue;
        private bool _watchSet;
        private ValueSourceType _valueSourceType;
        private SolidColorBrush _color;
        private SolidColorBrush _bkgColor;
        #endregion

        #region Properties     
        [Category("Internal")]
        [DisplayName("ID")]
        [Description("Interface element identificator")]
        [ReadOnly(true)]
        public Guid Id { get; set; }

        [Category("Internal")]
        [DisplayName("Element Type")]
        [Description("Interface element type")]
        [ReadOnly(true)]
        public InterfaceEntryType EntryType { get; set; }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                SetProperty(ref _selected, value);
            }
        }

        public EditorType EditorType
        {
            get
            {
                return _editorType;
            }
            set
            {
                SetProperty(ref _editorType, value);
            }
        }

        public string MonitorValue
        {
            get
            {
                return _monitorValue;
            }
            set
            {
                if (_monitorValue == value)
                    return;
                SetProperty(ref _monitorValue, value);
            }
        }

        public Point EndPointPosition { get; set; }

        public bool WatchSet
        {
            get
            {
                return _watchSet;
            }
            set
            {
                SetProperty(ref _watchSet, value);
            }
        }

        public ValueSourceType ValueSourceType
        {
            get { return _valueSourceType; }
            set
            {
                SetProperty(ref _valueSourceType, value);
                // Color is derived from the current editor type and the new source type. Changing
                // EditorType alone does not recompute it.
                Color = _colorCodingService.GetValueColor(_editorType, _valueSourceType);
            }
        }

        public SolidColorBrush Color
        {
            get
            {
                return _color;
            }
            set
            {
                SetProperty(ref _color,value);
            }
        }

        public SolidColorBrush BkgColor
        {
            get
            {
                return _bkgColor;
            }
            set
            {
                SetProperty(ref _bkgColor, value);
            }
        }

        /// <summary>
        /// Asks the function block service on every read and raises no change notification, so a
        /// binding sees a new value only when it reads again.
        /// </summary>
        public bool ReadOnly => FunctionBlockService.IsReadOnly(FunctionBlockId);

        /// <summary>
        /// While true, UpdateInterfaceElement publishes nothing. Derived load methods set it around
        /// bulk assignment.
        /// </summary>
        public bool Loading { get; set; }

        public Guid FunctionBlockId { get; set; }
        #endregion

        #region Commands
        public DelegateCommand<object> DeleteElementCommand { get; set; }
        public DelegateCommand<object> MonitorRequestCommand { get; set; }
        #endregion

        #region Constructors
        [ImportingConstructor]
        public InterfaceElementVm(IEventAggregator eventAggregator)
        {
            #region Initialization
            _selected = false;
            // The initial background is written to the field, so no change notification is raised
            // for it.
            _bkgColor = Brushes.BlueViolet;
            WatchSet = false;
            Loading = false;
            DeleteElementCommand = new DelegateCommand<object>(DeleteElementHandler);
            MonitorRequestCommand = new DelegateCommand<object>(MonitorRequestHandler);
            #endregion

            #region Subscriptions
            // Each instance receives every monitor response that is published; filtering by block
            // and entry is left to the overriding handler.
            eventAggregator.GetEvent<InterfaceMonitorResponse>().Subscribe(MonitorResponseHandler);
            #endregion
        }
        #endregion

        #region Methods
        /// <summary>
        /// Packs the owning block, entry type and id together with the changed field and value into
        /// one InterfaceElementInfo and publishes it. Derived setters call this after storing a
        /// value.
        /// </summary>
        public virtual void UpdateInterfaceElement(InterfaceEntryFieldType field, string value)
        {
            #region Preconditions
            if (Loading)
                return;
            #endregion

            #region Update interface element
            var info = new InterfaceElementInfo()
            {
                ParentId = FunctionBlockId,
                EntryType = EntryType,
                EntryId = Id,
                FiedType = field,
                NewValue = value
            };

            EventAggregator?.GetEvent<UpdateInterfaceElement>().Publish(info);
            #endregion
        }

        /// <summary>
        /// Empty here; entries that support monitoring override it to publish requests.
        /// </summary>
        public virtual void MonitorRequestHandler(object obj)
        {
        }

        public virtual void MonitorResponseHandler(InterfaceMonitorInfo obj)
        {
        }
        #endregion

        #region Command handlers
        /// <summary>
        /// The command parameter names the entry to delete, which may be a different instance from
        /// this one. Only its type and id are sent, with this instance's FunctionBlockId as the
        /// parent. Parameters of any other type are ignored, and an exception while publishing is
        /// caught and dropped.
        /// </summary>
        private void DeleteElementHandler(object obj)
        {
            try
            {
                InterfaceElementVm info = obj as InterfaceElementVm;
                if (info == null)
                    return;

                var data = new InterfaceElementInfo()
                {
                    EntryType = info.EntryType,
                    EntryId = info.Id,
                    ParentId = FunctionBlockId
                };

                EventAggregator?.GetEvent<DeleteInterfaceEntry>().Publish(data);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Outside the interface editor, returns false without publishing. Otherwise it publishes
        /// the selection, including whether either Ctrl key is down at the moment of the call, and
        /// returns true.
        /// </summary>
        public bool ElementClicked()
        {
            #region Preconditions
            if (EditorType != EditorType.InterfaceEditor)
                return false;
            #endregion

            #region Build data
            SelectionInfo info = new SelectionInfo()
            {
                Id = Id,
                EntryType = EntryType,
                CtrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)
            };
            #endregion

            #region Notifications
            EventAggregator?.GetEvent<InterfaceSelectionChanged>().Publish(info);
            #endregion

            return true;
        }
        #endregion

        #region Event handlers
        public void Loaded(object sender, RoutedEventArgs args)
        {
            // Positions are reported only in the application editor and monitor, which draw
            // connections between the reported end points.
            if(EditorType != EditorType.ApplicationEditor && EditorType != EditorType.ApplicationMonitor)
                return;

            // The report is queued at Input priority, which runs after pending layout and render
            // work, so TranslatePoint and ActualWidth see the control's arranged position.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input,
                            new Action(() =>
                            {
                                ReportPosition(args);
                            }));
        }


        private void ReportPosition(RoutedEventArgs args)
        {
            #region Preconditions
            // Only a Rectangle raised as the event source can report; any other source ends the
            // report.
            var control = args.Source as Rectangle;
            if (control == null)
                return;

            // The enclosing ApplicationBlock must have an ApplicationBlockVm as its data context;
            // the view model is only checked for presence.
            var parentBlock = (control.FindAnchestor<ApplicationBlock>())?.DataContext as ApplicationBlockVm;
            if (parentBlock == null)
                return;
            var canvas = control.FindAnchestor<Canvas>("ApplicationBlockCanvas");
            if (canvas == null)
                return;
            #endregion

            #region inform canvas on new clocation
            // Converted into the canvas's coordinate space so that positions from different blocks
            // share one origin. Example: a 16×10 rectangle whose origin lies at (40, 100) on an
            // untransformed canvas reports Rect(40, 100, 16, 10), or Rect(56, 100, 16, 10) for an
            // output event.
            var position = control.TranslatePoint(new Point(0, 0), canvas);
            // Output events report a point 16 units to the right of the control's origin; every
            // other entry type reports the origin itself.
            if (EntryType == InterfaceEntryType.OutEvent)
                position = control.TranslatePoint(new Point(16, 0), canvas);
            // Kept as the entry's last reported anchor; the property raises no change
            // notification.
            EndPointPosition = position;

            InterfaceElementInfo elementInfo = new InterfaceElementInfo()
            {
                ParentId = FunctionBlockId,
                EntryId = Id,
                EntryType = EntryType,
                Position = new Rect(position, new Size(control.ActualWidth, control.ActualHeight))
            };

            // Published once per deferred Loaded report, so each load of the element sends its
            // block, entry and bounding rectangle again.
            EventAggregator?.GetEvent<ElementDiscovered>().Publish(elementInfo);
            #endregion
        }
        #endregion
    }
}
