namespace BrivoVia.DrmComm.Deployment.IdeDeployment
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Serialization;
    using Editors.Infrastructure.Models.DeviceDefinition;
    

    #endregion
    /// <summary>
    /// Class DeviceManagerConfig.
    /// </summary>
    public class DeviceManagerConfig
    {
        /// <summary>
        /// The item
        /// </summary>
        [XmlArray("Item"), XmlArrayItem("DeviceManagerItems")]
        DeviceMangerItems item;

        /// <summary>
        /// The _filestream
        /// </summary>
        FileStream _filestream;

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceManagerConfig"/> class.
        /// </summary>
        public DeviceManagerConfig()
        {

        }

        /// <summary>
        /// Writes the device manager cofig file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="device">The device.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="_userName">Name of the user.</param>
        /// <param name="_password">The password.</param>
        public void WriteDeviceManagerCofigFile(string filePath, BrivoViaDevice device, string projectName, string _userName, string _password)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceMangerItems>));
            List<DeviceMangerItems> items = null;

            string path = System.IO.Path.GetDirectoryName(filePath);

            item = new DeviceMangerItems();
            item.DeviceName = device.Name;
            item.DevicePlatForm = device.Platform;
            item.IpAddress = device.IP;
            item.DeployPath = device.DeployPath;
            item.ProjectName = projectName;
            item.UserName = _userName;
            item.Password = _password;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);

                if (!File.Exists(filePath))
                {
                    _filestream = new FileStream(Path.Combine(path, "DVM.Config"), FileMode.Create);
                    serializer.Serialize(_filestream, items);
                    _filestream.Close();
                }
            }
            AppendData(item, Path.Combine(path, "DVM.Config"));
            UserName = _userName;
            Password = _password;
        }
        /// <summary>
        /// Appends the data.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="fileName">Name of the file.</param>
        private void AppendData(DeviceMangerItems item, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceMangerItems>));
            List<DeviceMangerItems> items = null;

            try
            {
                using (Stream stream = File.OpenRead(fileName))
                {
                    items = serializer.Deserialize(stream) as List<DeviceMangerItems>;
                }
            }
            catch (Exception)
            {
                items = new List<DeviceMangerItems>();
            }

            if (items == null)
            {
                items = new List<DeviceMangerItems>();
            }

            items.Add(item);

            using (Stream stream = File.Create(fileName))
            {
                serializer.Serialize(stream, items);
            }
        }

        /// <summary>
        /// Deserailizes the dm configuration file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="device">The device.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <returns><c>true</c> if matching credentials were found, <c>false</c> otherwise.</returns>
        public bool DeserailizeDMConfigFile(string filePath, BrivoViaDevice device, string projectName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceMangerItems>));
            List<DeviceMangerItems> items = null;
            if (Directory.Exists(System.IO.Path.GetDirectoryName(filePath)))
            {
                if (!File.Exists(filePath))
                {
                    _filestream = new FileStream(filePath, FileMode.Create);
                    serializer.Serialize(_filestream, items);
                    _filestream.Close();
                    return false;
                }
                else
                {
                    try
                    {
                        using (Stream stream = File.OpenRead(filePath))
                        {
                            items = serializer.Deserialize(stream) as List<DeviceMangerItems>;
                        }
                        var matchingItems =
                          from item in items
                          where item.ProjectName == projectName && item.DeviceName == device.Name && 
                          item.DevicePlatForm == device.Platform && item.IpAddress == device.IP && 
                          item.DeployPath == device.DeployPath
                          select item;

                        if (matchingItems.Count() > 0)
                        {
                            foreach (var item in matchingItems.ToList())
                            {
                                UserName = item.UserName;
                                Password = item.Password;
                            }
                            return true;
                        }
                    }
                    catch(Exception)
                    {
                    }
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Detelewrongs the user name and password.
        /// </summary>
        /// <param name="FilePath">The file path.</param>
        /// <param name="Device">The device.</param>
        /// <param name="ProjectName">Name of the project.</param>
        public void DeteleWrongUserNameAndPassword(string FilePath, BrivoViaDevice Device, string ProjectName)
        {
            XDocument doc = XDocument.Load(FilePath);
            var _projectName = doc.Descendants("DeviceMangerItems")
                .Select(node => new { node, attribute = node.Attribute("ProjectName") })
                .Where(e => e.attribute != null && e.attribute.Value == ProjectName)
                .Select(e => e.node);

            doc.Descendants("DeviceMangerItems")
              .Select(node => new { node, attribute = node.Attribute("DeviceName") })
              .Where(e => e.attribute != null && e.attribute.Value == Device.Name)
              .Select(e => e.node).Where(element => _projectName.Contains(element))
              .ToList()
              .ForEach(x => x.Remove());
            doc.Save(FilePath);
        }
    }
    /// <summary>
    /// Class DeviceMangerItems.
    /// </summary>
    [Serializable]
    public class DeviceMangerItems
    {
        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        [XmlAttribute("DeviceName")]
        public string DeviceName { get; set; }
        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>The name of the project.</value>
        [XmlAttribute("ProjectName")]
        public string ProjectName { get; set; }
        /// <summary>
        /// Gets or sets the device plat form.
        /// </summary>
        /// <value>The device plat form.</value>
        [XmlAttribute("DevicePlatForm")]
        public string DevicePlatForm { get; set; }
        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        [XmlAttribute("IpAddress")]
        public string IpAddress { get; set; }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [XmlAttribute("UserName")]
        public string UserName { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [XmlAttribute("Password")]
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets the deploy path.
        /// </summary>
        /// <value>The deploy path.</value>
        [XmlAttribute("DeployPath")]
        public string DeployPath { get; set; }
    }
}
