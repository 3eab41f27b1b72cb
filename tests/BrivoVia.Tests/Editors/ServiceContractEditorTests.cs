/*
 * Checks the service-contract editor end to end: a contract file with one service and two
 * parameters is written, then opened through the editor factory that composition exports. Edits go
 * through the contract sub-editor, and the composite document's save writes them back. Reloading
 * the file confirms the edits reached disk, and the dirty flag is checked at each step.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using BrivoVia.EditorsModule;
using BrivoVia.EditorsModule.Services;
using BrivoVia.EditorsModule.ViewModels;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Models.SC;
using NorvaRio.Interfaces;
using NorvaRio.ViewModels;
using Prism.Events;
using Xunit;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// The service-contract editor as the document manager gets it from its factory: a composite
    /// document whose contract tab writes its edits into the model that the document saves.
    /// </summary>
    public class ServiceContractEditorTests : IDisposable
    {
        /// <summary>
        /// A fresh name per test instance keeps runs apart; Dispose deletes the file after the
        /// test.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "edB-" + Guid.NewGuid() + ".fzc");

        public void Dispose() => File.Delete(_path);

        [Fact]
        public void ContractEditsReachTheContractFile()
        {
            File.WriteAllText(_path,
                "<BrivoViaServiceContract xmlns=\"http://tempuri.org/FZServiceContract\" Name=\"Udp\"><VersionInfo Number=\"1.0\" />" +
                "<Services><Service Name=\"Send\" Type=\"Out\" MapType=\"INT\" /></Services>" +
                "<Parameters><Parameter Name=\"TransferWebfiles\" Value=\"True\" /><Parameter Name=\"Offset\" Range=\"-5-5\" Value=\"-2\" /></Parameters></BrivoViaServiceContract>");
            var events = new EventAggregator();
            var container = DeviceEditorTests.ComposeWithProject(events, typeof(ServiceInterfaceEditorFactory), typeof(ServiceInterfaceInterface),
                typeof(ServiceViewModel), typeof(ServiceContractViewModel));
            // Single fails the test unless exactly one factory is exported under the
            // "EditorFactory" contract name.
            var factory = container.GetExportedValues<IEditorFactory>("EditorFactory").Single();

            var document = (CompositeDocumentViewModel)factory.CreateDocumentEditor();
            document.LoadFromFile(_path);
            // Assert.Single also checks that the document holds exactly one sub-editor before the
            // cast.
            var contract = (ServiceContractViewModel)Assert.Single(document.SubEditors);
            Assert.Equal(("1.0", "Send"), (contract.Version, contract.Services.Single().Name));
            // A negative lower bound is read as one: -2 lies in -5..5.
            Assert.False(contract.Parameters.Single(p => p.Name == "Offset").IsError);
            // Loading alone must leave the document clean, so the later dirty check can only come
            // from the edits.
            Assert.False(document.IsDirty);

            contract.Version = "1.1";
            // A new row is added to the table first and then filled in, as the editor's grid does.
            var added = new ServiceVm();
            contract.Services.Add(added);
            added.Name = "Receive";
            added.ServiceType = ServiceType.In;
            added.MapType = "BOOL";
            Assert.True(document.IsDirty);
            // The document saves to the path it loaded, which is why the reload below reads the
            // same file.
            document.OnSave();

            var saved = BrivoViaServiceContract.LoadFromFile(_path);
            Assert.Equal("1.1", saved.VersionInfo.Number);
            Assert.Equal(new[] { ("Send", ServiceType.Out, "INT"), ("Receive", ServiceType.In, "BOOL") },
                saved.Services.Select(s => (s.Name, s.Type, s.MapType)));
            // The parameters are never edited, so both values, including the negative one, must
            // come back unchanged.
            Assert.Equal(new[] { "True", "-2" }, saved.Parameters.Select(p => p.Value));
            // A successful save clears the dirty flag.
            Assert.False(document.IsDirty);
        }
    }
}
