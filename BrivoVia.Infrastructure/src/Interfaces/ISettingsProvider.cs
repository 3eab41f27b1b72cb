namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// Reads named settings; a setting that is not there gives the default passed in.
    /// </summary>
    public interface ISettingsProvider
    {
        string ReadString(string key, string defaultValue);

        bool ReadBool(string key, bool defaultValue);
    }
}
