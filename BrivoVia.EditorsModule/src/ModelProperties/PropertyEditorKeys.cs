/*
 * Exposes fixed string keys for property-grid value templates. Each read-only static property
 * returns a literal equal to its own name, so the keys cannot change at run time.
 */
namespace BrivoVia.EditorsModule.ModelProperties
{
    public class PropertyEditorKeys
    {
        public static string MemorySizeValueTemplateKey
        {
            get { return "MemorySizeValueTemplateKey"; }
        }

        /// <summary>
        /// This key is assigned as CustomValueTemplateKey for the Name rows built by the service,
        /// provider and state property factories.
        /// </summary>
        public static string ElementNameValueTemplateKey
        {
            get { return "ElementNameValueTemplateKey"; }
        }

        public static string BrivoViaDataTypeTemplateKey
        {
            get { return "BrivoViaDataTypeTemplateKey"; }
        }

        public static string ServiceProviderTemplateKey
        {
            get { return "ServiceProviderTemplateKey"; }
        }

        public static string ArraySizeValueTemplateKey
        {
            get { return "ArraySizeValueTemplateKey"; }
        }

        public static string ManagementPortValueTemplateKey
        {
            get { return "ManagementPortValueTemplateKey"; }
        }

        public static string BoundsValueTemplateKey
        {
            get { return "BoundsValueTemplateKey"; }
        }

        public static string GridValueTemplateKey
        {
            get { return "GridValueTemplateKey"; }
        }
    }
}
