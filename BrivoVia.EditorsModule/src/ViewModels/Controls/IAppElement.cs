/*
 * Declares an element's ids, its read-only flag and the event aggregator it uses.
 */
using System;
using Prism.Events;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public interface IAppElement
    {
        Guid Id { get; set; }
        Guid AppId { get; set; }
        bool ReadOnly { get; set; }
        IEventAggregator EventAggregator { get; set; }
    }
}
