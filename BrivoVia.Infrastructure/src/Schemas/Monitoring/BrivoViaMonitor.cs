using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Infrastructure.Schemas.Monitoring
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class BrivoViaMonitor : EntityBase<BrivoViaMonitor>
    {
        private System.Collections.Generic.List<Monitor> monitorField;

        public BrivoViaMonitor()
        {
            this.monitorField = new System.Collections.Generic.List<Monitor>();
        }

        [XmlElement("Monitor")]
        public System.Collections.Generic.List<Monitor> Monitor
        {
            get
            {
                return this.monitorField;
            }
            set
            {
                this.monitorField = value;
            }
        }
    }
}
