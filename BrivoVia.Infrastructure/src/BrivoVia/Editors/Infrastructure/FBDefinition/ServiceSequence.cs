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
    public class ServiceSequence : EntityBase<ServiceSequence>
    {
        private System.Collections.Generic.List<ServiceTransaction> serviceTransactionField;

        private string nameField;

        private string commentField;

        public ServiceSequence()
        {
            this.serviceTransactionField = new System.Collections.Generic.List<ServiceTransaction>();
        }

        [XmlElement("ServiceTransaction")]
        public System.Collections.Generic.List<ServiceTransaction> ServiceTransaction
        {
            get
            {
                return this.serviceTransactionField;
            }
            set
            {
                this.serviceTransactionField = value;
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
    }
}
