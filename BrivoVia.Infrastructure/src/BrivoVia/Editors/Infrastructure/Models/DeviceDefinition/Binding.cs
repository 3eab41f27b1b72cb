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
    public class Binding : EntityBase<Binding>
    {
        private string bindingTypeField;

        private string eventField;

        private string mapTypeField;

        private string targetField;

        [XmlAttribute()]
        public string BindingType
        {
            get
            {
                return this.bindingTypeField;
            }
            set
            {
                this.bindingTypeField = value;
            }
        }

        [XmlAttribute()]
        public string Event
        {
            get
            {
                return this.eventField;
            }
            set
            {
                this.eventField = value;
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

        [XmlAttribute()]
        public string Target
        {
            get
            {
                return this.targetField;
            }
            set
            {
                this.targetField = value;
            }
        }
    }
}
