namespace BrivoVia.Infrastructure.Types.Runtime.Resource.Fbrt
{
    /// <summary>
    /// The remote resource of FBRT, RMT_RES.
    /// </summary>
    public class RemoteResource : ResourceType
    {
        public override string Name => "RMT_RES";
    }
}
