using System.Windows;
using System.Windows.Controls;
using NorvaRio.ViewModels;

namespace JaldaVan.Views
{
    /// <summary>
    /// An entry of the Window menu; its DataContext is the open document that it activates.
    /// </summary>
    public partial class WindowMenuEntry : MenuItem
    {
        public WindowMenuEntry()
        {
            InitializeComponent();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            ((DocumentItemViewModel)DataContext).IsActive = true;
        }
    }
}
