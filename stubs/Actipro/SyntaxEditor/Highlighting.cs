// Stand-in for Actipro's SyntaxEditor highlighting styles
// (ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting[.Implementation]): written from this
// project's callers. The stand-in editor draws no highlighting, so the registry keeps none of the
// styles registered with it.
using System.Windows.Media;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
    }

    /// <summary>The styles of classification types, shared by every editor.</summary>
    public class AmbientHighlightingStyleRegistry
    {
        public static AmbientHighlightingStyleRegistry Instance { get; } = new AmbientHighlightingStyleRegistry();

        public void Register(IClassificationType classificationType, IHighlightingStyle style)
        {
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
        public HighlightingStyle(Color? foreground, Color? background)
        {
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>Only holds this namespace, which the project imports and takes nothing from.</summary>
    public static class IntelliPromptNamespace
    {
    }
}
