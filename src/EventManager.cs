namespace UltraViewEVP.Vos {
    using UltraViewEVP.Configuration.Registry;
    using System.Xml.Serialization;

    
    public class EventManager : IVwEntity {
        private IVwEntity parent;
        
        private int tunnelPort;
        
        /// <summary>
        /// Defaults apply when no value is assigned; XmlSerializer only overwrites them if the
        /// element is present, so a missing Host stays "localhost".
        /// </summary>
        private string host = "localhost";
        
        /// <summary>
        /// Port defaults to 4444 while TunnelPort defaults to 0, so an unset tunnel port is
        /// indistinguishable from an explicit zero.
        /// </summary>
        private int port = 4444;
        
        /// <summary>
        /// Gets or sets the remote event server host name
        /// </summary>
        public string Host {
            get {
                return this.host;
            }
            set {
                this.host = value;
            }
        }
        
        /// <summary>
        /// Excluded from XML so the parent back-reference is not serialized; Parent stays null
        /// after deserialization until something assigns it.
        /// </summary>
        [XmlIgnore()]
        public UltraViewEVP.Vos.IVwEntity Parent {
            get {
                return this.parent;
            }
            set {
                this.parent = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the remote event server listener port
        /// </summary>
        public int Port {
            get {
                return this.port;
            }
            set {
                this.port = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the local event forwarder port
        /// </summary>
        public int TunnelPort {
            get {
                return this.tunnelPort;
            }
            set {
                this.tunnelPort = value;
            }
        }
        
        /// <summary>
        /// Intentionally empty: registry load and save do nothing for this entity, so these
        /// settings persist only through XML.
        /// </summary>
        public void DeserializeRegistry(UltraViewEVP.Configuration.Registry.VWRegistryNode inRegistryNode) {
        }
        
        public void RebuildHierarchy() {
        }
        
        public void SerializeRegistry(UltraViewEVP.Configuration.Registry.VWRegistryNode inRegistryNode) {
        }
    }
}
