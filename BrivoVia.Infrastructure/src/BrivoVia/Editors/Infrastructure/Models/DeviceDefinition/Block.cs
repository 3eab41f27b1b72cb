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
    public class Block : EntityBase<Block>
    {
        private System.Collections.ObjectModel.ObservableCollection<Setting> settingField;

        private string nameField;

        private string typeNameField;

        private string commentField;

        private string initPriorityField;

        private string positionField;

        public Block()
        {
            this.settingField = new System.Collections.ObjectModel.ObservableCollection<Setting>();
        }

        [XmlElement("Setting")]
        public System.Collections.ObjectModel.ObservableCollection<Setting> Setting
        {
            get
            {
                return this.settingField;
            }
            set
            {
                this.settingField = value;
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
        public string InitPriority
        {
            get
            {
                return this.initPriorityField;
            }
            set
            {
                this.initPriorityField = value;
            }
        }

        [XmlAttribute()]
        public string Position
        {
            get
            {
                return this.positionField;
            }
            set
            {
                this.positionField = value;
            }
        }
    }
}
