/*
 * Shares one set of Prism composite commands across the application. Each static field holds a
 * CompositeCommand: executing it runs every child command registered on it, and it can execute
 * only when all registered children can. ApplicationCommandsProxy exposes the same instances to
 * MEF importers, so a class that imports the proxy and one that reads the static fields reach the
 * same command.
 */
using System.ComponentModel.Composition;

using Prism.Commands;

namespace BrivoVia.Infrastructure.BrivoViaCommands
{
    /// <summary>
    /// Application-wide commands: the document manager and the project manager register their
    /// handlers on these shared instances, so each field must keep one instance for the process
    /// lifetime.
    /// </summary>
    public static class ApplicationCommands
    {
        /// <summary>
        /// ApplicationCommandsProxy has no property for Exit, CloseActiveDocument or
        /// CloseAllDocuments, so code reaches these three only through the static fields.
        /// </summary>
        public static CompositeCommand Exit = new CompositeCommand();
        public static CompositeCommand CloseActiveDocument = new CompositeCommand();
        public static CompositeCommand CloseAllDocuments = new CompositeCommand();

        public static CompositeCommand NewCommand = new CompositeCommand();
        public static CompositeCommand OpenCommand = new CompositeCommand();
        public static CompositeCommand SaveCommand = new CompositeCommand();
        public static CompositeCommand SaveAllCommand = new CompositeCommand();
        public static CompositeCommand ProjectExport = new CompositeCommand();
        public static CompositeCommand ProjectClose = new CompositeCommand();

        public static CompositeCommand DeleteSelection = new CompositeCommand();
        public static CompositeCommand CopySelection = new CompositeCommand();
        public static CompositeCommand PasteSelection = new CompositeCommand();
        public static CompositeCommand UndoSelection = new CompositeCommand();
        public static CompositeCommand RedoSelection = new CompositeCommand();
    }

    /// <summary>
    /// MEF export that hands the static commands to importing constructors; each property returns
    /// the shared instance.
    /// </summary>
    [Export]
    public class ApplicationCommandsProxy
    {
        /// <summary>
        /// Each property reads its static field on every get, so it returns whatever instance the
        /// field holds at that moment. Because the properties are virtual, a subclass of the proxy
        /// can return other commands in their place.
        /// </summary>
        public virtual CompositeCommand NewCommand => ApplicationCommands.NewCommand;
        public virtual CompositeCommand OpenCommand => ApplicationCommands.OpenCommand;
        public virtual CompositeCommand SaveCommand => ApplicationCommands.SaveCommand;
        public virtual CompositeCommand SaveAllCommand => ApplicationCommands.SaveAllCommand;
        public virtual CompositeCommand ProjectExport => ApplicationCommands.ProjectExport;
        public virtual CompositeCommand ProjectClose => ApplicationCommands.ProjectClose;

        public virtual CompositeCommand DeleteSelection => ApplicationCommands.DeleteSelection;
        public virtual CompositeCommand CopySelection => ApplicationCommands.CopySelection;
        public virtual CompositeCommand PasteSelection => ApplicationCommands.PasteSelection;
        public virtual CompositeCommand UndoSelection => ApplicationCommands.UndoSelection;
        public virtual CompositeCommand RedoSelection => ApplicationCommands.RedoSelection;
    }
}
