/*
 * Maps the view model's ToolItemState to the docking library's DockingWindowState and back. Docked
 * and Document match by name, and every other value on either side becomes AutoHide. A round trip
 * therefore returns the starting value only for Docked, Document and AutoHide.
 */
using System;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Docking;
using NorvaRio.ViewModels;

namespace JaldaVan.Regions
{
    public sealed class ToolItemStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Unboxing throws on null or another type; any ToolItemState other than Docked or
            // Document, including values outside the enum, becomes AutoHide.
            switch ((ToolItemState)value)
            {
                case ToolItemState.Docked:
                    return DockingWindowState.Docked;
                case ToolItemState.Document:
                    return DockingWindowState.Document;
                default:
                    return DockingWindowState.AutoHide;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            switch ((DockingWindowState)value)
            {
                case DockingWindowState.Docked:
                    return ToolItemState.Docked;
                case DockingWindowState.Document:
                    return ToolItemState.Document;
                // Any other docking state comes back as AutoHide, so every state maps to some
                // ToolItemState.
                default:
                    return ToolItemState.AutoHide;
            }
        }
    }
}
