/*
 * Exposes Images/BrivoViaT.png from the BrivoVia.Resources assembly as a relative pack URI, an
 * absolute pack URI and a BitmapImage, all created fresh on each read.
 */
namespace Brivovia.Resources.FileMetadata.Images.Metadata {

    public static class BrivoViaTPng
    {
        /// <summary>
        /// UriKind.Relative leaves this unresolved; it needs a base URI before an image can be
        /// loaded through it.
        /// </summary>
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Images/BrivoViaT.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/BrivoViaT.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/BrivoViaT.png"));
            }
        }
    }
}
