/*
 * Registry of pan-and-zoom services keyed by Guid, shared by callers that import it.
 */
using BrivoVia.EditorsModule.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace BrivoVia.EditorsModule.Services
{
    [Export]
    public class ZoomService
    {
        private readonly Dictionary<Guid, IPanAndZoom> _services;

        public ZoomService()
        {
            _services = new Dictionary<Guid, IPanAndZoom>();
        }

        public void RegisterService(IPanAndZoom service, Guid id)
        {
            // The first service registered for an ID is kept; later registrations with that ID are
            // ignored.
            if (_services.ContainsKey(id))
                return;

            _services.Add(id, service);
        }

        public IPanAndZoom GetService(Guid id)
        {
            // An unregistered ID gives null rather than an exception.
            if(!_services.ContainsKey(id))
                return null;

            return _services[id];
        }
    }
}
