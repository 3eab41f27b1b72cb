/*
 * Has no logic of its own; its layout and bindings come from XAML.
 */
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class InterfaceConnectionsInView : UserControl
  {
    public InterfaceConnectionsInView()
    {
      this.InitializeComponent();
    }
  }
}
