using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;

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

    /// <summary>
    /// A click selects the entry (in the interface editor) through its view model.
    /// </summary>
    private void OnElementMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      (DataContext as InterfaceElementVm)?.ElementClicked();
    }

    /// <summary>
    /// The end point reports where it sits on the application canvas once laid out.
    /// </summary>
    private void OnEndPointLoaded(object sender, RoutedEventArgs e)
    {
      (DataContext as InterfaceElementVm)?.Loaded(sender, e);
    }

    /// <summary>
    /// Leaving the name box runs the view model's name check and rename with the typed text.
    /// </summary>
    private void OnNameLostFocus(object sender, RoutedEventArgs e)
    {
      var box = (TextBox)sender;
      (box.Tag as ICommand)?.Execute(box.Text);
    }
  }
}
