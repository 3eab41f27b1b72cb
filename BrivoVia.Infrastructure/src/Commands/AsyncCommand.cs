using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BrivoVia.Infrastructure.Commands
{
    /// <summary>
    /// Creates async commands. Every command's CanExecute is asked again whenever any async
    /// command starts or ends, since the services' predicates read each other's IsExecuting.
    /// </summary>
    public static class AsyncCommand
    {
        internal static event Action ExecutionStateChanged;

        /// <summary>
        /// command does the work with the token of the run; predicate gates the command for its
        /// callers; onCompleted gets the result of a run that ended normally; onError gets the
        /// exceptions of a run that threw or was cancelled by its token.
        /// </summary>
        public static IAsyncCommand<TResult> Create<TResult>(
            Func<CancellationToken, Task<TResult>> command,
            Func<bool> predicate,
            Action<TResult> onCompleted,
            Action<AggregateException> onError)
        {
            return new AsyncCommand<TResult>(command, predicate, onCompleted, onError);
        }

        internal static void OnExecutionStateChanged()
        {
            ExecutionStateChanged?.Invoke();
        }

        /// <summary>
        /// Runs the action on the given context, or at once when already on it or when there is
        /// none, so that handlers bound to a view are called on its thread.
        /// </summary>
        internal static void Raise(SynchronizationContext context, Action action)
        {
            if (context == null || context == SynchronizationContext.Current)
            {
                action();
            }
            else
            {
                context.Post(_ => action(), null);
            }
        }
    }

    public class AsyncCommand<TResult> : IAsyncCommand<TResult>, INotifyPropertyChanged
    {
        private readonly Func<CancellationToken, Task<TResult>> _command;
        private readonly Func<bool> _predicate;
        private readonly Action<TResult> _onCompleted;
        private readonly Action<AggregateException> _onError;
        private readonly CancelAsyncCommand _cancelCommand;
        private readonly SynchronizationContext _context;
        private int _runningCount;

        public AsyncCommand(Func<CancellationToken, Task<TResult>> command, Func<bool> predicate,
            Action<TResult> onCompleted, Action<AggregateException> onError)
        {
            _command = command ?? throw new ArgumentNullException(nameof(command));
            _predicate = predicate;
            _onCompleted = onCompleted;
            _onError = onError;
            _context = SynchronizationContext.Current;
            _cancelCommand = new CancelAsyncCommand(_context);
            AsyncCommand.ExecutionStateChanged += RaiseCanExecuteChanged;
        }

        public event EventHandler CanExecuteChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsExecuting => _runningCount > 0;

        public ICommand CancelCommand => _cancelCommand;

        public bool CanExecute(object parameter)
        {
            return !IsExecuting && (_predicate == null || _predicate());
        }

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public async Task ExecuteAsync(object parameter)
        {
            var cts = _cancelCommand.Start();
            SetRunning(+1);

            var task = Run(cts.Token);
            try
            {
                await task;
            }
            catch (Exception)
            {
                // Observed below through the task's state.
            }

            _cancelCommand.Finish(cts);
            SetRunning(-1);

            if (task.IsFaulted)
            {
                _onError?.Invoke(task.Exception);
            }
            else if (task.IsCanceled)
            {
                _onError?.Invoke(new AggregateException(new TaskCanceledException(task)));
            }
            else
            {
                _onCompleted?.Invoke(task.Result);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            AsyncCommand.Raise(_context, () => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Wraps the call, so that a command that throws before its first await faults the task
        /// like one that throws later.
        /// </summary>
        private async Task<TResult> Run(CancellationToken token)
        {
            return await _command(token);
        }

        private void SetRunning(int change)
        {
            Interlocked.Add(ref _runningCount, change);
            AsyncCommand.Raise(_context,
                () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExecuting))));
            AsyncCommand.OnExecutionStateChanged();
        }

        /// <summary>
        /// Holds one token source per run; cancelling reaches every run in progress.
        /// </summary>
        private sealed class CancelAsyncCommand : ICommand
        {
            private readonly SynchronizationContext _context;
            private readonly object _lock = new object();
            private readonly List<CancellationTokenSource> _sources = new List<CancellationTokenSource>();

            public CancelAsyncCommand(SynchronizationContext context)
            {
                _context = context;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                lock (_lock)
                {
                    return _sources.Exists(cts => !cts.IsCancellationRequested);
                }
            }

            public void Execute(object parameter)
            {
                // Under the lock, so that no other thread disposes a source while it is cancelled; a
                // run that ends inside Cancel on this thread leaves the list, hence the copy.
                lock (_lock)
                {
                    foreach (var cts in _sources.ToArray())
                    {
                        if (_sources.Contains(cts))
                        {
                            cts.Cancel();
                        }
                    }
                }
                RaiseCanExecuteChanged();
            }

            public CancellationTokenSource Start()
            {
                var cts = new CancellationTokenSource();
                lock (_lock)
                {
                    _sources.Add(cts);
                }
                RaiseCanExecuteChanged();
                return cts;
            }

            public void Finish(CancellationTokenSource cts)
            {
                lock (_lock)
                {
                    _sources.Remove(cts);
                    cts.Dispose();
                }
                RaiseCanExecuteChanged();
            }

            private void RaiseCanExecuteChanged()
            {
                AsyncCommand.Raise(_context, () => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
            }
        }
    }
}
