// Stand-in for Microsoft.Expression.Interactivity (namespace Microsoft.Expression.Interactivity.Core): one file imports the namespace and uses nothing from it.
namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// Holds the namespace so that its using compiles.
    /// </summary>
    internal static class CoreMarker
    {
    }
}
