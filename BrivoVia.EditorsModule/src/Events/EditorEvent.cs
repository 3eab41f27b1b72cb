using System;
using BrivoVia.Infrastructure.Common;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    /// <summary>
    /// OldName and NewName together let subscribers find the element by its previous name.
    /// </summary>
    public class AppElementInfo
    {
        public Guid DeviceId { get; set; }
       
        public Guid ElementId { get; set; }

        public String OldName { get; set; }

        public String NewName { get; set; }

        public AppElementName ElementType { get; set; }
    }

    /// <summary>
    /// Event is fired a device provide edit in Editor control renamed
    /// </summary>
    public class AppElementRename : PubSubEvent<AppElementInfo> { }
    public class AppElementSelected : PubSubEvent<object> { }

}
