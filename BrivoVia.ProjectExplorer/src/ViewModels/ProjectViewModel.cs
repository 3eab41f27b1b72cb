/*
 * Drives the Project Explorer tool window: project loaded, closed and renamed events set IsOpen
 * and Title, and the delete, copy, paste and rename commands hand RootItems to the project manager
 * service, which owns that tree. Losing focus ends edit mode and clears selection, a click outside
 * any text box ends edit mode, and the ActiveProjectToolBox event clears selection.
 * ProjectManagerService is a MEF property import set after construction, so the constructor only
 * wires events and commands and never touches it.
 */
namespace BrivoVia.ProjectExplorer.ViewModels
{
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using BrivoVia.Infrastructure.Events.ProjectExplorer;
    using BrivoVia.Infrastructure.Interfaces;
    using NorvaRio.ViewModels;

    using Prism.Commands;
    using Prism.Events;

    /// <summary>
    /// View model for the project panel.
    /// </summary>
    [Export]
    public class ProjectViewModel : ToolItemViewModel
    {
        /// <summary>
        /// The serialization id text.
        /// </summary>
        public const string SerializationIdText = "ProjectExplorerToolWindow";

        /// <summary>
        /// The default title text.
        /// </summary>
        public const string DefaultTitle = "Project Explorer";

        [Import]
        private IProjectManagerService ProjectManagerService { get; set; }

        public ICommand ElementDelete { get; set; }

        public ICommand ElementCopy { get; set; }

        public ICommand ElementPaste { get; set; }

        public ICommand ElementRename { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectViewModel"/> class.
        /// </summary>
        /// <param name="iea">
        /// The event aggregator.
        /// </param>
        [ImportingConstructor]
        public ProjectViewModel(IEventAggregator iea)
        {
            iea.GetEvent<Infrastructure.Events.ProjectExplorer.ProjectLoaded>().Subscribe(ProjectLoadedHandler);
            iea.GetEvent<Infrastructure.Events.ProjectClosedEvent>().Subscribe(ProjectCloseHandler);
            iea.GetEvent<DocumentRenamed>().Subscribe(DocumentRenamedHandler);
            iea.GetEvent<Infrastructure.Events.ActiveProjectToolBox>().Subscribe(OnActive);
            // Delete is typed on object; the command parameter reaches OnElementDelete but is not
            // used there.
            this.ElementDelete = new DelegateCommand<object>(this.OnElementDelete);
            this.ElementCopy = new DelegateCommand(this.OnElementCopy);
            this.ElementPaste = new DelegateCommand(this.OnElementPaste);
            this.ElementRename = new DelegateCommand(this.OnElementRename);
            this.DefaultDockSide = ToolItemDockSide.Left;
            // The window starts closed; ProjectLoadedHandler opens it.
            this.IsOpen = false;
            this.SerializationId = SerializationIdText;
            this.Title = DefaultTitle;
        }

        private void OnElementRename()
        {
            ProjectManagerService.ElementRenameEnable(RootItems);
        }

        private void OnElementPaste()
        {
            ProjectManagerService.PasteElement(RootItems);
        }

        private void OnElementCopy()
        {
            ProjectManagerService.CopyElement(RootItems);
        }

        private void OnElementDelete(object obj)
        {
            ProjectManagerService.DeleteElement(RootItems);
        }

        public void MouseLeftButtonClick(object sender, MouseButtonEventArgs e)
        {
            // Starts from the clicked element and climbs the visual tree; a source that is not a
            // UIElement gives null and goes straight to ending edit mode.
            DependencyObject dep = e.OriginalSource as UIElement;
            while ((dep != null) && !(dep is TextBox))
                dep = VisualTreeHelper.GetParent(dep);

            // Reaching a TextBox means the click landed inside a text box, so edit mode stays on.
            if (dep != null)
                return;
            ProjectManagerService.EditmodeEnd(RootItems);
        }

        /// <summary>
        /// Called when [active] [the side panel].
        /// </summary>
        private void OnActive()
        {
            // Marks the window active and clears every selection in the project tree; edit mode is
            // left as it is.
            IsActive = true;
            Deselected(RootItems);
        }

        /// <summary>
        /// Depth-first over the whole tree through ChildItems; only selected items are written, so
        /// unselected ones get no setter call. The parameter hides the RootItems property.
        /// </summary>
        private void Deselected(ObservableCollection<IProjectItemViewModel> RootItems)
        {
            foreach (var child in RootItems)
            {
                if (child.IsSelected)
                    child.IsSelected = false;

                Deselected(child.ChildItems);
            }
        }

        /// <summary>
        /// Handler for the <see cref="DocumentRenamed"/> event.
        /// </summary>
        /// <param name="documentInfo">
        /// The document info.
        /// </param>
        private void DocumentRenamedHandler(DocumentInfo documentInfo)
        {
            // Only renames of the project itself change the title; other document renames are
            // ignored.
            if (documentInfo.DocumentType
                != Infrastructure.Common.ProjectElementType.Project)
            {
                return;
            }

            // E.g. a NewPath ending in Plant.proj gives the title Plant.
            this.Title = Path.GetFileNameWithoutExtension(
                documentInfo.NewPath);
        }

        /// <summary>
        /// Handles the project loaded event.
        /// </summary>
        /// <param name="newProjectName">
        /// The new project name.
        /// </param>
        private void ProjectLoadedHandler(string newProjectName)
        {
            this.IsOpen = true;
            // Title is the project name without folder or extension.
            this.Title = Path.GetFileNameWithoutExtension(newProjectName);
        }

        private void ProjectCloseHandler(string projectName)
        {
            this.IsOpen = false;
            // Closing marks the window closed and restores the default title.
            this.Title = ProjectViewModel.DefaultTitle;
        }

        /// <inheritdoc />
        public override void OnActiveChanged()
        {
            // On activation nothing happens here and the base handler is not called; only
            // deactivation ends edit mode, clears selection and reaches base.OnActiveChanged.
            if (this.IsActive)
            {
                return;
            }

            ProjectManagerService.EditmodeEnd(RootItems);
            Deselected(RootItems);

            base.OnActiveChanged();

        }

        /// <summary>
        /// Reads the service's collection on every access; the commands and Deselected all work on
        /// that shared tree.
        /// </summary>
        public ObservableCollection<IProjectItemViewModel> RootItems { get { return ProjectManagerService.RootItems; } }
    }
}
