/*
 * Exposes Icons/delete.png from the BrivoVia.Resources assembly as a relative pack URI, an
 * absolute pack URI and a BitmapImage, each created fresh whenever its property is read.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class DeletePng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/delete.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/delete.png");
            }
        }
        
        /// <summary>
        /// The BitmapImage is returned unfrozen, so it stays tied to the thread that read this
        /// property.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/delete.png"));
            }
        }
    }
}
