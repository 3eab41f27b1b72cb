using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;
namespace BrivoVia.Infrastructure.Schemas.ProjectExtension
{
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    [DesignerCategory("code")]
    public class body : EntityBase<body>
    {
        private System.Collections.Generic.List<BrivoViaExtension> brivoViaExtensionField;

        public body()
        {
            this.brivoViaExtensionField = new System.Collections.Generic.List<BrivoViaExtension>();
        }

        [XmlElement("BrivoViaExtension")]
        public System.Collections.Generic.List<BrivoViaExtension> BrivoViaExtension
        {
            get
            {
                return this.brivoViaExtensionField;
            }
            set
            {
                this.brivoViaExtensionField = value;
            }
        }
    }
}
