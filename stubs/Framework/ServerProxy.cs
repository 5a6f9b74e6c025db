// Stand-in for the device agent framework's link to the central server. The server's side is a
// folder (ApplianceConfig.CentralServerFolder): its file catalog and the component status it was sent.
namespace dradaria.agent.framework.serverproxy
{
    /// <summary>
    /// One node of the config trees the central server and the agent exchange.
    /// </summary>
    public class T_Config
    {
        public string key1;
        public string[] values;
        public T_Config[] complexValues;
    }
}

namespace dradaria.agent.framework.Communication.DataStructures
{
    /// <summary>
    /// One entry of the server's file catalog.
    /// </summary>
    public class FileDescription
    {
        public string FileId;
        public string Platform;
        public string Version;
        public string ComponentVersion;
        public string ResourcePath;
    }
}

namespace dradaria.agent.framework.rpc
{
    using System.IO;
    using System.Xml.Serialization;
    using dradaria.agent.framework.Communication.DataStructures;
    using dradaria.agent.framework.serverproxy;

    public class ServerProxy
    {
        public const string CatalogFileName = "catalog.xml";
        public const string ComponentStatusFileName = "ComponentStatus.xml";

        public static ServerProxy Instance { get; } = new ServerProxy();

        public string ServerFolder => Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, ApplianceConfig.Instance.CentralServerFolder);

        /// <summary>
        /// The catalog's entries, each ResourcePath made a full path into the server's folder.
        /// </summary>
        public FileDescription[] GetGenericFileInfo()
        {
            FileDescription[] files;
            using (FileStream stream = File.OpenRead(Path.Combine(ServerFolder, CatalogFileName)))
            {
                files = (FileDescription[])new XmlSerializer(typeof(FileDescription[])).Deserialize(stream);
            }
            foreach (FileDescription file in files)
            {
                file.ResourcePath = Path.Combine(ServerFolder, file.ResourcePath);
            }
            return files;
        }

        /// <summary>
        /// Stores the component status at the server and answers as the server does.
        /// </summary>
        public string ComponentStatusUpdate(T_Config[] status)
        {
            using (FileStream stream = File.Create(Path.Combine(ServerFolder, ComponentStatusFileName)))
            {
                new XmlSerializer(typeof(T_Config[])).Serialize(stream, status);
            }
            return "ok";
        }
    }
}
