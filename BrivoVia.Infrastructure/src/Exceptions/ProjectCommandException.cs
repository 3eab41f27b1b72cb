using System;

namespace BrivoVia.Infrastructure.Exceptions {

  /// <summary>
  /// Base for build, debug, start and stop errors. It sits beside BrivoViaGeneralException, not
  /// under it, so catching either branch leaves the other uncaught.
  /// </summary>
  public class ProjectCommandException : BrivoViaException {
    public ProjectCommandException(string message) : base(message) { }
    public ProjectCommandException(string message, Exception inner) : base(message, inner) { }
  }

  public class BuildException : ProjectCommandException {
    public BuildException(string message) : base(message) { }
    public BuildException(string message, Exception inner) : base(message, inner) { }
  }

  public class DebugException : ProjectCommandException
  {
    public DebugException(string message) : base(message) { }
    public DebugException(string message, Exception inner) : base(message, inner) { }
  }

  public class StartException : ProjectCommandException
  {
    public StartException(string message) : base(message) { }
    public StartException(string message, Exception inner) : base(message, inner) { }
  }

  public class StopException : ProjectCommandException
  {
    public StopException(string message) : base(message) { }
    public StopException(string message, Exception inner) : base(message, inner) { }
  }
}
