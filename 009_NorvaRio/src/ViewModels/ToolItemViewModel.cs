using Prism.Commands;
using Prism.Mvvm;
using System.Windows;

namespace NorvaRio.ViewModels
{
    /// <summary>
    /// Document means the pane is tabbed like a document.
    /// </summary>
    public enum ToolItemState
    {
        Docked = 0,
        Document,
        AutoHide
    }

    /// <summary>
    /// Sides start at zero, Left first, then clockwise.
    /// </summary>
    public enum ToolItemDockSide
    {
        Left =0,
        Top,
        Right,
        Bottom
    }
}
