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
    public class ApplicationBlock : EntityBase<ApplicationBlock>
    {
        private System.Collections.Generic.List<FunctionBlock> functionBlocksField;

        private System.Collections.Generic.List<IOBlock> iOBlocksField;

        private System.Collections.Generic.List<Connector> connectorsField;

        private System.Collections.Generic.List<Setting> settingsField;

        private string nameField;

        private string commentField;

        private string targetField;

        public ApplicationBlock()
        {
            this.settingsField = new System.Collections.Generic.List<Setting>();
            this.connectorsField = new System.Collections.Generic.List<Connector>();
            this.iOBlocksField = new System.Collections.Generic.List<IOBlock>();
            this.functionBlocksField = new System.Collections.Generic.List<FunctionBlock>();
        }

        [XmlArrayItem("FunctionBlock", IsNullable = false)]
        public System.Collections.Generic.List<FunctionBlock> FunctionBlocks
        {
            get
            {
                return this.functionBlocksField;
            }
            set
            {
                this.functionBlocksField = value;
            }
        }

        [XmlArrayItem("IOBlock", IsNullable = false)]
        public System.Collections.Generic.List<IOBlock> IOBlocks
        {
            get
            {
                return this.iOBlocksField;
            }
            set
            {
                this.iOBlocksField = value;
            }
        }

        [XmlArrayItem("Connector", IsNullable = false)]
        public System.Collections.Generic.List<Connector> Connectors
        {
            get
            {
                return this.connectorsField;
            }
            set
            {
                this.connectorsField = value;
            }
        }

        [XmlArrayItem("Setting", IsNullable = false)]
        public System.Collections.Generic.List<Setting> Settings
        {
            get
            {
                return this.settingsField;
            }
            set
            {
                this.settingsField = value;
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

        /// <summary>
        /// The name of an ApplicationBlockTarget member.
        /// </summary>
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
