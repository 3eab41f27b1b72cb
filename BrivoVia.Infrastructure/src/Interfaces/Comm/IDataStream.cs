namespace BrivoVia.Infrastructure.Interfaces.Comm
{
    /// <summary>
    /// Marks the comm handler types that name one data stream of a runtime (management, monitoring
    /// or mapping).
    /// </summary>
    public interface IDataStream
    {
    }
}
