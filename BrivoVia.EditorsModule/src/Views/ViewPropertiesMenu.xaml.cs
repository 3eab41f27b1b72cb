using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using BrivoVia.EditorsModule.ViewModels;

namespace BrivoVia.EditorsModule.Views
{
    /// <summary>
    /// The View menu entry that opens the properties tool window and brings it to the front.
    /// </summary>
    [Export]
    public partial class ViewPropertiesMenu : MenuItem
    {
        private readonly PropertiesViewModel _properties;

        [ImportingConstructor]
        public ViewPropertiesMenu(PropertiesViewModel properties)
        {
            _properties = properties;
            InitializeComponent();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            _properties.IsOpen = true;
            _properties.IsActive = true;
        }
    }
}
