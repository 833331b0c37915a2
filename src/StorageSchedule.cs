/*
 * Holds a per-weekday schedule as a map from Week to a string entry, with value equality over that
 * map. It exposes Parent like other entities. RebuildHierarchy, SerializeRegistry and
 * DeserializeRegistry have empty bodies, so the schedule has no registry path of its own.
 */
using System.Collections.Generic;
using System.Linq;
using UltraViewEVP.Configuration.Registry;
using System;
using System.ComponentModel;

namespace UltraViewEVP.Vos
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class StorageSchedule : IVwEntity, IEquatable<StorageSchedule>
    {
        private IVwEntity parent;
        /// <summary>
        /// Starts empty rather than null; the setter can still replace it with null, which Equals
        /// and GetHashCode both allow for.
        /// </summary>
        private Dictionary<Week, string> daySchedule = new Dictionary<Week, string>();

        public StorageSchedule()
        {
        }

        public Dictionary<Week, string> DaySchedule
        {
            get
            {
                return daySchedule;
            }
            set
            {
                daySchedule = value;
            }
        }

        #region IVwEntity Members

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

        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
        }

        #endregion

        #region IEquatable<StorageSchedule> Members

        /// <summary>
        /// The reference check makes two nulls equal, and a single null is unequal before Equals is
        /// called.
        /// </summary>
        public static bool operator ==(StorageSchedule firstArg, StorageSchedule secondArg)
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

        public static bool operator !=(StorageSchedule firstArg, StorageSchedule secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Two null schedules are equal, and one null against one map is unequal. Otherwise
        /// SequenceEqual compares key-value pairs in enumeration order, so two maps with the same
        /// entries added in different orders can compare unequal.
        /// </summary>
        public bool Equals(StorageSchedule other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            bool result = true;

            if(DaySchedule != null)
            {
                if (other.DaySchedule != null)
                {
                    result = result && DaySchedule.SequenceEqual(other.DaySchedule);
                }
                else
                {
                    result = false;
                }
            }
            else if (other.DaySchedule != null)
            {
                result = false;
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is StorageSchedule))
            {
                return false;
            }

            return Equals(obj as StorageSchedule);
        }

        public override int GetHashCode()
        {
            int hash = 11;
            // Only the values feed the hash, not the Week keys; a null schedule is passed on as
            // null.
            hash = (hash * 17) + Comparers.GetContentHashCode(DaySchedule == null ? null : DaySchedule.Values);
            return hash;
        }

        #endregion
    }
}
