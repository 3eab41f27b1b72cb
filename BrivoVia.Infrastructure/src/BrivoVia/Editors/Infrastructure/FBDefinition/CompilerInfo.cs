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
    public class CompilerInfo : EntityBase<CompilerInfo>
    {
        private System.Collections.Generic.List<Compiler> compilerField;

        private string headerField;

        private string classdefField;

        public CompilerInfo()
        {
            this.compilerField = new System.Collections.Generic.List<Compiler>();
        }

        [XmlElement("Compiler")]
        public System.Collections.Generic.List<Compiler> Compiler
        {
            get
            {
                return this.compilerField;
            }
            set
            {
                this.compilerField = value;
            }
        }

        [XmlAttribute()]
        public string header
        {
            get
            {
                return this.headerField;
            }
            set
            {
                this.headerField = value;
            }
        }

        [XmlAttribute()]
        public string classdef
        {
            get
            {
                return this.classdefField;
            }
            set
            {
                this.classdefField = value;
            }
        }
    }
}
