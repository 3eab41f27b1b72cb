using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class InterfaceControl : UserControl
  {
    /// <summary>
    /// The control's layout and bindings are defined in XAML only.
    /// </summary>
    public InterfaceControl()
    {
      // Loads the markup; later setup must come after this call.
      this.InitializeComponent();
    }
  }
}
