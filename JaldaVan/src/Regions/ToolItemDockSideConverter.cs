/*
 * Maps the view model's ToolItemDockSide to the docking library's Side and back. Left, Top and
 * Right map by name in both directions. Any other value lands on Bottom either way, so once the
 * cast succeeds an unlisted value never throws.
 */
using System;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls;
using NorvaRio.ViewModels;

namespace JaldaVan.Regions
{
    public sealed class ToolItemDockSideConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if value is null or not a ToolItemDockSide, so the binding must
            // supply that exact enum type.
            switch ((ToolItemDockSide)value)
            {
                case ToolItemDockSide.Left:
                    return Side.Left;
                case ToolItemDockSide.Top:
                    return Side.Top;
                case ToolItemDockSide.Right:
                    return Side.Right;
                default:
                    return Side.Bottom;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            // The same rule holds in reverse: a null or wrongly typed value throws, and any Side
            // other than Left, Top or Right gives Bottom.
            switch ((Side)value)
            {
                case Side.Left:
                    return ToolItemDockSide.Left;
                case Side.Top:
                    return ToolItemDockSide.Top;
                case Side.Right:
                    return ToolItemDockSide.Right;
                default:
                    return ToolItemDockSide.Bottom;
            }
        }
    }
}
