/*
 * Holds one runtime extension's identity and turns its install-relative dependency and contract
 * file names into full paths. The constructor starts both lists empty, and the two Load methods
 * append to them. Both Load methods combine each name with ExtensionInstallPath, so that path must
 * be set before either runs. LoadContracts also stamps each contract with the current Uid and
 * Name, so set those first too. GetContractFile then looks contracts up by their name without the
 * extension.
 */
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Schemas.ProjectExtension;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrivoVia.EditorsModule.Services
{

    public class RuntimeExtension : IRuntimeExtension
    {
        public string Name { get; set; }
        public string Uid { get; set; }
        public string Platform { get; set; }
        public string ExtensionInstallPath { get; set; }
        public List<string> ExtensionDependencyFiles { get; set; }
        /// <summary>
        /// Returns null when no contract has this exact name. With duplicates, the first match
        /// wins.
        /// </summary>
        public string GetContractFile(string contract)
        {

            return Contracts.FirstOrDefault(ct => ct.Name == contract)?.ContractFile;

        }
        public List<Contract> Contracts { get; set; }
        public RuntimeExtension()
        {
            ExtensionDependencyFiles = new List<string>();
            Contracts = new List<Contract>();
        }

        /// <summary>
        /// ExtensionInstallPath must be set first. Files are appended, so calling this twice adds
        /// duplicates.
        /// </summary>
        public void LoadDependencies(List<DependencyFile> dependencyFiles)
        {
            foreach (var depFile in dependencyFiles)
            {
                ExtensionDependencyFiles.Add(Path.Combine(ExtensionInstallPath, depFile.Name));
            }
        }

        public void LoadContracts(List<ServiceContract> serviceContract)
        {
            foreach (var contract in serviceContract)
            {
                // Example: a contract "Foo.xml" gets ContractFile InstallPath\Foo.xml and Name
                // "Foo", so GetContractFile("Foo") finds it but GetContractFile("Foo.xml") returns
                // null.
                Contracts.Add(new Contract
                {
                    ContractFile = Path.Combine(ExtensionInstallPath, contract.Name),
                    Name = Path.GetFileNameWithoutExtension(contract.Name),
                    Uid = Uid,
                    Extension = Name
                });
            }
        }
    }
}
