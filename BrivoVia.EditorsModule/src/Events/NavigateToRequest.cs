/*
 * Declares NavigateToRequest, whose NavigationArgs give an editor Guid, a NavigationTarget and an
 * untyped view model object.
 */
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.Events
{
    public class NavigationArgs
    {
        public Guid EditorId;
        public NavigationTarget Target;
        public Object ViewModel;
    }

    public class NavigateToRequest : PubSubEvent<NavigationArgs> { }
}
