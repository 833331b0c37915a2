using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// Picture size of a stream. The size classes are the analog scales: FULL is 704 wide, CIF half
    /// and QCIF a quarter of it, 576 high in PAL_BGHI and 480 in NTSC_M.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Resolution : IEquatable<Resolution>
    {
        private int width;
        private int height;

        [XmlElement("Width")]
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        [XmlElement("Height")]
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// The class of a size: wider than CIF is FULL, wider than QCIF is CIF, anything else
        /// QCIF. The height does not matter, as both formats share the widths.
        /// </summary>
        public static Resolutions GetResolution(int width, int height)
        {
            if (width > GetWidth(Resolutions.CIF))
            {
                return Resolutions.FULL;
            }
            if (width > GetWidth(Resolutions.QCIF))
            {
                return Resolutions.CIF;
            }
            return Resolutions.QCIF;
        }

        public static Resolutions GetResolution(Resolution resolution)
        {
            return GetResolution(resolution.Width, resolution.Height);
        }

        public static int GetWidth(Resolutions resolution)
        {
            return 704 / Divisor(resolution);
        }

        /// <summary>
        /// Any format other than PAL_BGHI has the NTSC_M heights.
        /// </summary>
        public static int GetHeight(Resolutions resolution, VideoFormat format)
        {
            int fullHeight = format == VideoFormat.PAL_BGHI ? 576 : 480;
            return fullHeight / Divisor(resolution);
        }

        private static int Divisor(Resolutions resolution)
        {
            switch (resolution)
            {
                case Resolutions.CIF:
                    return 2;
                case Resolutions.QCIF:
                    return 4;
                default:
                    return 1;
            }
        }

        public static bool operator ==(Resolution firstArg, Resolution secondArg)
        {
            if (ReferenceEquals(firstArg, secondArg)) { return true; }

            if (ReferenceEquals(firstArg, null)) { return false; }
            if (ReferenceEquals(secondArg, null)) { return false; }

            return firstArg.Equals(secondArg);
        }

        public static bool operator !=(Resolution firstArg, Resolution secondArg)
        {
            return !(firstArg == secondArg);
        }

        public bool Equals(Resolution other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Resolution)) { return false; }

            return Equals(obj as Resolution);
        }

        public override int GetHashCode()
        {
            int hash = 11;
            hash = (hash * 17) + Width.GetHashCode();
            hash = (hash * 17) + Height.GetHashCode();
            return hash;
        }
    }
}
