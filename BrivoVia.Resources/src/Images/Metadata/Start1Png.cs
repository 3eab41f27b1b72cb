/*
 * Names Images/Start1.png in the BrivoVia.Resources assembly through two pack URI forms and a
 * BitmapImage built from the absolute one, with no state kept between calls.
 */
namespace Brivovia.Resources.FileMetadata.Images.Metadata {

    public static class Start1Png
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Images/Start1.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start1.png");
            }
        }
        
        /// <summary>
        /// Every read decodes into a new BitmapImage, so repeated reads do not share an image.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/Start1.png"));
            }
        }
    }
}
