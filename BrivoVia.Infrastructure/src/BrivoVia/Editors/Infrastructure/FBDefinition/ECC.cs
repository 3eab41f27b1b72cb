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
    public class ECC : EntityBase<ECC>
    {
        private System.Collections.Generic.List<ECState> eCStateField;

        private System.Collections.Generic.List<ECTransition> eCTransitionField;

        public ECC()
        {
            this.eCTransitionField = new System.Collections.Generic.List<ECTransition>();
            this.eCStateField = new System.Collections.Generic.List<ECState>();
        }

        [XmlElement("ECState")]
        public System.Collections.Generic.List<ECState> ECState
        {
            get
            {
                return this.eCStateField;
            }
            set
            {
                this.eCStateField = value;
            }
        }

        [XmlElement("ECTransition")]
        public System.Collections.Generic.List<ECTransition> ECTransition
        {
            get
            {
                return this.eCTransitionField;
            }
            set
            {
                this.eCTransitionField = value;
            }
        }
    }
}
