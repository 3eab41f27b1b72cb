using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class ApplicationBlockConnector : UserControl
  {
    /// <summary>
    /// The connector's appearance and bindings come entirely from its XAML.
    /// </summary>
    public ApplicationBlockConnector()
    {
      // Loads the XAML markup; named parts exist only afterwards.
      this.InitializeComponent();
    }
  }
}
