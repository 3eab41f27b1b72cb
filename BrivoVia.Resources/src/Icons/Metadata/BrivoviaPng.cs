namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    /// <summary>
    /// BrivoviaPng names Icons/brivovia.png, a different file from Images/BrivoViaLogo.png and
    /// Images/BrivoViaT.png. The folder in the URI tells them apart.
    /// </summary>
    public static class BrivoviaPng
    {
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/brivovia.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/brivovia.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/brivovia.png"));
            }
        }
    }
}
