/*
 * Declares callbacks for an element that is dragged: a new position, and the end of the drag.
 */
namespace BrivoVia.EditorsModule.Behaviours
{
    public interface IElementWithDragBehaviour
    {
        void MoveEnded(object sender);
        void PozitionChanged(double x, double y);
    }
}
