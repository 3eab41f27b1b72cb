/*
 * Marks whether a tag is in use, just added, or waiting to be removed.
 */
namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public enum TagStatus
    {
        InUse,
        JustAdded,
        ToRemove
    }
}
