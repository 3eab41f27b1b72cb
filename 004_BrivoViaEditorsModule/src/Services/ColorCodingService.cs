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
            // Only the empty string takes this color; null falls through to the source switch.
            // PowderBlue is used only if the conversion yields null.
            if (functionBlockType == string.Empty)
            {
                var cb = ColorConverter.ConvertFromString("#FF87B7C1");
                return cb != null ? new SolidColorBrush((Color)cb) : Brushes.PowderBlue;
            }

            // Checked before the source, so E_RESTART is white whatever its source.
            if (functionBlockType == "E_RESTART")
            {
                return Brushes.White;
            }

            switch (source)
            {
                case FunctionBlockTypeSource.Basic:
                    return Brushes.Peru;
                case FunctionBlockTypeSource.Service:
                    return Brushes.SlateGray;
                case FunctionBlockTypeSource.Composite:
                    return Brushes.SteelBlue;
                case FunctionBlockTypeSource.SubApplication:
                    return Brushes.ForestGreen;
                case FunctionBlockTypeSource.Adapter:
                    return Brushes.IndianRed;
                default:
                    // An unknown source throws, unlike value colors, which fall back to gray.
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
        public SolidColorBrush GetValueColor(EditorType editorType, ValueSourceType valueSourceType)
        {
            
            // Color depends only on the value source. Unknown sources are gray.
            switch (valueSourceType)
            {
                case ValueSourceType.Local:
                    return Brushes.LightYellow;
                case ValueSourceType.Global:
                    return Brushes.Yellow;
                case ValueSourceType.ConnectionInput:
                    return Brushes.LightGreen;
                case ValueSourceType.ConnectionOutput:
                    return Brushes.LightBlue;
                default:
                    return Brushes.Gray;

            }
            
        }

        public SolidColorBrush GetMapColor()
        {
            // Parses a new brush on every call.
            return (SolidColorBrush)new BrushConverter().ConvertFrom("#FDC72B");

        }

        public Color GetDefaultAppTileColor()
        {
            return Colors.LightSkyBlue;
        }
    }
}
