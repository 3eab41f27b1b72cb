using System.ComponentModel.Composition;
using BrivoVia.Editors.Infrastructure.Interfaces;
using Prism.Events;

namespace NorvaRio.ViewModels
{
    /// <summary>
    /// A document whose selection is shown in the shell's property grid.
    /// </summary>
    public abstract class ActiveDocumentViewModel : DocumentItemViewModel
    {
        protected ActiveDocumentViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        [Import]
        protected IPropertyGrid PropertyGrid { get; set; }
    }
}
