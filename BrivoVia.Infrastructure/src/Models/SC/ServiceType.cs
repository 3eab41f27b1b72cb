namespace BrivoVia.Infrastructure.Models.SC
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;

    /// <remarks/>
    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://tempuri.org/FZServiceContract")]
    public enum ServiceType
    {

        /// <remarks/>
        In,

        /// <remarks/>
        Out,
    }
}
