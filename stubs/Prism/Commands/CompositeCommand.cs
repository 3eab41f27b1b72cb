// Stand-in for Prism 6 (Prism.Commands): written from this project's callers; does the real work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command that runs every command registered with it. It can execute when at least one
    /// command is registered and all of them can.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A copy of the registered commands.
        /// </summary>
        public IList<ICommand> RegisteredCommands
        {
            get
            {
                lock (_commands)
                {
                    return _commands.ToList();
                }
            }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            if (command == this)
            {
                throw new ArgumentException("A composite command cannot be registered with itself.", nameof(command));
            }
            lock (_commands)
            {
                if (_commands.Contains(command))
                {
                    throw new InvalidOperationException("The command is already registered.");
                }
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_commands)
            {
                removed = _commands.Remove(command);
            }
            if (removed)
            {
                command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
                OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Prism's CompositeCommand can also be built to watch IActiveAware commands and skip the
        /// inactive ones; this stub has no such constructor, so every registered command counts
        /// here and runs in Execute.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            IList<ICommand> commands = RegisteredCommands;
            return commands.Count > 0 && commands.All(command => command.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in RegisteredCommands)
            {
                command.Execute(parameter);
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }
            if (_context != null && _context != SynchronizationContext.Current)
            {
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }
    }
}
