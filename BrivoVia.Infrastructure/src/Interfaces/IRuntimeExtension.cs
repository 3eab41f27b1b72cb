using System.Collections.Generic;

namespace BrivoVia.Infrastructure.Interfaces
{
    /// <summary>
    /// A runtime extension that is bound to one device platform.
    /// </summary>
    public interface IRuntimeExtension
    {
        /// <summary>
        /// Name of runtime extension.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Unique ID of Runtime Extension to create a runtime instance.
        /// This is set as the ContractType in the FzDevice file for the WatchDog element.
        /// </summary>
        string Uid { get; }

        /// <summary>
        /// The device poratform that this runtime extension is specific to.
        /// </summary>
        string Platform { get; }

        /// <summary>
        /// File path of the install directory for this runtime extension.
        /// </summary>
        string ExtensionInstallPath { get; }

        /// <summary>
        /// List of dependency file names for the extension.
        /// </summary>
        List<string> ExtensionDependencyFiles { get; }

        /// <summary>
        /// Returns the name of a contract file embedded inside the directory
        /// for this extension.
        /// </summary>
        /// <param name="contract"></param>
        /// <returns></returns>
        string GetContractFile(string contract);
    }
}
