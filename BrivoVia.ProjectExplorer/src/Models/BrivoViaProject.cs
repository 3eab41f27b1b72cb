using System.Collections.Generic;
using System.Xml.Serialization;
using BrivoVia.Editors.Infrastructure.FBDefinition;

namespace BrivoVia.ProjectExplorer.Models
{
    /// <summary>
    /// The project file (.fz): the project's comment and one list per element kind, each entry
    /// pointing at its element file by a path relative to the project folder. Name follows the
    /// file name; the project manager sets it on load and save.
    /// </summary>
    [XmlRoot("BrivoViaProject")]
    public class BrivoViaProject : EntityBase<BrivoViaProject>
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Comment { get; set; }

        [XmlArrayItem("DataMap")]
        public List<DataMap> DataMaps { get; set; } = new List<DataMap>();

        [XmlArrayItem("ServiceInterface")]
        public List<ServiceInterface> ServiceInterfaces { get; set; } = new List<ServiceInterface>();

        [XmlArrayItem("ApplicationBlock")]
        public List<ApplicationBlock> ApplicationBlocks { get; set; } = new List<ApplicationBlock>();

        [XmlArrayItem("FunctionBlock")]
        public List<FunctionBlock> FunctionBlocks { get; set; } = new List<FunctionBlock>();

        [XmlArrayItem("LuaLibrary")]
        public List<LuaLibrary> LuaLibraries { get; set; } = new List<LuaLibrary>();

        [XmlArrayItem("RunEnvironment")]
        public List<RunEnvironment> RunEnvironments { get; set; } = new List<RunEnvironment>();

        [XmlArrayItem("Device")]
        public List<Device> Devices { get; set; } = new List<Device>();
    }
}
