/*
 * Passes a left-button press on this end point to its view model's Connect, along with the sender
 * and event arguments.
 */
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class ApplicationBlockEndPoint : UserControl
  {
    public ApplicationBlockEndPoint()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Does nothing when DataContext is not an ApplicationBlockEndPointVm.
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      (DataContext as ApplicationBlockEndPointVm)?.Connect(sender, e);
    }
  }
}
