using System;
using System.IO;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.ProjectExplorer;
using Prism.Mvvm;
using Prism.Events;

namespace NorvaRio.ViewModels
{
    /// <summary>
    /// A document hosted in the shell's MainRegion and window menu. The document manager opens it
    /// with LoadFromFile, saves it with OnSave and closes it with DeInitialize and DocumentClosed;
    /// editors override the virtual members they need and call the base.
    /// </summary>
    public abstract class DocumentItemViewModel : BindableBase
    {
        private bool _isActive;
        private bool _isDirty;
        private bool _isReadOnly;
        private bool _hasSelection;
        private string _fileName;
        private string _title;
        private string _serializationId;
        private EditType _editType;

        protected DocumentItemViewModel(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            // Every document gets its own id until it loads its file: a top-level document then
            // takes the file's path, by which the search finds it again.
            _serializationId = Guid.NewGuid().ToString();
            EventAggregator.GetEvent<DocumentRenamed>().Subscribe(DocumentRenamedHandler);
        }

        /// <summary>
        /// Public, since a view's behaviour publishes on the aggregator of the document it shows.
        /// </summary>
        public IEventAggregator EventAggregator { get; }

        /// <summary>
        /// True while the document loads or reloads; editors ignore their own change events then.
        /// </summary>
        public bool Loading { get; set; }

        public bool IsSubDocument { get; set; }

        public DocumentType DocumentType { get; set; }

        public string FileName
        {
            get => _fileName;
            set => SetProperty(ref _fileName, value);
        }

        public string SerializationId
        {
            get => _serializationId;
            set => SetProperty(ref _serializationId, value);
        }

        /// <summary>
        /// The title shows a trailing "*" while the document has unsaved changes.
        /// </summary>
        public string Title
        {
            get => IsDirty ? _title + "*" : _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Every assignment, also of the current value, raises OnActiveChanged and EDocumentActive,
        /// so setting true again brings an open document to the front and refreshes the commands.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChanged();
                OnActiveChanged();
                EventAggregator.GetEvent<EDocumentActive>().Publish(new EDocumentActivePayload
                {
                    Active = value,
                    SerializationId = SerializationId,
                    DocumentType = DocumentType
                });
            }
        }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (!SetProperty(ref _isDirty, value))
                {
                    return;
                }
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(CanSave));
                EventAggregator.GetEvent<EDocumentChanged>().Publish();
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetProperty(ref _isReadOnly, value);
        }

        public bool HasSelection
        {
            get => _hasSelection;
            set
            {
                if (SetProperty(ref _hasSelection, value))
                {
                    EventAggregator.GetEvent<EDocumentSelectionChanged>().Publish();
                }
            }
        }

        public EditType EditType
        {
            get => _editType;
            set
            {
                if (SetProperty(ref _editType, value))
                {
                    OnEditTypeChanged();
                }
            }
        }

        public virtual bool CanSave => IsDirty;

        public virtual bool CanCopy => HasSelection;

        public virtual bool CanDeleteSelection => HasSelection && !IsReadOnly;

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Releases the document's subscriptions when it is closing; a reload calls it with false
        /// and keeps them.
        /// </summary>
        public virtual void DeInitialize(bool IsDocumentClosing)
        {
            if (IsDocumentClosing)
            {
                EventAggregator.GetEvent<DocumentRenamed>().Unsubscribe(DocumentRenamedHandler);
            }
        }

        public virtual void DocumentClosed()
        {
        }

        /// <summary>
        /// Takes the file; a top-level document is identified by its path and titled by its file
        /// name, a sub-document keeps the id and title its editor gave it. A device document shows
        /// a device of its run environment's file, so it keeps its own id beside that file's editor.
        /// </summary>
        public virtual void LoadFromFile(string documentPath)
        {
            FileName = documentPath;
            if (!IsSubDocument)
            {
                if (DocumentType != DocumentType.Device)
                {
                    SerializationId = documentPath;
                }
                Title = Path.GetFileName(documentPath);
            }
        }

        /// <summary>
        /// Editors write their file first and call this last: the document is clean again.
        /// </summary>
        public virtual void OnSave()
        {
            IsDirty = false;
            EventAggregator.GetEvent<DocumentSaved>().Publish(new DocumentInfo { DocumentPath = FileName });
        }

        public virtual void OnActiveChanged()
        {
        }

        public virtual void OnEditTypeChanged()
        {
        }

        public virtual void OnDeleteSelection()
        {
        }

        public virtual void OnCopy()
        {
            EventAggregator.GetEvent<EDocumentCopy>().Publish(DocumentType);
        }

        public virtual void OnPaste()
        {
            EventAggregator.GetEvent<EDocumentPaste>().Publish();
        }

        /// <summary>
        /// The file of this document was renamed: the document follows it.
        /// </summary>
        public virtual void OnDocumentRenamed(DocumentInfo obj)
        {
            FileName = obj.NewPath;
            if (!IsSubDocument)
            {
                Title = Path.GetFileName(obj.NewPath);
            }
        }

        public virtual void ModificationOfElement(string doucmentFileName, ModifiedElementInfo aeInfo)
        {
        }

        public virtual void RenameElements(string doucmentFileName, ApplicationElementInfo aeInfo)
        {
        }

        public virtual void OnDeviceReNavigate()
        {
        }

        private void DocumentRenamedHandler(DocumentInfo obj)
        {
            if (obj.DocumentPath != FileName)
            {
                return;
            }
            OnDocumentRenamed(obj);
        }
    }
}
