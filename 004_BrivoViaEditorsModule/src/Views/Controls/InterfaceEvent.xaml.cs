using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class InterfaceEvent : UserControl
  {
    /// <summary>
    /// The event control's layout and bindings live in XAML.
    /// </summary>
    public InterfaceEvent()
    {
      // Loads the XAML; named elements are null before this runs.
      this.InitializeComponent();
    }
  }
}
