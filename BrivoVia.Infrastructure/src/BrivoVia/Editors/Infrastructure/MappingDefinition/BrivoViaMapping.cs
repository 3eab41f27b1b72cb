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
    public class BrivoViaMapping : EntityBase<BrivoViaMapping>
    {
        private BrivoViaMappingMemory memoryField;

        private System.Collections.Generic.List<Tag> tagsField;

        private string nameField;

        private string commentField;

        public BrivoViaMapping()
        {
            this.tagsField = new System.Collections.Generic.List<Tag>();
            this.memoryField = new BrivoViaMappingMemory();
        }

        public BrivoViaMappingMemory Memory
        {
            get
            {
                return this.memoryField;
            }
            set
            {
                this.memoryField = value;
            }
        }

        [XmlArrayItem("Tag", IsNullable = false)]
        public System.Collections.Generic.List<Tag> Tags
        {
            get
            {
                return this.tagsField;
            }
            set
            {
                this.tagsField = value;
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
