/*
 * Supplies the Fbrt-specific pieces of the shared IEC 61499 start sequence held in
 * Iec61499ApplicationStarterBase. The constructor resolves the Fbrt download executor, which the
 * base class members then use. The overrides choose a panel resource named after the application
 * and write the optional BOUNDS and GRID runtime parameters before reporting success.
 */
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Management;
using BrivoVia.Infrastructure.Types.Runtime.Forte;
using BrivoVia.Infrastructure.Types.Runtime.Resource;
using BrivoVia.RuntimeComm.Messages.ForteMessages;
using System.ComponentModel.Composition;

namespace BrivoVia.RuntimeComm.Services.Management
{
  /// <inheritdoc />
  /// <summary>
  /// Contains the implementation of all logical steps of starting an application 
  /// on the Fbrt runtime
  /// <see cref="T:BrivoVia.Infrastructure.Interfaces.Comm.Management.IApplicationManagerCommService" />
  /// <see cref="T:BrivoVia.Infrastructure.Interfaces.Comm.Management.IFbrtApplicationStarter" />
  /// <seealso cref="T:BrivoVia.RuntimeComm.Iec61499ApplicationStarterBase" />
  /// </summary>
  [Export(typeof(IFbrtApplicationStarter))]
  internal class FbrtApplicationStarter : Iec61499ApplicationStarterBase, IFbrtApplicationStarter
  {
    protected override Resource ConstructAndGetResource(string applicationName)
    {
      // The resource name is the application name plus a fixed suffix, so an application "Mixer"
      // gets the resource "Mixer_PANEL_RESOURCE".
      return ResourceProvider.GetPanelResource(applicationName + "_PANEL_RESOURCE");
    }

    [ImportingConstructor]
    public FbrtApplicationStarter(IDependency dependency) : base(dependency)
    {
      DownloadRequestsExecutor = dependency.Resolve<IFbrtDownloadRequestsExecutor>();
    }

    protected override bool WriteRuntimeParameters(BrivoVia.Infrastructure.Types.Runtime.RuntimeDetail runtimeDetail)
    {
      // WriteRuntimeParameter is bound at run time against the actual executor object; an executor
      // without that method throws at run time instead of failing to compile.
      dynamic d = DownloadRequestsExecutor;
      // A null value is skipped, not treated as failure; a present value is sent in brackets, so
      // bounds "0,0,800,600" become "[0,0,800,600]". GRID is not attempted once BOUNDS fails.
      if (runtimeDetail.RuntimeBounds != null && !d.WriteRuntimeParameter("BOUNDS", "[" + runtimeDetail.RuntimeBounds + "]"))
      {
        return false;
      }

      if (runtimeDetail.RuntimeGrid != null && !d.WriteRuntimeParameter("GRID", "[" + runtimeDetail.RuntimeGrid + "]"))
      {
        return false;
      }

      // Reached when each parameter was either absent or written successfully.
      return true;
    }

    
  }
}
