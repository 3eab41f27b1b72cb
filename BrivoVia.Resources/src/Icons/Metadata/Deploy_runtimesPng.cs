/*
 * Names Icons/deploy_runtimes.png in the BrivoVia.Resources assembly through two URI forms and a
 * BitmapImage, with no caching: every getter call constructs new objects.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class Deploy_runtimesPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/deploy_runtimes.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/deploy_runtimes.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/deploy_runtimes.png"));
            }
        }
    }
}
