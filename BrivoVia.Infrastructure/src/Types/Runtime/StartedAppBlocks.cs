namespace BrivoVia.Infrastructure.Types.Runtime
{
    /// <summary>
    /// An app block that a start sent to a runtime, and whether the runtime reports it running.
    /// </summary>
    public class StartedAppBlocks
    {
        public string Name { get; set; }

        public RuntimeDetail RuntimeDetail { get; set; }

        /// <summary>
        /// The resource the block was downloaded into; null on runtimes that take boot files.
        /// </summary>
        public Resource.Resource Resource { get; set; }

        public bool Running { get; set; }
    }
}
