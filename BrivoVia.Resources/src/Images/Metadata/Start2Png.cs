/*
 * Exposes Images/Start2.png from the BrivoVia.Resources assembly as relative and absolute pack
 * URIs plus a BitmapImage loaded from the absolute form whenever it is read.
 */
namespace Brivovia.Resources.FileMetadata.Images.Metadata {

    public static class Start2Png
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Images/Start2.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start2.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start2.png"));
            }
        }
    }
}
