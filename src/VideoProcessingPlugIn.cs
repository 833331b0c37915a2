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
    public class VideoProcessingPlugIn : RequiredFile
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
    }
}
