/*
 * Holds one device's configuration and converts it between an XML object form and a tree of
 * registry nodes. SerializeRegistry first creates the "File Eraser Service" and "Surveillance
 * Services" nodes. It then fills them from this object's members, from defaults read through
 * VWRegistry.GetDefault, and through the children's own SerializeRegistry calls.
 * DeserializeRegistry does the reverse: it rebuilds the children from the tree and points each
 * one's Parent back at this device. Parent is left out of XML, so RebuildHierarchy restores those
 * links. Equality and hashing compare the configuration contents; Logs and EventManagers take no
 * part in either.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos {

    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid show the device as an expandable node with its
    /// properties beneath it.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Device : IVwEntity, IEquatable<Device> {
        #region Declarations
        /// <summary>
        /// DeserializeRegistry looks this full path up with FindSubNode, so it must match the path
        /// at which the tree is rooted.
        /// </summary>
        private const string RegistryRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo\Surveillance Services";
        /// <summary>
        /// DeserializeRegistry checks this location first and falls back to a "File Eraser Service"
        /// node under RegistryRoot.
        /// </summary>
        private const string FileEraserRoot = @"HKEY_LOCAL_MACHINE\SOFTWARE\CaldaRo\File Eraser Service";
        /// <summary>
        /// These collections start as null, and null means the part is absent. Serialization,
        /// hashing and RebuildHierarchy skip null collections instead of writing or visiting them.
        /// </summary>
        private List<Log>               logs;
        private List<SerialPort>        serialPorts;
        private List<DigitalInput>      digitalInputs;
        private List<DigitalOutput>     digitalOutputs;
        private Collection<EventManager> eventManagers;
        private DiskSpace               diskSpace;
        private List<ConfigurationTool>  configurationTools;
        private IVwEntity               parent;
        /// <summary>
        /// General and Network start as objects rather than null. SerializeRegistry, Equals and
        /// GetHashCode use them without a null check.
        /// </summary>
        private DeviceInformation       general = new DeviceInformation();
        private NetworkSettings         network = new NetworkSettings();        
        #endregion
        #region Constructors
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object before it
        /// sets the properties.
        /// </summary>
        public Device() {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Parent is not written to XML, so after XML loading it stays null until RebuildHierarchy
        /// or a caller sets it. SerializeRegistry casts it to VwConfiguration.
        /// </summary>
        [XmlIgnore]
        public IVwEntity Parent {
            get { return parent; }
            set { parent = value; }
        }       
        [XmlElement("General")]
        public DeviceInformation General {
            get { return general; }
            set { general = value; }
        }
        /// <summary>
        /// Logs are kept out of XML but are still read from and written to the registry tree, under
        /// top-level "Log" nodes.
        /// </summary>
        [XmlIgnore]
        public List<Log> Logs {
            get { return logs; }
            set { logs = value; }
        }

        [XmlElement("Network")]
        public NetworkSettings Network {
            get { return network; }
            set { network = value; }
        }
        [XmlElement("DiskSpace")]
        public DiskSpace DiskSpace {
            get { return diskSpace; }
            set { diskSpace = value; }
        }
        /// <summary>
        /// XmlArray names the wrapper element, and XmlArrayItem names each entry inside it.
        /// </summary>
        [XmlArray("SerialPortList"), XmlArrayItem("SerialPort")]
        public List<SerialPort> SerialPorts {
            get { return serialPorts; }
            set { serialPorts = value; }
        }
        [XmlArray("DigitalInputList"), XmlArrayItem("DigitalInput")]
        public List<DigitalInput> DigitalInputs {
            get { return digitalInputs; }
            set { digitalInputs = value; }
        }
        [XmlArray("DigitalOutputList"), XmlArrayItem("DigitalOutput")]
        public List<DigitalOutput> DigitalOutputs {
            get { return digitalOutputs; }
            set { digitalOutputs = value; }
        }
        /// <summary>
        /// Configuration tools are handled only through the registry form; the XML form does not
        /// carry them.
        /// </summary>
        [XmlIgnore]
        public List<ConfigurationTool> ConfigurationTools {
            get { return configurationTools; }
            set { configurationTools = value; }
        }
        [XmlIgnore]
        public Collection<EventManager> EventManagers {
            get { return eventManagers; }
            set { eventManagers = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// DiskSpace and Network only have their Parent set. Every item in each non-null list also
        /// gets its own RebuildHierarchy call, so the deeper levels are relinked too. General is
        /// not touched.
        /// </summary>
        public void RebuildHierarchy() {
            if(diskSpace != null) {
                diskSpace.Parent = this;
            }
            if(network != null) {
                network.Parent = this;
            }
            if (logs != null) {
                foreach (IVwEntity node in logs) {
                    node.Parent = this;
                    node.RebuildHierarchy();
                }
            }
            if (digitalInputs != null) {
                foreach (IVwEntity node in digitalInputs) {
                    node.Parent = this;
                    node.RebuildHierarchy();
                }
            }
            if (digitalOutputs != null) {
                foreach (IVwEntity node in digitalOutputs) {
                    node.Parent = this;
                    node.RebuildHierarchy();
                }
            }
            if (serialPorts != null) {
                foreach (IVwEntity node in serialPorts) {
                    node.Parent = this;
                    node.RebuildHierarchy();
                }
            }
            if (configurationTools != null) {
                foreach (IVwEntity node in configurationTools) {
                    node.Parent = this;
                    node.RebuildHierarchy();
                }
            }
            if (eventManagers != null) {
                foreach (IVwEntity node in eventManagers) {
                    node.Parent = this;
                    node.RebuildHierarchy();
                }
            }
        }
        /// <summary>
        /// Serializes an XML Device element into Windows registry
        /// </summary>
        /// <param name="inRegistryNode"></param>
        public void SerializeRegistry(VWRegistryNode inRegistryNode) {
            // "File Eraser Service" must exist before BuildFileEraserService runs, because that
            // method indexes SubNodes by that name and does not create it.
            try {
                inRegistryNode.AddSubNode("File Eraser Service");
                BuildFileEraserService(inRegistryNode);
                // Each log gets its own "Log" node at the root, not under "Surveillance Services".
                // DeserializeRegistry reads logs from the same place.
                if (Logs != null) {
                    foreach (Log log in Logs) {
                        log.SerializeRegistry(inRegistryNode.AddSubNode("Log"));
                    }
                }

                // Every Build step below indexes SubNodes["Surveillance Services"], so this node
                // must be created before any of them.
                inRegistryNode.AddSubNode("Surveillance Services");
                // This cast requires Parent to be set and to be a VwConfiguration. Otherwise the
                // exception is wrapped by the catch below.
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("ConfigurationToolVersion", ((VwConfiguration)parent).ConfigurationToolVersion);

                BuildGeneralDvrInfo(inRegistryNode);

                // The "Configuration Access" node is written only when there is at least one tool.
                // DeserializeRegistry rebuilds the tools only when that node exists.
                if (ConfigurationTools != null && configurationTools.Count > 0) {
                    VWRegistryNode configurationAccess = inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Configuration Access");
                    foreach (ConfigurationTool configTool in configurationTools) {
                        configTool.SerializeRegistry(configurationAccess);
                    }
                }
                VWRegistryNode storageManager = inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Storage Manager");
                // The defaults are text and are parsed as int. A non-numeric default throws
                // FormatException, which the catch wraps.
                storageManager.AddSubKey("StorageQuantum", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.PluginDataClip, "StorageQuantum")));
                storageManager.AddSubKey("MaxVideoStorages", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.PluginDataClip, "MaxVideoStorages")));
                // BuildStorageManager receives the "Storage Manager" node, not the root, so its
                // sub-nodes and the disk space go beneath it.
                BuildStorageManager(storageManager);
                VWRegistryNode networkInterfaces = inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Network Interfaces");
                // One network interface node is written, named by the default interface id, and
                // its values come from the same defaults section.
                VWRegistryNode networkInterface = networkInterfaces.AddSubNode(VWRegistry.GetDefault(VWRegistry.Section.NetworkInterfaceConfiguration, "DefaultInterfaceId"));
                networkInterface.AddSubKey("Default", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.NetworkInterfaceConfiguration, "Default")));
                networkInterface.AddSubKey("Interface", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.NetworkInterfaceConfiguration, "Interface")));
                networkInterface.AddSubKey("Typeof", VWRegistry.GetDefault(VWRegistry.Section.NetworkInterfaceConfiguration, "Typeof"));
                networkInterface.AddSubKey("Mtu", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.NetworkInterfaceConfiguration, "Mtu")));
                // "Video Processing Manager" is written as an empty node.
                inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Video Processing Manager");
                // The remaining builders each index "Surveillance Services" themselves and wrap
                // their own failures. Those failures are then wrapped again below.
                BuildDigitalIOManager(inRegistryNode);
                BuildComPortManager(inRegistryNode);
                BuildAudioSources(inRegistryNode);
                BuildDataSources(inRegistryNode);
                BuildEventManager(inRegistryNode);
            }
            catch(Exception e) {
                // Any failure in the steps above is rethrown with the original as its inner
                // exception, so the first cause stays visible.
                throw new Exception("Registry serialization of Device failed", e);
            }
        }

        /// <summary>
        /// The tree must contain RegistryRoot with the keys Id and Model and an "Access Manager"
        /// sub-node, because these are indexed directly. A member whose node is missing keeps its
        /// previous value; only General and Network are always replaced.
        /// </summary>
        public void DeserializeRegistry(UltraViewEVP.Configuration.Registry.VWRegistryNode inRegistryNode) {
            VWRegistryNode servicesNode = inRegistryNode.FindSubNode(RegistryRoot);
            general = new DeviceInformation();
            general.Name = servicesNode.SubKeys["Id"].KeyValueStr;

            //We need the video standard to fetch back the appropriate camera name.
            string videoStandard = string.Empty;

            // Only the first camera enumerated under "Access Manager\Video" gives its Format. If
            // there is no Video node, videoStandard stays empty and the model translation takes
            // its non-NTSC_M branch.
            if (servicesNode.SubNodes["Access Manager"].SubNodes.ContainsKey("Video")) {
                foreach (KeyValuePair<string, VWRegistryNode> camera in servicesNode.SubNodes["Access Manager"].SubNodes["Video"].SubNodes) {
                    videoStandard = camera.Value.SubKeys["Format"].KeyValueStr;
                    break;
                }
            }

            // The registry keeps one model name for both video variants, so the stored camera
            // format decides which XML name is restored.
            general.Model = TranslateXmlModelName(servicesNode.SubKeys["Model"].KeyValueStr, videoStandard);
            general.VosVersion = VWRegistryKey.GetKeyStrValue(servicesNode, "VosVersion");
            general.TimeZone = VWRegistryKey.GetKeyStrValue(servicesNode, "TimeZone");
            // AutoDelete is always replaced. It keeps its default state when neither file-eraser
            // location exists, and the location under FileEraserRoot is preferred when both do.
            general.AutoDelete = new AutoDeleteService();
            if (inRegistryNode.FindSubNode(FileEraserRoot) != null) {
                general.AutoDelete.DeserializeRegistry(inRegistryNode.FindSubNode(FileEraserRoot));
            }
            else if (inRegistryNode.FindSubNode(RegistryRoot + @"\File Eraser Service") != null) {
                general.AutoDelete.DeserializeRegistry(inRegistryNode.FindSubNode(RegistryRoot + @"\File Eraser Service"));
            }
        
            if (servicesNode.SubNodes.ContainsKey("Configuration Access")) {
                configurationTools = new List<ConfigurationTool>();
                foreach (KeyValuePair<string, VWRegistryNode> config in servicesNode.SubNodes["Configuration Access"].SubNodes) {
                    ConfigurationTool tmpConfTool = new ConfigurationTool();
                    tmpConfTool.Parent = this;
                    tmpConfTool.DeserializeRegistry(config.Value);
                    configurationTools.Add(tmpConfTool);
                }
            }

            // Logs are read from the root of the given node, matching where SerializeRegistry adds
            // them. Each sub-node of "Log" becomes one Log.
            if (inRegistryNode.SubNodes.ContainsKey("Log")) {
                Logs = new List<Log>();
                foreach (KeyValuePair<string, VWRegistryNode> config in inRegistryNode.SubNodes["Log"].SubNodes) {
                    Log tmpLog = new Log();
                    tmpLog.Parent = this;
                    tmpLog.DeserializeRegistry(config.Value);
                    Logs.Add(tmpLog);
                }
            }

            // Network is read before the event managers, because the check below compares against
            // Network.Address.
            network = new NetworkSettings();
            network.Parent = this;
            network.DeserializeRegistry(servicesNode);
        
            if (servicesNode.SubNodes.ContainsKey("Storage Manager")) {
                VWRegistryNode storageManagerNode = servicesNode.SubNodes["Storage Manager"];
                if (storageManagerNode.SubNodes.ContainsKey("Aliases")) {
                    // Each alias replaces diskSpace with a new object named by the alias key, so
                    // only the last alias enumerated remains. Every one of them reads from the
                    // whole Storage Manager node.
                    foreach (KeyValuePair<string, VWRegistryNode> alias in storageManagerNode.SubNodes["Aliases"].SubNodes) {
                        diskSpace = new DiskSpace();
                        diskSpace.Parent = this;
                        diskSpace.Name = alias.Key;
                        diskSpace.DeserializeRegistry(storageManagerNode);
                    }
                }
            }

            // Event managers are parsed only when both keys exist.
            if (servicesNode.SubKeys.ContainsKey("EventManager") && servicesNode.SubKeys.ContainsKey("EventManagers")) {
                string eventManagersValue = servicesNode.SubKeys["EventManagers"].KeyValueStr;
                string eventManagerValue = servicesNode.SubKeys["EventManager"].KeyValueStr;
                char[] eventManagersSplit = new char[]{' ', ';', ','};
                if((eventManagersValue.CompareTo(eventManagerValue) != 0) 
                    || ((!eventManagerValue.StartsWith(Network.Address + ":4444"))
                    && (!eventManagerValue.StartsWith("localhost:4444")))) {
                    EventManagers = new Collection<EventManager>();
                    // Entries are separated by space, semicolon or comma, and each entry is split
                    // on ':' and '@'. For example, "hostA:4444@9000 hostB:5555" yields
                    // hostA/4444/tunnel 9000 and hostB/5555/tunnel 0. Each entry needs at least a
                    // host and an integer port.
                    foreach(string evtMng in eventManagersValue.Split(eventManagersSplit)) {
                        char[] evtMngSplit = new char[] { ':', '@' };
                        string[] evtSplit = evtMng.Split(evtMngSplit);
                        EventManager currentEvtManager = new EventManager();
                        currentEvtManager.Host = evtSplit[0];
                        currentEvtManager.Port = int.Parse(evtSplit[1]);
                        // Only three parts means a tunnel port is present. A tunnel port of 0
                        // stands for none, matching the writer, which appends "@" only when the
                        // tunnel port is above zero.
                        if(evtSplit.Length == 3) {
                            currentEvtManager.TunnelPort = int.Parse(evtSplit[2]);
                        }
                        else {
                            currentEvtManager.TunnelPort = 0;
                        }
                        EventManagers.Add(currentEvtManager);
                    }
                }
            }

            // Ports come from "Com Port Manager\Ports". Each port's SerializeRegistry receives the
            // "Com Port Manager" node when writing.
            if (servicesNode.SubNodes.ContainsKey("Com Port Manager") && servicesNode.SubNodes["Com Port Manager"].SubNodes.ContainsKey("Ports")) {
                serialPorts = new List<SerialPort>();
                foreach (KeyValuePair<string, VWRegistryNode> port in servicesNode.SubNodes["Com Port Manager"].SubNodes["Ports"].SubNodes) {
                    SerialPort p = new SerialPort();
                    p.Parent = this;
                    p.DeserializeRegistry(port.Value);
                    SerialPorts.Add(p);
                }
            }

            // "Relay Outputs" becomes DigitalOutputs and "Digital Inputs" becomes DigitalInputs,
            // the same names BuildDigitalIOManager writes.
            if (servicesNode.SubNodes.ContainsKey("Digital I/O Manager") && servicesNode.SubNodes["Digital I/O Manager"].SubNodes.ContainsKey("Relay Outputs")) {
                digitalOutputs = new List<DigitalOutput>();
                foreach (KeyValuePair<string, VWRegistryNode> doutput in servicesNode.SubNodes["Digital I/O Manager"].SubNodes["Relay Outputs"].SubNodes) {
                    DigitalOutput p = new DigitalOutput();
                    p.Parent = this;
                    p.DeserializeRegistry(doutput.Value);
                    DigitalOutputs.Add(p);
                }
            }

            if (servicesNode.SubNodes.ContainsKey("Digital I/O Manager") && servicesNode.SubNodes["Digital I/O Manager"].SubNodes.ContainsKey("Digital Inputs")) {
                digitalInputs = new List<DigitalInput>();
                foreach (KeyValuePair<string, VWRegistryNode> dinput in servicesNode.SubNodes["Digital I/O Manager"].SubNodes["Digital Inputs"].SubNodes) {
                    DigitalInput p = new DigitalInput();
                    p.Parent = this;
                    p.DeserializeRegistry(dinput.Value);
                    DigitalInputs.Add(p);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Maps a registry model name to its XML name. The exact, case-sensitive format "NTSC_M"
        /// selects the first name; any other format, including an empty one, selects the "-P" name.
        /// Unknown model names pass through unchanged.
        /// </summary>
        internal static string TranslateXmlModelName(string oldName, string videoFormat) {
            string newName = string.Empty;

            switch (oldName) {
                case "ULTRAVIEW FIXED DOME WIDE DYNAMIC RANGE":
                    if(videoFormat.Equals("NTSC_M")) {
                        newName = "UVD-W-IPSVC";
                    }
                    else {
                        newName = "UVD-W-IPSVC-P";
                    }
                    break;
                case "ULTRAVIEW FIXED DOME STANDARD":
                    if (videoFormat.Equals("NTSC_M")) {
                        newName = "UVD-IPSVC";
                    }
                    else {
                        newName = "UVD-IPSVC-P";
                    }
                    break;
                case "ULTRAVIEW BRICK CAMERA WIDE DYNAMIC RANGE":
                    if (videoFormat.Equals("NTSC_M")) {
                        newName = "UVC-W-IPSVC";
                    }
                    else {
                        newName = "UVC-W-IPSVC-P";
                    }
                    break;
                case "ULTRAVIEW BRICK CAMERA STANDARD":
                    if (videoFormat.Equals("NTSC_M")) {
                        newName = "UVC-IPSVC";
                    }
                    else {
                        newName = "UVC-IPSVC-P";
                    }
                    break;
                default:
                    newName = oldName;
                    break;
            }

            return newName;
        }

        /// <summary>
        /// Reverses TranslateXmlModelName by folding both the NTSC and "-P" names into one registry
        /// name. For example, both "UVC-IPSVC" and "UVC-IPSVC-P" become the same string, and
        /// reading uses the camera Format to tell them apart. Unknown names pass through.
        /// </summary>
        internal static string TranslateRegModelName(string oldName) {
            string newName = string.Empty;

            switch (oldName) {
                case "UVD-W-IPSVC" : case "UVD-W-IPSVC-P":
                    newName = "ULTRAVIEW FIXED DOME WIDE DYNAMIC RANGE";
                    break;
                case "UVD-IPSVC" : case "UVD-IPSVC-P":
                    newName = "ULTRAVIEW FIXED DOME STANDARD";
                    break;
                case "UVC-W-IPSVC" : case "UVC-W-IPSVC-P":
                    newName = "ULTRAVIEW BRICK CAMERA WIDE DYNAMIC RANGE";
                    break;
                case "UVC-IPSVC" : case "UVC-IPSVC-P":
                    newName = "ULTRAVIEW BRICK CAMERA STANDARD";
                    break;
                default:
                    newName = oldName;
                    break;
            }

            return newName;
        }
        /// <summary>
        /// Builds the AudioSources component in the registry from the xml platform component.
        /// </summary>
        private static void BuildAudioSources(VWRegistryNode inRegistryNode) {
            // This writes only an empty node, and it requires "Surveillance Services" to exist.
            try {
                inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Audio Sources");
            }
            catch(Exception e) {
                throw new Exception("[Xml2Reg] Generation of Audio Sources", e);
            }
        }
        /// <summary>
        /// Builds the DataSources component in the registry from the xml platform component.
        /// </summary>
        private static void BuildDataSources(VWRegistryNode inRegistryNode) {
            // This writes only an empty node, and it requires "Surveillance Services" to exist.
            try {
                inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Data Sources");
            }
            catch(Exception e) {
                throw new Exception("[Xml2Reg] Generation of Data Sources", e);
            }
        }
        /// <summary>
        /// Builds the EventManager component in the registry from the xml platform component.
        /// </summary>
        private static void BuildEventManager(VWRegistryNode inRegistryNode) {
            // path HKLM/Software/CaldaRo/Surveillance Services/Event Manager
            try {
                // These fixed values are always written. TcpPort 4444 is the port used in the
                // default EventManager strings and in the check in DeserializeRegistry.
                VWRegistryNode evtManager = inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Event Manager");
                evtManager.AddSubKey("DebugFlags", 0);
                evtManager.AddSubKey("PingInterval", 5);
                evtManager.AddSubKey("TcpPort", 4444);
            }
            catch(Exception e) {
                throw new Exception("[Xml2Reg] Generation of Event Manager", e);
            }
        }
        /// <summary>
        /// Builds the StorageManager component in the registry from the xml platform component.
        /// </summary>
        private void BuildStorageManager(VWRegistryNode inRegistryNode) {
            try {
                // Each media node's TcpPort comes from a different defaults section and is parsed
                // as int.
                VWRegistryNode nodeAudio = inRegistryNode.AddSubNode("Audio");
                nodeAudio.AddSubKey("TcpPort", int.Parse( VWRegistry.GetDefault(VWRegistry.Section.PluginDataMedia, "TcpPort") ));
                VWRegistryNode nodeVideo = inRegistryNode.AddSubNode("Video");
                nodeVideo.AddSubKey("TcpPort", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.StorageManagerMedia, "TcpPort")));
                VWRegistryNode nodeData = inRegistryNode.AddSubNode("Data");
                nodeData.AddSubKey("TcpPort", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.PluginDataData, "TcpPort")));
                VWRegistryNode nodeVideoPlugin = inRegistryNode.AddSubNode("VideoPlugin");
                nodeVideoPlugin.AddSubKey("TcpPort", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.PluginDataSecurity, "TcpPort")));
                // The disk space serializes into the Storage Manager node. A "Sources" node is
                // added only when a disk space exists.
                if (diskSpace != null) {
                    diskSpace.SerializeRegistry(inRegistryNode);
                    inRegistryNode.AddSubNode("Sources");
                }
            }
            catch(Exception e) {
                throw new Exception("[Xml2Reg] Generation of Storage Manager", e);
            }
        }
        /// <summary>
        /// Builds several component in the registry from the xml platform component.
        /// </summary>
        private void BuildGeneralDvrInfo(VWRegistryNode inRegistryNode) {
            try {
                // Network writes its values straight into "Surveillance Services" before the other
                // keys are added.
                Network.SerializeRegistry(inRegistryNode.SubNodes["Surveillance Services"]);
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("DateFormat", VWRegistry.GetDefault(VWRegistry.Section.SurveillanceServices, "DateFormat"));
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("EnableRtp", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.SurveillanceServices, "EnableRtp")));
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("TimeFormat", VWRegistry.GetDefault(VWRegistry.Section.SurveillanceServices, "TimeFormat"));
                string currentEventManagers;
                if (eventManagers == null || eventManagers.Count == 0) {
                    if (Network.DhcpEnabled) {
                        inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("EventManager", "localhost:4444");
                    }
                    else {
                        inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("EventManager", Network.Address + ":4444");
                    }
                    if (Network.TunnelPort > 0) {
                        inRegistryNode.SubNodes["Surveillance Services"].SubKeys["EventManager"].SetValue(inRegistryNode.SubNodes["Surveillance Services"].SubKeys["EventManager"].KeyValueStr + "@" + Network.TunnelPort.ToString());
                    }
                    if (Network.DhcpEnabled) {
                        inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("EventManagers", "localhost:4444");
                    }
                    else {
                        inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("EventManagers", Network.Address + ":4444");
                    }
                    if (Network.TunnelPort > 0) {
                        inRegistryNode.SubNodes["Surveillance Services"].SubKeys["EventManagers"].SetValue(inRegistryNode.SubNodes["Surveillance Services"].SubKeys["EventManagers"].KeyValueStr + "@" + Network.TunnelPort.ToString());
                    }
                }
                else {
                    // EventManager holds only the first manager. EventManagers holds all of them,
                    // separated by spaces. For example, A:4444@9000 and B:5555 give "A:4444@9000"
                    // and "A:4444@9000 B:5555". A single manager at this device's address or at
                    // localhost on 4444 writes the same strings as the empty case.
                    inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("EventManager", eventManagers[0].Host + ":" + eventManagers[0].Port.ToString());
                    if (eventManagers[0].TunnelPort > 0) {
                        inRegistryNode.SubNodes["Surveillance Services"].SubKeys["EventManager"].SetValue(
                            inRegistryNode.SubNodes["Surveillance Services"].SubKeys["EventManager"].KeyValueStr + "@" + this.eventManagers[0].TunnelPort.ToString()
                        );
                    }
                    currentEventManagers = "";
                    foreach (EventManager evtMng in this.eventManagers) {
                        // The separator is added only before the second and later entries, so the
                        // list has no leading space.
                        if (currentEventManagers != string.Empty) currentEventManagers += " ";
                        currentEventManagers += evtMng.Host + ":" + evtMng.Port.ToString();
                        if (evtMng.TunnelPort > 0) {
                            currentEventManagers += "@" + evtMng.TunnelPort.ToString();
                        }
                    }
                    inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("EventManagers", currentEventManagers);
                }
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("AlarmDispatchingPeriod", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.SurveillanceServices, "AlarmDispatchingPeriod")));
                // ChannelCount is always written as 0.
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("ChannelCount", 0);
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("DebugFlags", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.SurveillanceServices, "DebugFlags")));
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("Id", General.Name);
                // The model is written in its registry form, which drops the video-variant suffix.
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("Model", TranslateRegModelName(General.Model));
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("SharedCamDebugFlags", int.Parse(VWRegistry.GetDefault(VWRegistry.Section.SurveillanceServices, "SharedCamDebugFlags")));
                inRegistryNode.SubNodes["Surveillance Services"].AddSubKey("TimeZone", General.TimeZone);                
            }
            catch(Exception e) {
                throw new Exception("[Xml2Reg] Generation of general DVR information failed", e);
            }
        }
        private void BuildFileEraserService(VWRegistryNode inRegistryNode) {
            try {
                // The "File Eraser Service" node must already exist, and General.AutoDelete must
                // be non-null.
                VWRegistryNode n = inRegistryNode.SubNodes["File Eraser Service"];
                if (General.AutoDelete.Enabled) {
                    n.AddSubKey("Enable", 1);
                }
                else {
                    n.AddSubKey("Enable", 0);
                }
                // 1440 is the number of minutes in a day. A RetentionTime of 7 gives 10080, and
                // the same value goes to all three Max keys. Values above 1491308 exceed int range
                // and wrap in the default unchecked context.
                int value = General.AutoDelete.RetentionTime * (24 * 60);
                n.AddSubKey("VideoMax", value);
                n.AddSubKey("AudioMax", value);
                n.AddSubKey("DataMax", value);
                n.AddSubKey("Period", General.AutoDelete.Period);
            }catch(Exception e) {
                throw new Exception("File eraser service build incorrect", e);
            }
        }
        /// <summary>
        /// Builds the DigitalIO component in the registry from the xml platform component.
        /// </summary>
        private void BuildDigitalIOManager(VWRegistryNode inRegistryNode) {

            try {
                // The "Digital I/O Manager" node is written only when at least one list has items.
                // Each sub-node is written only when its own list is non-empty.
                if ((digitalInputs != null && digitalInputs.Count > 0) || (digitalOutputs != null && digitalOutputs.Count > 0)) {
                    VWRegistryNode node = inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Digital I/O Manager");
                    if (digitalInputs != null && digitalInputs.Count > 0) {
                        VWRegistryNode digiIn = node.AddSubNode("Digital Inputs");
                        // Inputs and outputs are iterated as DigitalLine and serialized through
                        // that type.
                        foreach (DigitalLine line in digitalInputs) {
                            line.SerializeRegistry(digiIn);
                        }
                    }
                    if (digitalOutputs != null && digitalOutputs.Count > 0) {
                        VWRegistryNode digiOut = node.AddSubNode("Relay Outputs");
                        foreach (DigitalLine line in digitalOutputs) {
                            line.SerializeRegistry(digiOut);
                        }
                    }
                }
            }
            catch(Exception e) {
                throw new Exception("[Xml2Reg] Generation of Digital I/O manager", e);
            }
        }
        /// <summary>
        /// Builds the ComPort component in the registry from the xml platform component.
        /// </summary>
        private void BuildComPortManager(VWRegistryNode inRegistryNode) {

            try {
                // "Com Port Manager" is written even when there are no serial ports.
                VWRegistryNode node = inRegistryNode.SubNodes["Surveillance Services"].AddSubNode("Com Port Manager");
                if (SerialPorts != null) {
                    foreach (SerialPort sp in serialPorts) {
                        sp.SerializeRegistry(node);
                    }
                }
            }
            catch(Exception e) {
                throw new Exception("[Xml2Reg] Generation of Com Port manager", e);
            }
        }
        #endregion Methods
    
        #region Operators
        public static bool operator ==(Device firstArg, Device secondArg) {
            // Reference equality comes first, so two nulls, or the same instance twice, are equal
            // without calling Equals.
            if(Object.ReferenceEquals(firstArg, secondArg)) {
                return true;
            }
            if(Object.ReferenceEquals(firstArg, null)) {
                return false;
            }
            if(Object.ReferenceEquals(secondArg, null)) {
                return false;
            }
            return firstArg.Equals(secondArg);
        }
        public static bool operator !=(Device firstArg, Device secondArg) {
            return !(firstArg == secondArg);
        }
        /// <summary>
        /// Each list pair must be both null or both non-null. Non-null lists are sorted in place,
        /// which changes the item order on both devices, and are then compared item by item. The
        /// item types must be sortable, or Sort throws. Later checks run only while result is still
        /// true. Logs and EventManagers are not compared.
        /// </summary>
        public bool Equals(Device other) {
            bool result = true;
            if(ConfigurationTools != null) {
                if(other.ConfigurationTools != null) {
                    this.ConfigurationTools.Sort();
                    other.ConfigurationTools.Sort(); 
                    result &= this.ConfigurationTools.SequenceEqual(other.ConfigurationTools);
                }
                else {
                    result = false;
                }
            }
            else if(other.ConfigurationTools != null) {
                result = false;
            }
            if(result) {
                if(DigitalInputs != null) {
                    if(other.DigitalInputs != null) {
                        this.DigitalInputs.Sort();
                        other.DigitalInputs.Sort();
                        result &= this.DigitalInputs.SequenceEqual(other.DigitalInputs);
                    }
                    else {
                        result = false;
                    }
                } else if(other.DigitalInputs != null) {
                    result = false;
                }
            }
            if(result) {
                if(DigitalOutputs != null) {
                    if(other.DigitalOutputs != null) {
                        this.DigitalOutputs.Sort();
                        other.DigitalOutputs.Sort();
                        result &= this.DigitalOutputs.SequenceEqual(other.DigitalOutputs);
                    }
                    else {
                        result = false;
                    }
                } else if(other.DigitalOutputs != null) {
                    result = false;
                }
            }
            if(result) {
                if(SerialPorts != null) {
                    if(other.SerialPorts != null) {
                        this.SerialPorts.Sort();
                        other.SerialPorts.Sort();
                        result &= this.SerialPorts.SequenceEqual(other.SerialPorts);
                    }
                    else {
                        result = false;
                    }
                } else if(other.SerialPorts != null) {
                    result = false;
                }
            }
            if(result) {
                if(this.DiskSpace != null) {
                    // DiskSpace, General and Network are compared with their own == and !=
                    // operators.
                    result &= this.DiskSpace == other.DiskSpace;
                } else if(other.DiskSpace != null) {
                    result = false;
                }
            }
            if(result) {
                if(this.General != other.General) result = false;
                if(this.Network != other.Network) result = false;
            }
            return result;
        }
        public override bool Equals(object obj) {
            if(Object.ReferenceEquals(obj, null)) {
                return false;
            }
            // A null or non-Device argument is unequal; anything else goes to the typed Equals.
            if(!(obj is Device)) {
                return false;
            }
            return Equals(obj as Device);
        }
        /// <summary>
        /// Combines member hashes with factor 17 from seed 11. Lists are hashed by their items, as
        /// Equals compares them. Null lists and a null DiskSpace are skipped rather than hashed.
        /// </summary>
        public override int GetHashCode() {
            // With only General and Network hashed, the result is (11*17 + hash of General)*17 +
            // hash of Network. Arithmetic wraps in the default unchecked context.
            int hash = 11;
            if(ConfigurationTools != null) {
                hash = hash * 17 + Comparers.GetContentHashCode(this.ConfigurationTools);
            }
            if(DigitalInputs != null) {
                hash = hash * 17 + Comparers.GetContentHashCode(this.DigitalInputs);
            }
            if(DigitalOutputs != null) {
                hash = hash * 17 + Comparers.GetContentHashCode(this.DigitalOutputs);
            }
            if(SerialPorts != null) {
                hash = hash * 17 + Comparers.GetContentHashCode(this.SerialPorts);
            }
            if(this.DiskSpace != null) {
                hash = hash * 17 + this.DiskSpace.GetHashCode();
            }
            // General and Network are always hashed, so both must be non-null here, just as Equals
            // requires.
            hash = hash * 17 + General.GetHashCode();
            hash = hash * 17 + Network.GetHashCode();
            return hash;
        }
        #endregion        
    }
}
