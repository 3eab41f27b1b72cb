namespace BrivoVia.Infrastructure.Types.Runtime.Resource
{
    /// <summary>
    /// The IEC 61499 resource type that a resource instance is created from.
    /// </summary>
    public abstract class ResourceType
    {
        /// <summary>
        /// Type name as the runtime knows it.
        /// </summary>
        public abstract string Name { get; }
    }

    /// <summary>
    /// A named resource instance on a FORTE or FBRT runtime; app blocks are downloaded into it.
    /// </summary>
    public class Resource
    {
        public Resource(ResourceType type, string name)
        {
            Type = type;
            Name = name;
        }

        public ResourceType Type { get; }

        public string Name { get; }
    }
}
