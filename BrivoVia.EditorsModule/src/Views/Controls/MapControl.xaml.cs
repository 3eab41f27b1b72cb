/*
 * Loads the map control's user interface from its markup alone.
 */
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views.Controls
{
    public partial class MapControl : UserControl
    {
        public MapControl()
        {
            InitializeComponent();
        }
    }
}
