/*
 * Backs one IO block on an editor canvas. A target direction (IN, OUT or NONE) and a data map
 * decide which event and variable rows the block shows, and renames and type changes are sent to
 * the rest of the application through the event aggregator. Setup records the mapping id, map type
 * name, instance id and editor type that the later steps read. Setting Target rebuilds both row
 * collections from the mapping's tags. Setting MapTypes copies the standard map file into the
 * project if needed, loads it, rebuilds only the data rows and publishes a ChangeTypeOfIOBlock
 * event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.IEC61499;
using BrivoVia.Editors.Infrastructure.MappingDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Models.SC;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// With the NonShared policy, MEF creates a new instance for every import, so each block has
    /// its own rows and state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IoBlockViewModel : BindableBase, IElementBase
    {
        private string _instanceName;
        private string _mapType;
        private bool _selected;
        private SolidColorBrush _color;
        private IOBlockTarget _target;
        /// <summary>
        /// Id of the current mapping model. Setup or TransferDataMapFile sets it, and
        /// SelectDataType and SwitchTarget read it.
        /// </summary>
        private Guid _mapId;
        private double _opactiyInitailValue;

        /// <summary>
        /// Instance id given by Setup. It is stamped on every row as FunctionBlockId and sent in
        /// each published event.
        /// </summary>
        public Guid Id { get; private set; }
        public EditorType EditorType { get; set; }

        public string InstanceName
        {
            get => _instanceName;
            set
            {
                // Returning early on an unchanged name keeps a no-op assignment from publishing a
                // rename event.
                if (_instanceName == value)
                {
                    return;
                }

                // The old name must be captured before SetProperty overwrites the field, because
                // the rename event carries both names.
                var oldName = _instanceName;
                SetProperty(ref _instanceName, value);
                UpdateInstanceName(oldName, value);
            }
        }

        public double OpactiyInitailValue
        {
            get { return _opactiyInitailValue; }
            set { SetProperty(ref _opactiyInitailValue, value); }
        }


        private void UpdateInstanceName(string oldName, string newName)
        {
            // Only the application editor publishes renames; other editor types just keep the new
            // name.
            if (EditorType != EditorType.ApplicationEditor)
            {
                return;
            }
            // A first assignment, where the old name is null or empty, publishes nothing.
            if (string.IsNullOrEmpty(oldName))
            {
                return;
            }

            _eventAggregator.GetEvent<ApplicationEvent>().Publish(new ApplicationEventPayload
            {
                Type = ApplicationEventType.RenameIoBlock,
                FunctionBlockId = Id,
                FunctionBlockDesiredName = newName,
                FunctionBlockOldName = oldName
            });
        }

        /// <summary>
        /// Resets the field to the old name without notification, so the setter sees a change and
        /// publishes the pair. Example: old "A" and valid "A_1" on an application editor publish
        /// RenameIoBlock from "A" to "A_1". If both names are equal, the setter returns early and
        /// nothing is published.
        /// </summary>
        public void TriggerInstanceRename(string functionBlockOldName, string validName)
        {
            if (EditorType != EditorType.ApplicationEditor)
            {
                return;
            }

            _instanceName = functionBlockOldName;
            InstanceName = validName;
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                SetProperty(ref _selected, value);
            }
        }

        /// <summary>
        /// Builds a fresh list of the StandardDataTypes enum names on every read.
        /// </summary>
        private System.Collections.Generic.List<string> StandardMapType => Enum.GetNames(typeof(StandardDataTypes)).ToList();

        public string MapType
        {
            get => _mapType;
            set => SetProperty(ref _mapType, value);
        }

        public DataMapType DataMapTypeEditor
        {
            get => _DataMapTypeEditor;
            set => SetProperty(ref _DataMapTypeEditor, value);
        }

        public IOBlockTarget Target
        {
            get => _target;
            set
            {
                // SwitchTarget runs even when the value is unchanged, so assigning the same target
                // still clears and rebuilds the rows.
                SetProperty(ref _target, value);
                SwitchTarget();
            }
        }

        /// <summary>
        /// Changing the standard type rebuilds the data rows and publishes a ChangeTypeOfIOBlock
        /// event carrying the previous endpoint name.
        /// </summary>
        public StandardDataTypes MapTypes
        {
            get => _mapTypes;
            set
            {
                // The previous endpoint name is captured only when exactly one data row exists;
                // otherwise _oldEndpointName keeps its earlier value. Example: instance "Io1" with
                // a row named "INT" gives "Io1.INT".
                if (DataModels.Count == 1)
                {
                    _oldEndpointName = string.Format("{0}.{1}", InstanceName, DataModels[0]?.DataName);
                }

                OpactiyInitailValue = 0;

                // TransferDataMapFile runs on every assignment, even when the type did not change.
                SetProperty(ref _mapTypes, value);
                TransferDataMapFile(value);
            }
        }

        /// <summary>
        /// Looks for "&lt;type&gt;.map" in the project's maps directory and copies it there from
        /// the standard folder if it is absent. It then loads that project copy as the current
        /// mapping and rebuilds the data rows from it. MapType is updated before any file work. An
        /// exception anywhere along the way is shown in a message box instead of being thrown.
        /// </summary>
        private void TransferDataMapFile(StandardDataTypes value)
        {
            try
            {
                MapType = value.ToString();
                var filename = MapType + ".map";
                var MapsDir = ProjectManager.GetProjectFiles(ProjectElementType.DataMap);
                var existinginstance = Path.Combine(ProjectManager.GetMapsDirectory(), filename); ;
                var standardMapFolder = Path.Combine(_componentResolver.StandardDataMapFolder, filename);

                // An existing project copy is never overwritten, so a map already in the project
                // is loaded as it is.
                if (!File.Exists(existinginstance))
                {
                    File.Copy(standardMapFolder, existinginstance);
                }

                // The loaded mapping replaces _mapId, so later Target changes build rows from this
                // project copy.
                _mapId = _modelProvider.LoadMapping(existinginstance);
                SelectDataType(MapType);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Warring", MessageBoxButton.OK);
            }
        }

        public SolidColorBrush Color
        {
            get => _color;
            set
            {
                SetProperty(ref _color, value);
                UpdateColors();
            }
        }

        /// <summary>
        /// SwitchTarget clears and refills both collections, while SelectDataType refills only
        /// DataModels.
        /// </summary>
        public ObservableCollection<InterfaceEventModel> EventModels { get; }

        public ObservableCollection<InterfaceVariableModel> DataModels { get; }

        public DelegateCommand<object> OpenDocument { get; set; }
        /// <summary>
        /// MEF fills this import after construction, so the constructor cannot use it.
        /// </summary>
        [Import]
        private IProjectManagerService ProjectManager { get; set; }

        /// <summary>
        /// Endpoint name ("instance.data") from before the last type change. It is sent as
        /// FunctionBlockOldName with ChangeTypeOfIOBlock.
        /// </summary>
        private string _oldEndpointName = string.Empty;

        /// <summary>
        /// Creates only the collections and the command. Imports arrive from MEF afterwards, and
        /// Setup supplies the identity.
        /// </summary>
        public IoBlockViewModel()
        {
            EventModels = new ObservableCollection<InterfaceEventModel>();
            DataModels = new ObservableCollection<InterfaceVariableModel>();
            OpenDocument = new DelegateCommand<object>(OpendocumentHandler);
        }

        /// <summary>
        /// Calls DeInitialize on every event and variable row; the collections themselves are not
        /// cleared.
        /// </summary>
        public void DeInitialize()
        {
            foreach (var eventModel in EventModels)
            {
                eventModel.DeInitialize();
            }
            foreach (var variableModel in DataModels)
            {
                variableModel.DeInitialize();
            }
        }

        /// <summary>
        /// The command parameter must be an IoBlockViewModel. Its MapType is resolved to a data map
        /// file and published as an editable DocumentOpen request. Any other parameter, or a type
        /// with no file, does nothing.
        /// </summary>
        private void OpendocumentHandler(object obj)
        {
            if (obj is IoBlockViewModel selectd)
            {
                var filepath = _componentResolver.GetFileForType(selectd.MapType, ProjectElementType.DataMap);
                if (string.IsNullOrEmpty(filepath))
                {
                    return;
                }
                _eventAggregator.GetEvent<DocumentOpen>().Publish(new DocumentInfo()
                {
                    DocumentPath = filepath,
                    ReadOnly = false,
                    DocumentType = ProjectElementType.DataMap
                });
            }
        }

        /// <summary>
        /// If no mapping exists for mapId, the method returns without changing anything, so Id and
        /// EditorType keep their earlier values.
        /// </summary>
        public void Setup(Guid mapId, Guid instanceId, EditorType editorType)
        {
            var mapping = _modelProvider.GetMappingModel(mapId);
            if (mapping == null)
            {
                return;
            }
            _mapId = mapId;
            MapType = mapping.Name;
            Id = instanceId;
            EditorType = editorType;
        }

        /// <summary>
        /// Rebuilds only the data rows for the current Target; the event rows are untouched. Each
        /// tag gets DataType as both its data type and its name before loading. It then publishes
        /// ChangeTypeOfIOBlock with the new endpoint "instance.firstRowName" and the captured old
        /// name. With Target NONE, no data rows are built.
        /// </summary>
        private void SelectDataType(string DataType)
        {
            var mapping = _modelProvider.GetMappingModel(_mapId);
            if (mapping == null)
            {
                return;
            }

            DataMapTypeEditor = DataMapType.BrivoVia;

            DataModels.Clear();
            switch (Target)
            {
                case IOBlockTarget.IN:
                    foreach (var tag in mapping.Tags)
                    {
                        var variableModel = _variableFactory.CreateExport().Value;
                        // An IN block exposes its data as output variables; the OUT branch below
                        // uses input variables.
                        variableModel.EntryType = InterfaceEntryType.OutputVariable;
                        variableModel.FunctionBlockId = Id;
                        variableModel.EditorType = EditorType;
                        variableModel.BkgColor = Color;
                        // The mapping's tag objects are changed in place, so the new type and name
                        // stay on that mapping's tags.
                        tag.DataType = DataType;
                        tag.Name = DataType;
                        variableModel.LoadFromTag(tag);
                        DataModels.Add(variableModel);
                    }

                    break;
                case IOBlockTarget.OUT:
                    foreach (var tag in mapping.Tags)
                    {
                        var variableModel = _variableFactory.CreateExport().Value;
                        variableModel.EntryType = InterfaceEntryType.InputVariable;
                        variableModel.FunctionBlockId = Id;
                        variableModel.EditorType = EditorType;
                        variableModel.BkgColor = Color;
                        tag.DataType = DataType;
                        tag.Name = DataType;
                        variableModel.LoadFromTag(tag);
                        DataModels.Add(variableModel);
                    }
                    break;
            }


            // Example: instance "Io1" whose first row is named "INT" gives "Io1.INT".
            var endpointName = string.Format("{0}.{1}", InstanceName, DataModels[0]?.DataName);
            _eventAggregator.GetEvent<ApplicationEvent>().Publish(new ApplicationEventPayload
            {
                Type = ApplicationEventType.ChangeTypeOfIOBlock,
                FunctionBlockId = Id,
                SourceFile = MapType,
              FunctionBlockDesiredName = endpointName,
                FunctionBlockOldName =_oldEndpointName
            });
        }

        /// <summary>
        /// Clears both row sets and rebuilds them from the current mapping. IN adds a "Received"
        /// output event plus one output variable per tag. OUT adds a "Send" input event plus one
        /// input variable per tag. NONE leaves both sets empty, and any other value throws. Without
        /// a mapping, the method returns before clearing, so the old rows stay.
        /// </summary>
        private void SwitchTarget()
        {
            var mapping = _modelProvider.GetMappingModel(_mapId);
            if (mapping == null)
            {
                return;
            }

            EventModels.Clear();
            DataModels.Clear();

            switch (Target)
            {
                case IOBlockTarget.NONE:
                    break;
                case IOBlockTarget.IN:
                    var receiveEventModel = _eventFactory.CreateExport().Value;
                    receiveEventModel.FunctionBlockId = Id;
                    receiveEventModel.EntryType = InterfaceEntryType.OutEvent;
                    receiveEventModel.EventName = "Received";
                    receiveEventModel.EditorType = EditorType;
                    receiveEventModel.BkgColor = Color;
                    EventModels.Add(receiveEventModel);

                    foreach (var tag in mapping.Tags)
                    {
                        var variableModel = _variableFactory.CreateExport().Value;
                        variableModel.EntryType = InterfaceEntryType.OutputVariable;
                        variableModel.FunctionBlockId = Id;
                        variableModel.EditorType = EditorType;
                        variableModel.BkgColor = Color;
                        variableModel.LoadFromTag(tag);
                        DataModels.Add(variableModel);
                    }

                    break;
                case IOBlockTarget.OUT:

                    var sendEventModel = _eventFactory.CreateExport().Value;
                    sendEventModel.FunctionBlockId = Id;
                    sendEventModel.EntryType = InterfaceEntryType.InEvent;
                    sendEventModel.EventName = "Send";
                    sendEventModel.EditorType = EditorType;
                    sendEventModel.BkgColor = Color;
                    EventModels.Add(sendEventModel);

                    foreach (var tag in mapping.Tags)
                    {
                        var variableModel = _variableFactory.CreateExport().Value;
                        variableModel.EntryType = InterfaceEntryType.InputVariable;
                        variableModel.FunctionBlockId = Id;
                        variableModel.EditorType = EditorType;
                        variableModel.BkgColor = Color;
                        variableModel.LoadFromTag(tag);
                        DataModels.Add(variableModel);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Keeps the background of existing rows in step with Color; rows created later take Color
        /// when they are built.
        /// </summary>
        private void UpdateColors()
        {
            foreach (var eventModel in EventModels)
            {
                eventModel.BkgColor = Color;
            }
            foreach (var variableModel in DataModels)
            {
                variableModel.BkgColor = Color;
            }
        }

        [Import]
        private ExportFactory<InterfaceEventModel> _eventFactory;
        [Import]
        private ExportFactory<InterfaceVariableModel> _variableFactory;
        [Import]
        private IEventAggregator _eventAggregator;
        private DataMapType _DataMapTypeEditor;
        /// <summary>
        /// Looks up mapping models by id and loads map files into new ids for TransferDataMapFile.
        /// </summary>
        [Import]
        IModelProvider _modelProvider;
        [Import]
        private IComponentResolver _componentResolver;
        private StandardDataTypes _mapTypes;
    }
}
