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
    public class BasicFB : EntityBase<BasicFB>
    {
        private System.Collections.Generic.List<VarDeclaration> internalVarsField;

        private ECC eCCField;

        private System.Collections.Generic.List<Algorithm> algorithmField;

        public BasicFB()
        {
            this.algorithmField = new System.Collections.Generic.List<Algorithm>();
            this.eCCField = new ECC();
            this.internalVarsField = new System.Collections.Generic.List<VarDeclaration>();
        }

        [XmlArrayItem("VarDeclaration", IsNullable = false)]
        public System.Collections.Generic.List<VarDeclaration> InternalVars
        {
            get
            {
                return this.internalVarsField;
            }
            set
            {
                this.internalVarsField = value;
            }
        }

        public ECC ECC
        {
            get
            {
                return this.eCCField;
            }
            set
            {
                this.eCCField = value;
            }
        }

        [XmlElement("Algorithm")]
        public System.Collections.Generic.List<Algorithm> Algorithm
        {
            get
            {
                return this.algorithmField;
            }
            set
            {
                this.algorithmField = value;
            }
        }
    }
}
