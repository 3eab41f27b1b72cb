using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
    [ Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class Connection : EntityBase<Connection>
    {
        private string sourceField;

        private string destinationField;

        private string commentField;

        private string dx1Field;

        private string dx2Field;

        private string dyField;

        [XmlAttribute()]
        public string Source
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }

        [XmlAttribute()]
        public string Destination
        {
            get
            {
                return this.destinationField;
            }
            set
            {
                this.destinationField = value;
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
        public string dx1
        {
            get
            {
                return this.dx1Field;
            }
            set
            {
                this.dx1Field = value;
            }
        }

        [XmlAttribute()]
        public string dx2
        {
            get
            {
                return this.dx2Field;
            }
            set
            {
                this.dx2Field = value;
            }
        }

        [XmlAttribute()]
        public string dy
        {
            get
            {
                return this.dyField;
            }
            set
            {
                this.dyField = value;
            }
        }
    }
}
