/*
 * Points at Icons/clear_build.png in the BrivoVia.Resources assembly, offering the relative and
 * absolute pack forms of its URI and a BitmapImage loaded from the absolute form.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class Clear_buildPng
    {
        /// <summary>
        /// UriKind.Relative keeps this URI unresolved; it must be combined with a base URI before
        /// anything can be loaded from it.
        /// </summary>
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/clear_build.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/clear_build.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/clear_build.png"));
            }
        }
    }
}
