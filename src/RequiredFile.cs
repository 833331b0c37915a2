/*
 * Describes a file the device needs by name and revision, writes it to and reads it from the
 * registry, and compares it by value. Writing adds a node under the type node it is given, while
 * reading takes the file's own node, so the two methods get different nodes. Equality needs the
 * same run-time type, file name and revision. The hash mixes the name and the revision.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// A file the device needs, listed under "Required Files\&lt;type&gt;\&lt;file name&gt;" with its
    /// revision. Files of the same kind are equal when FileName and Revision are.
    /// </summary>
    public class RequiredFile : IVwEntity, IEquatable<RequiredFile>
    {
        private string fileName = string.Empty;
        private int revision;
        private IVwEntity parent;

        [XmlElement("FileName")]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        [XmlElement("Revision")]
        public int Revision
        {
            get { return revision; }
            set { revision = value; }
        }

        [XmlIgnore]
        public IVwEntity Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public void RebuildHierarchy()
        {
        }

        /// <summary>
        /// Lists the file under the type node given.
        /// </summary>
        public virtual void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            // Only the last part of the path names the node, e.g. "fw\a.bin" gives "a.bin". After
            // a round trip FileName holds just that name, so it equals the written object only if
            // the written name had no folder.
            inRegistryNode.AddSubNode(Path.GetFileName(FileName)).AddSubKey("Revision", Revision);
        }

        /// <summary>
        /// Reads the file's own node, as SerializeRegistry lists it.
        /// </summary>
        public virtual void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            FileName = inRegistryNode.Name;
            // The Revision key must be present, since the indexer is used without a check.
            Revision = inRegistryNode.SubKeys["Revision"].KeyValueInt;
        }

        #region Operator Overloads
        public static bool operator ==(RequiredFile firstArg, RequiredFile secondArg)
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

        public static bool operator !=(RequiredFile firstArg, RequiredFile secondArg)
        {
            return !(firstArg == secondArg);
        }
        #endregion

        #region Interface Implementation
        public bool Equals(RequiredFile other)
        {
            // The type check keeps a subclass from equaling a base object with the same name and
            // revision. The hash leaves the type out, which only means such objects share a hash.
            if (this.GetType() == other.GetType() && this.FileName == other.FileName && this.Revision == other.Revision)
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

            if (!(obj is RequiredFile))
            {
                return false;
            }

            return Equals(obj as RequiredFile);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                int hash = 11;
                hash = hash * 17 + FileName.GetHashCode();
                hash = hash * 17 + Revision.GetHashCode();

                return hash;
            }
        }
        #endregion
    }
}
