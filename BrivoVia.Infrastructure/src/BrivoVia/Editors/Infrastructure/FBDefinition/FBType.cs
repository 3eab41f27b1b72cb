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
    public class FBType : EntityBase<FBType>
    {
        private Identification identificationField;

        private System.Collections.Generic.List<VersionInfo> versionInfoField;

        private CompilerInfo compilerInfoField;

        private InterfaceList interfaceListField;

        private object itemField;

        private Service serviceField;

        private string nameField;

        private string commentField;

        public FBType()
        {
            this.serviceField = new Service();
            this.interfaceListField = new InterfaceList();
            this.compilerInfoField = new CompilerInfo();
            this.versionInfoField = new System.Collections.Generic.List<VersionInfo>();
            this.identificationField = new Identification();
        }

        public Identification Identification
        {
            get
            {
                return this.identificationField;
            }
            set
            {
                this.identificationField = value;
            }
        }

        [XmlElement("VersionInfo")]
        public System.Collections.Generic.List<VersionInfo> VersionInfo
        {
            get
            {
                return this.versionInfoField;
            }
            set
            {
                this.versionInfoField = value;
            }
        }

        public CompilerInfo CompilerInfo
        {
            get
            {
                return this.compilerInfoField;
            }
            set
            {
                this.compilerInfoField = value;
            }
        }

        public InterfaceList InterfaceList
        {
            get
            {
                return this.interfaceListField;
            }
            set
            {
                this.interfaceListField = value;
            }
        }

        [XmlElement("BasicFB", typeof(BasicFB))]
        [XmlElement("FBNetwork", typeof(FBNetwork))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        public Service Service
        {
            get
            {
                return this.serviceField;
            }
            set
            {
                this.serviceField = value;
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
    }
}
