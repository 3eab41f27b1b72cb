/*
 * Interface data element with fixed sample values: an input variable tied to no block (empty id),
 * named "DataName", of type BOOL, with a comment and not sealed. The value, force value and seal
 * command are left unset.
 */
using System;
using System.Windows.Input;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.ViewModels.MockViewModels
{
    public class MockInterfaceDataVm : InterfaceElementVm
    {
        /// <summary>
        /// Passes null to the base constructor.
        /// </summary>
        public MockInterfaceDataVm()
            : base(null)
        {
            FunctionBlockId = Guid.Empty;
            EntryType = InterfaceEntryType.InputVariable;
            EditorType = EditorType.ApplicationEditor;
        }

        public string DataName => "DataName";

        public AllDataTypes DataType => AllDataTypes.BOOL;

        public string Comment => "Data comment";

        public string DataValue { get; set; }

        public string ForceValue { get; set; }

        public bool Sealed => false;

        public ICommand SealCommand { get; set; }
    }
}
