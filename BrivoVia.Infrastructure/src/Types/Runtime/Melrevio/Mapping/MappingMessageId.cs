/*
 * Mapping message ids; each value is the ASCII code of the digit in its comment.
 */
namespace BrivoVia.Infrastructure.Types.Runtime.Melrevio.Mapping
{
    public enum MappingMessageId : ushort
    {
        CreateMap = 0x0031, // 1
        CreateTags = 0x0032, // 2
        UpdateTags = 0x0033, // 3
        MapUpdate = 0x0034, // 4
        EndMap = 0x0035, // 5
        DeleteTags = 0x0036, // 6
    }
}
