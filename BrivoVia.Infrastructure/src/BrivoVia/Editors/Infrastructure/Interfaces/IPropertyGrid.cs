namespace BrivoVia.Editors.Infrastructure.Interfaces
{
    /// <summary>
    /// The properties tool window; null clears it.
    /// </summary>
    public interface IPropertyGrid
    {
        void AttachToObject(object attachedObject);
    }
}
