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
    public class Algorithm : EntityBase<Algorithm>
    {
        private object itemField;

        private string nameField;

        private string commentField;

        [XmlElement("FBD", typeof(FBD))]
        [XmlElement("LD", typeof(LD))]
        [XmlElement("ST", typeof(ST))]
        [XmlElement("Other", typeof(Other))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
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
