/*
 * Exposes Icons/open.png from the BrivoVia.Resources assembly as a relative pack URI, an absolute
 * pack URI and a BitmapImage, each built anew on every property read.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class OpenPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/open.png", System.UriKind.Relative);
            }
        }
        
        /// <summary>
        /// The ,,, encodes the /// of the application authority, so the path that follows is looked
        /// up in the running application's package.
        /// </summary>
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/open.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/open.png"));
            }
        }
    }
}
