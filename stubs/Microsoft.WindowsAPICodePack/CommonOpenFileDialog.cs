// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Dialogs):
// written from this project's callers; shows WPF's own folder or file dialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    /// <summary>Picks a folder when IsFolderPicker is set, else a file.</summary>
    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        /// <summary>The folder or file chosen.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            bool? chosen;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog { InitialDirectory = InitialDirectory };
                chosen = dialog.ShowDialog();
                if (chosen == true)
                    FileName = dialog.FolderName;
            }
            else
            {
                var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory };
                chosen = dialog.ShowDialog();
                if (chosen == true)
                    FileName = dialog.FileName;
            }
            return chosen == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
