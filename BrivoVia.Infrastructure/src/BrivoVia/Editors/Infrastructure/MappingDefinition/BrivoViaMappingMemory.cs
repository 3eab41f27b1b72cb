using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Editors.Infrastructure.MappingDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class BrivoViaMappingMemory
    {
        private string sizeField;

        private string viewColumsField;

        private MemoryViewType viewTypeField;

        [XmlAttribute()]
        public string Size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }

        [XmlAttribute()]
        public string ViewColums
        {
            get
            {
                return this.viewColumsField;
            }
            set
            {
                this.viewColumsField = value;
            }
        }

        [XmlAttribute()]
        public MemoryViewType ViewType
        {
            get
            {
                return this.viewTypeField;
            }
            set
            {
                this.viewTypeField = value;
            }
        }
    }
}
