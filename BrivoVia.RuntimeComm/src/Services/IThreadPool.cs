using System.Threading;

namespace BrivoVia.RuntimeComm.Services
{
    /// <summary>
    /// Used for register for wait instead of one that is in the System.Threading namespace
    /// </summary>
    public interface IThreadPool
    {
        /// <summary>
        /// Mirrors the ThreadPool method signature so callers can substitute their own
        /// implementation.
        /// </summary>
        RegisteredWaitHandle RegisterWaitForSingleObject(WaitHandle waitObject, WaitOrTimerCallback callBack, object state, int millisecondsTimeOutInterval, bool executeOnlyOnce);
    }
}
