using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class InterfaceDataIn : UserControl
  {
    /// <summary>
    /// Visuals and bindings for this part come from XAML.
    /// </summary>
    public InterfaceDataIn()
    {
      // Loads the XAML; named elements exist only after this.
      this.InitializeComponent();
    }
  }
}
