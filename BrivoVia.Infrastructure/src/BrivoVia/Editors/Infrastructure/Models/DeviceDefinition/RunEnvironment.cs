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
    public class RunEnvironment : EntityBase<RunEnvironment>
    {
        private System.Collections.ObjectModel.ObservableCollection<BrivoViaDevice> brivoViaDeviceField;

        private string nameField;

        private string commentField;

        public RunEnvironment()
        {
            this.brivoViaDeviceField = new System.Collections.ObjectModel.ObservableCollection<BrivoViaDevice>();
        }

        [XmlElement("BrivoViaDevice")]
        public System.Collections.ObjectModel.ObservableCollection<BrivoViaDevice> BrivoViaDevice
        {
            get
            {
                return this.brivoViaDeviceField;
            }
            set
            {
                this.brivoViaDeviceField = value;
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
