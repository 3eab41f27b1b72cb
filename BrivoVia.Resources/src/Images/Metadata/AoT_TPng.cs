/*
 * Names Images/AoT_T.png in the BrivoVia.Resources assembly. The Images folder in the URI matches
 * the Images.Metadata namespace, and the class gives relative, absolute and BitmapImage forms.
 */
namespace Brivovia.Resources.FileMetadata.Images.Metadata {

    public static class AoT_TPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Images/AoT_T.png", System.UriKind.Relative);
            }
        }
        
        /// <summary>
        /// The ,,, is the escaped /// of the pack authority, pointing at the running application's
        /// package.
        /// </summary>
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/AoT_T.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/AoT_T.png"));
            }
        }
    }
}
