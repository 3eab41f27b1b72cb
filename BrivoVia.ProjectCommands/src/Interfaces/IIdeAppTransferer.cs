using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;

namespace BrivoVia.ProjectCommands.Interfaces
{
    /// <summary>
    /// The transferer the IDE runs itself: folder copy to local devices, SSH to remote ones; ProjectCommandsModule resolves it and registers it as the IAppTransferer.
    /// </summary>
    public interface IIdeAppTransferer : IAppTransferer
    {
    }
}
