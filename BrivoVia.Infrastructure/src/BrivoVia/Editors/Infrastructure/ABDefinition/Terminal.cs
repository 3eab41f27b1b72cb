using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
using BrivoVia.Infrastructure.Common;
namespace BrivoVia.Editors.Infrastructure.ABDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class Terminal : EntityBase<Terminal>
    {
        private string functionBlockField;

        private string interfaceElementField;

        private string minLengthField;

        private TerminalType typeField;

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
