/*
 * Contract for the loaded project: load, save and unload it, expose its root tree items, return
 * its directories, name, files by element type and configurations, and edit its elements. The
 * methods that take a collection act on tree items, while the element methods take a parent item
 * or a file path together with an element type. The rename methods return a bool and hand the
 * resulting path back through the ref outPath.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IProjectManagerService
    {
        ObservableCollection<IProjectItemViewModel> RootItems { get; }

        bool LoadProject(string projectFileName);
        bool SaveProject();
        void UnloadProject();
        /// <summary>
        /// The isRemoving flag picks between removing and adding the named device in the named run
        /// environment.
        /// </summary>
        void AddRemoveDevice(string runEnvName, string devicename, bool isRemoving);
        void RenameDevice(string runEnvName, string oldName, string newName, int deviceIndex);
        string GetProjectDirectory();
        string GetFunctionBlocksDirectory();
        string GetSiDirectory();
        string GetMapsDirectory();
        string GetLuaLibrariesDirectory();
        string GetBinProjectDirectory();
        string GetProjectName();
        /// <summary>
        /// Takes a ProjectElementType such as FunctionBlock or DataMap and returns the matching
        /// file paths.
        /// </summary>
        List<string> GetProjectFiles(ProjectElementType type);
        List<string> GetConfigurations();
        string GetActiveConfiguration();

        void EditmodeEnd(ObservableCollection<IProjectItemViewModel> items);
        void DeleteElement(ObservableCollection<IProjectItemViewModel> items);
        void CopyElement(ObservableCollection<IProjectItemViewModel> items);
        void PasteElement(ObservableCollection<IProjectItemViewModel> items);
        void ElementRenameEnable(ObservableCollection<IProjectItemViewModel> items);

        void AddProjectElement(IProjectItemViewModel parent, ProjectElementType type, bool bNew);
        void RemoveProjectElement(IProjectItemViewModel element, bool keepFile);
        void PasteProjectElement(IProjectItemViewModel parent, string filePath, ProjectElementType type);
        string CopyProjectElement(IProjectItemViewModel element);
        bool RenameElement(IProjectItemViewModel parent, ProjectElementType type, string filePath, string value,
            ref string outPath);
        /// <summary>
        /// Unlike RenameElement, this method takes no parent item, only the type, the path and the
        /// new value.
        /// </summary>
        bool RenameProjectElement(ProjectElementType type, string filePath, string value, ref string outPath);
        void UpdateComment(IProjectItemViewModel parent, ProjectElementType type, string filePath, string value);
    }
}
