/*
 * Declares a movable device element with a position, a read-only flag, and callbacks for a
 * position change and for a drag that ends.
 */
using BrivoVia.EditorsModule.Behaviours;
using Prism.Commands;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    public interface IDeviceMoveBehaviour
    {
        double Left { get; set; }
        double Top { get; set; }
        bool IsReadOnly { get; }

        void MoveEnded(object sender, double _dragStart_X, double _dragStart_Y);

        void PositionChanged(double left, double top);
    }

}
