/*
 * Models a device's network configuration: address, netmask, gateway, DHCP flag, DNS and NTP
 * server lists, MTU, tunnel port and SNMP settings. It moves this data between XML form and a
 * registry node tree. SerializeRegistry joins the lists into space-separated keys, and it either
 * hands the SNMP keys to SnmpSettings or writes defaults for them. DeserializeRegistry reads the
 * keys back, splits the lists and takes values that have no key of their own from sub-nodes or
 * built-in defaults. Equality skips the addressing fields when DHCP is on, and the hash code
 * follows the same rule.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UltraViewEVP.Tools;
using UltraViewEVP.Configuration.Registry;

#endregion Using Directives

namespace UltraViewEVP.Vos
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NetworkSettings : IVwEntity, IEquatable<NetworkSettings>
    {
        #region Members

        private IVwEntity parent = null;
        private string address = string.Empty;
        private string netmask = string.Empty;
        private string defaultGateway = string.Empty;
        private bool dhcpEnabled = false;
        /// <summary>
        /// Starts true. DeserializeRegistry also resets it to true, and only a Storage Access
        /// Manager sub-node can turn it off.
        /// </summary>
        private bool ipFragmentationEnabled = true;

        /// <summary>
        /// Equals sorts this list and the NTP list in place, so the order of their entries can
        /// change after any comparison.
        /// </summary>
        private List<string> dnsServers = new List<string>();

        private List<string> ntpServers = new List<string>();

        /// <summary>
        /// No registry key feeds this value; DeserializeRegistry always sets it back to false.
        /// </summary>
        private bool qosParameters = false;
        /// <summary>
        /// Stays 0 until DeserializeRegistry sets it from the Mtu resource default or from an RTSP
        /// Manager RtpMtu key.
        /// </summary>
        private int mtuSize = 0;
        private int tunnelPort = 0;

        /// <summary>
        /// Not null by default. SerializeRegistry still handles a null assigned through the
        /// property by writing default SNMP keys.
        /// </summary>
        private SnmpSettings snmp = new SnmpSettings();

        #endregion

        #region Implementation of IVwEntity

        [XmlElement("IpAddressOrHostname")]
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        [XmlElement("Netmask")]
        public string Netmask
        {
            get { return netmask; }
            set { netmask = value; }
        }

        [XmlElement("DefaultGateway")]
        public string DefaultGateway
        {
            get { return defaultGateway; }
            set { defaultGateway = value; }
        }

        [XmlElement("DHCPEnabled")]
        public bool DhcpEnabled
        {
            get { return dhcpEnabled; }
            set { dhcpEnabled = value; }
        }

        [XmlElement("IpFragmentationEnabled")]
        public bool IpFragmentationEnabled
        {
            get { return ipFragmentationEnabled; }
            set { ipFragmentationEnabled = value; }
        }

        [XmlArray("DNSServersList")]
        [XmlArrayItem("DNSServer")]
        public List<string> DnsServers
        {
            get { return dnsServers; }
            set {dnsServers = value;}
        }

        [XmlArray("NTPServersList")]
        [XmlArrayItem("NTPServer")]
        public List<string> NtpServers
        {
            get { return ntpServers; }
            set { ntpServers = value; }
        }

        [XmlElement("QosParameters")]
        public bool QOSparameters
        {
            get { return qosParameters; }
            set { qosParameters = value; }
        }

        [XmlElement("MTUSize")]
        public int MTUsize
        {
            get { return mtuSize; }
            set { mtuSize = value; }
        }

        [XmlElement("TunnelPort")]
        public int TunnelPort
        {
            get { return tunnelPort; }
            set { tunnelPort = value; }
        }

        [XmlElement("SnmpSettings")]
        public SnmpSettings Snmp
        {
            get { return snmp; }
            set { snmp = value; }
        }

        /// <summary>
        /// Excluded from XML, so the owner must supply this link after loading. It is not part of
        /// equality.
        /// </summary>
        [XmlIgnore]
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        #endregion Properties

        /// <summary>
        /// Only relinks the SNMP child. Call it after XML deserialization, or after replacing Snmp,
        /// so that the child's Parent points back here.
        /// </summary>
        public void RebuildHierarchy()
        {
            snmp.Parent = this;
        }

        #region Implementation of IEquatable<NetworkSettings>

        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            // NtpServerType always comes from the Video Processing Manager defaults, never from
            // this object.
            inRegistryNode.AddSubKey("NtpServerType", VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER,
                                                                     "NtpServerType"));
            string ntpServers = string.Empty;
            // Joins the servers with single spaces; for example, ["a", "b", "c"] becomes "a b c".
            // A separator is added only once the string is non-empty, so there is no leading
            // space.
            foreach (string ntpServer in NtpServers)
            {
                if (ntpServers.Length > 0)
                {
                    ntpServers += " ";
                }
                ntpServers += ntpServer;
            }

            // With no NTP servers this key is left out entirely, whereas DnsServers below is
            // written even when it is empty.
            if (ntpServers != string.Empty)
            {
                inRegistryNode.AddSubKey("NtpServer", ntpServers);
            }

            inRegistryNode.AddSubKey("TunnelPort", TunnelPort);

            // Under DHCP the stored Address is not written; the key holds "localhost" instead.
            if (DhcpEnabled)
            {
                inRegistryNode.AddSubKey("Address", "localhost");
            }
            else
            {
                inRegistryNode.AddSubKey("Address", Address);
            }

            inRegistryNode.AddSubKey("Netmask", Netmask);

            inRegistryNode.AddSubKey("DefaultGateway", DefaultGateway);
            // bool.ToString gives "True" or "False", which bool.Parse in DeserializeRegistry reads
            // back.
            inRegistryNode.AddSubKey("DHCPEnabled", DhcpEnabled.ToString());

            string dnsServers = string.Empty;
            foreach (string dnsServer in DnsServers)
            {
                if (dnsServers.Length > 0)
                {
                    dnsServers += " ";
                }
                dnsServers += dnsServer;
            }

            inRegistryNode.AddSubKey("DnsServers", dnsServers);

            // A null Snmp still produces all three SNMP keys, filled from registry defaults.
            if (snmp == null)
            {
                inRegistryNode.AddSubKey("SnmpRwCommunity", VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER,
                                                                     "SnmpRwCommunity"));
                inRegistryNode.AddSubKey("SnmpTrapCommunity", VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER,
                                                                     "SnmpTrapCommunity"));
                inRegistryNode.AddSubKey("SnmpTrapDestinations", VWRegistry.GetDefault(VWRegistry.Section.VIDEO_PROCESSING_MANAGER,
                                                                     "SnmpTrapDestinations"));
            }
            else
            {
                snmp.SerializeRegistry(inRegistryNode);
            }
        }

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Address is read straight from the SubKeys indexer, not through GetKeyStrValue like
            // the keys that follow.
            address = inRegistryNode.SubKeys["Address"].KeyValueStr;

            netmask = VWRegistryKey.GetKeyStrValue(inRegistryNode, "Netmask");
            defaultGateway = VWRegistryKey.GetKeyStrValue(inRegistryNode, "DefaultGateway");
            dhcpEnabled = bool.Parse(VWRegistryKey.GetKeyStrValue(inRegistryNode, "DHCPEnabled"));

            // Reset before the optional override, so a node without a Storage Access Manager
            // sub-node means fragmentation is enabled.
            ipFragmentationEnabled = true;

            if (inRegistryNode.SubNodes.ContainsKey("Storage Access Manager"))
            {
                // Only the value 1 enables fragmentation; 0 or any other integer disables it.
                ipFragmentationEnabled = inRegistryNode.SubNodes["Storage Access Manager"].SubKeys["UdpIpFragmentation"].KeyValueInt == 1;
            }

            if (inRegistryNode.SubKeys.ContainsKey("DnsServers"))
            {
                // Splitting on single spaces leaves empty entries where spaces repeat; for
                // example, "a  b" gives ["a", "", "b"], and the trim check keeps only a and b.
                // Entries are appended to whatever the list already holds.
                string[] splittedDnsServers = inRegistryNode.SubKeys["DnsServers"].KeyValueStr.Split(' ');
                foreach (string server in splittedDnsServers)
                {
                    if (server.Trim().Length > 0)
                    {
                        dnsServers.Add(server.Trim());
                    }
                }
            }

            if (inRegistryNode.SubKeys.ContainsKey("NtpServer"))
            {
                string[] splittedNtpServers = inRegistryNode.SubKeys["NtpServer"].KeyValueStr.Split(' ');
                foreach (string server in splittedNtpServers)
                {
                    if (server.Trim().Length > 0)
                    {
                        ntpServers.Add(server.Trim());
                    }
                }
            }

            qosParameters = false;
            // The resource default applies unless the RTSP Manager sub-node exists and also
            // contains an RtpMtu key.
            mtuSize = int.Parse(NetworkInterfaceDefualts.ResourceManager.GetString("Mtu"));

            if (inRegistryNode.SubNodes.ContainsKey("RTSP Manager") &&
                inRegistryNode.SubNodes["RTSP Manager"].SubKeys.ContainsKey("RtpMtu"))
            {
                mtuSize = inRegistryNode.SubNodes["RTSP Manager"].SubKeys["RtpMtu"].KeyValueInt;
            }

            // TunnelPort is parsed as an int, matching the integer that SerializeRegistry writes.
            tunnelPort = int.Parse(VWRegistryKey.GetKeyStrValue(inRegistryNode, "TunnelPort"));

            // SNMP is rebuilt only when trap destinations are present and non-empty; otherwise the
            // current Snmp instance is kept unchanged.
            if (inRegistryNode.SubKeys.ContainsKey("SnmpTrapDestinations") &&
                inRegistryNode.SubKeys["SnmpTrapDestinations"].KeyValueStr != string.Empty)
            {
                snmp = new SnmpSettings();
                snmp.DeserializeRegistry(inRegistryNode);
            }

        }

        /// <summary>
        /// Two nulls are equal and exactly one null is unequal; otherwise the typed Equals decides.
        /// </summary>
        public static bool operator ==(NetworkSettings firstArg, NetworkSettings secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(NetworkSettings firstArg, NetworkSettings secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Sorts both objects' DNS and NTP lists in place first, so SequenceEqual ignores their
        /// original order. For example, ["b", "a"] and ["a", "b"] match.
        /// </summary>
        public bool Equals(NetworkSettings other)
        {
            DnsServers.Sort();
            other.DnsServers.Sort();

            NtpServers.Sort();
            other.NtpServers.Sort();

            // Si el Dhcp está activado, no repasamos la IP, la máscara...
            if (DhcpEnabled == other.DhcpEnabled)
            {
                if (DhcpEnabled)
                {
                    if (DefaultGateway == other.DefaultGateway &&
                        IpFragmentationEnabled == other.IpFragmentationEnabled &&
                        MTUsize == other.MTUsize &&
                        QOSparameters == other.QOSparameters &&
                        Snmp == other.Snmp &&
                        TunnelPort == other.TunnelPort &&
                        NtpServers.SequenceEqual(other.NtpServers))
                    {
                        return true;
                    }
                }
                else
                {
                    if (Address == other.Address &&
                        DefaultGateway == other.DefaultGateway &&
                        IpFragmentationEnabled == other.IpFragmentationEnabled &&
                        MTUsize == other.MTUsize &&
                        Netmask == other.Netmask &&
                        QOSparameters == other.QOSparameters &&
                        Snmp == other.Snmp &&
                        TunnelPort == other.TunnelPort &&
                        DnsServers.SequenceEqual(other.DnsServers) &&
                        NtpServers.SequenceEqual(other.NtpServers))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // A null argument, or one of another type, fails the is test and returns false.
            if (!(obj is NetworkSettings)) { return false; }

            return Equals(obj as NetworkSettings);
        }

        /// <summary>
        /// Mirrors Equals: Address, Netmask and DnsServers each contribute 0 when DHCP is on, so
        /// objects that are equal under the DHCP rule hash alike. The lists are hashed by content
        /// through Comparers.GetContentHashCode.
        /// </summary>
        public override int GetHashCode()
        {
            int rValue = 11;
            rValue = rValue * 17 + (DhcpEnabled ? 0 : Address.GetHashCode());
            rValue = rValue * 17 + DefaultGateway.GetHashCode();
            rValue = rValue * 17 + DhcpEnabled.GetHashCode();
            rValue = rValue * 17 + (DhcpEnabled ? 0 : Comparers.GetContentHashCode(DnsServers));
            rValue = rValue * 17 + IpFragmentationEnabled.GetHashCode();
            rValue = rValue * 17 + MTUsize.GetHashCode();
            rValue = rValue * 17 + (DhcpEnabled ? 0 : Netmask.GetHashCode());
            rValue = rValue * 17 + Comparers.GetContentHashCode(NtpServers);
            rValue = rValue * 17 + QOSparameters.GetHashCode();
            rValue = rValue * 17 + Snmp.GetHashCode();
            rValue = rValue * 17 + TunnelPort.GetHashCode();

            return rValue;
        }

        #endregion
    }
}
