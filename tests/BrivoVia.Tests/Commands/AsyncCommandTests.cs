/*
 * Checks AsyncCommand.Create's contract: a finished run hands its result to the completion
 * callback, IsExecuting, CanExecute and CancelCommand.CanExecute flip for the run's duration, and
 * cancellation or a thrown exception reaches the error callback as an AggregateException instead
 * of escaping ExecuteAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivoVia.Infrastructure.Commands;
using Xunit;

namespace BrivoVia.Tests.Commands
{
    public class AsyncCommandTests
    {
        [Fact]
        public async Task RunReportsItsResultAndIsExecutingOnlyWhileRunning()
        {
            // The task stays pending until the test sets its result, so the running state can be
            // observed.
            var gate = new TaskCompletionSource<CompletionState>();
            CompletionState? completed = null;
            // The error callback rethrows, so an unexpected fault fails the test.
            var command = AsyncCommand.Create(_ => gate.Task, () => true, r => completed = r, e => throw e);

            var run = command.ExecuteAsync(null);

            Assert.True(command.IsExecuting);
            Assert.False(command.CanExecute(null));
            Assert.True(command.CancelCommand.CanExecute(null));

            gate.SetResult(CompletionState.Success);
            await run;

            Assert.Equal(CompletionState.Success, completed);
            Assert.False(command.IsExecuting);
            Assert.True(command.CanExecute(null));
            Assert.False(command.CancelCommand.CanExecute(null));
        }

        [Fact]
        public async Task CancelCommandCancelsTheRunAndAnUncaughtCancelReachesOnError()
        {
            AggregateException fault = null;
            var completedCalled = false;
            var command = AsyncCommand.Create<CompletionState>(
                async token =>
                {
                    // The delay never ends on its own; only the token cancelled by CancelCommand
                    // ends the run.
                    await Task.Delay(Timeout.Infinite, token);
                    return CompletionState.Success;
                },
                () => true, _ => completedCalled = true, e => fault = e);

            var run = command.ExecuteAsync(null);
            command.CancelCommand.Execute(null);
            await run;

            Assert.False(completedCalled);
            Assert.IsAssignableFrom<OperationCanceledException>(Assert.Single(fault.InnerExceptions));
            Assert.False(command.IsExecuting);
        }

        [Fact]
        public async Task ACommandThatThrowsBeforeItsFirstAwaitFaultsToOnError()
        {
            AggregateException fault = null;
            // The delegate throws before returning any task, and canExecute is null.
            var command = AsyncCommand.Create<CompletionState>(
                _ => throw new InvalidOperationException("boom"), null, _ => { }, e => fault = e);

            // Awaiting does not throw; the fault goes to the error callback.
            await command.ExecuteAsync(null);

            Assert.IsType<InvalidOperationException>(Assert.Single(fault.InnerExceptions));
            Assert.False(command.IsExecuting);
        }
    }
}
