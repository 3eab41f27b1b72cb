using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Editors.Infrastructure.ABDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class Connector : EntityBase<Connector>
    {
        private Terminal terminalField;

        private Terminal terminal1Field;

        private System.Collections.Generic.List<Location> pointsField;

        public Connector()
        {
            this.pointsField = new System.Collections.Generic.List<Location>();
            this.terminal1Field = new Terminal();
            this.terminalField = new Terminal();
        }

        public Terminal Terminal
        {
            get
            {
                return this.terminalField;
            }
            set
            {
                this.terminalField = value;
            }
        }

        public Terminal Terminal1
        {
            get
            {
                return this.terminal1Field;
            }
            set
            {
                this.terminal1Field = value;
            }
        }

        [XmlArrayItem("Location", IsNullable = false)]
        public System.Collections.Generic.List<Location> Points
        {
            get
            {
                return this.pointsField;
            }
            set
            {
                this.pointsField = value;
            }
        }
    }
}
