/*
 * Declares four Prism events for interface entries that share InterfaceElementInfo. The payload
 * holds parent and entry Guids, the entry type, the field type, a new string value and a WPF Rect
 * position.
 */
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using System;
using System.Windows;

namespace BrivoVia.EditorsModule.Events
{
    public class InterfaceElementInfo
    {
        public Guid ParentId;
        public InterfaceEntryType EntryType;
        public Guid EntryId;
        public InterfaceEntryFieldType FiedType;
        public String NewValue;
        public Rect Position;
    }

    public class UpdateInterfaceElement : PubSubEvent<InterfaceElementInfo> { }
    public class AddInterfaceElement : PubSubEvent<InterfaceElementInfo> { }
    public class DeleteInterfaceEntry : PubSubEvent<InterfaceElementInfo> { }
    public class ElementDiscovered : PubSubEvent<InterfaceElementInfo> { }
}
