using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BrivoVia.Infrastructure.Commands
{
    /// <summary>
    /// Composite of async commands: services register their command, views bind to the composite
    /// and services await it. It can execute while at least one command is registered and all of
    /// them can execute.
    /// </summary>
    public class AsyncCompositeCommand<TResult> : ICommand
    {
        private readonly List<IAsyncCommand<TResult>> _commands = new List<IAsyncCommand<TResult>>();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public virtual void RegisterCommand(IAsyncCommand<TResult> command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            lock (_commands)
            {
                if (_commands.Contains(command)) return;
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(IAsyncCommand<TResult> command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            bool removed;
            lock (_commands)
            {
                removed = _commands.Remove(command);
            }
            if (!removed) return;
            command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            var commands = Snapshot();
            if (commands.Length == 0) return false;
            foreach (var command in commands)
            {
                if (!command.CanExecute(parameter)) return false;
            }
            return true;
        }

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        /// <summary>
        /// Runs the registered commands one after another, without asking CanExecute: a service
        /// awaits another service's command while itself executing, which that command's
        /// predicate would refuse. Completes when the last command's handlers have run.
        /// </summary>
        public virtual async Task ExecuteAsync(object parameter = null)
        {
            foreach (var command in Snapshot())
            {
                await command.ExecuteAsync(parameter);
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            AsyncCommand.Raise(_context, () => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }

        private IAsyncCommand<TResult>[] Snapshot()
        {
            lock (_commands)
            {
                return _commands.ToArray();
            }
        }
    }
}
