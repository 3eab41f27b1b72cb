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
    public class Tag : EntityBase<Tag>
    {
        private string nameField;

        private string dataTypeField;

        private string offsetField;

        private string bitOffsetField;

        private string arraySizeField;

        private string valueField;

        private TagValueSource valueSourceField;

        private string commentField;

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

        /// <summary>
        /// The name of a StandardDataTypes member.
        /// </summary>
        [XmlAttribute()]
        public string DataType
        {
            get
            {
                return this.dataTypeField;
            }
            set
            {
                this.dataTypeField = value;
            }
        }

        [XmlAttribute()]
        public string Offset
        {
            get
            {
                return this.offsetField;
            }
            set
            {
                this.offsetField = value;
            }
        }

        [XmlAttribute()]
        public string BitOffset
        {
            get
            {
                return this.bitOffsetField;
            }
            set
            {
                this.bitOffsetField = value;
            }
        }

        [XmlAttribute()]
        public string ArraySize
        {
            get
            {
                return this.arraySizeField;
            }
            set
            {
                this.arraySizeField = value;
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
        public TagValueSource ValueSource
        {
            get
            {
                return this.valueSourceField;
            }
            set
            {
                this.valueSourceField = value;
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
