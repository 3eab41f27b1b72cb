using System.Collections.ObjectModel;
using Prism.Events;

namespace NorvaRio.ViewModels
{
    /// <summary>
    /// A document made of sub-editors on one file (tabs). The composite loads, saves and closes
    /// them with itself; the selected one is active while the composite is.
    /// </summary>
    public abstract class CompositeDocumentViewModel : DocumentItemViewModel
    {
        private DocumentItemViewModel _selectedSubEditor;

        protected CompositeDocumentViewModel(IEventAggregator eventAggregator) : base(eventAggregator)
        {
            SubEditors = new ObservableCollection<DocumentItemViewModel>();
        }

        public ObservableCollection<DocumentItemViewModel> SubEditors { get; }

        public DocumentItemViewModel SelectedSubEditor
        {
            get => _selectedSubEditor;
            set
            {
                var previous = _selectedSubEditor;
                if (!SetProperty(ref _selectedSubEditor, value))
                {
                    return;
                }
                if (previous != null && previous.IsActive)
                {
                    previous.IsActive = false;
                }
                if (value != null && IsActive)
                {
                    value.IsActive = true;
                }
            }
        }

        /// <summary>
        /// The first sub-editor added is the one selected.
        /// </summary>
        public void AddSubEditor(DocumentItemViewModel subEditor)
        {
            SubEditors.Add(subEditor);
            if (SelectedSubEditor == null)
            {
                SelectedSubEditor = subEditor;
            }
        }

        public override void LoadFromFile(string documentPath)
        {
            base.LoadFromFile(documentPath);
            foreach (var subEditor in SubEditors)
            {
                subEditor.IsReadOnly = IsReadOnly;
                subEditor.LoadFromFile(documentPath);
            }
        }

        /// <summary>
        /// Sub-editors write their part into the shared model before the composite saves the file.
        /// </summary>
        public override void OnSave()
        {
            foreach (var subEditor in SubEditors)
            {
                subEditor.OnSave();
            }
            base.OnSave();
        }

        public override void DeInitialize(bool IsDocumentClosing)
        {
            foreach (var subEditor in SubEditors)
            {
                subEditor.DeInitialize(IsDocumentClosing);
            }
            base.DeInitialize(IsDocumentClosing);
        }

        public override void DocumentClosed()
        {
            foreach (var subEditor in SubEditors)
            {
                subEditor.DocumentClosed();
            }
            base.DocumentClosed();
        }
    }
}
