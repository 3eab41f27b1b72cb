/*
 * Holds no logic; its content and bindings live in XAML.
 */
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class PropertyActionsList : UserControl
  {
    public PropertyActionsList()
    {
      this.InitializeComponent();
    }
  }
}
