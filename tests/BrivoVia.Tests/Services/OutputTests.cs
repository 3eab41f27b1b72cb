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
        private readonly CompositionContainer _container = new CompositionContainer(
            new TypeCatalog(typeof(OutputMessageManager), typeof(StatusBarNotifier), typeof(EventAggregator)));

        /// <summary>
        /// What a service posts reaches the output window's subscriber with its type, source and
        /// indent level.
        /// </summary>
        [Fact]
        public void PostedOutputReachesTheOutputWindow()
        {
            var received = new List<OutputMessage>();
            var sources = new List<OutputWindowSourceType>();
            var events = _container.GetExportedValue<IEventAggregator>();
            events.GetEvent<OutputPostedEvent>().Subscribe(received.Add, ThreadOption.PublisherThread, true);
            events.GetEvent<OutputWindowSourceChangedEvent>().Subscribe(sources.Add, ThreadOption.PublisherThread, true);
            var output = _container.GetExportedValue<IOutputMessageManager>();

            output.PostOutputMessage("Build failed.", null, 2, OutputWindowMessageType.Error, OutputWindowSourceType.Build);
            output.PostOutputMessage("Deployed.", OutputWindowMessageType.Info, OutputWindowSourceType.Deploy);
            output.ChangeOutputWindowSource(OutputWindowSourceType.Deploy);

            Assert.Equal(2, received.Count);
            Assert.Equal(("Build failed.", OutputWindowMessageType.Error, OutputWindowSourceType.Build, 2),
                (received[0].Message, received[0].MessageType, received[0].SourceType, received[0].MessageIndentLevel));
            Assert.Equal(("Deployed.", OutputWindowSourceType.Deploy), (received[1].Message, received[1].SourceType));
            Assert.Equal(new[] { OutputWindowSourceType.Deploy }, sources);
        }

        /// <summary>
        /// A command posts its busy text, then progress alone, then its end: progress keeps the
        /// text and status of the last message.
        /// </summary>
        [Fact]
        public void StatusBarProgressKeepsTheLastMessage()
        {
            var received = new List<StatusBarMessage>();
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
