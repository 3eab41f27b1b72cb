using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
    [ Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class Event: EntityBase<Event>
    {
        private System.Collections.Generic.List<With> withField;

        private string nameField;

        private string typeField;

        private string commentField;

        public Event()
        {
            this.withField = new System.Collections.Generic.List<With>();
        }

        [XmlElement("With")]
        public System.Collections.Generic.List<With> With
        {
            get
            {
                return this.withField;
            }
            set
            {
                this.withField = value;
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
        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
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
