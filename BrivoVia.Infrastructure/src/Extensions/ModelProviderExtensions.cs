using BrivoVia.Infrastructure.Interfaces;

namespace BrivoVia.Infrastructure.Extensions
{
    public static class ModelProviderExtensions
    {
        /// <summary>
        /// True when the project has an active run environment, which every build, deploy and
        /// runtime command needs.
        /// </summary>
        public static bool IsActiveRunEnvPresent(this IModelProvider modelProvider)
        {
            return modelProvider.GetActiveRunEnvironment() != null;
        }
    }
}
