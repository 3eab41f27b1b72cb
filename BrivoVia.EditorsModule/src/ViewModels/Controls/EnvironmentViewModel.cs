/*
 * Holds the devices placed on one environment canvas as an observable collection, loads them from
 * the environment model and saves them back, and tracks which device is selected. The constructor
 * registers the add, open, select, clear-selection and service-selection handlers on a shared
 * commands proxy and subscribes to aggregator events. DeInitialize removes those registrations and
 * subscriptions when the document closes. Any change to the device collection, name or comment
 * publishes EditorGotDirty unless _loading is set, which LoadEnvironment and the element-update
 * methods raise around their bulk work. Adding a device by command, drag and drop or paste tells
 * the project manager service outside loading, then selects the new device so the property grid
 * shows it.
 */
using DevExpress.Mvvm;
using BrivoVia.EditorsModule.Commands;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.Management;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using BrivoVia.Infrastructure.Extensions;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Runtime;
using BrivoVia.Infrastructure.Utilities;
using NorvaRio.Interfaces;
using NorvaRio.Services;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
	/// <summary>
	/// NonShared makes the MEF container create a new instance for each import, so each open
	/// environment document has its own device collection and selection.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class EnvironmentViewModel : Prism.Mvvm.BindableBase, ISupportServices, IDocumentPage
	{
		#region Fields

		private IServiceContainer _serviceContainer;
		/// <summary>
		/// True only during bulk loading or updating. While it is set, NotifyEnvironmentChanged
		/// publishes nothing, and renames and adds are not forwarded to the project manager
		/// service.
		/// </summary>
		private bool _loading;
		private bool _readOnly;
		private string _environmentName;
		private string _comment;
		private RunMode _runMode;
		private bool _isActive;
		/// <summary>
		/// Offset multiplier for pasted devices. OnCopy resets it to 1 and each OnPaste increments
		/// it, so repeated pastes of one copy land 15, 30, 45 units right and down from the copied
		/// position.
		/// </summary>
		private int _pastePosition;
		private Visibility _dragCanvas;
		private double _dragBorderHeight;
		private double _dragBorderWidth;
		private double _DragelementLeft;
		private double _DragelementTop;

		private readonly IEventAggregator _eventAggregator;
		private readonly IComponentResolver _componentResolver;
		private readonly ISnapService _snapService;
		private readonly Prism.Commands.DelegateCommand<object> _addCommand;

		/// <summary>
		/// OnlyRunningBlocksChangedHandler reads this, through IsMonitoringModeStopped.
		/// </summary>
		[Import]
		private IConsoleWindow IsMonitoringMode;
		#endregion

		public IServiceContainer ServiceContainer
		{
			get
			{
				// Created on first access and bound to this view model; later accesses reuse the
				// same container.
				return _serviceContainer ?? (_serviceContainer = new ServiceContainer(this));
			}
		}

		/// <summary>
		/// Each selected device is reported to the project manager as removed (true, where adds
		/// pass false) while it is still in the collection. Then all selected devices are removed.
		/// Nothing is selected afterwards, so the property grid falls back to this view model.
		/// </summary>
		public void DeleteSelection()
		{
			var selectedDevices = Devices.Where(x => x.IsSelected).ToList();
			foreach (var device in selectedDevices)
			{
				_projectManagerService.AddRemoveDevice(EnvironmentName, device.DeviceName, true);
			}
			Devices.RemoveAll(dev => dev.IsSelected);
			ShowSelectionProperties();
			_eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
		}

		/// <summary>
		/// Becoming active refreshes the property grid for this environment's selection. Becoming
		/// inactive changes nothing else.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				_isActive = value;
				if (_isActive)
				{
					ShowSelectionProperties();
				}
			}
		}

		public bool HasSelection => Devices.Any(dev => dev.IsSelected);
		public INavigationService NavigationService => ServiceContainer.GetService<INavigationService>(ServiceSearchMode.PreferLocal);

		public ObservableCollection<DeviceExViewModel> Devices { get; }
		public ObservableCollection<string> DeviceTypes { get; }
		#region Properties
		/// <summary>
		/// The result of SetProperty is ignored, so ChangeRunMode runs and re-applies ReadOnly even
		/// when the value is unchanged.
		/// </summary>
		public RunMode RunMode
		{
			get
			{
				return _runMode;
			}
			set
			{
				SetProperty(ref _runMode, value);
				ChangeRunMode();
			}
		}

		/// <summary>
		/// Only devices already in the collection at the time of the set receive the new value.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return _readOnly;
			}
			set
			{
				SetProperty(ref _readOnly, value);
				foreach (var device in Devices)
				{
					device.ReadOnly = ReadOnly;
				}
			}
		}

		/// <summary>
		/// Marks the editor dirty, unless loading, even when the value is unchanged, because the
		/// result of SetProperty is ignored.
		/// </summary>
		public string EnvironmentName
		{
			get
			{
				return _environmentName;
			}
			set
			{
				SetProperty(ref _environmentName, value);
				NotifyEnvironmentChanged();
			}
		}

		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				SetProperty(ref _comment, value);
				NotifyEnvironmentChanged();
			}
		}

		public Visibility DragCanvas
		{
			get
			{
				return _dragCanvas;
			}
			set
			{
				SetProperty(ref _dragCanvas, value);
			}
		}


		public double DragBorderHeight
		{
			get
			{
				return _dragBorderHeight;
			}
			set
			{
				SetProperty(ref _dragBorderHeight, value);
			}
		}

		public double DragBorderWidth
		{
			get
			{
				return _dragBorderWidth;
			}
			set
			{
				SetProperty(ref _dragBorderWidth, value);
			}
		}

		public double DragElementLeft
		{
			get
			{
				return _DragelementLeft;
			}
			set
			{
				SetProperty(ref _DragelementLeft, value);
			}
		}

		public double DragElementTop
		{
			get
			{
				return _DragelementTop;
			}
			set
			{
				SetProperty(ref _DragelementTop, value);
			}
		}

		public Guid EditorId { get; set; }

		[Import]
		private ExportFactory<DeviceExViewModel> DeviceFactory { get; set; }
		[Import]
		private IModelProvider ModelProvider { get; set; }
		[Import]
		private IPropertyGrid PropertyGrid { get; set; }
		[Import]
		private IProjectManagerService _projectManagerService { get; set; }

		public ObservableCollection<BrivoViaDevice> BrivoViaRunSyncData { get; private set; }
		#endregion

		[Import]
		private DocumentManager DocumentManager { get; set; }


		#region Commands4

		private ICommand _OpenDevice { get; set; }
		private ICommand _AddDevice { get; set; }
		private ICommand _SelectDevice { get; set; }
		private ICommand _ClearSelection { get; set; }
		private ICommand _SelectServices { get; set; }
		private ICommand _OpenDeviceServices { get; set; }

		[Import]
		private DeviceEditorExViewModel _syncAppManager { get; set; }

		#endregion
		private ObservableCollection<DeviceEditorExViewModel> DeviceData { get; set; }
		#region Construction and Destruction

		/// <summary>
		/// Devices and its change handler are set up before the commands and event subscriptions,
		/// because those handlers read Devices.
		/// </summary>
		[ImportingConstructor]
		public EnvironmentViewModel(IEventAggregator eventAggregator, IComponentResolver componentResolver,
			ISnapService snapService, EnvironmentCommandsProxy envCommands)
		{
			_eventAggregator = eventAggregator;
			_componentResolver = componentResolver;
			_snapService = snapService;

			DeviceTypes = new ObservableCollection<string>
			{
				"Device"
			};
			Devices = new ObservableCollection<DeviceExViewModel>();
			Devices.CollectionChanged += Devices_CollectionChanged;

			RegisterCommands(envCommands);

			DeviceData = new ObservableCollection<DeviceEditorExViewModel>();
			DeviceData.Clear();

			_eventAggregator.GetEvent<DocumentAdded>().Subscribe(DocumentAddedEventHandler);
			_eventAggregator.GetEvent<DocumentRemoved>().Subscribe(DocumentRemovedEventHandler);
			_eventAggregator.GetEvent<DocumentRenamed>().Subscribe(DocumentRenamedEventHandler);
			_eventAggregator.GetEvent<DocumentSaved>().Subscribe(DocumentSavedEventHandler);
			_eventAggregator.GetEvent<DeviceRenamedEvent>().Subscribe(OnDeviceRenamedHandler);

			_eventAggregator.GetEvent<AppBlockStatusChangedEvent>().Subscribe(RunningBlocksChangedHandler);
		}

		/// <summary>
		/// The proxy commands are shared by every open environment. To act only for their own
		/// document, the handlers filter by IsActive, by the instance passed, or by membership in
		/// Devices.
		/// </summary>
		private void RegisterCommands(EnvironmentCommandsProxy envCommands)
		{
			_AddDevice = new Prism.Commands.DelegateCommand<object>(AddDeviceCmdHandler);
			_OpenDevice = new Prism.Commands.DelegateCommand<object>(OpenDeviceCmdHandler);
			_SelectDevice = new Prism.Commands.DelegateCommand<object>(SelectDeviceCmdHandler);
			_ClearSelection = new Prism.Commands.DelegateCommand<object>(ClearSelectionCmdHandler);
			_SelectServices = new Prism.Commands.DelegateCommand<object>(ServicesSelectionCmdHandler);

			envCommands.AddDevice.RegisterCommand(_AddDevice);
			envCommands.OpenDevice.RegisterCommand(_OpenDevice);
			envCommands.SelectDevice.RegisterCommand(_SelectDevice);
			envCommands.ClearSelection.RegisterCommand(_ClearSelection);
			envCommands.SelectServices.RegisterCommand(_SelectServices);
		}

		private void UnregisterCommands()
		{
			EnvironmentCommands.AddDevice.UnregisterCommand(_AddDevice);
			EnvironmentCommands.OpenDevice.UnregisterCommand(_OpenDevice);
			EnvironmentCommands.SelectDevice.UnregisterCommand(_SelectDevice);
			EnvironmentCommands.ClearSelection.UnregisterCommand(_ClearSelection);
			EnvironmentCommands.SelectServices.UnregisterCommand(_SelectServices);
		}

		/// <summary>
		/// Devices are deinitialized on every call. Commands and subscriptions are removed only
		/// when the document is closing, so a call with false leaves this instance receiving
		/// commands and events.
		/// </summary>
		public void DeInitialize(bool IsDocumentClosing)
		{
			Devices.ForEach(x => x.DeInitialize());
			if (!IsDocumentClosing) return;
			UnregisterCommands();
			_eventAggregator.GetEvent<DocumentAdded>().Unsubscribe(DocumentAddedEventHandler);
			_eventAggregator.GetEvent<DocumentRemoved>().Unsubscribe(DocumentRemovedEventHandler);
			_eventAggregator.GetEvent<DocumentRenamed>().Unsubscribe(DocumentRenamedEventHandler);
			_eventAggregator.GetEvent<DocumentSaved>().Unsubscribe(DocumentSavedEventHandler);
			_eventAggregator.GetEvent<DeviceRenamedEvent>().Unsubscribe(OnDeviceRenamedHandler);
			_eventAggregator.GetEvent<AppBlockStatusChangedEvent>().Unsubscribe(RunningBlocksChangedHandler);
		}
		#endregion

		/// <summary>
		/// The rename fails when the new name is empty or is already used by another device in this
		/// environment. For example, renaming the second of devices A and B to "A" sets IsError on
		/// it and returns. Otherwise the error is cleared and the rename is forwarded with
		/// device.DeviceName, the new name and the device's index.
		/// </summary>
		private void OnDeviceRenamedHandler(DeviceInfo obj)
		{
			var device = Devices.FirstOrDefault(x => x.DeviceId == obj.DeviceId);
			if (device == null)
			{
				return;
			}

			if (Devices.Where(x => x.DeviceId != obj.DeviceId).Any(x => x.DeviceName == obj.Name) || string.IsNullOrEmpty(obj.Name))
			{
				device.IsError = true;
				return;
			}
			device.IsError = false;
			if(_loading == false)
				_projectManagerService.RenameDevice(EnvironmentName, device.DeviceName, obj.Name, Devices.IndexOf(device));
		}

		private void DocumentSavedEventHandler(DocumentInfo obj)
		{
		}

		/// <summary>
		/// Removing a device definition file removes every instance whose DeviceType equals the
		/// file name without its extension, so a removed "Pump.xml" removes all "Pump" devices. The
		/// collection change marks the editor dirty.
		/// </summary>
		private void DocumentRemovedEventHandler(DocumentInfo obj)
		{
			if (obj.DocumentType != ProjectElementType.Device)
				return;
			var deviceType = Path.GetFileNameWithoutExtension(obj.DocumentPath);
			Devices.RemoveAll(device => device.DeviceType== deviceType);
		}

		private void DocumentAddedEventHandler(DocumentInfo obj)
		{
			if (obj.DocumentType != ProjectElementType.Device) return;
		}

		private void DocumentRenamedEventHandler(DocumentInfo obj)
		{
			if (obj.DocumentType != ProjectElementType.Device) return;
		}

		/// <summary>
		/// Each active device receives the blocks whose runtime device name matches its own, or an
		/// empty list if none match. When monitoring is stopped, the matching payload objects are
		/// set to not running before they are forwarded. The list is copied first so the loop works
		/// on a fixed set.
		/// </summary>
		private void RunningBlocksChangedHandler(List<StartedAppBlocks> environmentBlocks)
		{
			foreach (var device in Devices.Where(x => x.Active == true).ToList())
			{
				var blocks = environmentBlocks.Where(block => block.RuntimeDetail.DeviceName == device.DeviceName).ToList();
				if (blocks.Count > 0 && IsMonitoringMode.IsMonitoringModeStopped)
				{
					blocks.ForEach(x => x.Running = false);
				}
				device.RunningBlocksChanged(blocks);
			}
		}

		private bool CanAddDevice(object arg)
		{
			if (IsActive == false)
				return true;
			
			return !ReadOnly;
		}
		public void DeviceMove(object obj)
		{
			NotifyEnvironmentChanged();
		}
		/// <summary>
		/// Runs only in the active environment and only for a string parameter; the string's value
		/// is not read. The device is created from the resolver's template at 200,200. Its name is
		/// generated from the existing names with "Device" as the base. DeviceId is assigned before
		/// the apps are stamped with it.
		/// </summary>
		private void AddDeviceCmdHandler(object obj)
		{
			if (IsActive == false) return;
			if (!(obj is string))
				return;

			var newDevicePath = _componentResolver.TemplateDevice;
			var newDevice = DeviceFactory.CreateExport().Value;
			newDevice.IsInstance = true;
			newDevice.DeviceId = Guid.NewGuid();
			newDevice.EditorId = EditorId;
			newDevice.Top = 200;
			newDevice.Left = 200;
			newDevice.DeviceType = "Device";
			newDevice.LoadFromFile(newDevicePath);
			newDevice.Active = true;
			newDevice.DeviceName = HelperTools.GenerateUniqueName(Devices.Select(entry => entry.DeviceName).ToList(),
				"Device");
			newDevice.DeviceApps.ForEach(x =>
			{
				x.EditorId = EditorId;
				x.DeviceModelId = newDevice.DeviceId;
			});
			Devices.Add(newDevice);
			if (_loading == false)
			{
				_projectManagerService.AddRemoveDevice(EnvironmentName, newDevice.DeviceName, false);
			}
			SelectDeviceCmdHandler(newDevice);
		}

		/// <summary>
		/// Runs only when the binding's provider equals the literal shown. It then selects, in the
		/// first app of every device, each other service endpoint whose first two parameter values
		/// match this binding's. An exception, such as from a device with no apps, ends the loop.
		/// Endpoints already marked stay selected.
		/// </summary>
		private void ServicesSelectionCmdHandler(object obj)
		{
			try
			{
				var binding = obj as DeviceAppBindingPointVm;
				if (binding == null) return;
				if (binding.BindedService.Provider == "FzUDP")
				{
					string _ipAddress = binding.BindedService.ServiceParameters[0].Value;
					string _portNumber = binding.BindedService.ServiceParameters[1].Value;

					foreach (var device in Devices)
					{
						device.DeviceApps[0].EndPoints.Where(x => x.TargetType == BindingTargetType.service && x.Id != binding.Id
						&& x.BindedService.ServiceParameters.Count > 1 && x.BindedService.ServiceParameters[0].Value == _ipAddress && x.BindedService.ServiceParameters[1].Value == _portNumber
						).ToList().ForEach(x => x.IsSelected = true);
					}
				}
			}
			catch (Exception)
			{

			}

		}

		/// <summary>
		/// The payload's DeviceId is compared with EditorId to pick the target environment. The
		/// dropped file's name without extension becomes both the device type and the base for the
		/// unique name. The device is placed at the drop coordinates.
		/// </summary>
		public void AddDeviceByDragAndDrop(object obj)
		{
			var deviceEventArgs = obj as DeviceEventPayload;
			if (deviceEventArgs == null) return;
			if (EditorId != deviceEventArgs.DeviceId) return;
			var newDevicePath = deviceEventArgs.SourceFile;
			var newDeviceType = Path.GetFileNameWithoutExtension(newDevicePath);
			var newDevice = DeviceFactory.CreateExport().Value;
			newDevice.IsInstance = true;
			newDevice.LoadFromFile(newDevicePath);
			newDevice.EditorId = EditorId;
			newDevice.Top = deviceEventArgs.DropY;
			newDevice.Left = deviceEventArgs.DropX;
			newDevice.DeviceType = newDeviceType;
			newDevice.DeviceName = HelperTools.GenerateUniqueName(Devices.Select(entry => entry.DeviceName).ToList(),
				newDeviceType);
			newDevice.DeviceApps.ForEach(x =>
			{
				x.EditorId = EditorId;
				x.DeviceModelId = newDevice.DeviceId;
			});
			// As in AddDeviceCmdHandler and OnPaste, the project manager is informed outside loading.
			Devices.Add(newDevice);
			if (_loading == false)
			{
				_projectManagerService.AddRemoveDevice(EnvironmentName, newDevice.DeviceName, false);
			}
			SelectDeviceCmdHandler(newDevice);
		}

		/// <summary>
		/// The clipboard is cleared before the selection check. With nothing selected it is left
		/// empty, so a later OnPaste returns.
		/// </summary>
		public void OnCopy()
		{
			if (IsActive == false) return;
			Clipboard.Clear();
			// Only the first selected device is copied, even when several are selected. With none
			// selected, nothing is copied.
			var copyDevice = Devices.FirstOrDefault(dev => dev.IsSelected);
			if (copyDevice == null) return;
			var fzDev = new BrivoViaDevice();
			copyDevice.SaveToModel(fzDev);
			var saveDataJson = JsonConvert.SerializeObject(fzDev);
			System.Windows.Clipboard.SetData("<FzDeviceData>", saveDataJson);
			_pastePosition = 1;
		}

		/// <summary>
		/// The JSON written by OnCopy is read back and loaded into a new device. The saved Position
		/// is parsed; if parsing throws, the base is 0,0, and the offset in finally applies either
		/// way. For example, with Position "100,50" and _pastePosition 1, the device lands at
		/// 115,65 and the next paste at 130,80. If this instance never copied, _pastePosition
		/// starts at 0 and the first paste has no offset.
		/// </summary>
		public void OnPaste()
		{
			if (IsActive == false) return;
			var saveDataJson = System.Windows.Clipboard.GetData("<FzDeviceData>") as string;
			if (string.IsNullOrEmpty(saveDataJson))
				return;
			var fzDev = JsonConvert.DeserializeObject<BrivoViaDevice>(saveDataJson);
			var newDevice = DeviceFactory.CreateExport().Value;
			newDevice.IsInstance = true;
			newDevice.EditorId = EditorId;
			newDevice.LoadDevice(fzDev);
			var loadPos = new Point(0, 0);
			try
			{
				loadPos = Point.Parse(fzDev.Position);
			}
			catch
			{
			}
			finally
			{
				newDevice.Left = loadPos.X + 15 * _pastePosition;
				newDevice.Top = loadPos.Y + 15 * _pastePosition;
			}

			_pastePosition++;
			newDevice.DeviceType = fzDev.Type;
			newDevice.DeviceName = HelperTools.GenerateUniqueName(Devices.Select(entry => entry.DeviceName).ToList(), fzDev.Name);
			newDevice.DeviceApps.ForEach(x =>
			{
				x.EditorId = EditorId;
				x.DeviceModelId = newDevice.DeviceId;
			});
			Devices.Add(newDevice);
			if (_loading == false)
			{
				_projectManagerService.AddRemoveDevice(EnvironmentName, newDevice.DeviceName, false);
			}
			SelectDeviceCmdHandler(newDevice);

		}
		/// <summary>
		/// Acts only when the parameter is this instance. It clears device and endpoint selection
		/// and shows the environment itself in the property grid.
		/// </summary>
		private void ClearSelectionCmdHandler(object obj)
		{
			if (obj as EnvironmentViewModel != this)
				return;

			Devices.ForEach(dev => dev.IsSelected = false);
			Devices.ForEach(dev =>
			{
				dev.IsSelected = false;
				dev.DeviceApps.ForEach(x => x.EndPoints.ForEach(y => y.IsSelected = false));
			});

			ShowSelectionProperties();
			_eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
		}

		/// <summary>
		/// Gives a single selection. Devices from other environments are ignored. Every device and
		/// endpoint is cleared first. Activating the environment refreshes the grid through
		/// IsActive, and ShowSelectionProperties then refreshes it again with the new device
		/// selected.
		/// </summary>
		private void SelectDeviceCmdHandler(object obj)
		{
			var selectedDevice = obj as DeviceExViewModel;
			if (selectedDevice == null)
				return;

			if (Devices.Contains(selectedDevice) == false)
				return;


			Devices.ForEach(dev =>
			{
				dev.IsSelected = false;
				dev.DeviceApps.ForEach(x => x.EndPoints.ForEach(y => y.IsSelected = false));
			});
			if (IsActive == false)
			{
				IsActive = true;
			}
			selectedDevice.IsSelected = true;
			ShowSelectionProperties();
			_eventAggregator?.GetEvent<EditorSelectionChanged>().Publish(EditorId);
		}

		/// <summary>
		/// The device is selected before navigation, so the property grid and selection listeners
		/// match the dashboard being opened.
		/// </summary>
		private void OpenDeviceCmdHandler(object obj)
		{
			var envDevice = obj as DeviceExViewModel;
			if (envDevice == null)
				return;

			if (Devices.Contains(envDevice) == false)
				return;

			SelectDeviceCmdHandler(obj);

			_eventAggregator.GetEvent<NavigateToRequest>().Publish(new NavigationArgs
			{
				EditorId = EditorId,
				Target = NavigationTarget.DeviceDashboard,
				ViewModel = obj
			});
		}

		/// <summary>
		/// Every add, remove or clear of the collection marks the editor dirty, unless loading.
		/// </summary>
		private void Devices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			NotifyEnvironmentChanged();
		}
		/// <summary>
		/// An unknown id leaves all state untouched. _loading is raised before Clear and before the
		/// name and comment are set, so none of them publish EditorGotDirty. The loaded devices are
		/// not reported to the project manager.
		/// </summary>
		public void LoadEnvironment(Guid environmentId)
		{
			var runEnv = ModelProvider.GetEnvironmentModel(environmentId);
			if (runEnv == null)
				return;

			EditorId = environmentId;
			_loading = true;
			Devices.Clear();
			EnvironmentName = runEnv.Name;
			Comment = runEnv.Comment;
			foreach (var device in runEnv.BrivoViaDevice)
			{
				var newDevice = DeviceFactory.CreateExport().Value;
				newDevice.IsInstance = true;
				newDevice.EditorId = environmentId;
				newDevice.LoadDevice(device);
				Devices.Add(newDevice);
			}
			_loading = false;
		}

		/// <summary>
		/// Forwards the change to every app of every device, with dirty notifications suppressed
		/// for the duration.
		/// </summary>
		public void ModificationOfElement(ModifiedElementInfo meInfo)
		{
			_loading = true;
			foreach (var device in Devices)
			{ 
				device.DeviceApps.ForEach(x => x.ModificationOfElement(meInfo));
			}
			_loading = false;
		}
		/// <summary>
		/// The environment model is looked up only to confirm it exists. Only the first app of each
		/// device is renamed.
		/// </summary>
		public void RenameElements(Guid environmentId, ApplicationElementInfo aeInfo)
		{
			var runEnv = ModelProvider.GetEnvironmentModel(environmentId);
			if (runEnv == null)
				return;

			_loading = true;
			foreach (var device in Devices)
			{
				device.DeviceApps[0].RenameElement(aeInfo);
			}
			_loading = false;
		}

		/// <summary>
		/// The model's device list is rebuilt from the current collection in display order before
		/// the file is written. Returns false only when no model exists for the id.
		/// </summary>
		public bool SaveEnvironment(Guid environmentId, string fileName)
		{
			var runEnv = ModelProvider.GetEnvironmentModel(environmentId);
			if (runEnv == null)
				return false;

			runEnv.Name = EnvironmentName;
			runEnv.Comment = Comment;
			runEnv.BrivoViaDevice.Clear();
			foreach (var device in Devices)
			{
				var saveData = new BrivoViaDevice();
				device.SaveToModel(saveData);
				runEnv.BrivoViaDevice.Add(saveData);
			}
			runEnv.SaveToFile(fileName);
			return true;
		}

		/// <summary>
		/// EditorId is the payload, so listeners can tell which open document became dirty.
		/// </summary>
		private void NotifyEnvironmentChanged()
		{
			if (_loading)
				return;

			_eventAggregator?.GetEvent<EditorGotDirty>().Publish(EditorId);
		}

		private void ChangeRunMode()
		{
			// RunMode drives ReadOnly, which is pushed to every device; a value other than Editor
			// or Monitor throws.
			switch (RunMode)
			{
				case RunMode.Editor:
					ReadOnly = false;
					break;
				case RunMode.Monitor:
					ReadOnly = true;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// With several devices selected, only the first in collection order is shown in the grid.
		/// </summary>
		private void ShowSelectionProperties()
		{
			var selDevice = Devices.FirstOrDefault(dev => dev.IsSelected);
			if (selDevice != null)
				PropertyGrid.AttachToObject(selDevice);
			else
				PropertyGrid.AttachToObject(this);
		}

		/// <summary>
		/// Normalizes two drag corners into a top-left point plus a positive size. For example, pt1
		/// (50,80) and pt2 (10,100) give left 10, top 80, width 40 and height 20.
		/// </summary>
		public void UpdateDragSelectionRect(Point pt1, Point pt2)
		{
			double x, y, width, height;

			if (pt2.X < pt1.X)
			{
				x = pt2.X;
				width = pt1.X - pt2.X;
			}
			else
			{
				x = pt1.X;
				width = pt2.X - pt1.X;
			}

			if (pt2.Y < pt1.Y)
			{
				y = pt2.Y;
				height = pt1.Y - pt2.Y;
			}
			else
			{
				y = pt1.Y;
				height = pt2.Y - pt1.Y;
			}

			DragElementLeft = x;
			DragElementTop = y;
			DragBorderWidth = width;
			DragBorderHeight = height;
		}

		/// <summary>
		/// Hides the drag canvas and adds each device that intersects the rectangle to the current
		/// selection, without clearing devices already selected. A width above 30 is shortened by
		/// 20, so 50 becomes 30 while 30 stays 30. Each device is tested as a 100 by 200 box at its
		/// Left and Top. When more than one device ends up selected, IsDeviceSelected is cleared on
		/// all of them.
		/// </summary>
		public void ApplyDragSelectionRect()
		{

			DragCanvas = Visibility.Collapsed;
			var dragLeft = DragElementLeft;
			var dragTop = DragElementTop;
			var dragWidth = DragBorderWidth > 30? DragBorderWidth - 20: DragBorderWidth;
			var dragHeight = DragBorderHeight;

			Rect dragRect = new Rect(dragLeft, dragTop, dragWidth, dragHeight);
			foreach (var device in Devices)
			{
				Rect deviceRect = new Rect(device.Left, device.Top, 100, 200);
				if (dragRect.IntersectsWith(deviceRect))
				{
					device.IsSelected = true;
				}
			}


			int count = Devices.Where(dev => dev.IsSelected == true).ToList().Count;
			if (count > 1)
			{
				Devices.ForEach(dev => dev.IsDeviceSelected = false);
			}
		}
	}
}
