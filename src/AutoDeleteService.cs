/*
 * Holds the auto-delete settings (an on/off flag, a period and a retention time in days) as a
 * configuration entity that DeserializeRegistry fills from a registry node and that is compared by
 * value. Equality and hashing treat two disabled instances as equal whatever their period and
 * retention, so those numbers only tell enabled instances apart. Deserialization overwrites a
 * field only when its registry key exists, so the defaults stay in place for any absent key.
 */
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;
using System;

namespace UltraViewEVP.Vos
{
    public class AutoDeleteService : IVwEntity, IEquatable<AutoDeleteService>
    {
        #region Variables
            private bool enabled;
            private int period = 10;
            /// <summary>
            /// Retention is kept in days. DeserializeRegistry converts the registry's VideoMax
            /// value into days by dividing it by 60 and then by 24.
            /// </summary>
            private int retentionTime = 365;
            private IVwEntity parent;
        #endregion

        #region Constructor
            //Hardcorded value instead of obtaining it from the server raw files is due to
            //the registry values don't have init values and torn the old autodelete raw parameters into null values,
            //the default values will be disabled, 10 minutes of period and 365 days of retention time   
            public AutoDeleteService()
            {
                this.Enabled = false;
                this.Period = 10;
                this.RetentionTime = 365;
            }
        #endregion

        #region Properties

            public bool Enabled
            {
                get { return enabled; }
                set { enabled = value; }
            }

            public int RetentionTime
            {
                get { return retentionTime; }
                set { retentionTime = value; }
            }

            public int Period
            {
                get { return period; }
                set { period = value; }
            }
        #endregion
        
        #region Interface Implementation

            #region Operator Overloads
            /// <summary>
            /// The reference check comes first, so two nulls are equal and Equals is never called
            /// on a null first argument. A single null gives false.
            /// </summary>
            public static bool operator ==(AutoDeleteService firstArg, AutoDeleteService secondArg)
            {
                if (ReferenceEquals(firstArg, secondArg))
                {
                    return true;
                }

                // If one is null, but not both, return false.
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

            public static bool operator !=(AutoDeleteService firstArg, AutoDeleteService secondArg)
            {
                return !(firstArg == secondArg);
            }
            #endregion

            /// <summary>
            /// When both instances are disabled the result is true without looking at Period or
            /// RetentionTime. When both are enabled, all three values must match. For example,
            /// disabled/10/365 equals disabled/5/30, but enabled/10/365 does not equal
            /// enabled/10/30.
            /// </summary>
            public bool Equals(AutoDeleteService other)
            {
                bool equals = true;
                
                if (this.Enabled == other.Enabled) 
                {
                    if ((this.Enabled) && ((this.Period != other.Period)  || (this.RetentionTime != other.RetentionTime)))
                    {
                        equals = false;
                    }
                }
                else 
                {
                    equals = false;
                }
                
                return equals;
            }

            /// <summary>
            /// Null and objects that are not an AutoDeleteService give false before the typed
            /// Equals is reached.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is AutoDeleteService))
                {
                    return false;
                }

                return Equals(obj as AutoDeleteService);
            }

            /// <summary>
            /// Period and retention are mixed in only when enabled, mirroring Equals so that equal
            /// instances always hash alike. The unchecked block lets the multiplication wrap
            /// instead of throwing on overflow.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = 11;
                    
                    hash = hash * 17 + enabled.GetHashCode();
                    if (this.enabled) 
                    {
                        hash = hash * 17 + period.GetHashCode();
                        hash = hash * 17 + retentionTime.GetHashCode();
                    }
                    
                    return hash;
                }
            }
        #endregion

        #region IVwEntity Interface
            [XmlIgnore]
            public IVwEntity Parent
            {
                get
                {
                    return parent;
                }
                set
                {
                    parent = value;
                }
            }

            public void RebuildHierarchy()
            {
            }

            public void SerializeRegistry(VWRegistryNode inRegistryNode)
            {
            }

            /// <summary>
            /// Each of the three settings is read only if its subkey exists. Otherwise the current
            /// value, default or earlier, is kept.
            /// </summary>
            public void DeserializeRegistry(VWRegistryNode inRegistryNode)
            {
                //Set Enabled property if exist
                if (inRegistryNode.SubKeys.ContainsKey("Enable"))
                {
                    // Any Enable value other than 1, such as 0 or 2, turns the service off.
                    enabled = inRegistryNode.SubKeys["Enable"].KeyValueInt == 1;
                }
                
                //Set RetentionTime
                if (inRegistryNode.SubKeys.ContainsKey("VideoMax"))
                {
                    // VideoMax is divided by 60 and then by 24 using integer division, so 525600
                    // becomes 8760 and then 365. Partial days are dropped: 1500 gives 25 and then
                    // 1.
                    retentionTime = inRegistryNode.SubKeys["VideoMax"].KeyValueInt / 60 / 24;
                }

                //Set Period
                if (inRegistryNode.SubKeys.ContainsKey("Period"))
                {
                    // Period is stored as read, with no unit conversion.
                    period = inRegistryNode.SubKeys["Period"].KeyValueInt;
                }
            }
        
        #endregion
    }
}
