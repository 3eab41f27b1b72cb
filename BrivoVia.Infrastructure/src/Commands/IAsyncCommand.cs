using System.Threading.Tasks;
using System.Windows.Input;

namespace BrivoVia.Infrastructure.Commands
{
    /// <summary>
    /// A command whose work runs asynchronously and can be cancelled while it runs.
    /// </summary>
    public interface IAsyncCommand<TResult> : ICommand
    {
        /// <summary>
        /// True from the start of a run until its completion or fault handler has been called.
        /// </summary>
        bool IsExecuting { get; }

        /// <summary>
        /// Cancels the running execution; it can execute only while a run is in progress.
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Runs the command whatever CanExecute says, and completes after the completion or fault
        /// handler has run.
        /// </summary>
        Task ExecuteAsync(object parameter);
    }
}
