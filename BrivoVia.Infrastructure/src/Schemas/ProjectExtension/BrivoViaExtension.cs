using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Infrastructure.Schemas.ProjectExtension
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class BrivoViaExtension : EntityBase<BrivoViaExtension>
    {
        private System.Collections.Generic.List<DependencyFile> dependencyFileField;

        private System.Collections.Generic.List<ServiceContract> serviceContractField;

        private string nameField;

        private string platformField;

        public BrivoViaExtension()
        {
            this.serviceContractField = new System.Collections.Generic.List<ServiceContract>();
            this.dependencyFileField = new System.Collections.Generic.List<DependencyFile>();
        }

        [XmlElement("DependencyFile")]
        public System.Collections.Generic.List<DependencyFile> DependencyFile
        {
            get
            {
                return this.dependencyFileField;
            }
            set
            {
                this.dependencyFileField = value;
            }
        }

        [XmlElement("ServiceContract")]
        public System.Collections.Generic.List<ServiceContract> ServiceContract
        {
            get
            {
                return this.serviceContractField;
            }
            set
            {
                this.serviceContractField = value;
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
        public string Platform
        {
            get
            {
                return this.platformField;
            }
            set
            {
                this.platformField = value;
            }
        }
    }
}
