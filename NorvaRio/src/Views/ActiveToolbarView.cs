using System.Windows.Controls;
using BrivoVia.Infrastructure.Common;

namespace NorvaRio.Views
{
    /// <summary>
    /// A toolbar of one editor: the shell's toolbar tray shows it only while a document of the
    /// ActiveFor type is active (EDocumentActive).
    /// </summary>
    public class ActiveToolbarView : ToolBar
    {
        public DocumentType ActiveFor { get; set; }
    }
}
