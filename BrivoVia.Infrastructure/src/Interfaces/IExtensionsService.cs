/*
 * Contract for finding runtime extensions and their contracts: list the known extensions, pick one
 * by contract type and platform or by contract file, and list or fetch contracts.
 */
using System.Collections.Generic;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IExtensionsService
    {
        List<IRuntimeExtension> GetKnownExtensions();

        IRuntimeExtension GetExtensionForContractType(string contractType, string platform);

        IRuntimeExtension GetExtensionForContractFile(string contractFile);

        List<IContract> GetContractsForPlatform(string devicePlatform);

        IContract GetContract(string extensionName, string contractName);
    }
}
