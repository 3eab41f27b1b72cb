using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using BrivoVia.Infrastructure.Common;
using Prism.Mvvm;

namespace BrivoVia.ProjectExplorer.ViewModels
{
    /// <summary>
    /// The answers of the export dialog: the exported project's name, the folder it goes in, and
    /// what is exported. The project manager fills the name and the suggested folder before the
    /// dialog opens and reads the answers after it closes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExportProjectViewModel : BindableBase
    {
        private string _templateName;
        private string _browsedPath;
        private string _exportPath;
        private ExportType _selectedExportType = ExportType.Template;

        public string TemplateName
        {
            get => _templateName;
            set => SetProperty(ref _templateName, value);
        }

        /// <summary>
        /// The folder suggested when the dialog opens; it becomes the export path until another
        /// folder is chosen.
        /// </summary>
        public string BrowsedPath
        {
            get => _browsedPath;
            set
            {
                SetProperty(ref _browsedPath, value);
                ExportPath = value;
            }
        }

        /// <summary>
        /// The folder that receives the folder named after TemplateName.
        /// </summary>
        public string ExportPath
        {
            get => _exportPath;
            set => SetProperty(ref _exportPath, value);
        }

        public ExportType SelectedExportType
        {
            get => _selectedExportType;
            set => SetProperty(ref _selectedExportType, value);
        }

        public IEnumerable<ExportType> ExportTypes => Enum.GetValues(typeof(ExportType)).Cast<ExportType>();
    }
}
