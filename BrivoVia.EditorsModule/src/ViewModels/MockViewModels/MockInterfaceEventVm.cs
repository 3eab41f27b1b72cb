/*
 * Builds an interface element for an incoming event with fixed text values, an empty connection
 * list and an empty block id. The base constructor is given null.
 */
using System;
using System.Collections.ObjectModel;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.ViewModels.MockViewModels
{
    public class MockInterfaceEventVm : InterfaceElementVm
    {
        public MockInterfaceEventVm() : base(null)
        {
            // Starts empty, so the element shows no connections.
            ConnectedWith = new ObservableCollection<Guid>();

            FunctionBlockId = Guid.Empty;
            EntryType = InterfaceEntryType.InEvent;
            EditorType = EditorType.InterfaceEditor;

        }

        /// <summary>
        /// Getter-only constants, so bindings to these three properties are read-only.
        /// </summary>
        public string EventName
        {
            get { return "EventName"; }
        }
        public string EventType
        {
            get { return "Some EventType"; }
        }

        public string EventComment
        {
            get { return "Event comment"; }
        }


        public ObservableCollection<Guid> ConnectedWith { get; set; }
    }
}
