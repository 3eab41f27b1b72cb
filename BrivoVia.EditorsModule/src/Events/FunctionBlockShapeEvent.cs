/*
 * Declares function-block selection events. The delete and clear events carry a Guid, and the
 * update event reports a file name with a flag for whether a selection exists.
 */
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class FunctionBlockDeleteSelection : PubSubEvent<Guid> { }
    public class FunctionBlockClearSelection : PubSubEvent<Guid> { }

    public class FunctionBlockSelectionUpdateInfo
    {
        public String FileName;
        public Boolean HasSelection;
    }

    public class FunctionBlockSelectionUpdate : PubSubEvent<FunctionBlockSelectionUpdateInfo> {}
}
