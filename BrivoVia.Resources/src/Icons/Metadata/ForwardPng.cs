/*
 * Gives Icons/forward.png in the BrivoVia.Resources assembly as relative and absolute pack URIs
 * plus a BitmapImage. No value is stored, so each read returns a new object.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class ForwardPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/forward.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/forward.png");
            }
        }
        
        /// <summary>
        /// Reading this in a loop creates one BitmapImage per read; keep the result if it is needed
        /// repeatedly.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/forward.png"));
            }
        }
    }
}
