/*
 * View models for an application block placed in the device editor, and for its editable settings.
 * LoadFromModel copies a stored Block into the view model. It then calls LoadTypeDefaults to build
 * the input and output binding points and the setting list from the block type's definition, and
 * finally overwrites setting values with the stored ones. SaveToModel writes the state back. The
 * inherited Loading flag is raised during loading, which holds back the base class's name
 * validation and AppChanged notices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Windows;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    /// <summary>
    /// A single named block setting. Every assignment to Value, including the one in an object
    /// initializer, publishes AppChanged for its app, and there is no loading check here.
    /// </summary>
    public class BlockSetting : BindableBase
    {
        private string _value;
        private readonly Guid _appId;
        private readonly IEventAggregator _eventAggregator;

        public string Name { get; set; }
        public string Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value); NotifyAppChanged();
            }
        }

        public BlockSetting(Guid appId,IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _appId = appId;
        }

        void NotifyAppChanged()
        {
            _eventAggregator.GetEvent<AppChanged>().Publish(_appId);
        }
    }

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class DeviceAppBlockVm : DeviceAppElementVm
    {
        [Import]
        private IModelProvider _modelProvider;

        public List<BlockSetting> BlockSettings { get; set; }

        [ImportingConstructor]
        public DeviceAppBlockVm()
        {
            BlockSettings = new List<BlockSetting>();
        }

      /// <summary>
      /// Name must be set before LoadTypeDefaults runs, because the qualified names of the created
      /// points are built from it.
      /// </summary>
      public void LoadFromModel(Block item)
        {
            Loading = true;
            Name = item.Name;
            TypeName = item.TypeName;
            Comment = item.Comment;
            Point u = new Point(0.0, 0.0);
            // An unparsable Position leaves the point at (0,0). The finally block still applies
            // it, and the Left and Top setters then raise both values to their minimum of 5.
            try
            {
                u = Point.Parse(item.Position);
            }
            catch
            {
                
            }
            finally
            {
                Left = u.X;
                Top = u.Y;
            }
            int tempInt;
            // A missing or non-numeric InitPriority falls back to 0.
            Priority = int.TryParse(item.InitPriority, out tempInt) ? tempInt : 0;
            ElementType = AppElementType.AppBlock;

            var type = ComponentResolver.GetFileForType(TypeName, ProjectElementType.ApplicationBlock);
            LoadTypeDefaults(type);
            // Stored settings whose names do not match one of the type's Set settings are dropped.
            // Type settings with no stored value keep their default.
            foreach (var setting in item.Setting)
            {
                var param = BlockSettings.Find(entry => entry.Name == setting.Name);
                if (param != null)
                    param.Value = setting.Value;
            }

            Loading = false;
        }

        /// <summary>
        /// Position is truncated to whole numbers and formatted with the invariant culture; for
        /// example, Left 12.7 and Top 40.2 are saved as 12,40. The setting list is cleared and
        /// rewritten in BlockSettings order.
        /// </summary>
        public void SaveToModel(ref Block item)
        {
            item.Position = new Point((int)Left, (int)Top).ToString(CultureInfo.InvariantCulture);
            item.Name = Name;
            item.TypeName = TypeName;
            item.Comment = Comment;
            item.InitPriority = Priority.ToString(CultureInfo.InvariantCulture);
            item.Setting.Clear();
            foreach (var param in BlockSettings)
            {
                item.Setting.Add(new BrivoVia.Editors.Infrastructure.Models.DeviceDefinition.Setting()
                {
                    Name = param.Name,
                    Value = param.Value
                });
        }
        }

        /// <summary>
        /// Points and settings are appended to whatever the collections already hold. AppId, Name
        /// and EventAggregator are read while building, so they must be set first.
        /// </summary>
        public void LoadTypeDefaults(string sourceFile)
        {
            ElementType = AppElementType.AppBlock;

            var fileId = _modelProvider.LoadApplicationBlock(sourceFile);
            var abModel = _modelProvider.GetApplicationBlockModel(fileId);
            // If no model is returned for the type file, the block gets no points and no settings.
            if (abModel == null)
                return;

            foreach (var block in abModel.IOBlocks)
            {
                // IO blocks targeting IN become input points and those targeting OUT become output
                // points; any other target is skipped. Each qualified name is the block name, a
                // dot and the IO name, as in Timer1.Start.
                if (block.Target == IOBlockTarget.IN)
                    InPoints.Add(new DeviceAppBindingPointVm(true, EventAggregator, BindingTargetType.app, EditorType.DeviceEditor)
                    {
                        PointQualifiedName = string.Format("{0}.{1}", Name, block.Name),
                        PointName = block.Name,
                        PointType = block.Path,
                        AppId = AppId,
                        X = Left,
                        Y = Top,
                        MapType = Path.GetFileNameWithoutExtension(block.Path),
                        BindedService = new DeviceServiceVm(EventAggregator) { Loading = true, Name = block.Name },
                        EditorType = EditorType.DeviceEditor
                    });
                if (block.Target == IOBlockTarget.OUT)
                    OutPoints.Add(new DeviceAppBindingPointVm(false, EventAggregator, BindingTargetType.app, EditorType.DeviceEditor)
                    {
                        PointQualifiedName = string.Format("{0}.{1}", Name, block.Name),
                        PointName = block.Name,
                        PointType = block.Path,
                        AppId = AppId,
                        X = Left,
                        Y = Top,
                        MapType = Path.GetFileNameWithoutExtension(block.Path),
                        BindedService = new DeviceServiceVm(EventAggregator) { Loading = true, Name = block.Name },
                        EditorType = EditorType.DeviceEditor
                    });
            }

            // Only Set settings are exposed, named "FunctionBlock.InterfaceElement".
            foreach (var setting in abModel.Settings)
            {
                if (setting.Type == SettingType.Set)
                {
                    BlockSettings.Add(new BlockSetting(this.AppId,EventAggregator)
                    {
                        Name = string.Format("{0}.{1}", setting.FunctionBlock, setting.InterfaceElement),
                        Value = setting.Value
                    });
                }
            }
        }
    }
}
