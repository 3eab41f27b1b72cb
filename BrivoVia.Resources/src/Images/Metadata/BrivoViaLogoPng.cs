namespace Brivovia.Resources.FileMetadata.Images.Metadata {

    /// <summary>
    /// All three members name the same Images/BrivoViaLogo.png, and none derives from another, so
    /// moving or renaming the file means changing all three strings.
    /// </summary>
    public static class BrivoViaLogoPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Images/BrivoViaLogo.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/BrivoViaLogo.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Images/BrivoViaLogo.png"));
            }
        }
    }
}
