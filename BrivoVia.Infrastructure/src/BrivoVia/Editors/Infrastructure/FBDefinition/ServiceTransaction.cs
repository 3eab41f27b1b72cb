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
    public class ServiceTransaction : EntityBase<ServiceTransaction>
    {
        private Primitive inputPrimitiveField;

        private System.Collections.Generic.List<Primitive> outputPrimitiveField;

        public ServiceTransaction()
        {
            this.outputPrimitiveField = new System.Collections.Generic.List<Primitive>();
        }

        public Primitive InputPrimitive
        {
            get
            {
                return this.inputPrimitiveField;
            }
            set
            {
                this.inputPrimitiveField = value;
            }
        }

        [XmlElement("OutputPrimitive")]
        public System.Collections.Generic.List<Primitive> OutputPrimitive
        {
            get
            {
                return this.outputPrimitiveField;
            }
            set
            {
                this.outputPrimitiveField = value;
            }
        }
    }
}
