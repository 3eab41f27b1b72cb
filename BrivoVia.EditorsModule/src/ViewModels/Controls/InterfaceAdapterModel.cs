/*
 * Holds the editable name, type and comment of one adapter entry in a function block interface and
 * passes each edit on to the rest of the editor. Each setter stores the value, raises change
 * notification and then calls the inherited UpdateInterfaceElement, which publishes the change
 * unless loading is in progress. LoadAdapter fills the properties from an adapter declaration
 * under the Loading flag, and SaveAdapter builds a new declaration from the current values.
 */
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using PMModels = BrivoVia.Editors.Infrastructure.MappingDefinition;
using FBModels = BrivoVia.Editors.Infrastructure.FBDefinition;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Prism.Commands;
using System.Windows;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.Utils;
using BrivoVia.EditorsModule.Views.Controls;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InterfaceAdapterModel : InterfaceElementVm
    {
        #region Data
        private string _adapterName;
        private string _adapterType;
        private string _adapterComment;
        #endregion

        #region Properties
        [DisplayName("Name")]
        [Description("Adapter name")]
        [Category("Definition")]
        [ReadOnly(false)]
        public string AdapterName
        {
            get
            {
                return _adapterName;
            }
            set
            {
                // The early return stops an unchanged value from publishing an element update.
                // SetProperty alone would skip the notification, but UpdateInterfaceElement would
                // still run.
                if (_adapterName == value)
                    return;
                SetProperty(ref _adapterName, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Name, value);
            }
        }

        [DisplayName("Type")]
        [Description("Adapter type")]
        [Category("Definition")]
        [ReadOnly(false)]
        public string AdapterType
        {
            get
            {
                return _adapterType;
            }
            set
            {
                if (_adapterType == value)
                    return;
                SetProperty(ref _adapterType, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Type, value);
            }
        }

        [DisplayName("Comment")]
        [Description("Adapter comment")]
        [Category("Definition")]
        [ReadOnly(false)]
        public string AdapterComment
        {
            get
            {
                return _adapterComment;
            }
            set
            {
                if (_adapterComment == value)
                    return;
                SetProperty(ref _adapterComment, value);
                UpdateInterfaceElement(InterfaceEntryFieldType.Comment, value);
            }
        }
        #endregion

        /// <summary>
        /// Only forwards the aggregator to the base constructor, which subscribes this instance to
        /// monitor responses.
        /// </summary>
        [ImportingConstructor]
        public InterfaceAdapterModel(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
        }

        #region Methods
        /// <summary>
        /// Loading stays raised for the whole load, so the three setters raise change notification
        /// without publishing updates. Resetting it at the end lets later user edits publish again.
        /// </summary>
        internal void LoadAdapter(FBModels.AdapterDeclaration item)
        {
            Loading = true;
            AdapterName = item.Name;
            AdapterComment = item.Comment;
            AdapterType = item.Type;
            Id = item.ID;
            Loading = false;
        }

        /// <summary>
        /// Returns a new declaration on each call, filled from the current name, comment and type.
        /// </summary>
        internal FBModels.AdapterDeclaration SaveAdapter()
        {
            return new FBModels.AdapterDeclaration()
            {
                Name = AdapterName,
                Comment = AdapterComment,
                Type = AdapterType
            };
        }
        #endregion
    }
}
