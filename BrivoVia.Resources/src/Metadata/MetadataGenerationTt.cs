namespace Brivovia.Resources.FileMetadata.Metadata {

    public static class MetadataGenerationTt
    {
        /// <summary>
        /// The leading /BrivoVia.Resources;component/ lets this resolve from any assembly, but only
        /// if the file is compiled into that assembly as a resource.
        /// </summary>
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/MetadataGeneration.tt", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/MetadataGeneration.tt");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/MetadataGeneration.tt"));
            }
        }
    }
}
