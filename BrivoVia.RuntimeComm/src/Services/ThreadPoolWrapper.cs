/*
 * Exposes ThreadPool.RegisterWaitForSingleObject behind an injectable IThreadPool export,
 * forwarding every argument unchanged and returning the registered wait handle.
 */
using System.ComponentModel.Composition;
using System.Threading;

namespace BrivoVia.RuntimeComm.Services
{

    [Export(typeof(IThreadPool))]
    public class ThreadPoolWrapper : IThreadPool
    {
        public RegisteredWaitHandle RegisterWaitForSingleObject(
           WaitHandle waitObject,
           WaitOrTimerCallback callBack,
           object state,
           int millisecondsTimeOutInterval,
           bool executeOnlyOnce)
        {
            return ThreadPool.RegisterWaitForSingleObject(waitObject, callBack, state, millisecondsTimeOutInterval, executeOnlyOnce);
        }
    }
}
