/*
 * Contract for producing boot directories and per-app boot and port-info files; the directory
 * build is asynchronous and cancellable, while the per-file builds are synchronous and report
 * success as a bool.
 */
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using System.Threading;
using System.Threading.Tasks;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    public interface IBootDirectoryBuilder
    {
        bool BootFileBuildExists { get; }
        Task<bool> BuildBootDirectories(CancellationToken cToken);
        bool BuildBootFile(BrivoViaDevice device, App app);
        string GetBootFileName(string appName);
        bool BuildPortInfoFile(App app);
        string GetPortInfoFileName(string appName);
        bool BuildBootFilesHadSuccessfullyExecuted();
    }
}
