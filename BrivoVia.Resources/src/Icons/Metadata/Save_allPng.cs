/*
 * Names Icons/save_all.png in the BrivoVia.Resources assembly by relative pack URI, by absolute
 * pack URI, and as a BitmapImage loaded from the absolute one.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class Save_allPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/save_all.png", System.UriKind.Relative);
            }
        }
        
        /// <summary>
        /// Building this absolute pack URI throws UriFormatException unless WPF has already
        /// registered the pack scheme.
        /// </summary>
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/save_all.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/save_all.png"));
            }
        }
    }
}
