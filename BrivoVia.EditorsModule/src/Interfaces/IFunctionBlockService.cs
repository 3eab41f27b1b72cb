/*
 * Declares loading, unloading and querying of function blocks, each addressed by the Guid that
 * LoadFunctionBlock returns. The other members create interface entries, state machine elements
 * and algorithms for a loaded block, check names, and report its read-only flag, model and file.
 */
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using System;

namespace BrivoVia.EditorsModule.Interfaces
{
    public interface IFunctionBlockService
    {
        Guid LoadFunctionBlock(string sourceFilePath, bool readOnly);
        void UnloadFunctionBlock(string fileName);
        InterfaceElementInfo GenerateInterfaceElement(InterfaceEntryType type, Guid functionBlockId);
        StateMachineElementInfo GenerateNewStateMachineElement(StateMachineElementType type, Guid functionBlockId);
        AlgorithmInfo GenerateAlgorithm(Guid functionBlockId);
        /// <summary>
        /// Each name check takes the entry's own id as well as the block id, so the entry being
        /// renamed can be told apart from other entries.
        /// </summary>
        bool IsAlgorithmNameValid(Guid functionBlockId, Guid entryId, string name);
        bool IsStateMechineElementsNameValid(Guid functionBlockId, Guid entryId, string name);
        bool IsNameValid(Guid functionBlockId, Guid entryId, string name);
        bool IsReadOnly(Guid functionBlockId);
        FBType GetFunctionBlock(Guid functionBlockId);
        string GetFunctionBlockFile(Guid functionBlockId);
    }
}
