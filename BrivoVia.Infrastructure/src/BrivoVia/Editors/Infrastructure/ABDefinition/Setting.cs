using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Editors.Infrastructure.ABDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class Setting : EntityBase<Setting>
    {
        private string functionBlockField;

        private string interfaceElementField;

        private string valueField;

        private SettingType typeField;

        [XmlAttribute()]
        public string FunctionBlock
        {
            get
            {
                return this.functionBlockField;
            }
            set
            {
                this.functionBlockField = value;
            }
        }

        [XmlAttribute()]
        public string InterfaceElement
        {
            get
            {
                return this.interfaceElementField;
            }
            set
            {
                this.interfaceElementField = value;
            }
        }

        [XmlAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        [XmlAttribute()]
        public SettingType Type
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
    }
}
