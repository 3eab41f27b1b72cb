using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
    [ Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class DataConnections : EntityBase<DataConnections>
    {
        private System.Collections.Generic.List<Connection> connectionField;

        public DataConnections()
        {
            this.connectionField = new System.Collections.Generic.List<Connection>();
        }

        [XmlElement("Connection")]
        public System.Collections.Generic.List<Connection> Connection
        {
            get
            {
                return this.connectionField;
            }
            set
            {
                this.connectionField = value;
            }
        }
    }
}
