using System.Windows;
using System.Windows.Controls;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class InterfaceControl : UserControl
  {
    /// <summary>
    /// The control's layout and bindings are defined in XAML.
    /// </summary>
    public InterfaceControl()
    {
      // Loads the markup; later setup must come after this call.
      this.InitializeComponent();
    }

    /// <summary>
    /// A socket or plug end point reports where it sits on the application canvas.
    /// </summary>
    private void OnAdapterEndPointLoaded(object sender, RoutedEventArgs e)
    {
      ((sender as FrameworkElement)?.DataContext as InterfaceElementVm)?.Loaded(sender, e);
    }
  }
}
