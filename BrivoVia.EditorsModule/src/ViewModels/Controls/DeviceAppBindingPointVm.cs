/*
 * View model for one connection point on an application element: it holds the point's name, data
 * type and bound event, and reports on itself through Prism events. After the view loads, Loaded
 * defers ReportPosition so the point's rectangle can be measured against the container grid and
 * broadcast. When the element is dragged, it later shifts Boundaries. SetupForAnything and
 * SetupFor decide whether the point may start or receive a new connection. BindToEvent and
 * ResetBinding attach or clear the event and re-evaluate InvalidBinding.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.Infrastructure;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public class DeviceAppBindingPointVm : BindableBase, IAppElement
    {
        private Guid _eventId;
        private string _pointQualifiedName;
        private string _pointName;
        private string _eventName;
        private string _eventComment;
        private string _pointType;
        private bool _isSelected;
        private bool _labelSelected;
        private bool _isInput;
        private bool _hasEvent;
        private bool _isOpen;
        private bool _invalidBinding;
        private bool _readOnly;
        private Rect _boundaries;
        private bool _isSource;
        private string _mapType;
        private bool _connected;
        private bool _isTarget;
        private EditorType _editorType;
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public string MyProperty { get; set; }
        #region Bindings
        public string PointQualifiedName
        {
            get => _pointQualifiedName;
            set => SetProperty(ref _pointQualifiedName, value);
        }

        public string PointName
        {
            get => _pointName;
            set => SetProperty(ref _pointName, value);
        }

        public string EventName
        {
            get => _eventName;
            set => SetProperty(ref _eventName, value);
        }

        public string EventComment
        {
            get => _eventComment;
            set => SetProperty(ref _eventComment, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool LabelSelected
        {
            get => _labelSelected;
            set => SetProperty(ref _labelSelected, value);
        }

        public bool HasEvent
        {
            get => _hasEvent;
            set => SetProperty(ref _hasEvent, value);
        }

        public bool InvalidBinding
        {
            get => _invalidBinding;
            set => SetProperty(ref _invalidBinding, value);
        }

        public bool IsInput
        {
            get => _isInput;
            set => SetProperty(ref _isInput, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            // Each assignment of true publishes AppSelectBinding, even when the value was already
            // true, carrying the app, event and point Ids.
            set
            {
                SetProperty(ref _isOpen, value);
                if (_isOpen)
                    EventAggregator.GetEvent<AppSelectBinding>()?.Publish(new BindingPayload { AppId = AppId, EventId = EventId, PointId = Id });
            }
        }

        public Guid Id { get; set; }
        public Guid AppId { get; set; }

        public bool ReadOnly
        {
            get => _readOnly;
            set => SetProperty(ref _readOnly, value);
        }

        /// <summary>
        /// Any assignment, Guid.Empty included, sets HasEvent to true. Code that clears the event
        /// must therefore set HasEvent false afterwards, as ResetBinding does.
        /// </summary>
        public Guid EventId
        {
            get => _eventId;
            set
            {
                _eventId = value;
                HasEvent = true;
            }
        }

        /// <summary>
        /// Only the file name without directory or extension is kept; for example, types/Bool.xml
        /// becomes Bool. This setter raises no change notification.
        /// </summary>
        public string PointType
        {
            get => _pointType;
            set => _pointType = System.IO.Path.GetFileNameWithoutExtension(value);
        }

        public double X { get; set; }
        public double Y { get; set; }
       
        public Rect Boundaries
        {
            get => _boundaries;
            set => SetProperty(ref _boundaries, value);
        }

        public bool IsSource 
        {
            get => _isSource;
            set => SetProperty(ref _isSource, value);
        }

        public string MapType
        {
            get => _mapType;
            set => SetProperty(ref _mapType, value);
        }

        public bool Connected
        {
            get => _connected;
            set => SetProperty(ref _connected, value);
        }

        public bool IsTarget
        {
            get => _isTarget;
            set => SetProperty(ref _isTarget, value);
        }

        public EditorType EditorType
        {
            get => _editorType;
            set => SetProperty(ref _editorType, value);
        }

        #endregion

        /// <summary>
        /// Computed from IsInput on each read: inputs put their bullet on the left and outputs on
        /// the right. No change notification is raised for it when IsInput changes.
        /// </summary>
        public HorizontalAlignment BulletAlignment => IsInput ? HorizontalAlignment.Left : HorizontalAlignment.Right;

        public BindingTargetType TargetType { get; set; }

        public IEventAggregator EventAggregator { get; set; }



        public DeviceServiceVm BindedService { get; set; }

        /// <summary>
        /// The last three fields are written directly, so construction raises no PropertyChanged
        /// for them. A new point starts unconnected, as a possible source and not a target, with a
        /// freshly generated Id.
        /// </summary>
        public DeviceAppBindingPointVm(bool input, IEventAggregator eventAggregator, BindingTargetType type, EditorType _editorType)
        {
            EventAggregator = eventAggregator;
            Id = Guid.NewGuid();
            IsInput = input;
            EditorType = _editorType;
            TargetType = type;
            _connected = false;
            _isSource = true;
            _isTarget = false;
        }

        /// <summary>
        /// Queued at Input priority, which runs after the dispatcher's layout and render work, so
        /// ActualWidth, ActualHeight and TranslatePoint see laid-out values.
        /// </summary>
        public void Loaded(object sender, RoutedEventArgs args)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => ReportPosition(sender, args)));
        }

        private void ReportPosition(object sender, RoutedEventArgs args)
        {
            // Only a Rectangle raised as the event source is measured; anything else returns
            // without publishing.
            var ellipse = args.Source as Rectangle;
            if (ellipse == null)
                return;

            var grid = HelperTools.FindAnchestor<Panel>(ellipse, "MainGrid13");
            if (grid == null)
                return;
            // Translating the origin gives the shape's top-left corner in grid coordinates, which
            // becomes the Location of Boundaries.
            Point center = ellipse.TranslatePoint(new Point(0, 0), grid);

            Boundaries = new Rect(center, new Size(ellipse.ActualWidth, ellipse.ActualHeight));

            var payload = new ApplicationEventPayload
            {
                AppId = AppId,
                Type = ApplicationEventType.Loaded,
                ElementQualifiedName = PointQualifiedName,
                ElementId = Id
            };
            // Connector listeners get a Loaded notice keyed by app, qualified name and point Id,
            // after Boundaries has been updated.
            EventAggregator?.GetEvent<DeviceConnectorEvent>().Publish(payload);
        }

        public void Connect(object sender, MouseButtonEventArgs e)
        {
            if (ReadOnly)
                return;
            // Hands this point to the tool-mode listener to begin a connection; read-only points
            // never start one.
            EventAggregator.GetEvent<DeviceEnterToolMode>().Publish(this);

        }


        public void SetupForAnything()
        {
            IsSource = true;
            IsTarget = false;
        }
        /// <summary>
        /// The point becomes a target only when the data types match or either one is null, and the
        /// two directions differ; in that case IsSource is left unchanged. Otherwise both flags are
        /// cleared. For example, (Bool, Bool, true, false) sets IsTarget, while (Bool, Int, true,
        /// false) and (Bool, Bool, true, true) leave the point neither source nor target.
        /// </summary>
        public void SetupFor(string sourceDataype, string targetDataType, bool source_isInput, bool target_isInput)
        {
            if (sourceDataype == targetDataType || sourceDataype == null || targetDataType == null)
                if (source_isInput != target_isInput)
                {
                    IsTarget = true;
                    return;
                }

            IsSource = false;
            IsTarget = false;
        }

        public void ResetBinding()
        {
            EventName = string.Empty;
            EventComment = string.Empty;
            // Assigning EventId sets HasEvent to true, so HasEvent must be reset after this line,
            // not before.
            EventId = Guid.Empty;
            HasEvent = false;

            InvalidBinding = false;
        }

        public void BindToEvent(DeviceAppEventVm deviceAppEventVm)
        {
           
            EventName = deviceAppEventVm.Name;
            EventComment = deviceAppEventVm.Comment;
            EventId = deviceAppEventVm.EventId;
            // With no PointType, the previous InvalidBinding value stays. Otherwise the binding is
            // invalid when the types differ ignoring case, so bool against Bool is valid.
            if(!string.IsNullOrEmpty(PointType))
                InvalidBinding = string.Compare(PointType, deviceAppEventVm.MapType, StringComparison.InvariantCultureIgnoreCase) != 0;

        }

    }

}
