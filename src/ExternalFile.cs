/*
 * Holds one file reference (a name, a directory path and a RequiredFileType) as an
 * XML-serializable entity whose value equality covers exactly those three fields. Its hierarchy
 * and registry methods have empty bodies, so the object only carries data in XML form.
 */
#region Using Directives

using System;
using System.Xml.Serialization;
using System.Xml;
using UltraViewEVP.Configuration.Registry;

#endregion Using Directives

namespace UltraViewEVP.Vos
{
    public class ExternalFile : IVwEntity, IEquatable<ExternalFile>
    {
        private string filename = string.Empty;
        private string directoryPath = string.Empty;
        private RequiredFileType type;

        #region Properties

        #region Public Properties

        [XmlElement("Name")]
        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        [XmlElement("Directory")]
        // Directory Path
        public string DirectoryPath
        {
            get { return directoryPath; }
            set { directoryPath = value; }
        }

        [XmlElement("Type")]
        public RequiredFileType Type
        {
            get { return type; }
            set { type = value; }
        }

        #endregion

        #region Implementation of IVwEntity

        /// <summary>
        /// Parent is left out of the XML and out of equality, so two files under different owners
        /// still compare equal.
        /// </summary>
        [XmlIgnore]
        public IVwEntity Parent
        {
            get;
            set;
        }

        #endregion

        #endregion

        #region Constructors

        public ExternalFile()
        {
        }

        #endregion

        #region IVwEntity Members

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

        #region Implementation of IEquatable<ExternalFile>

        /// <summary>
        /// The reference check runs first, so two nulls are equal. A single null returns false
        /// before Equals is reached, so the operator never dereferences a null argument.
        /// </summary>
        public static bool operator ==(ExternalFile firstArg, ExternalFile secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(ExternalFile firstArg, ExternalFile secondArg)
        {
            return !(firstArg == secondArg);
        }

        /// <summary>
        /// Filename and DirectoryPath are compared with ordinal string ==, and Type by enum value.
        /// </summary>
        public bool Equals(ExternalFile other)
        {
            if (Filename == other.Filename &&
                DirectoryPath == other.DirectoryPath &&
                Type == other.Type)
            {
                return true;
            }

            return false;
        }


        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            // If parameter cannot be cast to ExternalFile return false.
            ExternalFile p = obj as ExternalFile;
            // Casting to object makes this a reference null test rather than a call to the
            // overloaded == operator.
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return Equals(obj as ExternalFile);
        }

        /// <summary>
        /// Hashes the same three fields Equals compares, so equal files give equal hashes. Each
        /// step multiplies the running value by 17, starting from 11. For field hashes h1, h2 and
        /// h3 the result is ((11*17+h1)*17+h2)*17+h3.
        /// </summary>
        public override int GetHashCode()
        {
            int rValue = 11;
            rValue = rValue * 17 + DirectoryPath.GetHashCode();
            rValue = rValue * 17 + Filename.GetHashCode();
            rValue = rValue * 17 + Type.GetHashCode();
            return rValue;
        }

        #endregion Implementation of IEquatable<ExternalFile>

    }
}
