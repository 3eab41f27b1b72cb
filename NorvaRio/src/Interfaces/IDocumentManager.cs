/*
 * Declares what a document host offers for opening, activating, saving and closing editor
 * documents, addressed either by DocumentType or by serialization id.
 */
using BrivoVia.Infrastructure.Common;
using NorvaRio.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;

namespace NorvaRio.Interfaces
{
    public interface IDocumentManager
    {

        bool SaveRequired { get; }

        int NumberofDoucmentsOpened { get; }

        /// <summary>
        /// The cancel argument is passed by reference, so an implementation can replace the
        /// CancelEventArgs instance itself as well as set its Cancel flag.
        /// </summary>
        void DocumentsBeforeClose(List<string> docs, ref CancelEventArgs cancel);
        void DocumentsAfterClose(List<string> docs);

        bool ActivateDocument(string serializationId);

        DocumentItemViewModel CreateDocumentEditor(DocumentType docType);

        DocumentItemViewModel GetActiveDocument();

        void SaveAllDocuments();

        void CloseDocuments(DocumentType docType);

        bool CloseProjectDocuments();

        bool CloseAllDocuments();
    }
}
