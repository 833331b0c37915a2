using System;
using System.ComponentModel;
using UltraViewEVP.Configuration.Registry;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// The plug-in file a video processor runs. Equality and hash cover FileName and Revision only.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VideoProcessingPlugIn : RequiredFile, IEquatable<VideoProcessingPlugIn>
    {
        private RequiredFileType fileType = RequiredFileType.VideoWindowsPluginFile;

        /// <summary>
        /// Writes nothing when FileName is null or empty.
        /// </summary>
        public override void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            if (String.IsNullOrEmpty(FileName))
                return;

            base.SerializeRegistry(inRegistryNode.AddSubNode(EnumDescription.GetValue(this.fileType)));
        }

        /// <summary>
        /// The processor node's "Plugin" key names the file, and its revision is read from
        /// "Required Files" two levels up, like the configuration's.
        /// </summary>
        public override void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            VWRegistryNode filesNode = inRegistryNode.SuperNode.SuperNode.SubNodes["Required Files"].SubNodes[EnumDescription.GetValue(this.fileType)];
            base.DeserializeRegistry(filesNode.SubNodes[inRegistryNode.SubKeys["Plugin"].KeyValueStr]);
        }

        #region Operator Overloads
        public static bool operator ==(VideoProcessingPlugIn firstArg, VideoProcessingPlugIn secondArg)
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

        public static bool operator !=(VideoProcessingPlugIn firstArg, VideoProcessingPlugIn secondArg)
        {
            return !(firstArg == secondArg);
        }
        #endregion

        #region Interface Implementation
        public bool Equals(VideoProcessingPlugIn other)
        {
            if (this.FileName == other.FileName && this.Revision == other.Revision)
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

            if (!(obj is VideoProcessingPlugIn))
            {
                return false;
            }

            return Equals(obj as VideoProcessingPlugIn);
        }

        public override int GetHashCode()
        {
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
