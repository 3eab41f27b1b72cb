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
    public class FBD : EntityBase<FBD>
    {
        private System.Collections.Generic.List<FB> fBField;

        private DataConnections dataConnectionsField;

        public FBD()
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
    }
}
