// Stand-in for Actipro's editor search view (ActiproSoftware.Windows.Controls.SyntaxEditor): written
// for this project's search tool window, whose view model hands over the active SyntaxEditor. A
// plain WPF panel: find and replace boxes, match options and the four search buttons.
using System;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Text.Searching;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    public class EditorSearchView : UserControl
    {
        public static readonly DependencyProperty SyntaxEditorProperty = DependencyProperty.Register(
            nameof(SyntaxEditor), typeof(SyntaxEditor), typeof(EditorSearchView),
            new PropertyMetadata(null, (d, e) => ((EditorSearchView)d).IsEnabled = e.NewValue != null));

        private readonly TextBox _find = new TextBox();
        private readonly TextBox _replace = new TextBox();
        private readonly CheckBox _matchCase = new CheckBox { Content = "Match case" };
        private readonly CheckBox _wholeWord = new CheckBox { Content = "Match whole word" };
        private readonly CheckBox _regex = new CheckBox { Content = "Use regular expressions" };

        public EditorSearchView()
        {
            IsEnabled = false;
            var panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock { Text = "Find what:" });
            panel.Children.Add(_find);
            panel.Children.Add(new TextBlock { Text = "Replace with:", Margin = new Thickness(0, 4, 0, 0) });
            panel.Children.Add(_replace);
            panel.Children.Add(_matchCase);
            panel.Children.Add(_wholeWord);
            panel.Children.Add(_regex);
            var buttons = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
            buttons.Children.Add(Button("Find Next", s => s.FindNext(Options())));
            buttons.Children.Add(Button("Find All", s => s.FindAll(Options())));
            buttons.Children.Add(Button("Replace", s => s.ReplaceNext(Options())));
            buttons.Children.Add(Button("Replace All", s => s.ReplaceAll(Options())));
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>The editor searched; with none the view is disabled.</summary>
        public SyntaxEditor SyntaxEditor
        {
            get => (SyntaxEditor)GetValue(SyntaxEditorProperty);
            set => SetValue(SyntaxEditorProperty, value);
        }

        private SearchOptions Options() => new SearchOptions
        {
            FindText = _find.Text,
            ReplaceText = _replace.Text,
            MatchCase = _matchCase.IsChecked == true,
            MatchWholeWord = _wholeWord.IsChecked == true,
            UseRegularExpressions = _regex.IsChecked == true
        };

        private Button Button(string text, Action<EditorViewSearcher> search)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 0, 4, 4), Padding = new Thickness(6, 1, 6, 1) };
            button.Click += (sender, e) =>
            {
                if (SyntaxEditor?.Document == null || string.IsNullOrEmpty(_find.Text))
                    return;
                try
                {
                    search(SyntaxEditor.ActiveView.Searcher);
                }
                catch (ArgumentException)
                {
                    // A pattern that is not a valid regular expression finds nothing.
                }
            };
            return button;
        }
    }
}
