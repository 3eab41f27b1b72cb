/*
 * Loads the function block code editor view's markup; it has no other code.
 */
using System.Windows.Controls;

namespace BrivoVia.EditorsModule.Views
{
    public partial class FunctionBlockCodeEditorView : UserControl
    {
        public FunctionBlockCodeEditorView()
        {
            InitializeComponent();
        }
    }
}
