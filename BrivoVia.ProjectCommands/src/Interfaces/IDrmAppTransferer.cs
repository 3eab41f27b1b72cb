using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;

namespace BrivoVia.ProjectCommands.Interfaces
{
    /// <summary>
    /// The transferer that hands the run environment to the device runtime manager (setting EnableDrm); ProjectCommandsModule resolves it and registers it as the IAppTransferer.
    /// </summary>
    public interface IDrmAppTransferer : IAppTransferer
    {
    }
}
