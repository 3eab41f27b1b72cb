/*
 * Builds an in-memory catalog of runtime extensions by recursively scanning two folders for XML
 * descriptor files, each of which can declare several extensions with their dependency files and
 * service contracts. Queries then pick extensions or contracts by platform, contract name,
 * contract file or extension name. The catalog is rebuilt from scratch at construction and on
 * every OptionsChangedEvent, and ExtensionsChangedEvent is published after each rebuild. Lookups
 * return the first match in scan order: the runtime folder before the configured path, and within
 * a folder, its files before its subfolders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using BrivoVia.Infrastructure.Events;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Schemas.ProjectExtension;
using Path = System.IO.Path;
using Prism.Events;

namespace BrivoVia.EditorsModule.Services
{
    [Export(typeof(IExtensionsService))]
    public class ExtensionsService : IExtensionsService
    {
        /// <summary>
        /// Rebuilt in place by InitializeExtensions and read by every query method.
        /// </summary>
        private readonly List<RuntimeExtension> _extensions;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IComponentResolver _componentResolver;
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public ExtensionsService(IComponentResolver componentResolver, ISettingsProvider settings,IEventAggregator eventAggregator)
        {
            _componentResolver = componentResolver;
            _settingsProvider = settings;
            _eventAggregator = eventAggregator;
            _extensions = new List<RuntimeExtension>();

            // Each options change triggers a full rescan, so a changed "MelrevioPath" setting
            // takes effect without a restart.
            eventAggregator.GetEvent<OptionsChangedEvent>().Subscribe(InitializeExtensions);
            InitializeExtensions();
        }



        private void InitializeExtensions()
        {
            // Clearing first makes a rescan replace the catalog rather than append duplicates of
            // already known extensions.
            _extensions.Clear();
            if (!Directory.Exists(_componentResolver.BrivoViaLicenseFolder))
                   Directory.CreateDirectory(_componentResolver.BrivoViaLicenseFolder);
            ScanExtensions(_componentResolver.FzRuntimeFolder);
            // When the setting is missing, the path is "", which makes directory enumeration
            // throw; ScanExtensions catches that, so nothing is added from this source.
            ScanExtensions(_settingsProvider.ReadString("MelrevioPath", ""));
            // Published only after both scans, so listeners see the complete catalog.
            _eventAggregator.GetEvent<ExtensionsChangedEvent>().Publish();
        }

        /// <summary>
        /// Recursive; a failure in one descriptor skips only that file, while a failure enumerating
        /// a folder abandons the rest of that folder and its subfolders.
        /// </summary>
        private void ScanExtensions(string runtimeFolder)
        {
            try
            {
                foreach (var fileInfo in Directory.EnumerateFiles(runtimeFolder, "*.xml").Select(entry => new FileInfo(entry)))
                {
                    try
                    {

                        // Skips files with nothing before the extension, such as a file named
                        // ".xml".
                        if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(fileInfo.Name))) continue;
                        // Files that fail to load are skipped; the returned exception is
                        // discarded.
                        if (!body.LoadFromFile(fileInfo.FullName, out var component, out Exception ex))
                            continue;

                        foreach (BrivoViaExtension extension in component.BrivoViaExtension)
                        {
                            // A new Uid is generated on every scan, so an extension's Uid changes
                            // after each rescan. The install path is the descriptor's own folder.
                            var runtimeExtension = new RuntimeExtension
                                                   {
                                                       Name = extension.Name, Platform = extension.Platform,
                                                       Uid = Guid.NewGuid().ToString(),
                                                       ExtensionInstallPath = Path.GetDirectoryName(fileInfo.FullName)
                                                   };

                            runtimeExtension.LoadDependencies(extension.DependencyFile);
                            runtimeExtension.LoadContracts(extension.ServiceContract);
                            //Always add Project Extension File to the List of Dependency Files
                            runtimeExtension.ExtensionDependencyFiles.Add(fileInfo.FullName);
                            // Extensions with the same name found in both folders are both kept.
                            _extensions.Add(runtimeExtension);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (var directory in Directory.EnumerateDirectories(runtimeFolder).Select(entry => new DirectoryInfo(entry)))
                {
                    ScanExtensions(directory.FullName);
                }
            }
            catch (Exception)
            {
            }
        }

        public List<IRuntimeExtension> GetKnownExtensions()
        {
            // Returns a new list, so callers can add or remove items without touching the catalog,
            // although the extension objects are shared.
            return new List<IRuntimeExtension>(_extensions);
        }

        public IRuntimeExtension GetExtensionForContractType(string contractType, string platform)
        {
            // Gives the first extension on the given platform that has a contract with this name,
            // or null when none matches.
            return _extensions.Where(extension => extension.Platform == platform).Select(extension => new {extension, contract = extension.Contracts.FirstOrDefault(ct => ct.Name == contractType) }).Where(d => d.contract != null).Select(d => d.extension).FirstOrDefault();
        }

        public IRuntimeExtension GetExtensionForContractFile(string contractFile)
        {
            // Matches on the contract file across all platforms; null when no contract uses that
            // file.
            return _extensions.Select(extension => new {extension, contract = extension.Contracts.FirstOrDefault(ct => ct.ContractFile == contractFile) }).Where(d => d.contract != null).Select(d => d.extension).FirstOrDefault();
        }

        public List<IContract> GetContractsForPlatform(string devicePlatform)
        {
            // Every contract of every extension on the platform is concatenated in scan order, and
            // duplicates are kept.
            List<RuntimeExtension> targetedExtensions = _extensions.Where(extension => extension.Platform == devicePlatform).ToList();

            var contracts = new List<Contract>();

            foreach (RuntimeExtension runtimeExtension in targetedExtensions)
            {
                contracts.AddRange(runtimeExtension.Contracts);
            }
            return new List<IContract>(contracts);
        }

        public IContract GetContract(string extensionName, string contractName)
        {
            // When several extensions share the name, their contracts are searched in scan order
            // and the first one with the matching name is returned, or null.
            return _extensions.Where(extension => extension.Name == extensionName).SelectMany(extension => extension.Contracts).FirstOrDefault(contract => contract.Name == contractName);
        }
    }
}
