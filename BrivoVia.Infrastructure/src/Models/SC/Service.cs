using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Infrastructure.Models.SC
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://tempuri.org/FZServiceContract")]
    public class Service : EntityBase<Service>
    {
        private System.Collections.Generic.List<Parameter> parametersField;

        private string nameField;

        private string commentField;

        private ServiceType typeField;

        private string mapTypeField;

        public Service()
        {
            this.parametersField = new System.Collections.Generic.List<Parameter>();
        }

        [XmlArrayItem("Parameter", IsNullable = false)]
        public System.Collections.Generic.List<Parameter> Parameters
        {
            get
            {
                return this.parametersField;
            }
            set
            {
                this.parametersField = value;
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
        public ServiceType Type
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
        public string MapType
        {
            get
            {
                return this.mapTypeField;
            }
            set
            {
                this.mapTypeField = value;
            }
        }
    }
}
