/*
 * Exposes one shared Prism composite command, DeleteTag, both statically and through a
 * MEF-exported proxy that returns the same instance.
 */
using System.ComponentModel.Composition;

using Prism.Commands;

namespace BrivoVia.EditorsModule.Commands {
    public static class MappingCommands {
        public static CompositeCommand DeleteTag = new CompositeCommand();
    }

    [Export]
    public class MappingCommandsProxy {
        public virtual CompositeCommand DeleteTag {
            get {
                return MappingCommands.DeleteTag;
            }
        }
    }
}
