/*
 * Supplies constant sample values for a map element so a designer can render one without any
 * loaded block or service; each property returns a fixed value, and the two pin collections are
 * filled once, when the object is built.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.ViewModels.MockViewModels
{
    /// <summary>
    /// Design-time sample for a map element; setters are empty so bindings that write back have no
    /// effect.
    /// </summary>
    public class MockMapViewModel
    {
        /// <summary>
        /// Always false, so the sample is shown in its unselected state.
        /// </summary>
        public bool Selected => false;

        /// <summary>
        /// Brushes.Aqua is a shared, frozen WPF brush, so every instance returns the same brush
        /// object.
        /// </summary>
        public SolidColorBrush Color { get; } = Brushes.Aqua;

        public IOBlockTarget Target
        {
            // Returns default(IOBlockTarget), so the sample has no mapped target.
            get => default(IOBlockTarget);
            set { }
        }

        public EditorType EditorType => EditorType.ApplicationEditor;

        public string MapType
        {
            get => "MapType";
            set { }
        }

        public string InstanceName
        {
            get => "Map Name";
            set { }
        }

        /// <summary>
        /// Fixed sample pins, one input event and five input data entries, give the designer a
        /// populated layout.
        /// </summary>
        public ObservableCollection<InterfaceEventModel> EventModels { get; } = new ObservableCollection<InterfaceEventModel>
        {
            new InterfaceEventModel(null) { EventName = "REQ", EntryType = InterfaceEntryType.InEvent }
        };

        /// <summary>
        /// Being get-only with an initializer, the collection is created once per instance, so
        /// bindings keep one stable list; its items are built with a null constructor argument.
        /// </summary>
        public ObservableCollection<InterfaceVariableModel> DataModels { get; } = new ObservableCollection<InterfaceVariableModel>
        {
            new InterfaceVariableModel(null) { DataName = "IN_1", EntryType = InterfaceEntryType.InputVariable },
            new InterfaceVariableModel(null) { DataName = "IN_2", EntryType = InterfaceEntryType.InputVariable },
            new InterfaceVariableModel(null) { DataName = "IN_3", EntryType = InterfaceEntryType.InputVariable },
            new InterfaceVariableModel(null) { DataName = "IN_4", EntryType = InterfaceEntryType.InputVariable },
            new InterfaceVariableModel(null) { DataName = "IN_5", EntryType = InterfaceEntryType.InputVariable },
        };
    }
}
