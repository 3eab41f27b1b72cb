/*
 * Keeps an editable list of folder paths for a dialog and converts it to and from one " ;
 * "-separated string. The add command opens a folder browser that starts at the last folder
 * chosen, and the remove command drops the item passed as its parameter. GetFolders joins the
 * list; SetFolders replaces the whole list from a string. Each FolderViewModel reports whether its
 * path exists on disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Dialogues
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FoldersEditorViewModel
    {
        /// <summary>
        /// Remembers the last folder chosen so the next browse opens there; it changes only after a
        /// dialog ends with OK.
        /// </summary>
        private string _browsedPath;

        public ObservableCollection<FolderViewModel> Folders { get; set; }

        public ICommand AddFolderCommand { get; set; }
        public ICommand RemoveFolderCommand { get; set; }
        public string Description { get; set; }

        public FoldersEditorViewModel()
        {
            AddFolderCommand = new DelegateCommand(AddFolderHandler);
            // Generic so the view can pass the row to remove as the command parameter.
            RemoveFolderCommand  = new DelegateCommand<object>(RemoveFolderHandler);
            Folders = new ObservableCollection<FolderViewModel>();

            _browsedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
        }

        void RemoveFolderHandler(object obj)
        {
            // A null parameter or any other type is ignored.
            var folder = obj as FolderViewModel;
            if (folder != null) Folders.Remove(folder);
        }

        void AddFolderHandler()
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog()
           {
                RootFolder = Environment.SpecialFolder.MyComputer,
                SelectedPath = _browsedPath,
                ShowNewFolderButton = true,
                Description = "Select source folder to be added"
            };

            var result = fbd.ShowDialog();

            if (result != DialogResult.OK)
            {
                return;
            }

            _browsedPath = fbd.SelectedPath;

            // No duplicate check, so the same folder can be added more than once.
            Folders.Add(new FolderViewModel{FoderPath = _browsedPath });
        }

        public string GetFolders()
        {
            string folders = string.Empty;

            foreach (var folder in Folders)
            {
                // Example: paths C:\a and C:\b build "C:\a ; C:\b ; ", and the Substring below
                // cuts at the last separator to give "C:\a ; C:\b".
                folders += folder.FoderPath;
                folders += " ; ";
            }
            if(!string.IsNullOrEmpty(folders))
                return  folders.Substring(0, folders.LastIndexOf(" ; ", StringComparison.Ordinal));
            // With no folders this returns the empty string.
            return folders;
        }

        public void SetFolders(string folders)
        {
            // Cleared first so the string fully replaces the list; a null or empty string leaves
            // it empty.
            Folders.Clear();

            if (string.IsNullOrEmpty(folders))
                return;

            // Splits on ';' alone and trims only spaces, so "C:\a ; C:\b" gives C:\a and C:\b, and
            // a trailing ';' adds an entry with an empty path.
            var foldersList = folders.Split(';').ToList();

            foreach (string folder in foldersList)
            {
                Folders.Add(new FolderViewModel
                {
                  FoderPath = folder.Trim(' ')
                });
            }
        }
    }

    public class FolderViewModel : BindableBase
    {
        private string _folderPath;

        public string FoderPath
        {
            get => _folderPath;
            set
            {
                SetProperty(ref _folderPath, value);
                // IsValid is derived from the path, so its change is raised by hand here.
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Checks the disk on every read; Directory.Exists returns false for null or a missing
        /// folder.
        /// </summary>
        public bool IsValid => System.IO.Directory.Exists(FoderPath);
    }
}
