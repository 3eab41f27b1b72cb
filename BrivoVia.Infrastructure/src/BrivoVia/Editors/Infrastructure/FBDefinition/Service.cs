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
    public class Service : EntityBase<Service>
    {
        private System.Collections.Generic.List<ServiceSequence> serviceSequenceField;

        private string rightInterfaceField;

        private string leftInterfaceField;

        private string commentField;

        public Service()
        {
            this.serviceSequenceField = new System.Collections.Generic.List<ServiceSequence>();
        }

        [XmlElement("ServiceSequence")]
        public System.Collections.Generic.List<ServiceSequence> ServiceSequence
        {
            get
            {
                return this.serviceSequenceField;
            }
            set
            {
                this.serviceSequenceField = value;
            }
        }

        [XmlAttribute()]
        public string RightInterface
        {
            get
            {
                return this.rightInterfaceField;
            }
            set
            {
                this.rightInterfaceField = value;
            }
        }

        [XmlAttribute()]
        public string LeftInterface
        {
            get
            {
                return this.leftInterfaceField;
            }
            set
            {
                this.leftInterfaceField = value;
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
    }
}
