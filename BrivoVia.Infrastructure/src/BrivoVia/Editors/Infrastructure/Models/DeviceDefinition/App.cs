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
    public class App : EntityBase<App>
    {
        private Layout layoutField;

        private System.Collections.ObjectModel.ObservableCollection<Block> blocksField;

        private System.Collections.ObjectModel.ObservableCollection<Binding> bindingsField;

        private System.Collections.ObjectModel.ObservableCollection<Event> eventsField;

        private System.Collections.ObjectModel.ObservableCollection<DeviceConnector> deviceConnectorsField;

        private string nameField;

        private string commentField;

        private string targetField;

        private string managementPortField;

        private string designSizeField;

        private string boundsField;

        private string gridField;

        private string enabledField;

        private string bootUpEnabledField;

        private string showWindowField;

        private string logToFileField;

        private string dependenciesField;

        public App()
        {
            this.deviceConnectorsField = new System.Collections.ObjectModel.ObservableCollection<DeviceConnector>();
            this.eventsField = new System.Collections.ObjectModel.ObservableCollection<Event>();
            this.bindingsField = new System.Collections.ObjectModel.ObservableCollection<Binding>();
            this.blocksField = new System.Collections.ObjectModel.ObservableCollection<Block>();
            this.layoutField = new Layout();
        }

        public Layout Layout
        {
            get
            {
                return this.layoutField;
            }
            set
            {
                this.layoutField = value;
            }
        }

        [XmlArrayItem("Block", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<Block> Blocks
        {
            get
            {
                return this.blocksField;
            }
            set
            {
                this.blocksField = value;
            }
        }

        [XmlArrayItem("Binding", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<Binding> Bindings
        {
            get
            {
                return this.bindingsField;
            }
            set
            {
                this.bindingsField = value;
            }
        }

        [XmlArrayItem("Event", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<Event> Events
        {
            get
            {
                return this.eventsField;
            }
            set
            {
                this.eventsField = value;
            }
        }

        [XmlArrayItem("DeviceConnector", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<DeviceConnector> DeviceConnectors
        {
            get
            {
                return this.deviceConnectorsField;
            }
            set
            {
                this.deviceConnectorsField = value;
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
        /// The name of an AppTarget member.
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

        /// <summary>
        /// The runtime's management port; monitoring and mapping use the next two ports.
        /// </summary>
        [XmlAttribute()]
        public string ManagementPort
        {
            get
            {
                return this.managementPortField;
            }
            set
            {
                this.managementPortField = value;
            }
        }

        [XmlAttribute()]
        public string DesignSize
        {
            get
            {
                return this.designSizeField;
            }
            set
            {
                this.designSizeField = value;
            }
        }

        [XmlAttribute()]
        public string Bounds
        {
            get
            {
                return this.boundsField;
            }
            set
            {
                this.boundsField = value;
            }
        }

        [XmlAttribute()]
        public string Grid
        {
            get
            {
                return this.gridField;
            }
            set
            {
                this.gridField = value;
            }
        }

        [XmlAttribute()]
        public string Enabled
        {
            get
            {
                return this.enabledField;
            }
            set
            {
                this.enabledField = value;
            }
        }

        [XmlAttribute()]
        public string BootUpEnabled
        {
            get
            {
                return this.bootUpEnabledField;
            }
            set
            {
                this.bootUpEnabledField = value;
            }
        }

        [XmlAttribute()]
        public string ShowWindow
        {
            get
            {
                return this.showWindowField;
            }
            set
            {
                this.showWindowField = value;
            }
        }

        [XmlAttribute()]
        public string LogToFile
        {
            get
            {
                return this.logToFileField;
            }
            set
            {
                this.logToFileField = value;
            }
        }

        [XmlAttribute()]
        public string Dependencies
        {
            get
            {
                return this.dependenciesField;
            }
            set
            {
                this.dependenciesField = value;
            }
        }
    }
}
