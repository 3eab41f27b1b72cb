/*
 * Declares zooming, with the resulting factor returned, plus centering and a per-element pan
 * check.
 */
using System.Windows;

namespace BrivoVia.EditorsModule.Interfaces
{
    public interface IPanAndZoom
    {
        double ZoomIn();
        double ZoomOut();
        double ZoomFactor { get; set; }
        Point Center { get; set; }
        bool CanPan(DependencyObject dependencyObject);
    }
}
