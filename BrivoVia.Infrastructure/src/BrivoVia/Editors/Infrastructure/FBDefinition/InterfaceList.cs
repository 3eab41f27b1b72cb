using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
    [   Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class InterfaceList : EntityBase<InterfaceList>
    {
        private System.Collections.Generic.List<Event> eventInputsField;

        private System.Collections.Generic.List<Event> eventOutputsField;

        private System.Collections.Generic.List<VarDeclaration> inputVarsField;

        private System.Collections.Generic.List<VarDeclaration> outputVarsField;

        private System.Collections.Generic.List<AdapterDeclaration> socketsField;

        private System.Collections.Generic.List<AdapterDeclaration> plugsField;

        public InterfaceList()
        {
            this.plugsField = new System.Collections.Generic.List<AdapterDeclaration>();
            this.socketsField = new System.Collections.Generic.List<AdapterDeclaration>();
            this.outputVarsField = new System.Collections.Generic.List<VarDeclaration>();
            this.inputVarsField = new System.Collections.Generic.List<VarDeclaration>();
            this.eventOutputsField = new System.Collections.Generic.List<Event>();
            this.eventInputsField = new System.Collections.Generic.List<Event>();
        }

        [XmlArrayItem("Event", IsNullable = false)]
        public System.Collections.Generic.List<Event> EventInputs
        {
            get
            {
                return this.eventInputsField;
            }
            set
            {
                this.eventInputsField = value;
            }
        }

        [XmlArrayItem("Event", IsNullable = false)]
        public System.Collections.Generic.List<Event> EventOutputs
        {
            get
            {
                return this.eventOutputsField;
            }
            set
            {
                this.eventOutputsField = value;
            }
        }

        [XmlArrayItem("VarDeclaration", IsNullable = false)]
        public System.Collections.Generic.List<VarDeclaration> InputVars
        {
            get
            {
                return this.inputVarsField;
            }
            set
            {
                this.inputVarsField = value;
            }
        }

        [XmlArrayItem("VarDeclaration", IsNullable = false)]
        public System.Collections.Generic.List<VarDeclaration> OutputVars
        {
            get
            {
                return this.outputVarsField;
            }
            set
            {
                this.outputVarsField = value;
            }
        }

        [XmlArrayItem("AdapterDeclaration", IsNullable = false)]
        public System.Collections.Generic.List<AdapterDeclaration> Sockets
        {
            get
            {
                return this.socketsField;
            }
            set
            {
                this.socketsField = value;
            }
        }

        [XmlArrayItem("AdapterDeclaration", IsNullable = false)]
        public System.Collections.Generic.List<AdapterDeclaration> Plugs
        {
            get
            {
                return this.plugsField;
            }
            set
            {
                this.plugsField = value;
            }
        }
    }
}
