using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class ApplicationBlock : UserControl
  {
    /// <summary>
    /// The block's visuals and bindings are defined in XAML.
    /// </summary>
    public ApplicationBlock()
    {
      // Loads the markup; keep any added setup after this call.
      this.InitializeComponent();
    }

    /// <summary>
    /// A press on the canvas selects the block or connector under the mouse, before a drag of
    /// it starts.
    /// </summary>
    private void OnCanvasPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      (DataContext as ApplicationBlockVm)?.ChangeSelection(sender, e);
    }
  }
}
