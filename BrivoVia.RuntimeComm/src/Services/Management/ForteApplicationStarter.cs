/*
 * Supplies the Forte-specific pieces of the shared IEC 61499 start sequence held in
 * Iec61499ApplicationStarterBase. It resolves the Forte download executor, names an embedded
 * resource after the application, and switches off Forte monitoring through the monitoring
 * service.
 */
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;
using BrivoVia.Infrastructure.Types.Runtime.Forte;
using BrivoVia.Infrastructure.Types.Runtime.Resource;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using System.ComponentModel.Composition;

namespace BrivoVia.RuntimeComm.Services.Management
{
  /// <inheritdoc />
  /// <summary>
  /// Contains the implementation of all logical steps of starting an application 
  /// on the Forte runtime
  /// <see cref="T:BrivoVia.Infrastructure.Interfaces.Comm.Management.IApplicationManagerCommService" />
  /// <see cref="T:BrivoVia.Infrastructure.Interfaces.Comm.Management.IForteApplicationStarter" />
  /// <seealso cref="T:BrivoVia.RuntimeComm.Iec61499ApplicationStarterBase" />
  /// </summary>
  [Export(typeof(IForteApplicationStarter))]
  internal class ForteApplicationStarter : Iec61499ApplicationStarterBase, IForteApplicationStarter
  {
    [ImportingConstructor]
    public ForteApplicationStarter(IDependency dependency) : base(dependency)
    {
      // The base class members act through this executor, so it has to be set here at
      // construction.
      DownloadRequestsExecutor = dependency.Resolve<IForteDownloadRequestsExecutor>();
    }

    protected override Resource ConstructAndGetResource(string applicationName)
    {
      // An application "Mixer" maps to the embedded resource "Mixer_EMB_RES".
      return ResourceProvider.GetEmbeddedResource(applicationName + "_EMB_RES");
    }


    protected override void TurnMonitoringOff()
    {
      // The monitoring service is resolved on each call and only its MonitoringOn flag is changed.
      Dependency.Resolve<IForteMonitoringService>().MonitoringOn = false;
    }
  }
}
