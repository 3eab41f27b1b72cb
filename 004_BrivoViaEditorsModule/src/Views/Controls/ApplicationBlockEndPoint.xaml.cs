using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
  public partial class ApplicationBlockEndPoint : UserControl
  {
    /// <summary>
    /// Builds the control's visual tree from its XAML markup.
    /// </summary>
    public ApplicationBlockEndPoint()
    {
      // Must run first; named XAML elements stay null until then.
      this.InitializeComponent();
    }
  }
}
