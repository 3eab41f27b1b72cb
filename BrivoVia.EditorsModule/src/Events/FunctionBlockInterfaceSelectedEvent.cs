/*
 * Declares InterfaceSelectionChanged, whose SelectionInfo gives an interface entry type, its Guid
 * and a Ctrl key flag.
 */
using System;
using Prism.Events;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Events
{
    public class SelectionInfo
    {
        public InterfaceEntryType EntryType;
        public Guid Id;
        public Boolean CtrlKey;
    }

    public class InterfaceSelectionChanged : PubSubEvent<SelectionInfo> { }
}
