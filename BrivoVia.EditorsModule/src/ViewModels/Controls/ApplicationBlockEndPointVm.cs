/*
 * Holds the state of one connection end point on a block for the editor view: its identity, kind,
 * data type, on-screen bounds and whether it may currently start or accept a connection. Connect
 * publishes an EnterToolMode event carrying QualifiedName, but only while the point is a source or
 * a target. SetupFor takes the kind, data type and fan-in flag of a chosen source and marks this
 * point as a matching target. SetupForAnything puts it back to idle, and every Connected
 * assignment calls it. The event aggregator is field-imported, so Connect needs the part to have
 * been composed first.
 */
using BrivoVia.EditorsModule.Events;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ApplicationBlockEndPointVm : BindableBase
    {
        private Rect _boundaries;
        private bool _connected;
        private bool _isTarget;
        private bool _isSource;
        private EditorType _editorType;

        /// <summary>
        /// Filled by field import after construction; until composition it is null, and Connect
        /// dereferences it.
        /// </summary>
        [Import]
        IEventAggregator _eventAggregator;

        public Guid ElementId { get; set; }
        public Guid Id { get; set; }

        public InterfaceEntryType ElementType { get; set; }
        public string QualifiedName { get; set; }

        public Rect Boundaries
        {
            get => _boundaries;
            set => SetProperty(ref _boundaries, value);
        }

        public AllDataTypes DataType { get; set; }

        public bool CanFanIn { get; set; }

        public bool Connected
        {
            get => _connected;
            set
            {
                // SetupForAnything runs on every assignment, even when the value is unchanged, so
                // setting Connected always resets IsSource and IsTarget.
                SetProperty(ref _connected, value);
                SetupForAnything();
            }
        }
        public bool IsTarget
        {
            get => _isTarget;
            set => SetProperty(ref _isTarget, value);
        }

        public bool IsSource
        {
            get => _isSource;
            set => SetProperty(ref _isSource, value);
        }

        public EditorType EditorType
        {
            get { return _editorType; }
            set { SetProperty(ref _editorType, value); }
        }

        public HorizontalAlignment BulletAlignment
        {
            get
            {
                // ElementType is a plain auto-property without change notification, so a binding
                // to this computed value does not refresh if ElementType changes later.
                switch (ElementType)
                {
                    case InterfaceEntryType.InEvent:
                    case InterfaceEntryType.InputVariable:
                        return HorizontalAlignment.Right;
                    case InterfaceEntryType.OutEvent:
                    case InterfaceEntryType.OutputVariable:
                        return HorizontalAlignment.Left;
                    default:
                        return HorizontalAlignment.Center;
                }
            }
        }

        [ImportingConstructor]
        public ApplicationBlockEndPointVm()
        {
            // Fields are set directly, so no PropertyChanged is raised; a new point starts
            // unconnected and able to act as a source.
            _connected = false;
            _isSource = true;
            _isTarget = false;
            CanFanIn = false;
        }

        public void Connect(object sender, EventArgs args)
        {
            // A point that is neither source nor target ignores the request, so nothing is
            // published.
            if (_isSource || _isTarget)
                _eventAggregator.GetEvent<EnterToolMode>().Publish(new ToolEventInfo { EndPointQualifiedName = QualifiedName });
        }

        public void SetupFor(InterfaceEntryType sourceType, AllDataTypes sourceDataType, bool sourceCanFanIn)
        {
            // While a source is chosen no point offers itself as a source, even for a kind that
            // falls to the default case.
            IsSource = false;
            switch (sourceType)
            {
                case InterfaceEntryType.InEvent:
                    // Only the kind is compared here, with no data type or connection check.
                    IsTarget = ElementType == InterfaceEntryType.OutEvent;
                    break;
                case InterfaceEntryType.OutEvent:
                    // Example: sourceCanFanIn false and this InEvent already Connected gives
                    // false; with sourceCanFanIn true, an already connected point still qualifies.
                    IsTarget = (ElementType == InterfaceEntryType.InEvent) && (sourceCanFanIn || !Connected);
                    break;
                case InterfaceEntryType.InputVariable:
                    // Equal types pass at once; otherwise IsValidConnectors decides, with the
                    // source type as the first argument. An existing connection on this point does
                    // not block it.
                    IsTarget = (ElementType == InterfaceEntryType.OutputVariable) && ((DataType == sourceDataType) || IsValidConnection.IsValidConnectors(sourceDataType, DataType));
                    break;
                case InterfaceEntryType.OutputVariable:
                    // An input variable accepts only one link, so a connected one is never offered
                    // even when the types match.
                    IsTarget = (ElementType == InterfaceEntryType.InputVariable) && (!Connected) &&
                               (((DataType == sourceDataType)) || IsValidConnection.IsValidConnectors(sourceDataType, DataType));
                    break;
                default:
                    // For other kinds IsTarget keeps whatever value it had before.
                    break;
            }
        }
        /// <summary>
        /// Compares the enum member's name, so a value with no named member formats as digits and
        /// gives false.
        /// </summary>
        private static bool IsAnyType(AllDataTypes value)
        {
            return value.ToString().StartsWith("ANY");
        }

        public void SetupForAnything()
        {
            // True for the input side of a block: incoming events and input variables.
            bool isType = ElementType == InterfaceEntryType.InEvent || ElementType == InterfaceEntryType.InputVariable;

            // Example: an InputVariable with Connected true gets IsSource false; an OutputVariable
            // stays a source whether or not it is connected.
            IsSource = isType ? !Connected : true;
            IsTarget = false;
        }
    }
}
