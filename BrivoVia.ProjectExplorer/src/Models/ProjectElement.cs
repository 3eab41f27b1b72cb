using System.Xml.Serialization;

namespace BrivoVia.ProjectExplorer.Models
{
    /// <summary>
    /// One element of the project: its name (the file name without extension), its comment and
    /// its file's path relative to the project folder.
    /// </summary>
    public class ProjectElement
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Comment { get; set; }

        [XmlAttribute]
        public string Path { get; set; }
    }

    public class DataMap
    {
        public ProjectElement ProjectElement { get; set; }
    }

    public class ServiceInterface
    {
        public ProjectElement ProjectElement { get; set; }
    }

    public class ApplicationBlock
    {
        public ProjectElement ProjectElement { get; set; }
    }

    public class FunctionBlock
    {
        public ProjectElement ProjectElement { get; set; }
    }

    public class LuaLibrary
    {
        public ProjectElement ProjectElement { get; set; }
    }

    /// <summary>
    /// IsActive is "True" for the active run environment (at most one), else "False" or absent.
    /// </summary>
    public class RunEnvironment
    {
        [XmlAttribute]
        public string IsActive { get; set; }

        public ProjectElement ProjectElement { get; set; }
    }

    public class Device
    {
        public ProjectElement ProjectElement { get; set; }
    }
}
