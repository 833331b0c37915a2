/*
 * Describes one video input for XML serialization and value comparison. Its fields are a name, a
 * video format, an address, PTZ and activity-detection flags, an optional IpCamera and a tunnel
 * port. Equality and hashing cover every serialized field, while TunnelPort exists only in memory
 * and takes part in neither.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UltraViewEVP.Tools;
using UltraViewEVP.Configuration.Registry;

#endregion Using Directives

namespace UltraViewEVP.Vos
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VideoInputData : IEquatable<VideoInputData>
    {
        #region Members

        private string name = string.Empty;
        private VideoFormat videoFormat = VideoFormat.UNKNOWN;
        /// <summary>
        /// Defaults to "NONE" rather than an empty string, so a new input compares unequal to one
        /// whose address was set to empty.
        /// </summary>
        string address = "NONE";

        /// <summary>
        /// May be null. GetHashCode skips it when absent, and Equals compares it with ==.
        /// </summary>
        IpCamera ipcamera;

        private bool activityDetectionEnabled = false;

        /// <summary>
        /// Marked XmlIgnore, so its value is lost on an XML round trip, and Equals and GetHashCode
        /// leave it out.
        /// </summary>
        private int tunnelPort = 0;

        #endregion

        #region Constructors

        public VideoInputData()
        {
        }

        #endregion

        #region Implementation of IVwEntity

        [XmlElement("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("VideoFormat")]
        public VideoFormat VideoFormat
        {
            get { return videoFormat; }
            set { videoFormat = value; }
        }

        private bool ptzEnabled = false;

        [XmlElement("PtzEnabled")]
        public bool PtzEnabled
        {
            get { return ptzEnabled; }
            set { ptzEnabled = value; }
        }

        [XmlElement("EnableActivityDetection")]
        public bool ActivityDetectionEnabled
        {
            get { return activityDetectionEnabled; }
            set { activityDetectionEnabled = value; }
        }

        [XmlElement("IpAddressOrDNSName")]
        public string Address
        {
            get { return address; }
            set { address = value; }
        }
        // Only for memory...
        [XmlIgnore]
        public int TunnelPort
        {
            get { return tunnelPort; }
            set { tunnelPort = value; }
        }

        [XmlElement]
        public IpCamera IpCamera
        {
            get { return ipcamera; }
            set { ipcamera = value; }
        }

        /// <summary>
        /// Two nulls are equal and exactly one null is unequal; otherwise the typed Equals decides.
        /// </summary>
        public static bool operator ==(VideoInputData firstArg, VideoInputData secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(VideoInputData firstArg, VideoInputData secondArg)
        {
            return !(firstArg == secondArg);
        }

        public bool Equals(VideoInputData other)
        {
            // All six serialized fields must match for the inputs to be equal; TunnelPort plays no
            // part.
            if (ActivityDetectionEnabled == other.ActivityDetectionEnabled &&
                Address == other.Address &&
                IpCamera == other.IpCamera &&
                Name == other.Name &&
                PtzEnabled == other.PtzEnabled &&
                VideoFormat == other.VideoFormat)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            // If parameter cannot be cast to VideoInputData return false.
            VideoInputData p = obj as VideoInputData;
            // Casting to object makes this a reference null test, bypassing the overloaded ==
            // operator.
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return Equals(obj as VideoInputData);
        }

        /// <summary>
        /// Starts at 11 and folds in each field with a factor of 17. A null IpCamera skips its step
        /// entirely rather than adding 0, so the Name hash is then folded in directly after
        /// Address.
        /// </summary>
        public override int GetHashCode()
        {
            int rValue = 11;
            rValue = rValue * 17 + ActivityDetectionEnabled.GetHashCode();
            rValue = rValue * 17 + Address.GetHashCode();
            if (IpCamera != null)
            {
                rValue = rValue * 17 + IpCamera.GetHashCode();
            }
            rValue = rValue * 17 + Name.GetHashCode();
            rValue = rValue * 17 + PtzEnabled.GetHashCode();
            rValue = rValue * 17 + VideoFormat.GetHashCode();

            return rValue;
        }

        #endregion
    }
}
