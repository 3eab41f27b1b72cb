/*
 * Describes a contract by name, extension, unique id and contract file path.
 */
namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IContract
    {
        string Name { get; }

        string Extension { get; }

        string Uid { get; }

        string ContractFile { get; }
    }
}
