using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class ApplicationBlockConnector : UserControl
  {
    /// <summary>
    /// The connector's appearance and bindings come from its XAML.
    /// </summary>
    public ApplicationBlockConnector()
    {
      // Loads the XAML markup; named parts exist only afterwards.
      this.InitializeComponent();
    }

    /// <summary>
    /// A double click splits the segment at the clicked point.
    /// </summary>
    private void OnSegmentMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ClickCount == 2)
      {
        ((sender as FrameworkElement)?.DataContext as ConnectorSegmentVm)?.SplitSegment(sender, e);
      }
    }

    /// <summary>
    /// A double click on a loose end goes on drawing the connection from it.
    /// </summary>
    private void OnPointMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ClickCount == 2)
      {
        ((sender as FrameworkElement)?.DataContext as ConnectorPointVm)?.EditConnector();
      }
    }
  }
}
