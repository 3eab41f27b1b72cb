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
    public class BrivoViaBootFile : EntityBase<BrivoViaBootFile>
    {
        private BrivoViaBootFileRuntime runtimeField;

        private System.Collections.ObjectModel.ObservableCollection<App> appsField;

        private System.Collections.ObjectModel.ObservableCollection<ServiceProvider> serviceProvidersField;

        public BrivoViaBootFile()
        {
            this.serviceProvidersField = new System.Collections.ObjectModel.ObservableCollection<ServiceProvider>();
            this.appsField = new System.Collections.ObjectModel.ObservableCollection<App>();
            this.runtimeField = new BrivoViaBootFileRuntime();
        }

        public BrivoViaBootFileRuntime Runtime
        {
            get
            {
                return this.runtimeField;
            }
            set
            {
                this.runtimeField = value;
            }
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
    }
}
