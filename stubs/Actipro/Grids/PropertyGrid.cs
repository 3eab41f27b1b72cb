// Stand-in for Actipro's PropertyGrid (ActiproSoftware.Windows.Controls.Grids): written for this
// project's properties tool window, whose view model hands over a data factory and a data object.
// A plain WPF panel: one row per property model, grouped by category.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>
    /// Shows the properties of DataObject as a label-and-editor grid inside a scroll viewer,
    /// rebuilding every row in Refresh whenever DataObject or DataFactory changes; a null factory
    /// falls back to a plain TypeDescriptorFactory, rows are grouped under a bold header per
    /// category, and each editor comes from the model's template key, else its value type (check
    /// box for bool, combo box for an enum, text box otherwise).
    /// </summary>
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty DataObjectProperty = DependencyProperty.Register(
            nameof(DataObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).Refresh()));

        public static readonly DependencyProperty DataFactoryProperty = DependencyProperty.Register(
            nameof(DataFactory), typeof(TypeDescriptorFactory), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).Refresh()));

        /// <summary>The object whose properties are shown.</summary>
        public object DataObject
        {
            get => GetValue(DataObjectProperty);
            set => SetValue(DataObjectProperty, value);
        }

        /// <summary>Builds the rows; by default one per browsable property.</summary>
        public TypeDescriptorFactory DataFactory
        {
            get => (TypeDescriptorFactory)GetValue(DataFactoryProperty);
            set => SetValue(DataFactoryProperty, value);
        }

        /// <summary>Rebuilds the rows from the factory's models for the data object.</summary>
        public void Refresh()
        {
            var rows = new Grid();
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            var models = (DataFactory ?? new TypeDescriptorFactory()).GetPropertyModels(DataObject);
            foreach (var category in models.GroupBy(model => model.Category ?? string.Empty))
            {
                var header = new TextBlock { Text = category.Key, FontWeight = FontWeights.Bold, Margin = new Thickness(2, 4, 2, 2) };
                AddRow(rows, header, null);
                foreach (var model in category)
                {
                    var label = new TextBlock { Text = model.DisplayName, Margin = new Thickness(8, 2, 4, 2) };
                    if (!string.IsNullOrEmpty(model.Description))
                        label.ToolTip = model.Description;
                    AddRow(rows, label, CreateEditor(model));
                }
            }
            Content = new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private static void AddRow(Grid rows, FrameworkElement label, FrameworkElement editor)
        {
            rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            int row = rows.RowDefinitions.Count - 1;
            Grid.SetRow(label, row);
            Grid.SetColumnSpan(label, editor == null ? 2 : 1);
            rows.Children.Add(label);
            if (editor == null)
                return;
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            editor.Margin = new Thickness(2);
            rows.Children.Add(editor);
        }

        /// <summary>The template named by the model's key when one is found, else a check box, a
        /// combo box of the enum's values or a text box.</summary>
        private FrameworkElement CreateEditor(IPropertyModel model)
        {
            var value = new Binding(nameof(IPropertyModel.Value))
            {
                Source = model,
                Mode = model.IsValueReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            if (model.ValueTemplateKey != null && TryFindResource(model.ValueTemplateKey) is DataTemplate template)
                return new ContentPresenter { Content = model, ContentTemplate = template };
            Type type = Nullable.GetUnderlyingType(model.ValueType) ?? model.ValueType;
            FrameworkElement editor;
            if (type == typeof(bool))
            {
                editor = new CheckBox();
                editor.SetBinding(CheckBox.IsCheckedProperty, value);
            }
            else if (type.IsEnum)
            {
                editor = new ComboBox { ItemsSource = Enum.GetValues(type) };
                editor.SetBinding(ComboBox.SelectedItemProperty, value);
            }
            else
            {
                editor = new TextBox { IsReadOnly = model.IsValueReadOnly };
                editor.SetBinding(TextBox.TextProperty, value);
                return editor;
            }
            editor.IsEnabled = !model.IsValueReadOnly;
            return editor;
        }
    }
}
