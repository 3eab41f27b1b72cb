/*
 * Names StringResources.resx at the root of the BrivoVia.Resources assembly's resources by
 * relative and absolute pack URI, and wraps the absolute one in a BitmapImage, building each value
 * anew per read.
 */
namespace Brivovia.Resources.FileMetadata.Metadata {

    public static class StringResourcesResx
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/StringResources.resx", System.UriKind.Relative);
            }
        }
        
        /// <summary>
        /// The ,,, encodes /// in the pack authority, so the path after it is looked up in the
        /// running application's package.
        /// </summary>
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/StringResources.resx");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/StringResources.resx"));
            }
        }
    }
}
