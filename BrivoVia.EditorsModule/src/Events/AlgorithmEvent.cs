/*
 * Defines Prism event-aggregator messages for a function block's algorithms and internal
 * variables. The four algorithm events carry an AlgorithmInfo payload, the two internal-variable
 * events carry InterfaceElementInfo, and the two delete-selected events carry only a Guid.
 */
using BrivoVia.Infrastructure.Common;
using System;
using Prism.Events;


namespace BrivoVia.EditorsModule.Events
{
    /// <summary>
    /// Identifies one algorithm and the function block that owns it, with FieldType and NewValue
    /// giving the field and the new text.
    /// </summary>
    public class AlgorithmInfo
    {
        public Guid Id { get; set; }

        public Guid FunctionBlockId { get; set; }

        public AlgorithmFieldType FieldType { get; set; }

        public AlgorithmType Type { get; set; }

        public string NewValue { get; set; }
    }


    public class AlgorithmUpdated : PubSubEvent<AlgorithmInfo> { }

    public class AddAlgorithm : PubSubEvent<AlgorithmInfo> { }

    public class DeleteAlgorithm : PubSubEvent<AlgorithmInfo> { }

    /// <summary>
    /// Event to notify designer that an algorithm is selected and requests dispatcher 
    /// to open designer for that algorithm.
    /// </summary>
    public class SelectAlgorithm : PubSubEvent<AlgorithmInfo> { }

    public class AddInternalVariable : PubSubEvent<InterfaceElementInfo> { }

    public class DeleteInternalVariable : PubSubEvent<InterfaceElementInfo> { }

    public class DeleteSelectedAlgorithm : PubSubEvent<Guid> { }

    public class DeleteSelectedInternalVariable : PubSubEvent<Guid> { }

}
