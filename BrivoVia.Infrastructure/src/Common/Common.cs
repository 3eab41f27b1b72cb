using System;
using System.ComponentModel;

namespace BrivoVia.Infrastructure.Common
{
    /// <summary>
    /// Which kind of data map an entry belongs to: one owned by the project or one shipped with the
    /// tool.
    /// </summary>
    public enum DataMapType
    {
        Project,
        BrivoVia
    }

    public enum DeviceChangeType
    {
        AppDefinition,
        Selected
    }

    /// <summary>
    /// Members carry no explicit values, so their numbers follow declaration order; insert new
    /// kinds before Unknown so Unknown stays last.
    /// </summary>
    public enum DocumentType
    {
        Mapping,
        FunctionBlock,
        ServiceInterface,
        ApplicationBlock,
        ApplicationBlockMonitor,
        Device,
        RunEnvironment,
        InterfaceFb,
        StateMachine,
        Code,
        LuaLibrary,
        InterfaceSi,
        Text,
        Unknown
    }
        
    /// <summary>
    /// The name is kept exactly as spelled because callers refer to it; renaming it breaks every
    /// use.
    /// </summary>
    public enum EidtorTarget
    {
        App,
        Service,
    }

    public enum EConnectorType
    {
        Empty,
        EventConnection,
        DataConnection
    }

    /// <summary>
    /// Member names are lower case and may be matched against platform strings as text, so do not
    /// rename them.
    /// </summary>
    public enum BrivoViaDevicePlatform
    {
        win32,
        win64,
        raspbian,
        pixtend_v2,
        plcnext
    }

    /// <summary>
    /// The runtime an app runs on. An app stores the member name as its Target text, and the
    /// launcher starts the executable named after it in lower case (brivovia.exe).
    /// </summary>
    public enum AppTarget
    {
        /// <summary>
        /// The BrivoVia runtime: a native executable that loads the app's boot file and is
        /// managed, monitored and mapped over the Melrevio ports.
        /// </summary>
        BrivoVia,

        /// <summary>
        /// The FBRT Java runtime (fbrt.jar), whose resources are created over the FORTE protocol
        /// and which shows the app's panels.
        /// </summary>
        UserInterface
    }

    /// <summary>
    /// What a tool or project item is when dragged onto an editor; None starts no drag.
    /// </summary>
    public enum ApplicationToolType
    {
        None,
        FunctionBlock,
        ApplicationBlock,
        Service,
        Device,
        Map,
        ServiceProvider,
        RunEnvironment
    }

    /// <summary>
    /// Unknown is the last member, so new sources belong before it to keep it last.
    /// </summary>
    public enum FunctionBlockTypeSource
    {
        Fbrt,
        BrivoVia,
        Project,
        Module,
        Unknown
    }

    public enum InterfaceEntryFieldType
    {
        Name,
        Comment,
        Type,
        ArraySize,
        InitialValue,
        DataValue
    }

    public enum InterfaceEntryType
    {
        InEvent,
        InputVariable,
        OutEvent,
        OutputVariable,
        Socket,
        Plug,
        InternalVariable
    }

    public enum MappingEventType
    {
        DataUpdated
    }

    /// <summary>
    /// The Description text is what a converter reading DescriptionAttribute shows to the user; the
    /// member name is never shown.
    /// </summary>
    public enum MappingMemoryViewType
    {
        [Description("Show bits")]
        BitView,
        [Description("Show bytes")]
        ByteView,
    }

    public enum ModifiedEditorType
    {
        Mapping,
        FunctionBlock,
        ApplicationBlock,
        ProjectItems,
        InternalVariable
    }

    public enum ModifiedElementType
    {
        Project,
        Description,
        Program,
        Reference,
        ApplicationBlock,
        FunctionBlock,
        RunEnvironment,
        DataMap,
        Tag,
        DataIn,
        DataOut,
        EventIn,
        EventOut,
        ServiceContract,
        LuaLibrary
    }

    public enum ModifiedEventType
    {
        Rename,
        Delete,
        Add
    }

    public enum MonitorDocumentType
    {
        ApplicationBlock,
        RunEnvironment,
        DebugOutputMonitor
    }

    /// <summary>
    /// ValueReceived is in the same list as the user requests, so one handler can take both
    /// outgoing requests and incoming values.
    /// </summary>
    public enum MonitorRequestType
    {
        AddWatch,
        RemoveWatch,
        ResetAllWatch,
        TriggerEvent,
        ForceValue,
        RemoveValue,
        ValueReceived,
    }

    /// <summary>
    /// Plural members name the folder nodes and singular members name their children; Empty is the
    /// last value and means no element.
    /// </summary>
    public enum ProjectElementType
    {
        Project,
        Description,
        Program,
        References,
        Reference,
        Devices,
        Device,
        ApplicationBlocks,
        ApplicationBlock,
        FunctionBlocks,
        FunctionBlock,
        RunEnvironments,
        RunEnvironment,
        Services,
        ServiceContract,
        DataMaps,
        DataMap,
        Scripts,
        LuaLibraries,
        LuaLibrary,
        Empty
    }

    /// <summary>
    /// ActiveRunEnvironment is separate from RunEnvironment so the active one can be drawn
    /// differently in the tree.
    /// </summary>
    public enum ProjectElementIconType
    {
        Project,
        Folder,
        Reference,
        References,
        Device,
        ApplicationBlock,
        ApplicationBlockUi,
        FunctionBlock,
        RunEnvironments,
        RunEnvironment,
        ActiveRunEnvironment,
        ServiceContract,
        DataMap,
        LuaLibrary,
        TextFile,
        None
    }

    public enum RenameEditorType
    {
        Mapping,
        FunctionBlock,
        ApplicationBlock,
        ProjectItems
    }

    public enum RenamedElementType
    {
        Project,
        Description,
        Program,
        Reference,
        ApplicationBlock,
        FunctionBlock,
        RunEnvironment,
        DataMap,
        Tag,
        DataIn,
        DataOut,
        EventIn,
        EventOut,
        Device,
        ServiceContract,
        LuaLibrary
    }

    /// <summary>
    /// Same two values as EditType; the two enums are not interchangeable, so convert explicitly
    /// between them.
    /// </summary>
    public enum RunMode
    {
        Editor,
        Monitor
    }

    /// <summary>
    /// Segment Behaviour
    /// only for Routing
    /// Source = connection is closest to StartPoint
    /// Destination = connection is closest to EndPoint
    /// </summary>
    public enum SegmentBehaviour
    {
        /// <summary>
        /// Horizontal, Vertical and Dot describe the shape of a segment; Source and Destination are
        /// used only for routing, as the summary says.
        /// </summary>
        Horizontal, 
        Vertical, 
        Dot,
        Wrong,
        Source,
        Destination
    }

    public enum ServiceContractEventType
    {
        VersionChanged,
        PlatformEnabledChanged,
        ActionsChanged,
        ParametersChanged
    }

    public enum ServiceInterfaceType
    {
        Input,
        Output
    }

    public enum StateMachineElementPropertyType
    {
        Name,
        Condition,
        Position,
        SetStartState,
        EntryActions,
        OutTransitions,
    }

    public enum StateMachineElementType
    {
        State,
        Transition,
        Anchor,
    }

    public enum TagEventType
    {
        TagSelected,
        TagRenamed,
        TagOffsetChanged,
        TagBitOffsetChanged,
        TagArraySizeChanged,
        TagDataTypeChanged,
        TagSourceChanged,
        TagValueUpdate,
        TagValueProvided
    }

    public enum ToolBoxEntryType
    {
        ToolBox,
        ToolBoxTray,
        Basic,
        Composite,
        Adapter,
        /// <summary>
        /// Empty is a member in the middle of the list, not the default, so the default value is
        /// ToolBox.
        /// </summary>
        Empty,
        Device,
        ApplicationBlock,
        ServiceContract,
        Extension,
        Map,
        Service_In,
        Service_Out,
    }

    /// <summary>
    /// Every Add member comes right before its matching Remove, which lets an undo step be paired
    /// with its inverse.
    /// </summary>
    public enum UndoRedoEventType
    {
        AddFunctionBlock,
        RemoveFunctionBlock,
        AddIoBlock,
        RemoveIoBlock,
        AddConnector,
        RemoveConnector,
        AddEndPoint,
        RemoveEndPoint,
    }

    public enum VariableEventType
    {
        Delete,
        UpdateName,
        Create,
        Select
    }

    public enum VariableSource
    {
        AllVariables,
        InputVariables,
        OutputVariables,
        InternalVariables
    }

    public enum ExportType
    {
        Project,
        Template,
        Release,
    }

    public enum EditType
    {
        Editor,
        Monitor
    }
    /// <summary>
    /// Represents the source of a value.
    /// </summary>
    public enum ValueSourceType
    {
        /// <summary>
        /// Default is the zero value, so a value that was never assigned reads as Default.
        /// </summary>
        Default,
        Configuration,
        Monitor,
        Forced
    }

    /// <summary>
    /// Application Editor Types
    /// </summary>
    public enum EditorType
    {
        /// <summary>
        /// Interface Editor
        /// </summary>
        InterfaceEditor,

        /// <summary>
        /// Application Editor
        /// </summary>
        ApplicationEditor,

        /// <summary>
        /// Application Monitor
        /// </summary>
        ApplicationMonitor,

        /// <summary>
        /// Configuration Editor
        /// </summary>
        ConfigurationEditor,

        /// <summary>
        /// Configuration Monitor
        /// </summary>
        ConfigurationMonitor,

        /// <summary>
        /// Device Editor
        /// </summary>
        DeviceEditor,

        /// <summary>
        /// Device Monitor
        /// </summary>
        DeviceMonitor
    }

    /// <summary>
    /// What happened in an application block editor; the application manager of every open
    /// application editor receives each one.
    /// </summary>
    public enum ApplicationEventType
    {
        AddFunctionBlock,
        AddDataMapBlock,
        Changed,
        Undo,
        SelectionChanged,
        SelectNoneFunctionBlock,
        RenameFunctionBlock,
        RenameIoBlock,
        ChangeTypeOfIOBlock,
        EndPointMoved,
        EndPointAdded,
        Validate,
        Loaded,
        PositionChanged,
        AddCommentType,
        RemoveCommentType
    }

    /// <summary>
    /// FixedPoint is first, so points read back from a file are path points and are saved again.
    /// </summary>
    public enum ConnectorPointType
    {
        FixedPoint,
        EndPoint,
        ClampedPoint,
        FreePoint,
        FloatingPoint,
        IntermediaryPoint
    }

    public enum ConnectorPointBehaviour
    {
        Movable,
        MarginalMin,
        MarginalMax,
        ClampedSource,
        NoBehaviour
    }

    /// <summary>
    /// Sent by connector points and segments to the connector that owns them.
    /// </summary>
    public enum AppConnectorEventType
    {
        Move,
        EndMove,
        SegmentMove,
        SegmentSplit
    }

    public enum AppConnectorType
    {
        Event,
        DataFlow,
        FunctionFlow,
        Invalid,
        Unknow,
        BothDirection,
        SourceToDestination
    }

    /// <summary>
    /// The language of an algorithm's code. FBD stands for the graphical languages, which have no
    /// text language in the code editor.
    /// </summary>
    public enum AlgorithmType
    {
        ST,
        FBD,
        CPP,
        Lua
    }

    public enum AlgorithmFieldType
    {
        Name,
        Comment,
        Code
    }

    /// <summary>
    /// How a transition is joined to a state: a state becomes its source or its destination, a
    /// transition is unlinked from both states, or a state drops all its transitions.
    /// </summary>
    public enum ConnectType
    {
        TransitionSource,
        TransitionDestination,
        UnlinkTransition,
        Disconnect
    }

    /// <summary>
    /// Where a state-machine anchor sits: on a side of a state, in the middle of a transition, at a
    /// free end of a transition, or on the source or destination state of a transition.
    /// </summary>
    public enum AnchorTo
    {
        Top,
        Left,
        Right,
        Bottom,
        Center,
        Begin,
        End,
        Transition,
        StateFrom
    }

    /// <summary>
    /// What an app composer drop asks of the app it lands on; a dropped application block is Add.
    /// </summary>
    public enum AppEventType
    {
        Add,
        Delete,
        Service
    }

    /// <summary>
    /// Which element an AppElementRename names. Element is first, so a name check sent without a
    /// type reaches the element and provider checks; the others follow a finished rename.
    /// </summary>
    public enum AppElementName
    {
        Element,
        Block,
        ServiceProvider,
        Service,
        ProviderServices
    }

    /// <summary>
    /// Kind of element placed in an app. AppProvider is first, the zero value that opens no editor.
    /// </summary>
    public enum AppElementType
    {
        AppProvider,
        AppBlock,
        Device
    }

    public enum ConfigurationElementEventType
    {
    }
}
