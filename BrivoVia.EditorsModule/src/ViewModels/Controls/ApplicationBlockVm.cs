/*
 * Backs the canvas editor for one application block: it loads a stored block model into a manager
 * object, mirrors the manager's function blocks, IO blocks, connectors and end points for binding,
 * and writes them back to the model on save. Edits to the element collections raise change and
 * undo/redo-count events through the event aggregator, except while the _loading flag is set.
 * Clicks and drag rectangles drive selection in the manager and choose what the property grid
 * shows. Copy serializes the selection to JSON on the clipboard; paste reads it back with renamed
 * elements and shifted coordinates. Initialize must run after imports are satisfied, because the
 * bound collections come from the injected manager.
 */
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Services.Controls;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;
using BrivoVia.Infrastructure;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.Toolbox;
using BrivoVia.Infrastructure.Interfaces;
using Newtonsoft.Json;
using ApplicationBlock = BrivoVia.Editors.Infrastructure.ABDefinition.ApplicationBlock;
using FunctionBlock = BrivoVia.Editors.Infrastructure.ABDefinition.FunctionBlock;
using IOBlock = BrivoVia.Editors.Infrastructure.ABDefinition.IOBlock;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class ApplicationBlockVm : BindableBase
	{
		#region Members

		private string _applicationType;
		private ApplicationBlockTarget _target;
		private string _comment;
		private Cursor _toolCursor;
		private EditorType _editorType;

		private Visibility _dragCanvas;
		
		private double _dragBorderHeight;
		private double _dragBorderWidth;
		private double _DragelementLeft;
		private double _DragelementTop;
		private bool _isActive;

		private double _canvasWidth;
		private double _canvasHeight;

		/// <summary>
		/// Offset added to every pasted coordinate; copy resets it to 30 and each paste raises it
		/// by 30, so repeated pastes do not stack on the same spot.
		/// </summary>
		private int _pasteCounter;
		/// <summary>
		/// While true, ApplicationType skips the project rename and ApplicationChanged publishes
		/// nothing, so loads and manager-driven edits are not reported as user changes.
		/// </summary>
		private bool _loading;
		/// <summary>
		/// Set after a drag selection or paste; while true, ChangeSelection ignores clicks on
		/// elements and connectors so the group selection survives, and a click on empty canvas
		/// clears it.
		/// </summary>
		private bool _isRectangleSelectionEnable;

		#endregion

		#region Properties

		public Guid ApplicationId { get; private set; }

		public string ApplicationType
		{
			get => _applicationType;
			// Outside loading, a new name first renames the block's file through the project
			// manager; the stored name changes only if that rename reports success, otherwise the
			// old name stays.
			set
			{
				if (_loading)
				{
					SetProperty(ref _applicationType, value);
				}
				else
				{
					var filePath = ModelProvider.GetApplicationBlockFile(ApplicationId);
					var errorMsg = string.Empty;

					if (ProjectManager.RenameProjectElement(ProjectElementType.ApplicationBlock, filePath, value, ref errorMsg))
					{
						SetProperty(ref _applicationType, value);
					}
				}
			}
		}

		public ApplicationBlockTarget Target
		{
			get => _target;
			// The manager gets every assigned target, even one equal to the current value.
			set
			{
				SetProperty(ref _target, value);
				Manager.Target = value;
			}
		}

		public string Comment
		{
			get => _comment;
			set
			{
				SetProperty(ref _comment, value);
				ApplicationChanged();
			}
		}

		public Cursor ToolCursor
		{
			get => _toolCursor;
			set => SetProperty(ref _toolCursor, value);
		}


		public EditorType EditorType
		{
			get => _editorType;
			// The manager is updated before the local field, so it already holds the new type when
			// PropertyChanged fires.
			set
			{
				Manager.EditorType = value;
				SetProperty(ref _editorType, value);
			}
		}

		public Visibility DragCanvas
		{
			get => _dragCanvas;
			set => SetProperty(ref _dragCanvas, value);
		}

		public double DragBorderHeight
		{
			get => _dragBorderHeight;
			set => SetProperty(ref _dragBorderHeight, value);
		}

		public double DragBorderWidth
		{
			get => _dragBorderWidth;
			set => SetProperty(ref _dragBorderWidth, value);
		}

		public double DragElementLeft
		{
			get => _DragelementLeft;
			set => SetProperty(ref _DragelementLeft, value);
		}

		public double DragElementTop
		{
			get => _DragelementTop;
			set => SetProperty(ref _DragelementTop, value);
		}

		public bool IsActive
		{
			get => _isActive;
			// No SetProperty here, so bindings are not notified; instead the toolbox hears the new
			// state, the manager follows, and the property grid is refreshed for the current
			// selection.
			set
			{
				_isActive = value;
				EventAggregator.GetEvent<ToolBoxSelectionOnActiveEditor>().Publish(new EditorInfo()
				{
					EditorName = ActiveEditorType.AppBlockEditor, IsActive = _isActive
				});
				Manager.IsActive = value;
				ShowSelectionProperties();
			}
		}

		public double CanvasWidth
		{
			get => _canvasWidth;
			set => SetProperty(ref _canvasWidth, value);
		}

		public double CanvasHeight
		{
			get => _canvasHeight;
			set => SetProperty(ref _canvasHeight, value);
		}
		#endregion
		#region Exported Properties

		[Import]
		public IEventAggregator EventAggregator { get; set; }

		[Import]
		private ApplicationManager Manager { get; set; }

		public ObservableCollection<ApplicationBlockElementVm<InterfaceViewModel>> FunctionBlocks => Manager.FunctionBlocks;

		public ObservableCollection<ApplicationBlockElementVm<IoBlockViewModel>> IoBlocks => Manager.IoBlocks;

		public ObservableCollection<ApplicationBlockConnectorVm> Connectors => Manager.Connectors;

		public ObservableCollection<ApplicationBlockEndPointVm> EndPoints => Manager.EndPoints;

		public ObservableCollection<UndoRedoItems> UndoRedo => Manager.UndoRedoAction;

		public ICommand DeleteSelectionCommand { get; set; }

		[Import]
		private IModelProvider ModelProvider { get; set; }

		[Import]
		private IProjectManagerService ProjectManager { get; set; }

		[Import]
		private IPropertyGrid PropertyGrid { get; set; }

		#endregion 

		#region Private Properties

		private IEventAggregator _eventAggregator { get; set; }

		#endregion

		#region CTOR / Init

		[ImportingConstructor]
		public ApplicationBlockVm(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			eventAggregator.GetEvent<EnterToolMode>().Subscribe(EnterToolModeHandler);
			eventAggregator.GetEvent<ExitToolMode>().Subscribe(ExitToolModeHandler);

		}

		/// <summary>
		/// Initial method to be called when canvas is loaded
		/// </summary>
		public void Initialize()
		{
			// Any add, remove or reset in these three manager collections counts as an application
			// change.
			FunctionBlocks.CollectionChanged += OnCollectionChanged;
			Connectors.CollectionChanged += OnCollectionChanged;
			IoBlocks.CollectionChanged += OnCollectionChanged;
		}

		/// <summary>
		/// Method to be called before closing the editor document.
		/// </summary>
		/// <param name="IsDocumentClosing">True when closing the editor document.</param>
		public void DeInitialize(bool IsDocumentClosing)
		{
			// The manager is always deinitialized; event and collection handlers are detached only
			// when the document is actually closing.
			Manager.DeInitialize(IsDocumentClosing);
			if (IsDocumentClosing)
			{
				_eventAggregator.GetEvent<EnterToolMode>().Unsubscribe(EnterToolModeHandler);
				_eventAggregator.GetEvent<ExitToolMode>().Unsubscribe(ExitToolModeHandler);

				FunctionBlocks.CollectionChanged -= OnCollectionChanged;
				Connectors.CollectionChanged -= OnCollectionChanged;
				IoBlocks.CollectionChanged -= OnCollectionChanged;
			}
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			ApplicationChanged();
		}

		#endregion

		#region Save / Selection

		/// <summary>
		/// Nothing is saved if the provider has no model for ApplicationId. Otherwise each list in
		/// the model is cleared and rebuilt from the current view models, with numbers written as
		/// invariant-culture strings, and then written to fileName.
		/// </summary>
		public void Save(string fileName)
		{
			var model = ModelProvider.GetApplicationBlockModel(ApplicationId);

			if (model == null) return;
			model.Comment = Comment;
			model.Target = Target.ToString();
			model.FunctionBlocks.Clear();
			foreach (var item in FunctionBlocks.Select(fb => new FunctionBlock
			{
				Location = new Location
				{
					X = fb.Left.ToString(CultureInfo.InvariantCulture),
					Y = fb.Top.ToString(CultureInfo.InvariantCulture)
				},
				Name = fb.Name,
				TypeSource = fb.TypeSource.ToString(),
				Path = fb.RelativePath,
				Comment = fb.Comment,
				Locked = fb.Locked.ToString(CultureInfo.InvariantCulture)
			}))
			{
				model.FunctionBlocks.Add(item);
			}
			model.Connectors.Clear();
			foreach (var conn in Connectors)
			{
				var entry = new Editors.Infrastructure.ABDefinition.Connector();
				if (!string.IsNullOrEmpty(conn.Source))
				{
					// Endpoint names are split at dots: the first part is the block name and the
					// second the interface element, for example "Timer1.IN" gives block Timer1 and
					// element IN.
					var terminalSplit = conn.Source.Split('.');
					entry.Terminal.FunctionBlock = terminalSplit[0];
					entry.Terminal.InterfaceElement = terminalSplit[1];
					entry.Terminal.MinLength = conn.GetSegmentLen(SegmentBehaviour.Source).ToString(CultureInfo.InvariantCulture);
					entry.Terminal.Type = TerminalType.Source;
				}
				if (!string.IsNullOrEmpty(conn.Destination))
				{
					var terminalSplit = conn.Destination.Split('.');
					entry.Terminal1.FunctionBlock = terminalSplit[0];
					entry.Terminal1.InterfaceElement = terminalSplit[1];
					entry.Terminal1.MinLength = conn.GetSegmentLen(SegmentBehaviour.Destination).ToString(CultureInfo.InvariantCulture);
					entry.Terminal1.Type = TerminalType.Destination;
				}
				// Only fixed points and end points are stored; the other point types are not
				// written.
				foreach (var point in conn.Points.Where(point => point.PointType == ConnectorPointType.FixedPoint || point.PointType == ConnectorPointType.EndPoint))
				{
					entry.Points.Add(new Location {X = point.X.ToString(CultureInfo.InvariantCulture), Y = point.Y.ToString(CultureInfo.InvariantCulture)});
				}

				if (!entry.Points.Any())
				{
					//Some connectors doesn't have the start and end points defined!!!
					var tempPoints = conn.Points.Where(pt => pt.Behaviour == ConnectorPointBehaviour.ClampedSource).ToList();
					// Fallback for a connector without stored points: with exactly two
					// clamped-source points, one point is written midway in X at the first point's
					// Y, for example X 100 and 151 give (int)125.5 = 125.
					if (tempPoints.Count == 2)
					{
						var ptone = tempPoints[0];
						var pttwo = tempPoints[1];
						var xVal = (int) ((ptone.X + pttwo.X) / 2);

						entry.Points.Add(new Location {X = xVal.ToString(CultureInfo.InvariantCulture), Y = ptone.Y.ToString(CultureInfo.InvariantCulture)});
					}
				}

				model.Connectors.Add(entry);
			}
			model.Settings.Clear();
			foreach (var fbEntry in FunctionBlocks)
			{
				// Only data inputs with a non-empty value become settings; sealed inputs are saved
				// as Seal, the rest as Set.
				foreach (var dataIn in fbEntry.ElementDetails.DataInModels.Where(dataIn => !string.IsNullOrEmpty(dataIn.DataValue)))
				{
					model.Settings.Add(new BrivoVia.Editors.Infrastructure.ABDefinition.Setting
					{
						FunctionBlock = fbEntry.Name,
						InterfaceElement = dataIn.DataName,
						Value = dataIn.DataValue,
						Type = dataIn.Sealed ? SettingType.Seal : SettingType.Set
					});
				}
			}

			model.IOBlocks.Clear();
			// Unnamed IO blocks are skipped.
			foreach (var port in IoBlocks.Where(port => !string.IsNullOrEmpty(port.Name)))
			{
				string path;
				// For this map type the path is rebuilt from MapTypes plus ".map" and also written
				// back to the port, so saving changes the view model's RelativePath as well.
				if (port.MapType == DataMapType.BrivoVia)
				{
					path = port.ElementDetails.MapTypes.ToString() + ".map";
					port.RelativePath = path;
				}
				else
				{
					path = port.RelativePath;
				}
				model.IOBlocks.Add(new IOBlock()
				{
					Location = new Location
					{
						X = port.Left.ToString(CultureInfo.InvariantCulture),
						Y = port.Top.ToString(CultureInfo.InvariantCulture)
					},
					Name = port.Name,
					Path = path,
					TypeSource = port.ElementDetails.DataMapTypeEditor.ToString(),
					Comment = port.Comment,
					Target = port.ElementDetails.Target
				});
			}

			model.SaveToFile(fileName);
		}

		public bool HasSelection()
		{
			return Manager.HasSelection();
		}

		public void DeleteSelection()
		{
			// Ignored when the editor is inactive; the property grid is refreshed afterwards
			// because the deleted items may have been on show.
			if (!IsActive) return;
			Manager.DeleteSelection();
			ShowSelectionProperties();
		}

		private void ShowSelectionProperties()
		{
			// An inactive editor leaves the property grid alone; otherwise it shows the manager's
			// selection or, with nothing selected, this view model.
			if (!IsActive) return;

			if (Manager.HasSelection())
			{
				Manager.ShowSelectionProperties();
			}
			else
			{
				PropertyGrid.AttachToObject(this);
			}
		}

		private void EnterToolModeHandler(ToolEventInfo tei)
		{
			if (!IsActive) return;
			ToolCursor = Cursors.Pen;
		}

		private void ExitToolModeHandler(ToolEventInfo tei)
		{
			if (!IsActive) return;
			ToolCursor = Cursors.Arrow;
		}

		#endregion 

		#region Load By Model

		/// <summary>
		/// _loading stays true for the whole load, so the setters below neither rename the project
		/// file nor publish change events.
		/// </summary>
		public void LoadFromModel(Guid modelId)
		{
			_loading = true;
			Manager.Reset();
			var appBlock = ModelProvider.GetApplicationBlockModel(modelId);
			if (appBlock == null) return;
			ApplicationId = modelId;
			ApplicationType = appBlock.Name;
			Comment = appBlock.Comment;
			// An unknown or empty target string falls back to Core. The parse ignores case.
			Target = Enum.TryParse<ApplicationBlockTarget>(appBlock.Target, true, out ApplicationBlockTarget value) ? value : ApplicationBlockTarget.Core;
			Manager.AppId = ApplicationId;
			foreach (var fb in appBlock.FunctionBlocks)
			{
				// Blocks are added before connectors so connector terminals can refer to blocks
				// that already exist, and settings come last because they target block data
				// inputs.
				Manager.AddFunctionBlock(fb, EditorType);
			}
			foreach (var io in appBlock.IOBlocks)
			{
				Manager.AddIoBlock(io, EditorType);
			}
			foreach (var connector in appBlock.Connectors)
			{
				Manager.AddConnector(connector);
			}
			foreach (var ds in appBlock.Settings)
			{
				Manager.SetFunctionBlockDataValue(ds.FunctionBlock, ds.InterfaceElement, ds.Value, ds.Type, ValueSourceType.Configuration);
			}

			var selectFunctionBlock = FunctionBlocks.Select(fb => fb.Left);
			var selectIoBlock = IoBlocks.Select(io => io.Left);
			// The canvas grows to the largest Left of all blocks plus 200; the extra 0.0 keeps Max
			// from throwing on an empty block. Example: Lefts 100 and 450 give a width of 650; no
			// blocks give 200.
			var valueCanvasWidth = selectFunctionBlock.Concat(selectIoBlock).Concat(new [] { 0.0 }).Max();
			CanvasWidth = valueCanvasWidth + 200;

			var selectFunctionBlockTop = FunctionBlocks.Select(fb => fb.Top);
			var selectIoBlockTop = IoBlocks.Select(io => io.Top);
			// Height is sized the same way from the largest Top.
			var valueCanvasHeight = selectFunctionBlockTop.Concat(selectIoBlockTop).Concat(new[] { 0.0 }).Max();
			CanvasHeight = valueCanvasHeight + 200;

			_loading = false;
		}

		#endregion


		#region Selections

		public void ClearSelection()
		{
			Manager.ClearSelection();
		}

		public void ChangeSelection(object source, MouseEventArgs args)
		{
			// Hit-tests at the mouse position, then walks up the visual tree from the hit element
			// to find the control that owns it.
			var relativeTo = source as UIElement;
			var element = relativeTo?.InputHitTest(args.GetPosition(relativeTo));
			if (element == null) return;

			var elementVm = HelperTools.FindAnchestor<InterfaceControl>(element as DependencyObject)?.DataContext as IElementBase
				?? HelperTools.FindAnchestor<MapControl>(element as DependencyObject)?.DataContext as IElementBase;

			if (elementVm != null)
			{
				if (_isRectangleSelectionEnable)
				{
					return;
				}
				// Left Ctrl toggles the element in the current selection; a plain click selects
				// only this element.
				if (Keyboard.IsKeyDown(Key.LeftCtrl))
				{
					Manager.ChangeSelectionForElement(elementVm.Id);

				}
				else
				{
					Manager.SelectElement(elementVm.Id);

				}
				// If the toggle left nothing selected, the property grid falls back to this view
				// model.
				if (!Manager.HasSelection())
				{
					PropertyGrid.AttachToObject(this);
				}
			}
			else if (HelperTools.FindAnchestor<ApplicationBlockConnector>(element as DependencyObject)?.DataContext is ApplicationBlockConnectorVm connectorVm)
			{
				if (_isRectangleSelectionEnable)
				{
					return;
				}
				if (Keyboard.IsKeyDown(Key.LeftCtrl))
				{
					Manager.ChangeSelectionForConnector(connectorVm.Id);
				}
				else
				{
					Manager.SelectConnector(connectorVm.Id);
				}
				if (!Manager.HasSelection())
				{
					PropertyGrid.AttachToObject(this);
				}
			}
			else
			{
				// A click on empty canvas ends any drag or paste selection mode and clears the
				// selection.
				_isRectangleSelectionEnable = false;
				ClearSelection();
				PropertyGrid.AttachToObject(this);
			}
		}

		#endregion

		#region Model methods

		private void ApplicationChanged()
		{
			if (_loading)
				return;

			// Undo/redo counts are published only when the shared undo list has an entry for this
			// application; the Changed event is published either way.
			var temp = UndoRedo.FirstOrDefault(x => x.AppID == ApplicationId);

			if (temp != null)
			{
				int undoCounter = temp.UndoStackEvent.Count;
				int redoCounter = temp.RedoStackEvent.Count;

				EventAggregator.GetEvent<EDocumentEnableUndoCommand>().Publish(new UndoRedoEventCounter() {UndoCounter = undoCounter, RedoCounter = redoCounter});
			}
			EventAggregator.GetEvent<ApplicationEvent>().Publish(new ApplicationEventPayload
			{
				AppId = ApplicationId,
				Type = ApplicationEventType.Changed
			});
		}

		public void ModificationOfElement(ModifiedElementInfo meInfo)
		{
			// The flag suppresses the change events the manager's edits would trigger through the
			// collection handlers.
			_loading = true;
			Manager.ModificationOfElement(meInfo);
			_loading = false;
		}

		public void RenameElement(ApplicationElementInfo aeInfo)
		{
			_loading = true;
			Manager.RenameElement(aeInfo);
			_loading = false;
		}

		public void ChangeType(string newType)
		{
			_loading = true;
			// Setting the flag first skips the project rename, so only the displayed type changes.
			ApplicationType = newType;
			_loading = false;
		}

		#endregion

		#region Drag Selection

		/// <summary>
		/// Normalizes two corner points into a left/top origin with positive size. Example: pt1
		/// (50,80) and pt2 (10,20) give left 10, top 20, width 40, height 60.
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

		public void ApplyDragSelectionRect()
		{
			_isRectangleSelectionEnable = true;

			DragCanvas = Visibility.Collapsed;

			var elementName = "";

			var xMin = DragElementLeft;
			var yMin = DragElementTop;
			// Rectangles wider than 30 lose 20 units of width, for example 100 becomes 80, while
			// 25 stays 25; the connector test below uses the same reduced right edge.
			var width = DragBorderWidth > 30 ? DragBorderWidth - 20 : DragBorderWidth;
			var height = DragBorderHeight;

			var selection = new Rect(xMin, yMin, width, height);

			var xMax = xMin + width;
			var yMax = yMin + height;

			ClearSelection();

			//Function Blocks
			foreach (var fb in Manager.FunctionBlocks)
			{
				elementName = string.Empty;
				// The block's height is estimated from the end point of the last element in its
				// longer interface list; when both lists are the same length the output list wins,
				// as its check runs second.
				if (fb.ElementDetails.DataInModels.Count > 0 && fb.ElementDetails.DataInModels.Count >= fb.ElementDetails.DataOutModels.Count)
				{
					elementName = $"{fb.Name}.{fb.ElementDetails.DataInModels.Last().DataName}";
				}
				if (fb.ElementDetails.DataOutModels.Count > 0 && fb.ElementDetails.DataOutModels.Count >= fb.ElementDetails.DataInModels.Count)
				{
					elementName = $"{fb.Name}.{fb.ElementDetails.DataOutModels.Last().DataName}";
				}
				var endPoint = Manager.GetEndPointConnectionPoint(elementName);
				// A zero Y from the end-point lookup is replaced by the block's own top, so the
				// height becomes just 10.
				endPoint.Y= endPoint.Y == 0 ? fb.ElementTop : endPoint.Y;

				// Function blocks are tested as 170 units wide; IO blocks below use 70.
				Rect rect = new Rect(fb.ElementLeft, fb.ElementTop, 170, Math.Abs(endPoint.Y - fb.ElementTop) + 10);

				Rect.Intersect(selection, rect);

				if (selection.IntersectsWith(rect))
				{
					fb.ElementDetails.Selected = true;
				}
			}

			//IO Blocks
			foreach (var io in Manager.IoBlocks)
			{
				elementName = string.Empty;
				if (io.ElementDetails.DataModels.Count > 0)
				{
					elementName = $"{io.Name}.{io.ElementDetails.DataModels.Last().DataName}";
				}
				var endPoint = Manager.GetEndPointConnectionPoint(elementName);
				Rect rect = new Rect(io.ElementLeft, io.ElementTop, 70, Math.Abs(endPoint.Y - io.ElementTop) + 10);

				Rect.Intersect(selection, rect);

				if (selection.IntersectsWith(rect))
				{
					io.ElementDetails.Selected = true;
				}
			}
			//Connectors.
			foreach (var connector in Manager.Connectors)
			{
				// A connector is selected when any of its points lies strictly inside the
				// rectangle; a point on the edge does not count.
				if (connector.Points.Any(point => point.X > xMin && point.X < xMax && point.Y > yMin && point.Y < yMax))
				{
					connector.Selected = true;
				}
			}

			// Selection mode stays on only if something was picked, so the next click on an
			// element does not replace the group.
			_isRectangleSelectionEnable = Manager.HasSelection();

	
			_eventAggregator.GetEvent<ApplicationEvent>().Publish(new ApplicationEventPayload
			{
				Type = ApplicationEventType.SelectionChanged,
				AppId = ApplicationId
			});
		}


		#endregion

		#region Context Menu Operations

		public void OnCopy()
		{
			// A fresh copy restarts the paste offset, so its first paste lands 30 units right and
			// down of the source.
			_pasteCounter = 30;

			Clipboard.Clear();

			var appData = new ApplicationBlock();
			// Function blocks named E_RESTART are left out of the copy.
			foreach (var item in Manager.SelectedFunctionBlocks.Where(x => x.Name != "E_RESTART")
				.Select(fb => new FunctionBlock
				{
					Location = new Location
					{
						X = fb.Left.ToString(CultureInfo.InvariantCulture),
						Y = fb.Top.ToString(CultureInfo.InvariantCulture)
					},
					Name = fb.Name,
					TypeSource = fb.TypeSource.ToString(),
					Path = fb.RelativePath,
					Comment = fb.Comment,
					Locked = fb.Locked.ToString(CultureInfo.InvariantCulture)
				}))
			{
				appData.FunctionBlocks.Add(item);
			}

			// Connectors are serialized the same way as in Save, including the fallback for
			// connectors without stored points.
			foreach (var conn in Connectors.Where(x => x.Selected).ToList())
			{
				var entry = new BrivoVia.Editors.Infrastructure.ABDefinition.Connector();
				if (!string.IsNullOrEmpty(conn.Source))
				{
					var terminalSplit = conn.Source.Split('.');
					entry.Terminal.FunctionBlock = terminalSplit[0];
					entry.Terminal.InterfaceElement = terminalSplit[1];
					entry.Terminal.MinLength = conn.GetSegmentLen(SegmentBehaviour.Source).ToString(CultureInfo.InvariantCulture);
					entry.Terminal.Type = TerminalType.Source;
				}
				if (!string.IsNullOrEmpty(conn.Destination))
				{
					var terminalSplit = conn.Destination.Split('.');
					entry.Terminal1.FunctionBlock = terminalSplit[0];
					entry.Terminal1.InterfaceElement = terminalSplit[1];
					entry.Terminal1.MinLength = conn.GetSegmentLen(SegmentBehaviour.Destination).ToString(CultureInfo.InvariantCulture);
					entry.Terminal1.Type = TerminalType.Destination;
				}
				foreach (var point in conn.Points.Where(point => point.PointType == ConnectorPointType.FixedPoint || point.PointType == ConnectorPointType.EndPoint))
				{
					entry.Points.Add(new Location { X = point.X.ToString(CultureInfo.InvariantCulture), Y = point.Y.ToString(CultureInfo.InvariantCulture) });
				}

				if (!entry.Points.Any())
				{
					//Some connectors doesn't have the start and end points defined!!!
					var tempPoints = conn.Points.Where(pt => pt.Behaviour == ConnectorPointBehaviour.ClampedSource).ToList();
					if (tempPoints.Count == 2)
					{
						var ptone = tempPoints[0];
						var pttwo = tempPoints[1];
						var xVal = (int)((ptone.X + pttwo.X) / 2);

						entry.Points.Add(new Location { X = xVal.ToString(CultureInfo.InvariantCulture), Y = ptone.Y.ToString(CultureInfo.InvariantCulture) });
					}
				}

				appData.Connectors.Add(entry);
			}

			foreach (var fbEntry in Manager.SelectedFunctionBlocks)
			{
				foreach (var dataIn in fbEntry.ElementDetails.DataInModels.Where(dataIn => !string.IsNullOrEmpty(dataIn.DataValue)))
				{
					appData.Settings.Add(new BrivoVia.Editors.Infrastructure.ABDefinition.Setting
					{
						FunctionBlock = fbEntry.Name,
						InterfaceElement = dataIn.DataName,
						Value = dataIn.DataValue,
						Type = dataIn.Sealed ? SettingType.Seal : SettingType.Set
					});
				}
			}

			foreach (var port in Manager.SelectedIoBlocks)
			{
				string path;
				if (port.MapType == DataMapType.BrivoVia)
				{
					path = port.ElementDetails.MapTypes.ToString() + ".map";
					port.RelativePath = path;
				}
				else
				{
					path = port.RelativePath;
				}
				appData.IOBlocks.Add(new IOBlock()
				{
					Location = new Location
					{
						X = port.Left.ToString(CultureInfo.InvariantCulture),
						Y = port.Top.ToString(CultureInfo.InvariantCulture)
					},
					Name = port.Name,
					Path = path,
					TypeSource = port.ElementDetails.DataMapTypeEditor.ToString(),
					Comment = port.Comment,
					Target = port.ElementDetails.Target
				});
			}


			string appDataJson = JsonConvert.SerializeObject(appData);

			// The JSON text is put on the clipboard under a custom format name that OnPaste reads
			// back; the selection is then cleared.
			Clipboard.SetData("<FzAppData>", appDataJson);
			ClearSelection();

		}

		/// <summary>
		/// Pasted items are added to the manager in order (blocks, IO blocks, connectors,
		/// settings), each block or IO block under a name from GenerateUniqueName. References in
		/// the clipboard data are rewritten from the old name to the new one before connectors and
		/// settings are added, so they attach to the pasted copies.
		/// </summary>
		public void OnPaste()
		{
			ClearSelection();

			var pasteData = Clipboard.GetData("<FzAppData>") as string;

			// Nothing happens when the clipboard has no text in the custom format.
			if (string.IsNullOrEmpty(pasteData)) return;

			var appData = JsonConvert.DeserializeObject<ApplicationBlock>(pasteData);

			foreach (var entry in appData.FunctionBlocks)
			{
				entry.Location.X = TryToParseStringToNumb(entry.Location.X, _pasteCounter);
				entry.Location.Y = TryToParseStringToNumb(entry.Location.Y, _pasteCounter);
				var oldName = entry.Name;
				entry.Name = Manager.GenerateUniqueName(entry.Name);
				Manager.AddFunctionBlock(entry, EditorType);
				// Each newly added block is marked selected so the pasted group ends up selected.
				Manager.FunctionBlocks.Where(x => x.Name == entry.Name).ToList().ForEach(x => x.ElementDetails.Selected = true);
				appData.Connectors.Where(x => x.Terminal.FunctionBlock == oldName).ToList().ForEach(x => x.Terminal.FunctionBlock = $"{entry.Name}");
				appData.Connectors.Where(x => x.Terminal1.FunctionBlock == oldName).ToList().ForEach(x => x.Terminal1.FunctionBlock = $"{entry.Name}");
				appData.Settings.Where(x => x.FunctionBlock == oldName).ToList().ForEach(x => x.FunctionBlock = entry.Name);
			}

			foreach (var port in appData.IOBlocks)
			{
				port.Location.X = TryToParseStringToNumb(port.Location.X, _pasteCounter);
				port.Location.Y = TryToParseStringToNumb(port.Location.Y, _pasteCounter);
				var oldName = port.Name;

				port.Name = Manager.GenerateUniqueName(port.Name);
				Manager.AddIoBlock(port, EditorType);
				Manager.IoBlocks.Where(x => x.Name == port.Name).ToList().ForEach(x => x.ElementDetails.Selected = true);
				appData.Connectors.Where(x => x.Terminal.FunctionBlock == oldName).ToList().ForEach(x => x.Terminal.FunctionBlock = $"{port.Name}");
				appData.Connectors.Where(x => x.Terminal1.FunctionBlock == oldName).ToList().ForEach(x => x.Terminal1.FunctionBlock = $"{port.Name}");
			}

			foreach (var connector in appData.Connectors)
			{
				foreach (var point in connector.Points)
				{
					// Connector points are shifted by the same offset as the blocks, so the
					// routing stays aligned with them.
					point.X = TryToParseStringToNumb(point.X, _pasteCounter);
					point.Y = TryToParseStringToNumb(point.Y, _pasteCounter);
				}
				Manager.AddConnector(connector);
			}

			foreach (var data in appData.Settings)
			{
				Manager.SetFunctionBlockDataValue(data.FunctionBlock, data.InterfaceElement, data.Value, data.Type, ValueSourceType.Configuration);
			}

			// Selection mode is turned on so the pasted group stays selected, and the offset grows
			// by 30 for the next paste.
			_isRectangleSelectionEnable = true;
			_pasteCounter = _pasteCounter + 30;
		}

		/// <summary>
		/// Parses with the invariant culture and adds the offset. Example: "120" with counter 30
		/// gives "150"; an unparsable string counts as 0 and gives "30".
		/// </summary>
		private string TryToParseStringToNumb(string value, int counter)
		{
			double numb = 0;
			double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out numb);
			return (numb + counter).ToString(CultureInfo.InvariantCulture);
		}

		#endregion
	}
}
