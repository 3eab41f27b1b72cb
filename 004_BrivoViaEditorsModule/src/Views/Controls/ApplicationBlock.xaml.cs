using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class ApplicationBlock : UserControl
  {
    /// <summary>
    /// The block's visuals and bindings are defined only in XAML.
    /// </summary>
    public ApplicationBlock()
    {
      // Loads the markup; keep any added setup after this call.
      this.InitializeComponent();
    }
  }
}
