/*
 * Has no logic of its own; the XAML defines the toolbar.
 */
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class InterfaceToolbarView : UserControl
  {
    public InterfaceToolbarView()
    {
      this.InitializeComponent();
    }
  }
}
