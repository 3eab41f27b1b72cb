/*
 * Exposes Icons/save.png from the BrivoVia.Resources assembly as two pack URI forms and a
 * BitmapImage; the class holds no fields, so nothing is cached between reads.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class SavePng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/save.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/save.png");
            }
        }
        
        /// <summary>
        /// A new BitmapImage is constructed per access, and it is not frozen before it is returned.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/save.png"));
            }
        }
    }
}
