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
    public class DeviceConnector : EntityBase<DeviceConnector>
    {
        private Terminal terminalField;

        private Terminal terminal1Field;

        private System.Collections.ObjectModel.ObservableCollection<Location> pointsField;

        public DeviceConnector()
        {
            this.pointsField = new System.Collections.ObjectModel.ObservableCollection<Location>();
            this.terminal1Field = new Terminal();
            this.terminalField = new Terminal();
        }

        public Terminal Terminal
        {
            get
            {
                return this.terminalField;
            }
            set
            {
                this.terminalField = value;
            }
        }

        public Terminal Terminal1
        {
            get
            {
                return this.terminal1Field;
            }
            set
            {
                this.terminal1Field = value;
            }
        }

        [XmlArrayItem("Location", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<Location> Points
        {
            get
            {
                return this.pointsField;
            }
            set
            {
                this.pointsField = value;
            }
        }
    }
}
