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
    public class Service : EntityBase<Service>
    {
        private System.Collections.ObjectModel.ObservableCollection<Parameter> parameterField;

        private string nameField;

        private string typeNameField;

        private string providerNameField;

        private string directionField;

        private string commentField;

        public Service()
        {
            this.parameterField = new System.Collections.ObjectModel.ObservableCollection<Parameter>();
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
        public string TypeName
        {
            get
            {
                return this.typeNameField;
            }
            set
            {
                this.typeNameField = value;
            }
        }

        [XmlAttribute()]
        public string ProviderName
        {
            get
            {
                return this.providerNameField;
            }
            set
            {
                this.providerNameField = value;
            }
        }

        /// <summary>
        /// "In" or "Out", as the contract's ServiceType.
        /// </summary>
        [XmlAttribute()]
        public string Direction
        {
            get
            {
                return this.directionField;
            }
            set
            {
                this.directionField = value;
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
