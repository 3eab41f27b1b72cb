using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
namespace BrivoVia.Editors.Infrastructure.Models.DeviceDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class Terminal : EntityBase<Terminal>
    {
        private string appBlockField;

        private string elementField;

        private string bindingTypeField;

        private string minLengthField;

        private TerminalType typeField;

        [XmlAttribute()]
        public string AppBlock
        {
            get
            {
                return this.appBlockField;
            }
            set
            {
                this.appBlockField = value;
            }
        }

        [XmlAttribute()]
        public string Element
        {
            get
            {
                return this.elementField;
            }
            set
            {
                this.elementField = value;
            }
        }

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
        public string MinLength
        {
            get
            {
                return this.minLengthField;
            }
            set
            {
                this.minLengthField = value;
            }
        }

        [XmlAttribute()]
        public TerminalType Type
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
