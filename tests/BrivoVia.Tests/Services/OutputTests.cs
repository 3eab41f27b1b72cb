/*
 * Checks, through a container holding only the status bar notifier and an event aggregator, that
 * the notifier's posts reach StatusBarMessageEvent subscribers in call order, so each post can be
 * read by its index.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using BrivoVia.Infrastructure.Events.Output;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Services;
using BrivoVia.Infrastructure.Types.Output;
using Prism.Events;
using Xunit;

namespace BrivoVia.Tests.Services
{
    public class OutputTests
    {
        /// <summary>
        /// Each test instance gets its own container, so the aggregator and its subscriptions are
        /// not shared between tests.
        /// </summary>
        private readonly CompositionContainer _container = new CompositionContainer(
            new TypeCatalog(typeof(StatusBarNotifier), typeof(EventAggregator)));

        /// <summary>
        /// A command posts its busy text, then progress alone, then its end: progress keeps the
        /// text and status of the last message.
        /// </summary>
        [Fact]
        public void StatusBarProgressKeepsTheLastMessage()
        {
            var received = new List<StatusBarMessage>();
            // Publisher-thread delivery runs received.Add on the thread that publishes, and the
            // kept-alive reference stops the list's subscription from being collected.
            _container.GetExportedValue<IEventAggregator>().GetEvent<StatusBarMessageEvent>().Subscribe(received.Add, ThreadOption.PublisherThread, true);
            var statusBar = _container.GetExportedValue<IStatusBarNotifier>();

            statusBar.PostBusyMessage("Starting.");
            statusBar.UpdateTaskProgressValue(50);
            statusBar.PostCompleteMessage("Done.");

            Assert.Equal((50, StatusBarStatus.Busy, "Starting."), (received[1].ProgressValue, received[1].Status, received[1].Message));
            Assert.Equal((100, StatusBarStatus.Ready, "Done."), (received[2].ProgressValue, received[2].Status, received[2].Message));
        }
    }
}
