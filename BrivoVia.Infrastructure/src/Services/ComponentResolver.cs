using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Utilities;

namespace BrivoVia.Infrastructure.Services
{
    /// <summary>
    /// The install folders and template files, all under the program's folder: Runtimes (with the
    /// BrivoVia runtime's standard library and the FBRT function blocks), Templates, License,
    /// Descriptions; plus the per-user local folder. Element files of a type are looked up in the
    /// open project.
    /// </summary>
    [Export(typeof(IComponentResolver))]
    public class ComponentResolver : IComponentResolver
    {
        #region member variables
        private static readonly string ProgramFolder = AppContext.BaseDirectory;
        private readonly IDependency _dependency;
        #endregion

        #region constructors
        /// <summary>
        /// The project manager is resolved on each lookup, as it imports this resolver itself.
        /// </summary>
        [ImportingConstructor]
        public ComponentResolver(IDependency dependency)
        {
            _dependency = dependency;
        }
        #endregion

        #region folders and files
        public string ProjectTemplatesFolder => Path.Combine(ProgramFolder, "Templates", "Projects");
        public string ModuleTemplatesFolder => Path.Combine(ProgramFolder, "Templates", "Modules");
        public string SamplesFolder => Path.Combine(ProgramFolder, "Samples");
        public string ReleaseFolder => ProgramFolder;
        public string BrivoViaLicenseFolder => Path.Combine(ProgramFolder, "License");
        public string TutorialFolder => Path.Combine(ProgramFolder, "Tutorials");
        /// <summary>
        /// The "data maps" folder of the standard library, where the editors also look for a
        /// target's built-in map.
        /// </summary>
        public string StandardDataMapFolder => Path.Combine(FzFbFolder, "data maps");
        public string FbrtFbFolder => Path.Combine(RuntimesFolder, "FBRT", "Function Blocks");
        /// <summary>
        /// Its parent is the toolbox's "Standard Library" entry.
        /// </summary>
        public string FzFbFolder => Path.Combine(FzRuntimeFolder, "Standard Library", "Function Blocks");
        public string FzRuntimeFolder => Path.Combine(RuntimesFolder, "BrivoVia Runtime");
        public string RuntimesFolder => Path.Combine(ProgramFolder, "Runtimes");
        public string TemplateDevice => Path.Combine(AllTemplateFilesFolder, "Device.fzd");
        public string TemplateApplication => Path.Combine(AllTemplateFilesFolder, "ApplicationBlock.fza");
        public string TemplateFunctionBlock => Path.Combine(AllTemplateFilesFolder, "FunctionBlock.fbt");
        public string TemplateLuaLibrary => Path.Combine(AllTemplateFilesFolder, "LuaLibrary.lua");
        public string TemplateRunEnvironment => Path.Combine(AllTemplateFilesFolder, "RunEnvironment.fze");
        public string TemplateServiceContract => Path.Combine(AllTemplateFilesFolder, "ServiceContract.fzc");
        public string TemplateWebServer => Path.Combine(AllTemplateFilesFolder, "index.html");
        public string TemplateMapping => Path.Combine(AllTemplateFilesFolder, "DataMap.map");
        public string AllTemplateFilesFolder => Path.Combine(ProgramFolder, "Templates", "Files");
        public string HelpURL => Path.Combine(ProgramFolder, "Help", "index.html");
        /// <summary>
        /// Relative to the project folder.
        /// </summary>
        public string ProjectDescriptionFile => "Readme.txt";
        public string LocalAppFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrivoVia");
        public string DescriptionHome => Path.Combine(ProgramFolder, "Descriptions", "Home.html");
        public string DescriptionNotAvailable => Path.Combine(ProgramFolder, "Descriptions", "NotAvailable.html");
        #endregion

        #region public methods
        /// <summary>
        /// No product key is kept here.
        /// </summary>
        public string GetWindowProductKey()
        {
            return string.Empty;
        }

        public string GetUUID()
        {
            return SystemInformation.GetUUID();
        }

        /// <summary>
        /// The open project's file of that element type whose name (without extension) is the
        /// type name, ignoring case; empty when there is none.
        /// </summary>
        public string GetFileForType(string typeName, ProjectElementType projectElementType)
        {
            return ProjectFiles(projectElementType)
                .FirstOrDefault(file => string.Equals(Path.GetFileNameWithoutExtension(file), typeName, StringComparison.OrdinalIgnoreCase))
                ?? string.Empty;
        }

        /// <summary>
        /// The type names (file names without extension) of the open project's files of that type.
        /// </summary>
        public List<string> GetTypesForElement(ProjectElementType projectElementType)
        {
            return ProjectFiles(projectElementType).Select(Path.GetFileNameWithoutExtension).ToList();
        }

        /// <summary>
        /// The project's data maps, then the standard library's maps not named the same.
        /// </summary>
        public List<string> GetTypesForAllDataMaps()
        {
            var standardMaps = Directory.Exists(StandardDataMapFolder)
                ? Directory.GetFiles(StandardDataMapFolder, "*.map").Select(Path.GetFileNameWithoutExtension)
                : Enumerable.Empty<string>();
            return GetTypesForElement(ProjectElementType.DataMap).Union(standardMaps, StringComparer.OrdinalIgnoreCase).ToList();
        }
        #endregion

        #region private methods
        private List<string> ProjectFiles(ProjectElementType projectElementType)
        {
            return _dependency.Resolve<IProjectManagerService>().GetProjectFiles(projectElementType);
        }
        #endregion
    }
}
