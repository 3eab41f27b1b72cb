using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoVia.EditorsModule.ModelProperties;
using BrivoVia.EditorsModule.ViewModels;

namespace BrivoVia.EditorsModule.Views
{
    /// <summary>
    /// The views of this module's documents and tool windows, merged into the application
    /// resources by the shell.
    /// </summary>
    [Export("ModuleDictionary", typeof(ResourceDictionary))]
    public partial class EditorTemplates : ResourceDictionary
    {
        public EditorTemplates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click on the memory image shows the memory settings in the properties window.
        /// </summary>
        private void OnMemoryMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is MappingEditorViewModel mapping)
            {
                mapping.MemoryFocus = true;
            }
        }

        /// <summary>
        /// Leaving an element name in the properties window hands the name to the row's command.
        /// </summary>
        private void OnElementNameLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox box && box.DataContext is CustomPropertyModel model && model.Command?.CanExecute(box.Text) == true)
            {
                model.Command.Execute(box.Text);
            }
        }

        private void OnSearchResultsDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as SearchResultsViewModel)?.OnResultsTextBoxDoubleClick(sender, e);
        }
    }
}
