/*
 * Names Icons/project_new.png in the BrivoVia.Resources assembly through relative and absolute
 * pack URIs and a BitmapImage that loads from the absolute form on each read.
 */
namespace Brivovia.Resources.FileMetadata.Icons.Metadata {

    public static class Project_newPng
    {
        /// <summary>
        /// As a relative Uri this cannot be opened directly; it has to be resolved against a base
        /// URI first.
        /// </summary>
        public static System.Uri RelativePackUri {
            get {
                return new System.Uri("/BrivoVia.Resources;component/Icons/project_new.png", System.UriKind.Relative);
            }
        }
        
        public static System.Uri PackUri {
            get {
                return new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/project_new.png");
            }
        }
        
        public static System.Windows.Media.Imaging.BitmapImage Source {
            get {
                return new System.Windows.Media.Imaging.BitmapImage(new System.Uri(@"pack://application:,,,/BrivoVia.Resources;component/Icons/project_new.png"));
            }
        }
    }
}
