using BrivoVia.Infrastructure.Interfaces.Comm.Deployment;

namespace BrivoVia.ProjectCommands.Interfaces
{
    /// <summary>
    /// The launcher the IDE runs itself on local and SSH devices; ProjectCommandsModule resolves it and registers it as the IAppLauncher.
    /// </summary>
    public interface IIdeAppLauncher : IAppLauncher
    {
    }
}
