/*
 * Declares a snap toggle and the conversion of horizontal and vertical coordinates to snapped
 * integers.
 */
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Services
{
    public interface ISnapService
    {
        bool SnapOn { get; set; }

        int SnapHorizontalValue(double source);
        int SnapVerticalValue(double source);
    }
}
