/*
 * Declares a movable element with a position, a position-change callback, and a drag-end callback
 * that receives the starting coordinates.
 */
using BrivoVia.EditorsModule.Behaviours;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public interface IMoveBehaviour
    {
        double Left { get; set; }
        double Top { get; set; }

        void MoveEnded(object sender, double _dragStart_X, double _dragStart_Y);

        void PositionChanged(double left, double top);
    }
}
