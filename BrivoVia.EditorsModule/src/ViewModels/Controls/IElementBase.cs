/*
 * Declares an element's id, its selection state and its instance name.
 */
using System;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public interface IElementBase
    {
        Guid Id { get; }
        bool Selected { get; set; }
        string InstanceName { get; set; }
        
    }
}
