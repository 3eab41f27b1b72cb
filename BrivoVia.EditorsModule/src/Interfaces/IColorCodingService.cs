/*
 * Declares the lookups that give brushes and colors to function blocks, values, maps and default
 * app tiles.
 */
using System.Windows.Media;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Interfaces
{
    public interface IColorCodingService
    {
        SolidColorBrush GetFunctionBlockColor(FunctionBlockTypeSource source, string functionBlockType);
        SolidColorBrush GetValueColor(EditorType editorType, ValueSourceType valueSourceType); 
        SolidColorBrush GetMapColor();
        Color GetDefaultAppTileColor();
    }
}
