/*
 * Exposes Icons/exit.png from the BrivoVia.Resources assembly as a relative pack URI, an absolute
 * pack URI and a BitmapImage that decodes from the absolute one.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class ExitPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/exit.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/exit.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/exit.png"));
            }
        }
    }
}
