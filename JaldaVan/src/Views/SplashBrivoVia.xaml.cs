using System.Windows;

namespace JaldaVan.Views
{
    /// <summary>
    /// Shown by the bootstrapper while the program starts.
    /// </summary>
    public partial class SplashBrivoVia : Window
    {
        public SplashBrivoVia()
        {
            InitializeComponent();
        }
    }
}
