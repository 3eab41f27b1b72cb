namespace BrivoVia.Infrastructure.Types.Runtime.Resource.Fbrt
{
    /// <summary>
    /// The panel resource of FBRT, which shows the app's user interface, PANEL_RESOURCE.
    /// </summary>
    public class PanelResource : ResourceType
    {
        public override string Name => "PANEL_RESOURCE";
    }
}
