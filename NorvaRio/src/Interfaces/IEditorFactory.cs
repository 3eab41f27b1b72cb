/*
 * Two factory contracts, each creating a DocumentItemViewModel and reporting the DocumentType it
 * serves: one for editors, one for sub-editors.
 */
using BrivoVia.Infrastructure.Common;
using NorvaRio.ViewModels;

namespace NorvaRio.Interfaces
{
    public interface ISubEditorFactory
    {
        DocumentItemViewModel CreateDocumentSubEditor();

        DocumentType FactoryType { get; }
    }

    public interface IEditorFactory
    {
        DocumentItemViewModel CreateDocumentEditor();

        DocumentType FactoryType { get; }
    }
}
