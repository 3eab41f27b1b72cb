/*
 * Exported as IConsoleWindow, it holds three settable flags with no logic; AppMonitoringStop sets
 * IsMonitoringModeStopped to true when a stop run begins.
 */
using System.ComponentModel.Composition;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Interfaces.Comm.Monitoring;

namespace BrivoVia.RuntimeComm.Services.Monitoring
{
  [Export(typeof(IConsoleWindow))]
  public class ConsoleWindow : IConsoleWindow
  {
    private IDependency _dependency;

    public bool IsMonitoringMode { get; set; }
    public bool IsMonitoringModeStopped { get; set; }

    public bool IsExecuting { get; set; }

    [ImportingConstructor]
    public ConsoleWindow(IDependency dependency)
    {
      this._dependency = dependency;
    }
  }
}
