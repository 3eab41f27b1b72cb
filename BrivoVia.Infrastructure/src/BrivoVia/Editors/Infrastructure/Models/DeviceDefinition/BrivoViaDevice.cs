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
    public class BrivoViaDevice : EntityBase<BrivoViaDevice>
    {
        private System.Collections.ObjectModel.ObservableCollection<App> appsField;

        private System.Collections.ObjectModel.ObservableCollection<ServiceProvider> serviceProvidersField;

        private string nameField;

        private string typeField;

        private string iPField;

        private string platformField;

        private string activeField;

        private string deployPathField;

        private string positionField;

        private string commentField;

        public BrivoViaDevice()
        {
            this.serviceProvidersField = new System.Collections.ObjectModel.ObservableCollection<ServiceProvider>();
            this.appsField = new System.Collections.ObjectModel.ObservableCollection<App>();
        }

        [XmlArrayItem("App", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<App> Apps
        {
            get
            {
                return this.appsField;
            }
            set
            {
                this.appsField = value;
            }
        }

        [XmlArrayItem("ServiceProvider", IsNullable = false)]
        public System.Collections.ObjectModel.ObservableCollection<ServiceProvider> ServiceProviders
        {
            get
            {
                return this.serviceProvidersField;
            }
            set
            {
                this.serviceProvidersField = value;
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
        public string Type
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

        [XmlAttribute()]
        public string IP
        {
            get
            {
                return this.iPField;
            }
            set
            {
                this.iPField = value;
            }
        }

        /// <summary>
        /// The name of a BrivoViaDevicePlatform member.
        /// </summary>
        [XmlAttribute()]
        public string Platform
        {
            get
            {
                return this.platformField;
            }
            set
            {
                this.platformField = value;
            }
        }

        /// <summary>
        /// "True" when the device takes part in build and deployment.
        /// </summary>
        [XmlAttribute()]
        public string Active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
            }
        }

        [XmlAttribute()]
        public string DeployPath
        {
            get
            {
                return this.deployPathField;
            }
            set
            {
                this.deployPathField = value;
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
