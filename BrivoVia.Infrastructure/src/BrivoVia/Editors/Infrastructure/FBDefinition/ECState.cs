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
    public class ECState : EntityBase<ECState>
    {
        private System.Collections.Generic.List<ECAction> eCActionField;

        private string nameField;

        private string commentField;

        private string xField;

        private string yField;

        public ECState()
        {
            this.eCActionField = new System.Collections.Generic.List<ECAction>();
        }

        [XmlElement("ECAction")]
        public System.Collections.Generic.List<ECAction> ECAction
        {
            get
            {
                return this.eCActionField;
            }
            set
            {
                this.eCActionField = value;
            }
        }

        [XmlAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlAttribute()]
        public string Comment
        {
            get
            {
                return this.commentField;
            }
            set
            {
                this.commentField = value;
            }
        }

        [XmlAttribute()]
        public string x
        {
            get
            {
                return this.xField;
            }
            set
            {
                this.xField = value;
            }
        }

        [XmlAttribute()]
        public string y
        {
            get
            {
                return this.yField;
            }
            set
            {
                this.yField = value;
            }
        }
    }
}
