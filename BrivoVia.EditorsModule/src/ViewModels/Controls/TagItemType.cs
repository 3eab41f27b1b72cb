/*
 * Says whether an item is a tag, a tag array or an array element.
 */
namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public enum TagItemType
    {
        Tag,
        TagArray,
        TagArrayElement
    }
}
