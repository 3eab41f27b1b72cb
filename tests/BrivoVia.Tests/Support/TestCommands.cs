/*
 * Gives each test fresh composite commands for the file and edit commands by overriding the
 * proxy's properties; each initializer builds one command per TestCommands instance, so handlers
 * registered in one test stay with it.
 */
using BrivoVia.Infrastructure.BrivoViaCommands;
using Prism.Commands;

namespace BrivoVia.Tests.Support
{
    /// <summary>
    /// The application commands of one test: the static ones are shared by every composed part.
    /// </summary>
    public sealed class TestCommands : ApplicationCommandsProxy
    {
        /// <summary>
        /// The getter returns the same command on every read, so a handler registered through it
        /// and a later Execute reach one object.
        /// </summary>
        public override CompositeCommand NewCommand { get; } = new CompositeCommand();
        public override CompositeCommand OpenCommand { get; } = new CompositeCommand();
        public override CompositeCommand ProjectExport { get; } = new CompositeCommand();
        public override CompositeCommand ProjectClose { get; } = new CompositeCommand();
        public override CompositeCommand SaveCommand { get; } = new CompositeCommand();
        public override CompositeCommand SaveAllCommand { get; } = new CompositeCommand();
        public override CompositeCommand DeleteSelection { get; } = new CompositeCommand();
        public override CompositeCommand CopySelection { get; } = new CompositeCommand();
        public override CompositeCommand PasteSelection { get; } = new CompositeCommand();
        public override CompositeCommand UndoSelection { get; } = new CompositeCommand();
        public override CompositeCommand RedoSelection { get; } = new CompositeCommand();
    }
}
