/*
 * Wraps file and directory operations, plus saving a boot file and writing a text file from lines,
 * so that callers reach the disk through a single interface.
 */
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using System.IO;

namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// Contains methods to access the file system.
    /// </summary>
    public interface IFileSystem
    {
        bool FileExists(string path);
        void CopyFile(string sourcePath, string destPath, bool overwrite);
        void CopyFiles(string sourcePath, string destPath);
        bool DirectoryExists(string path);
        bool DirectoryIsEmpty(string path);
        DirectoryInfo CreateDirectory(string path);
        void DeleteDirectory(string path, bool recursive);
        void CopyDirectory(string sourcePath, string destPath);
        void SaveBootFile(BrivoViaBootFile file, string path);
        /// <summary>
        /// The lines are a params array, so callers may list them inline or pass an existing array.
        /// </summary>
        void CreateFile(string path, params string[] lines);
    }
}
