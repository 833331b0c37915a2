/*
 * A decimated copy of a stream with its own index, frame rate and size, which it writes and reads
 * through its parent stream and that stream's video input. Writing hands the work to the parent
 * StreamSource. That stream builds the Access Manager entry for a local input and the Sources
 * entry for every input. Reading parses the index from the session name and takes the rate and
 * size from whichever entry it is given. Both directions need Parent set to a StreamSource whose
 * own Parent is a VideoInput. Equality and hash use Index, FrameRate and Resolution.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// A decimated copy of a stream, at its own frame rate and size. Index is its place in the
    /// stream's list and is written 1-based after the slave postfix of its session name.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SlaveStream : IVwEntity, IEquatable<SlaveStream>
    {
        private IVwEntity parent;
        private int index;
        private float frameRate;
        private Resolution resolution = new Resolution();

        [XmlElement("Index")]
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        [XmlElement("FrameRate")]
        public float FrameRate
        {
            get { return frameRate; }
            set { frameRate = value; }
        }

        [XmlElement("Resolution")]
        public Resolution Resolution
        {
            get { return resolution; }
            set { resolution = value; }
        }

        /// <summary>
        /// The stream this one is decimated from.
        /// </summary>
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
        /// Writes the Access Manager entry of a local input's slave and the Sources entry, both
        /// through the parent stream.
        /// </summary>
        public void SerializeRegistry(VWRegistryNode inRegistryNode)
        {
            try
            {
                StreamSource stream = (StreamSource)Parent;
                // Only an input at "localhost" gets an Access Manager entry; the Sources entry
                // below is written in both cases.
                if (((VideoInput)stream.Parent).Data.Address == "localhost")
                {
                    // Both "Access Manager" and its "Video" node must already exist in the node
                    // given, or the lookup throws.
                    VWRegistryNode videoNode = inRegistryNode.SubNodes["Access Manager"].SubNodes["Video"];
                    stream.FillRegistryAccessManagerVideo(videoNode.AddSubNode(stream.GetSessionName(this)), this);
                }
                stream.FillSource(inRegistryNode.SubNodes["Sources"], this);
            }
            catch (Exception e)
            {
                // Any failure, a wrong Parent type included, comes out as this one exception with
                // the cause kept inside.
                throw new Exception("Registry serialization of Slave Stream", e);
            }
        }

        /// <summary>
        /// Reads an Access Manager entry, whose rate and size sit in streaming node "0", or a
        /// Sources entry, which holds them itself.
        /// </summary>
        public void DeserializeRegistry(VWRegistryNode inRegistryNode)
        {
            StreamSource stream = (StreamSource)Parent;
            VideoInput input = (VideoInput)stream.Parent;
            string sessionName = inRegistryNode.SubKeys["SessionName"].KeyValueStr;
            // Skips the postfix and one character after it, then subtracts 1, e.g. "CAM_SLAVE_2"
            // gives index 1. Whatever follows that character must be a number.
            index = int.Parse(sessionName.Substring(sessionName.IndexOf(PostfixValues.SlavePostfix) + PostfixValues.SlavePostfix.Length + 1)) - 1;

            VWRegistryNode valuesNode = inRegistryNode;
            if (inRegistryNode.SubNodes.ContainsKey("StreamingNodes"))
            {
                valuesNode = inRegistryNode.SubNodes["StreamingNodes"].SubNodes["0"];
            }
            // When either key is missing, the rate keeps its earlier value; the size below works
            // the same way.
            if (valuesNode.SubKeys.ContainsKey("FpsNumerator") && valuesNode.SubKeys.ContainsKey("FpsDenominator"))
            {
                // The rate comes back from the stored ratio through the parent's skip lookup. That
                // lookup also gets the stream's low-latency flag, the input's maker and camera
                // type, and the video format name.
                frameRate = (float)stream.GetFpsFromSkip(valuesNode.SubKeys["FpsNumerator"].KeyValueInt, valuesNode.SubKeys["FpsDenominator"].KeyValueInt, stream.LowLatencyEnabled, input.Manufacturer, input.IpcamType, input.Data.VideoFormat.ToString());
            }
            if (valuesNode.SubKeys.ContainsKey("Width") && valuesNode.SubKeys.ContainsKey("Height"))
            {
                resolution.Width = valuesNode.SubKeys["Width"].KeyValueInt;
                resolution.Height = valuesNode.SubKeys["Height"].KeyValueInt;
            }
        }

        public static bool operator ==(SlaveStream firstArg, SlaveStream secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(SlaveStream firstArg, SlaveStream secondArg)
        {
            return !(firstArg == secondArg);
        }

        public bool Equals(SlaveStream other)
        {
            // Resolution is compared with its == operator, by width and height. FrameRate is an
            // exact float comparison.
            if (Index == other.Index &&
                FrameRate == other.FrameRate &&
                Resolution == other.Resolution)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SlaveStream)) { return false; }

            return Equals(obj as SlaveStream);
        }

        public override int GetHashCode()
        {
            int hash = 11;
            hash = (hash * 17) + Index.GetHashCode();
            hash = (hash * 17) + FrameRate.GetHashCode();
            hash = (hash * 17) + Resolution.GetHashCode();
            return hash;
        }
    }
}
