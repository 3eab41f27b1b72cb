// Stand-in for Actipro's SyntaxEditor highlighting styles
// (ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting[.Implementation]): written from this
// project's callers. The registry keeps the styles; the stand-in editor draws none of them.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    public interface IHighlightingStyle
    {
        Color? Foreground { get; }

        Color? Background { get; }
    }

    /// <summary>The styles of classification types, shared by every editor.</summary>
    public class AmbientHighlightingStyleRegistry
    {
        private readonly Dictionary<string, IHighlightingStyle> _styles = new Dictionary<string, IHighlightingStyle>();

        public static AmbientHighlightingStyleRegistry Instance { get; } = new AmbientHighlightingStyleRegistry();

        public IHighlightingStyle this[IClassificationType classificationType] =>
            _styles.TryGetValue(classificationType.Key, out var style) ? style : null;

        public void Register(IClassificationType classificationType, IHighlightingStyle style)
        {
            if (classificationType == null)
                throw new ArgumentNullException(nameof(classificationType));
            _styles[classificationType.Key] = style;
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyle : IHighlightingStyle
    {
        public HighlightingStyle(Color? foreground, Color? background)
        {
            Foreground = foreground;
            Background = background;
        }

        public Color? Foreground { get; }

        public Color? Background { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>Only holds this namespace, which the project imports and takes nothing from.</summary>
    public static class IntelliPromptNamespace
    {
    }
}
