/*
 * Gives three handles on Icons/build.png in the BrivoVia.Resources assembly. Each getter builds
 * its value anew on every read, and the class keeps no state between calls.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class BuildPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/build.png", System.UriKind.Relative);
            }
        }
        
        /// <summary>
        /// The ,,, stands for /// escaped inside the pack authority, so application: here means the
        /// running application's own package.
        /// </summary>
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/build.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/build.png"));
            }
        }
    }
}
