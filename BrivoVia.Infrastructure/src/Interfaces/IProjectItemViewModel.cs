/*
 * Contract for a node in the project tree: its name, file path, tooltip, element and icon type,
 * parent and observable children, view flags, and handlers for rename, delete, copy and paste.
 */
using System.Collections.ObjectModel;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IProjectItemViewModel
    {
        string Name { get; set; }
        string FilePath { get; set; }
        string Tooltip { get; set; }
        ProjectElementType ElementType { get; set; }
        ProjectElementIconType IconType { get; set; }
        /// <summary>
        /// Parent has no setter, so Initialize is the member through which a parent item is passed
        /// in.
        /// </summary>
        IProjectItemViewModel Parent { get; }
        ObservableCollection<IProjectItemViewModel> ChildItems { get; set; }
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        bool InEditMode { get; set; }
        bool WarningIcon { get; set; }

        void ExternalRename(string newName);
        void DeleteElementHandler();
        void CopyElementHandler(object obj);
        void PasteElementHandler(object obj);
        /// <summary>
        /// Takes the parent, the element type and a lazy-load flag; CreateChild takes the same type
        /// and flag for a new child.
        /// </summary>
        void Initialize(IProjectItemViewModel parentItem, ProjectElementType elementType, bool lazyLoaded);
        IProjectItemViewModel CreateChild(ProjectElementType type, bool lazyLoaded);
    }
}
