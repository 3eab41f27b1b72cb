/*
 * Defines tool window states and dock sides, plus a bindable tool window model whose properties
 * all raise change notification through SetProperty; a change to IsActive also calls an
 * overridable hook.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows;

namespace NorvaRio.ViewModels
{
    public enum ToolItemState
    {
        /// <summary>
        /// Docked is 0, so a new tool item starts Docked because _state is never initialized.
        /// </summary>
        Docked = 0,
        Document,
        AutoHide,
        Floating
    }

    public enum ToolItemDockSide
    {
        /// <summary>
        /// Left is 0, so DefaultDockSide is Left until set.
        /// </summary>
        Left =0,
        Top,
        Right,
        Bottom,
        Center
    }

    /// <summary>
    /// A tool window of the shell (explorer, toolbox, properties, search). The docking adapter
    /// binds its title, side, state, open and active flags.
    /// </summary>
    public class ToolItemViewModel : BindableBase
    {
        private string _title;
        private string _serializationId;
        private ToolItemDockSide _defaultDockSide;
        private ToolItemState _state;
        /// <summary>
        /// Tool windows start open unless IsOpen is set to false.
        /// </summary>
        private bool _isOpen = true;
        private bool _isActive;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string SerializationId
        {
            get => _serializationId;
            set => SetProperty(ref _serializationId, value);
        }

        public ToolItemDockSide DefaultDockSide
        {
            get => _defaultDockSide;
            set => SetProperty(ref _defaultDockSide, value);
        }

        public ToolItemState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // SetProperty returns true only when the value actually changes, so the hook runs
                // after PropertyChanged and never on a repeated value.
                if (SetProperty(ref _isActive, value))
                {
                    OnActiveChanged();
                }
            }
        }

        /// <summary>
        /// Empty here; a subclass overrides it and reads IsActive for the new value.
        /// </summary>
        public virtual void OnActiveChanged()
        {
        }
    }
}
