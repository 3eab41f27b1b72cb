/*
 * Names Icons/kill_runtimes.png in the BrivoVia.Resources assembly, returning a relative pack URI,
 * an absolute pack URI, or a BitmapImage built over the absolute form.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class Kill_runtimesPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/kill_runtimes.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/kill_runtimes.png");
            }
        }
        
        /// <summary>
        /// The image is created unfrozen on the calling thread and cannot be used from another
        /// thread as returned.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/kill_runtimes.png"));
            }
        }
    }
}
