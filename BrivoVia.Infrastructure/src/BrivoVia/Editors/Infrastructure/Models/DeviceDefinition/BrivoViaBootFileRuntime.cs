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
    public class BrivoViaBootFileRuntime
    {
        private BrivoViaBootFileServer managerServerField;

        private BrivoViaBootFileServer monitorServerField;

        private BrivoViaBootFileServer mappingServerField;

        public BrivoViaBootFileRuntime()
        {
            this.mappingServerField = new BrivoViaBootFileServer();
            this.monitorServerField = new BrivoViaBootFileServer();
            this.managerServerField = new BrivoViaBootFileServer();
        }

        public BrivoViaBootFileServer ManagerServer
        {
            get
            {
                return this.managerServerField;
            }
            set
            {
                this.managerServerField = value;
            }
        }

        public BrivoViaBootFileServer MonitorServer
        {
            get
            {
                return this.monitorServerField;
            }
            set
            {
                this.monitorServerField = value;
            }
        }

        public BrivoViaBootFileServer MappingServer
        {
            get
            {
                return this.mappingServerField;
            }
            set
            {
                this.mappingServerField = value;
            }
        }
    }
}
