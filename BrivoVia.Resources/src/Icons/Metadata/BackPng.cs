/*
 * Names the icon Icons/back.png in the BrivoVia.Resources assembly in three forms: a relative pack
 * URI, an absolute pack URI and a BitmapImage loaded from the absolute one.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class BackPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/back.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/back.png");
            }
        }
        
        /// <summary>
        /// Every read builds a new BitmapImage, so callers never share one instance through this
        /// property.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/back.png"));
            }
        }
    }
}
