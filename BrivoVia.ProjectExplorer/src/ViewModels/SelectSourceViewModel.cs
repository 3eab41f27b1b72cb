using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using Prism.Mvvm;

namespace BrivoVia.ProjectExplorer.ViewModels
{
    /// <summary>
    /// The answers of the "new project" and "new application block" dialog: the template chosen,
    /// the name given and, for a project, the folder it is created in. A template is a folder under
    /// the project (or module) templates folder; its main file is the first project file (.fz) or
    /// application block (.fza) in it.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SelectSourceViewModel : BindableBase
    {
        private readonly IComponentResolver _componentResolver;
        private ProjectElementType _sourceType;
        private List<DirectoryInfo> _templates = new List<DirectoryInfo>();
        private string _templatePath;
        private string _providedName;
        private string _location;

        [ImportingConstructor]
        public SelectSourceViewModel(IComponentResolver componentResolver)
        {
            _componentResolver = componentResolver;
        }

        /// <summary>
        /// Project or ApplicationBlock.
        /// </summary>
        public ProjectElementType SourceType
        {
            get => _sourceType;
            private set => SetProperty(ref _sourceType, value);
        }

        public bool IsProject => SourceType == ProjectElementType.Project;

        /// <summary>
        /// The template folders offered.
        /// </summary>
        public List<DirectoryInfo> Templates
        {
            get => _templates;
            private set => SetProperty(ref _templates, value);
        }

        /// <summary>
        /// The chosen template folder.
        /// </summary>
        public string TemplatePath
        {
            get => _templatePath;
            set
            {
                SetProperty(ref _templatePath, value);
                OnPropertyChanged(nameof(MainFile));
            }
        }

        /// <summary>
        /// The chosen template's project file or application block; null when it holds none.
        /// </summary>
        public string MainFile => Directory.Exists(TemplatePath)
            ? Directory.GetFiles(TemplatePath, IsProject ? "*.fz" : "*.fza").OrderBy(file => file).FirstOrDefault()
            : null;

        public string ProvidedName
        {
            get => _providedName;
            set => SetProperty(ref _providedName, value);
        }

        /// <summary>
        /// The folder in which the project gets its own folder, named after the project.
        /// </summary>
        public string Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        /// <summary>
        /// Prepares the dialog for a new project or a new application block: the templates of that
        /// kind, the first one chosen, no name yet, and the documents folder
        /// as the first location.
        /// </summary>
        public void Setup(ProjectElementType sourceType)
        {
            SourceType = sourceType;
            OnPropertyChanged(nameof(IsProject));
            string folder = IsProject ? _componentResolver.ProjectTemplatesFolder : _componentResolver.ModuleTemplatesFolder;
            Templates = Directory.Exists(folder)
                ? new DirectoryInfo(folder).GetDirectories().OrderBy(dir => dir.Name).ToList()
                : new List<DirectoryInfo>();
            TemplatePath = Templates.FirstOrDefault()?.FullName;
            ProvidedName = string.Empty;
            if (string.IsNullOrEmpty(Location))
                Location = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// The new project's file: Location\Name\Name.fz. The project's folder is created here when
        /// missing, so that the project manager can check and fill it.
        /// </summary>
        public string GetProjectFileName()
        {
            if (string.IsNullOrWhiteSpace(Location) || string.IsNullOrWhiteSpace(ProvidedName))
                return string.Empty;

            string folder = Path.Combine(Location, ProvidedName);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, ProvidedName + ".fz");
        }
    }
}
