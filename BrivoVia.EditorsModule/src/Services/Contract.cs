/*
 * Holds a contract's name, extension, Uid and contract file as settable strings, implementing
 * IContract.
 */
using BrivoVia.Infrastructure.Interfaces;

namespace BrivoVia.EditorsModule.Services
{

    public class Contract : IContract
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Uid { get; set; }
        public string ContractFile { get; set; }
    }
}
