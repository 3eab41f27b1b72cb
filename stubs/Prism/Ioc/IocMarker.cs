// Stand-in for Prism 6 (Prism.Ioc): one file imports the namespace and uses nothing from it.
namespace Prism.Ioc
{
    /// <summary>
    /// Holds the namespace so that its using compiles.
    /// </summary>
    internal static class IocMarker
    {
    }
}
