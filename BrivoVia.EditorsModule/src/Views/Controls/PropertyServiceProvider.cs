using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// Hosts the binding points of a block or provider placed in the app composer. Presses inside
    /// it belong to the points, so the element's selection walk stops here and leaves the element
    /// unselected.
    /// </summary>
    public class PropertyServiceProvider : ContentControl
    {
    }
}
