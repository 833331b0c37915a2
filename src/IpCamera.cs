/*
 * Describes an IP camera read from XML: its manufacturer, model, family, network address and
 * login. GetGopSize derives from these the GOP size to request. The camera takes part in the
 * entity tree only nominally. Parent always reads as null and ignores assignments,
 * RebuildHierarchy and DeserializeRegistry do nothing, and SerializeRegistry always throws.
 * Equality compares all six XML-mapped properties.
 */
using System;
using UltraViewEVP.Tools;

using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IpCamera : IVwEntity, IEquatable<IpCamera>
    {
        private string model;
        /// <summary>
        /// Username, password, family and address start as non-null values. GetHashCode relies on
        /// this, since Model is the only property it null-checks.
        /// </summary>
        private string username = string.Empty;
        private string password = string.Empty;
        private Manufacturers manufacturer = Manufacturers.SVC;
        private string family = string.Empty;
        private string address = "localhost";

        #region Non XML Serialized
        [XmlIgnore]
        public IVwEntity Parent
        {
            // Always null, and the setter discards the value, so the camera is never linked to a
            // parent.
            get
            {
                return null;
            }
            set
            {

            }
        }
        #endregion

        #region IVwEntity Members

        public void RebuildHierarchy()
        {

        }

        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Any attempt to write a camera to the registry fails with this exception.
            throw new Exception("The method or operation is not implemented.");
        }

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
        }

        #endregion

        #region XML Attributes
        [XmlElement("Manufacturer")]
        public Manufacturers Manufacturer
        {
            get
            {
                return manufacturer;
            }
            set
            {
                manufacturer = value;
            }
        }
        [XmlElement("Model")]
        public String Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
            }
        }
        /// <summary>
        /// Family is read from and written to the XML element named Type.
        /// </summary>
        [XmlElement("Type")]
        public String Family
        {
            get
            {
                return family;
            }
            set
            {
                family = value;
            }
        }
        [XmlElement("Address")]
        public String Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }
        [XmlElement("UserName")]
        public String Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }
        [XmlElement("Password")]
        public String Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
        #endregion

        #region Manufacturer
        /// <summary>
        /// Starts from 16, or 8 for low latency, and lets the manufacturer override that value.
        /// Manufacturers and GE models not matched below keep the starting value.
        /// </summary>
        public int GetGopSize(bool isLowLatency, float frameRate)
        {
            int gopSize = 16;

            if (isLowLatency == true)
            {
                gopSize = 8;
            }

            switch (manufacturer)
            {
                case Manufacturers.GE:
                    // The GE branch reads Model, so Model must be set for GE cameras.
                    if (model.StartsWith("Legend"))
                    {
                        gopSize = 12;
                    }
                    else if (model.StartsWith("GEC-IPD"))
                    {
                        //If framerate is 7 or higher (D433), then use the actual frame rate as the GOP size
                        gopSize = 6;
                        if (frameRate > 6)
                        {
                            // Math.Round rounds halves to even, so 7.4 gives 7, 7.5 gives 8 and
                            // 6.5 gives 6.
                            gopSize = (int)Math.Round(frameRate);
                        }
                    }
                    else if (model.StartsWith("GEC-IP2"))
                    {
                        // GEC-IP2 replaces the starting value outright: 10 for low latency, 30
                        // otherwise.
                        if (isLowLatency == true)
                        {
                            gopSize = 10;
                        }
                        else
                        {
                            gopSize = 30;
                        }
                    }
                    break;
                case Manufacturers.AXIS:
                    // AXIS keeps 8 for low latency and replaces the default 16 with 12.
                    if (isLowLatency == true)
                    {
                        gopSize = 8;
                    }
                    else
                    {
                        gopSize = 12;
                    }

                    break;
                case Manufacturers.ACTI:
                    // ACTI ignores isLowLatency. Above 6 fps it floors the rate, so 29.97 gives
                    // 29; at or below 6 it uses 6.
                    gopSize = 6;
                    if (frameRate > 6)
                    {
                        gopSize = (int)Math.Floor(frameRate);
                    }
                    break;
                case Manufacturers.PANASONIC:
                    // Panasonic uses the same 10 or 30 split as GEC-IP2.
                    if (isLowLatency == true)
                    {
                        gopSize = 10;
                    }
                    else
                    {
                        gopSize = 30;
                    }
                    break;
                case Manufacturers.PSIA:
                    // PSIA always uses 12, whatever the latency or frame rate.
                    gopSize = 12;
                    break;
            }
            return gopSize;
        }
        #endregion

        #region IEquatable<IpCamera> Members

        /// <summary>
        /// The reference check makes two nulls equal, and a single null is unequal before Equals is
        /// called.
        /// </summary>
        public static bool operator ==(IpCamera firstArg, IpCamera secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg))
            {
                return true;
            }

            if (ReferenceEquals(firstArg, null))
            {
                return false;
            }

            if (ReferenceEquals(secondArg, null))
            {
                return false;
            }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(IpCamera firstArg, IpCamera secondArg)
        {
            return !(firstArg == secondArg);
        }


        /// <summary>
        /// All six properties must match by string or enum equality, Password included.
        /// </summary>
        public bool Equals(IpCamera other)
        {
            if( Address == other.Address && 
                Family == other.Family &&
                Manufacturer == other.Manufacturer &&
                Model == other.Model &&
                Password == other.Password &&
                Username == other.Username)
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is IpCamera))
            {
                return false;
            }

            return Equals(obj as IpCamera);
        }

        public override int GetHashCode()
        {
            int hash = 11;
            hash = (hash * 17) + Address.GetHashCode();
            hash = (hash * 17) + Family.GetHashCode();
            hash = (hash * 17) + Manufacturer.GetHashCode();
            // Model is the only property hashed with a null guard, so a camera whose XML omits
            // Model still hashes.
            hash = (hash * 17) + (Model == null ? 0 : Model.GetHashCode());
            hash = (hash * 17) + Password.GetHashCode();
            hash = (hash * 17) + Username.GetHashCode();
            return hash;
        }

        #endregion
    }
}
