namespace BrivoVia.Infrastructure.Interfaces.Build
{
    /// <summary>
    /// Copies the runtime extension libraries of the active run environment into the built apps.
    /// </summary>
    public interface IExtensionBuilder
    {
        bool BuildExtensions();
    }
}
