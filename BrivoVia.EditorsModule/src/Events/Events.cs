/*
 * Enumerations for the editors: which device element to add, which connection-editing tool is
 * active, and which view to navigate to.
 */
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Prism.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Models.SC;

namespace BrivoVia.EditorsModule.Events
{
    public enum DeviceElementType
    {
        AddServiceProvider,
        AddApp
    }

    /// <summary>
    /// Tools for building and editing connections, from placing endpoints and path points to
    /// finishing a connection.
    /// </summary>
    public enum ToolType
    {
        AddConnectionEndPoint,
        AddConnectionPathPoint,
        MovePathPoint,
        EditConnection,
        EndConnection,
    }

    public enum NavigationTarget
    {
        DeviceDashboard,
        AppConfiguration,
        ServiceRegistry
    }
}
