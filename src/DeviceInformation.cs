/*
 * Keeps a device's name, model, software version, time zone and auto-delete service for XML, and
 * shows them as an expandable object in property grids. Equals and GetHashCode walk the same four
 * members, AutoDelete, Model, Name and TimeZone, in the same order.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// General information of a device. VosVersion is reported by the device's own registry and is
    /// never written to it, so it takes no part in equality or hash.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DeviceInformation : IEquatable<DeviceInformation>
    {
        /// <summary>
        /// The strings start empty, not null, so a new instance can be hashed and compared at once.
        /// </summary>
        private string name = string.Empty;
        private string model = string.Empty;
        private string vosVersion = string.Empty;
        private string timeZone = string.Empty;
        /// <summary>
        /// Each new instance owns its own AutoDeleteService rather than sharing one.
        /// </summary>
        private AutoDeleteService autoDelete = new AutoDeleteService();

        [XmlElement("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Catalog code, e.g. "UVD-IPSVC-P"; the registry holds its long form.
        /// </summary>
        [XmlElement("Model")]
        public string Model
        {
            get { return model; }
            set { model = value; }
        }

        [XmlElement("VosVersion")]
        public string VosVersion
        {
            get { return vosVersion; }
            set { vosVersion = value; }
        }

        [XmlElement("TimeZone")]
        public string TimeZone
        {
            get { return timeZone; }
            set { timeZone = value; }
        }

        [XmlElement("AutoDelete")]
        public AutoDeleteService AutoDelete
        {
            get { return autoDelete; }
            set { autoDelete = value; }
        }

        public static bool operator ==(DeviceInformation firstArg, DeviceInformation secondArg)
        {
            // The reference check comes first, so two nulls or the same object are equal without
            // calling Equals.
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(DeviceInformation firstArg, DeviceInformation secondArg)
        {
            return !(firstArg == secondArg);
        }

        public bool Equals(DeviceInformation other)
        {
            // AutoDelete is compared with ==, so AutoDeleteService's own operator decides when it
            // has one. The strings are compared ordinally, so case matters.
            if (AutoDelete == other.AutoDelete &&
                Model == other.Model &&
                Name == other.Name &&
                TimeZone == other.TimeZone)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // Null and any other type are unequal.
            if (!(obj is DeviceInformation)) { return false; }

            return Equals(obj as DeviceInformation);
        }

        public override int GetHashCode()
        {
            int rValue = 11;
            // Each step multiplies the running value by 17 and adds the next member's hash, so the
            // order of members counts. The first step gives 11 * 17 = 187 plus AutoDelete's hash.
            rValue = rValue * 17 + AutoDelete.GetHashCode();
            rValue = rValue * 17 + Model.GetHashCode();
            rValue = rValue * 17 + Name.GetHashCode();
            rValue = rValue * 17 + TimeZone.GetHashCode();
            return rValue;
        }
    }
}
