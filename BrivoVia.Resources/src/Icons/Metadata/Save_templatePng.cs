/*
 * Gives Icons/save_template.png in the BrivoVia.Resources assembly as relative and absolute pack
 * URIs plus a BitmapImage, each new object created whenever its getter runs.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class Save_templatePng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/save_template.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/save_template.png");
            }
        }
        
        /// <summary>
        /// Each read yields a separate, unfrozen BitmapImage owned by the reading thread.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/save_template.png"));
            }
        }
    }
}
