/*
 * Wraps System.IO file and directory calls behind IFileSystem so they can be swapped out. Each
 * call that writes or copies catches the usual file system exceptions and rethrows them as a
 * domain exception with a formatted message, keeping the original as the inner exception. The when
 * filter lets any other exception pass through unchanged. The existence and emptiness checks are
 * plain pass-throughs and are not translated.
 */
using BrivoVia.Infrastructure.Exceptions;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security;
using BrivoVia.Infrastructure.Services.Messages;

namespace BrivoVia.Infrastructure.Services
{
    [Export(typeof(IFileSystem))]
    public class FileSystem : IFileSystem
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public void CopyFile(string sourcePath, string destPath, bool overwrite)
        {
            try
            {
                File.Copy(sourcePath, destPath, overwrite);
            }
            catch (Exception ex) when (IsCommonFileSystemException(ex))
            {
                // With overwrite false and an existing destination, File.Copy throws IOException,
                // which surfaces here as a CopyException.
                throw new CopyException(string.Format(Errors.copying_file_failed, sourcePath, destPath), ex);
            }
        }

        public void CopyFiles(string sourcePath, string destPath)
        {
            // Built outside the try, so an invalid source path raises the framework's own
            // exception instead of a CopyException.
            DirectoryInfo source = new DirectoryInfo(sourcePath);

            try
            {
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }

                // Copies only the top-level files and overwrites existing targets. Subdirectories
                // are ignored, unlike CopyDirectory.
                foreach (FileInfo sourceFile in source.GetFiles())
                {
                    string targetFilePath = Path.Combine(destPath, sourceFile.Name);
                    sourceFile.CopyTo(targetFilePath, true);
                }
            }
            catch (Exception ex) when (IsCommonFileSystemException(ex))
            {
                throw new CopyException(string.Format(Errors.copying_file_failed, sourcePath, destPath), ex);
            }
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool DirectoryIsEmpty(string path)
        {
            // EnumerateFileSystemEntries is lazy, so Any stops at the first file or subdirectory.
            // A missing directory throws DirectoryNotFoundException directly, since nothing here
            // catches it.
            return (!Directory.EnumerateFileSystemEntries(path).Any());
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            try
            {
                return Directory.CreateDirectory(path);
            }
            catch (Exception ex) when (IsCommonFileSystemException(ex))
            {
                throw new DirectoryCreateException(string.Format(Errors.creating_directory_failed, path, ex.Message), ex);
            }
        }


        public void DeleteDirectory(string path, bool recursive)
        {
            try
            {
                // A non-recursive delete of a non-empty directory throws IOException, which
                // becomes a DirectoryDeleteException carrying the original message.
                Directory.Delete(path, recursive);
            }
            catch (Exception ex) when (IsCommonFileSystemException(ex))
            {
                throw new DirectoryDeleteException(string.Format(Errors.deleting_directory_failed, path, ex.Message), ex);
            }
        }

        public void CopyDirectory(string sourcePath, string destPath)
        {
            DirectoryInfo source = new DirectoryInfo(sourcePath);

            try
            {
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }

                // Copy each file into the new directory.
                foreach (FileInfo sourceFile in source.GetFiles())
                {
                    string targetFilePath = Path.Combine(destPath, sourceFile.Name);
                    sourceFile.CopyTo(targetFilePath, true);
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo sourceSubdir in source.GetDirectories())
                {
                    string childDestPath = Path.Combine(destPath, sourceSubdir.Name);
                    // Recursion depth follows the directory depth. A failure in any nested level
                    // is raised from that call's own catch before reaching this one.
                    CopyDirectory(sourceSubdir.FullName, childDestPath);
                }
            }
            catch (Exception ex) when (IsCommonFileSystemException(ex))
            {
                throw new CopyException(string.Format(Errors.copying_directory_failed, sourcePath, destPath, ex.Message), ex);
            }
        }

        public void SaveBootFile(BrivoViaBootFile file, string path)
        {
            try
            {
                file.SaveToFile(path);
            }
            catch (Exception ex) when (IsCommonFileSystemException(ex))
            {
                throw new FileCreateException(string.Format(Errors.creating_file_failed, path), ex);
            }
        }

        public void CreateFile(string path, params string[] lines)
        {
            try
            {
                // StreamWriter creates or truncates the file. Passing no lines leaves an empty
                // file, and the using block flushes and closes it even if a write fails.
                using (StreamWriter outputFile = new StreamWriter(path))
                {
                    foreach (string line in lines)
                        outputFile.WriteLine(line);
                }
            }
            catch (Exception ex) when (IsCommonFileSystemException(ex))
            {
                throw new FileCreateException(string.Format(Errors.creating_file_failed, path), ex);
            }
        }

        private bool IsCommonFileSystemException(Exception excp)
        {
            // Decides which exceptions are translated. Anything outside this set, such as
            // OutOfMemoryException, propagates untouched.
            return excp is IOException ||
                excp is UnauthorizedAccessException ||
                excp is ArgumentException ||
                excp is ArgumentNullException ||
                excp is PathTooLongException ||
                excp is DirectoryNotFoundException ||
                excp is NotSupportedException ||
                excp is SecurityException;
        }
    }
}
