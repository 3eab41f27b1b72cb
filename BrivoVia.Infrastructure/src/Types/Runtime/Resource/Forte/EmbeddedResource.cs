namespace BrivoVia.Infrastructure.Types.Runtime.Resource.Forte
{
    /// <summary>
    /// The embedded resource, EMB_RES.
    /// </summary>
    public class EmbeddedResource : ResourceType
    {
        public override string Name => "EMB_RES";
    }
}
