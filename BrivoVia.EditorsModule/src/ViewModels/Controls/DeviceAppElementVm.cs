/*
 * Abstract base for elements placed on a device application canvas, such as blocks and providers.
 * It keeps the element's position, name, type, comment and its input and output binding points. It
 * turns user actions into Prism events: AppChanged for persisted edits, AppElementRename for name
 * checks, AppElementSelected, and document or monitor requests. The protected Loading flag, set by
 * subclasses while filling from a model, suppresses name validation and AppChanged. Dragging takes
 * two calls: PositionChanged arms canMove, then MoveEnded shifts every point's Boundaries by the
 * distance moved and reports each point.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;
using BrivoVia.Infrastructure;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{

    public abstract class DeviceAppElementVm : BindableBase, IMoveBehaviour, IAppElement, IDataErrorInfo
    {
        private double _left;
        private double _top;
        private string _typeName;
        private string _comment;
        private AppElementType _elementType;
        private bool _isSelected;
        private bool _hasErrors;
        private bool _isMonitoring = false;
        private bool _running;
        /// <summary>
        /// Set by PositionChanged and cleared by MoveEnded, so a MoveEnded without a preceding
        /// position change does nothing.
        /// </summary>
        private bool canMove { get; set; }
        private string _oldName;
        protected bool Loading;
        public Guid Id { get; set; }
        public Guid AppId { get; set; }
        public bool ReadOnly { get; set; }
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Ignored when ReadOnly. Values of 5 or less are stored as 5, so 3 becomes 5 and 12 stays
        /// 12.
        /// </summary>
        public double Left
        {
            get => _left;
            set
            {
                if (ReadOnly)
                    return;
                SetProperty(ref _left, value > 5 ? value : 5);
                NotifyAppChanged();
            }
        }

        /// <summary>
        /// Same rule as Left: ignored when ReadOnly and clamped to a minimum of 5.
        /// </summary>
        public double Top
        {
            get => _top;
            set
            {
                if (ReadOnly)
                    return;

                SetProperty(ref _top, value > 5 ? value : 5);
                NotifyAppChanged();
            }
        }

        public int Priority { get; set; }

        private string _name;
        /// <summary>
        /// Assigning the current name returns before any event is published. Outside loading, each
        /// new name is first published for checking through IsValidName and only then stored.
        /// </summary>
        public virtual string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;

                if (!Loading)
                    IsValidName(value);

                SetProperty(ref _name, value);
                NotifyAppChanged();
            }
        }

        public string TypeName
        {
            get => _typeName;
            set => SetProperty(ref _typeName, value);
        }

        public AppElementType ElementType
        {
            get => _elementType;
            set => SetProperty(ref _elementType, value);
        }

        public string Comment
        {
            get => _comment;
            set
            {
                SetProperty(ref _comment, value);
                NotifyAppChanged();
            }
        }

        /// <summary>
        /// Read by the indexer and by OnLostFocusCommand. This class never assigns it, so its value
        /// comes from outside the class.
        /// </summary>
        public bool IsError { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool HasErrors
        {
            get => _hasErrors;
            set => SetProperty(ref _hasErrors, value);
        }

        public bool Running
        {
            get => _running;
            set => SetProperty(ref _running, value);
        }

        public ObservableCollection<DeviceAppBindingPointVm> InPoints { get; set; }
        public ObservableCollection<DeviceAppBindingPointVm> OutPoints { get; set; }

        public ICommand OpenElement { get; set; }



        #region Dependencies
        [Import]
        protected IComponentResolver ComponentResolver { get; set; }

        public ICommand LostFocusCommand { get; set; }
    
        [Import]
        public IEventAggregator EventAggregator { get; set; }
        #endregion

        /// <summary>
        /// Each element gets a fresh Id, and the two commands route to the private handlers below.
        /// </summary>
        [ImportingConstructor]
        protected DeviceAppElementVm()
        {
            Id = Guid.NewGuid();
            InPoints = new ObservableCollection<DeviceAppBindingPointVm>();
            OutPoints = new ObservableCollection<DeviceAppBindingPointVm>();
            OpenElement = new DelegateCommand(OpenElementCommandHandler);
            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
        }

        public void SelectElementCommand(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a DXBorder, or on the text block named ComboBoxTextBlock, never select the
            // element.
            DependencyObject src = e.OriginalSource as UIElement;
            if ((src is DXBorder) || ((src as TextBlock)?.Name == "ComboBoxTextBlock"))
                return;

            // Walks up the visual tree; reaching a TextBox or ComboBox means the click was for
            // editing, so selection is skipped; a PropertyServiceProvider, which holds the binding
            // points, stops the walk and skips selection as well.
            while (src != null && !(src is TextBox) && !(src is ComboBox))
            {
                src = VisualTreeHelper.GetParent(src);
                if (src is PropertyServiceProvider)
                    break;
            }

            if (src != null)
                return;

            // Publishes the sender's DataContext, so the listener receives whatever object the
            // clicked element is bound to. The sender must be a FrameworkElement.
            var rect = sender as FrameworkElement;
            EventAggregator.GetEvent<AppElementSelected>().Publish(rect.DataContext);
        }

        /// <summary>
        /// Runs with Loading raised, so the Name setter neither revalidates nor publishes
        /// AppChanged. If the name was flagged, numbered suffixes are tried until a check leaves
        /// IsError false; for example, Door becomes Door_1, then Door_2, and so on. The chosen name
        /// is then stored, the point names are rebuilt, and a rename notice without NewName is
        /// published.
        /// </summary>
        void OnLostFocusCommand(string obj)
        {
            Loading = true;

            string newName = obj;

            if (IsError)
            {
                string baseName = obj + "_";
                int counter = 1;
                do
                {
                    newName = baseName + counter;
                    IsValidName(newName);
                    counter++;
                } while (IsError);
            }

            Name = newName;
            UpdateInPointsAndOutPointsName();
            var payload = new AppElementInfo() { DeviceId = DeviceId, ElementId = Id, ElementType = AppElementName.Block };
            EventAggregator.GetEvent<AppElementRename>().Publish(payload);

            Loading = false;
        }

        /// <summary>
        /// Returns no result. The loop in OnLostFocusCommand reads IsError right after this publish
        /// to learn the outcome.
        /// </summary>
        private void IsValidName(string value)
        {
            var payload = new AppElementInfo()
            {
                DeviceId = DeviceId,
                NewName = value,
                ElementId = Id
            };
            EventAggregator.GetEvent<AppElementRename>().Publish(payload);
        }


        /// <summary>
        /// Maps the element type to an editor. AppBlock uses the application block editor, and
        /// Device uses the device editor as read-only. The default enum value keeps the Empty
        /// editor, and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private void OpenElementCommandHandler()
        {
            var editor = ProjectElementType.Empty;
            bool readOnly = false;

            switch (ElementType)
            {
                case AppElementType.AppBlock:
                    editor = ProjectElementType.ApplicationBlock;
                    break;
                case AppElementType.Device:
                    editor = ProjectElementType.Device;
                    readOnly = true;
                    break;
                case default(AppElementType):
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            {
                string testFile = ComponentResolver.GetFileForType(TypeName, editor);
                // While running, only application blocks open a monitor for this instance, keyed
                // by Name and Id; other types do nothing. When not running, the type's file is
                // opened as a document.
                if (Running)
                {
                    if (ElementType == AppElementType.AppBlock)
                        EventAggregator.GetEvent<OpenMonitorRequest>()
                            .Publish(new MonitorInfo() { DocumentPath = testFile, InstanceName = Name, InstancePath = Id.ToString(), Type = MonitorDocumentType.ApplicationBlock });
                }
                else
                {
                    EventAggregator.GetEvent<DocumentOpen>().Publish(new DocumentInfo() { DocumentPath = testFile, ReadOnly = readOnly, DocumentType = editor });
                }
            }

        }


        public void MoveEnded(object sender, double _dragStart_X, double _dragStart_Y)
        {
            if (!canMove)
                return;

            // The offset is the distance travelled since the drag started. For example, a start of
            // (100,50) and a current position of (130,70) give (30,20), which is added to each
            // point's Boundaries.
            var offset = new Vector(_left - _dragStart_X, _top - _dragStart_Y);
           
            foreach (var point in InPoints)
            {
                var box = point.Boundaries;
                box.Offset(offset);
                // Rect is a value type, so the shifted copy must be assigned back for the property
                // to change and raise PropertyChanged.
                point.Boundaries = box;
                point.Boundaries.Offset(offset);
                var payload = new ApplicationEventPayload
                {
                    AppId = AppId,
                    ElementQualifiedName = point.PointQualifiedName,
                    ElementId = point.Id,
                    Type = ApplicationEventType.PositionChanged
                };
                // Each point reports PositionChanged so connector listeners can pick up its moved
                // Boundaries.
                EventAggregator?.GetEvent<DeviceConnectorEvent>().Publish(payload);
            }

            foreach (var point in OutPoints)
            {
                var box = point.Boundaries;
                box.Offset(offset);
                point.Boundaries = box;
                point.Boundaries.Offset(offset);
                var payload = new ApplicationEventPayload
                {
                    AppId = AppId,
                    ElementQualifiedName = point.PointQualifiedName,
                    ElementId = point.Id,
                    Type = ApplicationEventType.PositionChanged
                };
                EventAggregator?.GetEvent<DeviceConnectorEvent>().Publish(payload);
            }

            canMove = false;
        }

        public void PositionChanged(double left, double top)
        {
            canMove = true;
        }

        /// <summary>
        /// All AppChanged notices from this class and its subclasses pass through here and are
        /// dropped while Loading is set.
        /// </summary>
        protected void NotifyAppChanged()
        {
            if (Loading)
                return;
            EventAggregator.GetEvent<AppChanged>().Publish(AppId);
        }

        /// <summary>
        /// Rebuilds each qualified name as the element name, a dot and the point name; for example,
        /// renaming to Timer2 gives Timer2.Start.
        /// </summary>
        private void UpdateInPointsAndOutPointsName()
        {
            foreach (var point in InPoints)
            {
                point.PointQualifiedName = _name + "." + point.PointName;
            }

            foreach (var point in OutPoints)
            {
                point.PointQualifiedName = _name + "." + point.PointName;
            }
        }

        /// <summary>
        /// Only the point that is the same instance as source is marked. Every other point in both
        /// collections is cleared, and a null source clears them all.
        /// </summary>
        public void SelectPoint(DeviceAppBindingPointVm source)
        {
            foreach (var point in InPoints)
            {
                point.LabelSelected = point==source;
            }
            foreach (var point in OutPoints)
            {
                point.LabelSelected = point == source;
            }
        }


        /// <summary>
        /// IDataErrorInfo lookup: only the Name column can report an error, Wrong name, and only
        /// while IsError is set. All other columns return null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(Name):
                        if (IsError)
                        {
                            return "Wrong name";
                        }
                        break;
                }
                return null;
            }
        }

        /// <summary>
        /// Has no initializer and is not set in the constructor, so it reads null.
        /// </summary>
        public string Error { get; }
    }
}
