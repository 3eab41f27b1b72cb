/*
 * Transfers a run environment's apps asynchronously, can be cancelled, and returns a bool. Dispose
 * releases the handler.
 */
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;

namespace BrivoVia.DrmComm.FDMP
{
    public interface IDrmCommHandler
    {
        Task<bool> TransferRunEnvApps(RunEnvironment runEnv, CancellationToken cToken);

        void Dispose();
    }
}
