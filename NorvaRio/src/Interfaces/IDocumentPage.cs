/*
 * Contract for a page with an active flag and a deletable selection.
 */
namespace NorvaRio.Interfaces
{
    public interface IDocumentPage
    {
        bool IsActive { get; set; }

        bool HasSelection { get; }
        void DeleteSelection();
    }
}
