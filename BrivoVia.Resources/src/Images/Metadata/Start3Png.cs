/*
 * Names Images/Start3.png in the BrivoVia.Resources assembly as a relative pack URI, an absolute
 * pack URI and a BitmapImage, each constructed anew per property read.
 */
namespace Brivovia.Resources.FileMetadata.Images.Metadata {

    public static class Start3Png
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Images/Start3.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start3.png");
            }
        }
        
        /// <summary>
        /// The returned BitmapImage is not frozen, so it can only be used on the thread that
        /// created it.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start3.png"));
            }
        }
    }
}
