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
    [XmlRoot(Namespace = "http://tempuri.org/FZServiceContract", IsNullable = false)]
    public class BrivoViaServiceContract : EntityBase<BrivoViaServiceContract>
    {
        private BrivoViaServiceContractVersionInfo versionInfoField;

        private System.Collections.Generic.List<Service> servicesField;

        private System.Collections.Generic.List<Parameter> parametersField;

        private string nameField;

        private string commentField;

        public BrivoViaServiceContract()
        {
            this.parametersField = new System.Collections.Generic.List<Parameter>();
            this.servicesField = new System.Collections.Generic.List<Service>();
            this.versionInfoField = new BrivoViaServiceContractVersionInfo();
        }

        public BrivoViaServiceContractVersionInfo VersionInfo
        {
            get
            {
                return this.versionInfoField;
            }
            set
            {
                this.versionInfoField = value;
            }
        }

        [XmlArrayItem("Service", IsNullable = false)]
        public System.Collections.Generic.List<Service> Services
        {
            get
            {
                return this.servicesField;
            }
            set
            {
                this.servicesField = value;
            }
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
    }
}
