namespace BrivoVia.Infrastructure.Constants
{
    /// <summary>
    /// Clipboard format names of the data the tool copies.
    /// </summary>
    public static class BrivoViaClipFormats
    {
        /// <summary>
        /// A project tree element: a JSON list of its element type name and file path.
        /// </summary>
        public const string ProjectElementData = "<ProjectElementData>";
    }
}
