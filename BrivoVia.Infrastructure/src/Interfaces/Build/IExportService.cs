/*
 * Contract that starts an export, reporting success as a bool, and exposes a directory path.
 */
namespace BrivoVia.Infrastructure.Interfaces.Build
{
    public interface IExportService
    {
        bool BeginExport();
        string FzProjectsDirectory { get; }
    }
}
