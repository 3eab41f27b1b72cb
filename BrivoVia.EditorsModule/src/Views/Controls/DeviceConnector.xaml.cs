using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// Draws one connector of the app composer. A click on a segment selects the connector; a
    /// double click splits the segment at the clicked point.
    /// </summary>
    public partial class DeviceConnector : UserControl
    {
        public DeviceConnector()
        {
            InitializeComponent();
        }

        private void OnSegmentMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var segment = (sender as FrameworkElement)?.DataContext as ConnectorSegmentVm;
            if (e.ClickCount == 2)
            {
                segment?.DeviceSplitSegment(sender, e);
                return;
            }

            (DataContext as DeviceConnectorVm)?.ChangeSelection(sender, e);
        }
    }
}
