using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Prism.Mvvm;

namespace NorvaRio.ViewModels
{
    /// <summary>
    /// The files that would lose their changes, and the answer to the save prompt: Yes saves
    /// them, No discards the changes, Cancel keeps the documents open.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SaveFilesViewModel : BindableBase
    {
        private List<string> _files;

        public List<string> Files
        {
            get => _files;
            private set => SetProperty(ref _files, value);
        }

        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Closing the prompt without an answer counts as Cancel.
        /// </summary>
        public void Setup(List<string> files)
        {
            Files = files;
            Result = MessageBoxResult.Cancel;
        }
    }
}
