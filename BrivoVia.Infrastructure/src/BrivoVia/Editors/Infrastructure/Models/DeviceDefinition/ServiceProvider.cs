using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Editors.Infrastructure.Models.DeviceDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class ServiceProvider : EntityBase<ServiceProvider>
    {
        private System.Collections.ObjectModel.ObservableCollection<Service> servicesField;

        private System.Collections.ObjectModel.ObservableCollection<Parameter> parameterField;

        private string nameField;

        private string commentField;

        private string contractField;

        private string extensionField;

        private string uidField;

        private string versionNumberField;

        public ServiceProvider()
        {
            this.parameterField = new System.Collections.ObjectModel.ObservableCollection<Parameter>();
            this.servicesField = new System.Collections.ObjectModel.ObservableCollection<Service>();
        }

        [XmlArrayItem("Service", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<Service> Services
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

        [XmlElement("Parameter")]
        public System.Collections.ObjectModel.ObservableCollection<Parameter> Parameter
        {
            get
            {
                return this.parameterField;
            }
            set
            {
                this.parameterField = value;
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
        public string Contract
        {
            get
            {
                return this.contractField;
            }
            set
            {
                this.contractField = value;
            }
        }

        [XmlAttribute()]
        public string Extension
        {
            get
            {
                return this.extensionField;
            }
            set
            {
                this.extensionField = value;
            }
        }

        [XmlAttribute()]
        public string Uid
        {
            get
            {
                return this.uidField;
            }
            set
            {
                this.uidField = value;
            }
        }

        [XmlAttribute()]
        public string VersionNumber
        {
            get
            {
                return this.versionNumberField;
            }
            set
            {
                this.versionNumberField = value;
            }
        }
    }
}
