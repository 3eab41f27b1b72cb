/*
 * Names packages.config at the root of the BrivoVia.Resources assembly's resources, outside any
 * Icons or Images folder, by relative and absolute pack URI, and wraps the absolute one in a
 * BitmapImage.
 */
namespace Brivovia.Resources.FileMetadata.Metadata {

    public static class PackagesConfig
    {
        /// <summary>
        /// The path has no folder segment, so it names the file at the root of the resources.
        /// </summary>
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/packages.config", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/packages.config");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/packages.config"));
            }
        }
    }
}
