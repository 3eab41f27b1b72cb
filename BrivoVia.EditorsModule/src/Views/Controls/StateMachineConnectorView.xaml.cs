/*
 * Loads the state-machine connector view's markup; it holds no code of its own.
 */
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    public partial class StateMachineConnectorView : UserControl
    {
        public StateMachineConnectorView()
        {
            InitializeComponent();
        }
    }
}
