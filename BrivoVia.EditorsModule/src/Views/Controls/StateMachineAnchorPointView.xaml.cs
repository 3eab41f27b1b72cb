/*
 * Has no logic of its own; its visuals and bindings come from XAML.
 */
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class StateMachineAnchorPointView : UserControl
  {
    public StateMachineAnchorPointView()
    {
      this.InitializeComponent();
    }
  }
}
