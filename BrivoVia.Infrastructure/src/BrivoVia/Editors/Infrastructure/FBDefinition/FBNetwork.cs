using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class FBNetwork : EntityBase<FBNetwork>
    {
        private System.Collections.Generic.List<FB> fBField;

        private EventConnections eventConnectionsField;

        private DataConnections dataConnectionsField;

        private AdapterConnections adapterConnectionsField;

        public FBNetwork()
        {
            this.fBField = new System.Collections.Generic.List<FB>();
        }

        [XmlElement("FB")]
        public System.Collections.Generic.List<FB> FB
        {
            get
            {
                return this.fBField;
            }
            set
            {
                this.fBField = value;
            }
        }

        public EventConnections EventConnections
        {
            get
            {
                return this.eventConnectionsField;
            }
            set
            {
                this.eventConnectionsField = value;
            }
        }

        public DataConnections DataConnections
        {
            get
            {
                return this.dataConnectionsField;
            }
            set
            {
                this.dataConnectionsField = value;
            }
        }

        public AdapterConnections AdapterConnections
        {
            get
            {
                return this.adapterConnectionsField;
            }
            set
            {
                this.adapterConnectionsField = value;
            }
        }
    }
}
