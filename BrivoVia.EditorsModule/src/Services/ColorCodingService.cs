/*
 * Maps editor concepts to WPF brushes and colors: function blocks by their type name and source,
 * values by where they came from, plus fixed map and app tile colors. The two methods that start
 * from a hex string build a new brush on every call.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using BrivoVia.Infrastructure.Common;
using BrivoVia.EditorsModule.Interfaces;

namespace BrivoVia.EditorsModule.Services
{
    [Export(typeof(IColorCodingService))]
    public class ColorCodingService : IColorCodingService
    {
        public SolidColorBrush GetFunctionBlockColor(FunctionBlockTypeSource source, string functionBlockType)
        {
            // Compared with ==, so only an empty string takes this branch; null falls through to
            // the source switch. If the hex string does not convert, PowderBlue is used.
            if (functionBlockType == string.Empty)
            {
                var cb = ColorConverter.ConvertFromString("#FF87B7C1");
                return cb != null ? new SolidColorBrush((Color)cb) : Brushes.PowderBlue;
            }

            // E_RESTART is white whatever its source.
            if (functionBlockType == "E_RESTART")
            {
                return Brushes.White;
            }

            switch (source)
            {
                case FunctionBlockTypeSource.Fbrt:
                    return Brushes.Peru;
                case FunctionBlockTypeSource.BrivoVia:
                    return Brushes.SlateGray;
                case FunctionBlockTypeSource.Project:
                    return Brushes.SteelBlue;
                case FunctionBlockTypeSource.Module:
                    return Brushes.ForestGreen;
                case FunctionBlockTypeSource.Unknown:
                    return Brushes.IndianRed;
                default:
                    // A value outside the enum throws, unlike value colors, which fall back to gray.
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
        public SolidColorBrush GetValueColor(EditorType editorType, ValueSourceType valueSourceType)
        {
            
            // The brush is chosen from valueSourceType alone; any value not listed, including an
            // undefined enum value, gets gray.
            switch (valueSourceType)
            {
                case ValueSourceType.Default:
                    return Brushes.LightYellow;
                case ValueSourceType.Configuration:
                    return Brushes.Yellow;
                case ValueSourceType.Monitor:
                    return Brushes.LightGreen;
                case ValueSourceType.Forced:
                    return Brushes.LightBlue;
                default:
                    return Brushes.Gray;

            }
            
        }

        public SolidColorBrush GetMapColor()
        {
            // Parses the hex string with BrushConverter and casts the result to a SolidColorBrush.
            return (SolidColorBrush)new BrushConverter().ConvertFrom("#FDC72B");

        }

        public Color GetDefaultAppTileColor()
        {
            return Colors.LightSkyBlue;
        }
    }
}
