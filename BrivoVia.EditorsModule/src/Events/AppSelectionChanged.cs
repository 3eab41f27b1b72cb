/*
 * Declares AppSelectionChanged, a Prism event that carries app and element Guids and whether the
 * Ctrl key flag was set.
 */
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class AppSelectionInfo
    {
        public Guid AppId;
        public Guid ElementId;
        public Boolean CtrlKey;

    }

    public class AppSelectionChanged : PubSubEvent<AppSelectionInfo> { }
}
