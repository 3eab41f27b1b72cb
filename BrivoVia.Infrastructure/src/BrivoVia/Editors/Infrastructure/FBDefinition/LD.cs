using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class LD : EntityBase<LD>
    {
        private System.Collections.Generic.List<Rung> rungField;

        public LD()
        {
            this.rungField = new System.Collections.Generic.List<Rung>();
        }

        [XmlElement("Rung")]
        public System.Collections.Generic.List<Rung> Rung
        {
            get
            {
                return this.rungField;
            }
            set
            {
                this.rungField = value;
            }
        }
    }
}
