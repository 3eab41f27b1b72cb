/*
 * Checks that renaming an algorithm rewrites its script and publishes both the code and the new
 * name through the event aggregator, tagged with the block's id. The view model gets a stub in
 * place of the function block service, which answers only the name-check and read-only questions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.EditorsModule.Interfaces;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using Prism.Events;
using Xunit;

namespace BrivoVia.Tests.Editors
{
    /// <summary>
    /// The code tab of the function block editor: an algorithm's view model publishes each edit
    /// as the AlgorithmUpdated field that FunctionBlockService stores in the block. (The service
    /// itself subscribes to payloads holding WPF types and cannot be built here.)
    /// </summary>
    public class FunctionBlockEditorTests
    {
        [Fact]
        public void RenamingAnAlgorithmRenamesItsScriptFunctionAndSendsNameAndCode()
        {
            // Built on a pool thread, so the aggregator captures no synchronization context from
            // the test thread.
            var events = Task.Run(() => new EventAggregator()).Result;
            var sent = new List<AlgorithmInfo>();
            // Passing true keeps the list's Add delegate strongly referenced, so the subscription
            // cannot be collected mid-test.
            events.GetEvent<AlgorithmUpdated>().Subscribe(sent.Add, true);
            var fbId = Guid.NewGuid();
            var algorithm = new StateMachineAlgorithmVm(events, new NameCheck()) { Name = "Blink", FunctionBlockId = fbId };
            // Events raised while the template loads are cleared, so only those caused by the
            // rename are checked.
            algorithm.LoadFromTemplate();
            sent.Clear();

            algorithm.Name = "Toggle";

            var script = algorithm.AlgorithmDocument.Text;
            Assert.Contains("function Toggle()", script);
            Assert.DoesNotContain("Blink", script);
            // Distinct allows the same field to be sent more than once; the code edit must come
            // before the name.
            Assert.Equal(new[] { (AlgorithmFieldType.Code, script), (AlgorithmFieldType.Name, "Toggle") },
                sent.Select(i => (i.FieldType, i.NewValue)).Distinct());
            Assert.All(sent, i => Assert.Equal(fbId, i.FunctionBlockId));
        }

        /// <summary>
        /// Every member except the name check and the read-only query throws, so any unexpected
        /// call fails the test.
        /// </summary>
        private class NameCheck : IFunctionBlockService
        {
            public bool IsAlgorithmNameValid(Guid functionBlockId, Guid entryId, string name) => true;
            public Guid LoadFunctionBlock(string sourceFilePath, bool readOnly) => throw new NotSupportedException();
            public void UnloadFunctionBlock(string fileName) => throw new NotSupportedException();
            public InterfaceElementInfo GenerateInterfaceElement(InterfaceEntryType type, Guid functionBlockId) => throw new NotSupportedException();
            public StateMachineElementInfo GenerateNewStateMachineElement(StateMachineElementType type, Guid functionBlockId) => throw new NotSupportedException();
            public AlgorithmInfo GenerateAlgorithm(Guid functionBlockId) => throw new NotSupportedException();
            public bool IsStateMechineElementsNameValid(Guid functionBlockId, Guid entryId, string name) => throw new NotSupportedException();
            public bool IsNameValid(Guid functionBlockId, Guid entryId, string name) => throw new NotSupportedException();
            public bool IsReadOnly(Guid functionBlockId) => false;
            public FBType GetFunctionBlock(Guid functionBlockId) => throw new NotSupportedException();
            public string GetFunctionBlockFile(Guid functionBlockId) => throw new NotSupportedException();
        }
    }
}
