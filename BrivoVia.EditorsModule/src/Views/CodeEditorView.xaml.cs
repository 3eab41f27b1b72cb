using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using BrivoVia.EditorsModule.ViewModels;

namespace BrivoVia.EditorsModule.Views
{
    /// <summary>
    /// The text and Lua editor; searches made in its editor are handed to the document.
    /// </summary>
    public partial class CodeEditorView : UserControl
    {
        public CodeEditorView()
        {
            InitializeComponent();
        }

        private void OnViewSearch(object sender, EditorViewSearchEventArgs e)
        {
            (DataContext as CodeEditorViewModel)?.OnViewSearch(sender, e);
        }
    }
}
