/*
 * Exposes Images/Start4.png from the BrivoVia.Resources assembly by relative pack URI, by absolute
 * pack URI, and as a BitmapImage built over the absolute form.
 */
namespace Brivovia.Resources.FileMetadata.Images.Metadata {

    public static class Start4Png
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Images/Start4.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start4.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start4.png"));
            }
        }
    }
}
