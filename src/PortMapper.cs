/*
 * Maps between video TCP ports, port ids and the input, alternate and decimated stream indexes
 * they encode, and decides low latency from GOP size. TCP ports are read as offsets from the
 * startup port in PortValues. Each offset splits into 50-port blocks: the remainder is the input
 * index, an even block is primary and an odd block is alternate, and blocks from 2 up are
 * decimated (slave) streams, one pair of blocks per stream. A port above the 500-port space is
 * folded back once before the range check. The GetTcpPort and CalculateVideoPortId methods build
 * values in the same layout that the index and test methods decode.
 */
using System;
using UltraViewEVP.Configuration.Registry;

namespace UltraViewEVP.Vos
{
    public class PortMapper
    {
        public const int FIRST_VIDEO_PORT = 5001;
        /// <summary>
        /// A port beyond this range is shifted down by this amount once, so the upper range maps
        /// onto the lower one.
        /// </summary>
        public const int VideoPortsSpace = 500;
        public const int Nports421 = 125;

        /// <summary>
        /// Ports per block: the remainder of an offset by this is the input index, and the quotient
        /// is the block number.
        /// </summary>
        private const int Nports = 50;
        /// <summary>
        /// Blocks per stream: the block number modulo this is 0 for primary and 1 for alternate.
        /// </summary>
        private const int MaxEncoders = 2;
        private const int MaxSlaves = 4;

        /// <summary>
        /// Returns -1 outside the range. For example, an offset of 573 folds to 73, giving 73 % 50
        /// = 23, while an offset of 1200 folds to 700 and gives -1.
        /// </summary>
        public static int CalculateVideoInputIndex(int tcpPort)
        {
            if (tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
            {
                tcpPort = tcpPort - VideoPortsSpace;
            }
		    
		    if (tcpPort < int.Parse(PortValues.VideoStartupPort) || tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
		    {
			    return -1;
		    }

		    return (tcpPort - int.Parse(PortValues.VideoStartupPort)) % Nports;
        }

        /// <summary>
        /// Accepts ids 501 to 1501 after folding, so ids up to 2001 map. For example, 1650 folds to
        /// 1150 and gives 649 % 50 = 49, while 1001 is not folded and gives 0.
        /// </summary>
        public static int CalculateVideoInputIndexFromId(int portId)
        {
	        int portIdBase = 501;
            if (portId > portIdBase + VideoPortsSpace)
            {
                portId = portId - VideoPortsSpace;
            }

            if (portId < portIdBase || portId > portIdBase + 1000)
		    {
			    return -1;
		    }

            return (portId - portIdBase) % Nports;
        }

        public static int CalculateDecimatedStreamIndex(int tcpPort)
        {
            if (tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
            {
                tcpPort = tcpPort - VideoPortsSpace;
            }

            if (tcpPort < int.Parse(PortValues.VideoStartupPort) || tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
            {
                return -1;
            }

            int portIndex = (tcpPort - int.Parse(PortValues.VideoStartupPort)) / Nports;
            // Integer division makes blocks 0 and 1 give -1, which means no decimated stream, and
            // blocks 2 and 3 give 0. For example, offset 210 is block 4, giving 4 / 2 - 1 = 1.
            int decimatedIndex = portIndex / MaxEncoders - 1;
            return decimatedIndex;
        }

        /// <summary>
        /// Uses the same range as CalculateVideoInputIndexFromId but throws instead of returning
        /// -1. The original id is kept in localPortID because only an unfolded id of at most 1001
        /// is local.
        /// </summary>
        public static bool IsPortIdLocal(int portId)
        {
            int portIdBase = 501;
            int localPortID = portId;
            if (portId > portIdBase + VideoPortsSpace)
            {
                portId = portId - VideoPortsSpace;
            }

            if (portId < portIdBase || portId > portIdBase + 1000)
            {
                throw new Exception("PortId:" + localPortID + " is out of range");
            }

            if (localPortID > portIdBase + VideoPortsSpace)
                return false;

            return true;
        }

        public static bool IsPortPrimary(int tcpPort)
        {
            if (tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
            {
                tcpPort = tcpPort - VideoPortsSpace;
            }

            if (tcpPort < int.Parse(PortValues.VideoStartupPort) || tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
            {
                throw new Exception("Tcp port out of bounds:" + tcpPort);
            }

            int portIndex = (tcpPort - int.Parse(PortValues.VideoStartupPort)) / Nports;
            // For example, offset 60 is block 1 and so alternate, while offset 120 is block 2 and
            // so primary.
            if ((portIndex % MaxEncoders) == 0)
            {
                return true;
            }

            return false;
        }

        public static bool IsSlave(int tcpPort)
        {
            if (tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
            {
                tcpPort = tcpPort - VideoPortsSpace;
            }

            if (tcpPort < int.Parse(PortValues.VideoStartupPort) || tcpPort > int.Parse(PortValues.VideoStartupPort) + VideoPortsSpace)
            {
                throw new Exception("Tcp port out of bounds:" + tcpPort);
            }

            int portIndex = (tcpPort - int.Parse(PortValues.VideoStartupPort)) / Nports;
            // Blocks 0 and 1 hold the main primary and alternate streams, and any higher block is
            // a slave stream.
            return (portIndex > (MaxEncoders - 1));
        }


        //Check if input is a slave or master//
        public static bool IsSlave(string inputName)
        {
            // Matches the postfix anywhere in the name, as GetVideoInputName appends it. A null
            // name throws NullReferenceException.
            if (inputName.Contains(PostfixValues.SlavePostfix))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Throws for an out-of-range port, because both tests it calls do. For example, offset 160
        /// is block 3, so it gets the alternate postfix and then the slave postfix with number 1.
        /// </summary>
        public static string GetVideoInputName(string name, int tcpPort)
        {
            if (!IsPortPrimary(tcpPort))
            {
                name += PostfixValues.AlternatePostfix;
            }

            if (IsSlave(tcpPort))
            {
                // The +1 makes the name suffix count from one, while the stream index counts from
                // zero.
                int decimatedIndex = CalculateDecimatedStreamIndex(tcpPort) + 1;
                name = name + PostfixValues.SlavePostfix + "-" + decimatedIndex;
            }

            return name;
        }

        public static int GetTcpPort(int startupPort, int inputIndex, int decimatedIndex, bool isAlternate)
        {
            int tcpPort = GetTcpPort(startupPort, inputIndex, isAlternate);
            if (tcpPort == -1)
            {
                return -1;
            }

		    // Each decimated stream takes 100 ports, which is two blocks, so the primary and
		    // alternate blocks are skipped. For example, input 3, alternate and decimated 0 give
		    // startup + 3 + 50 + 100, which decodes back as input 3 and alternate slave 1.
		    tcpPort += 100 * (1 + decimatedIndex);

		    return tcpPort;
        }

        public static int GetTcpPort(int startupPort, int inputIndex, bool isAlternate)
        {
            // Returns -1 for an index outside 0..Nports - 1, and so does the overload above.
            if (inputIndex < 0 || inputIndex >= Nports)
            {
                return -1;
            }
		
		    int tcpPort = startupPort + inputIndex;

            if (isAlternate)
            {
                tcpPort += Nports;
            }

            return tcpPort;
        }

        /// <summary>
        /// Builds an id from zero rather than from a startup port. For example, input 7 as
        /// alternate gives 57.
        /// </summary>
        public static int CalculateVideoPortId(int inputIndex, bool isAlternate)
        {
		    int portId = inputIndex;
		
		    if (inputIndex<0 || inputIndex>=Nports)
		    {
			    return -1;
		    }

            if (isAlternate)
            {
			    portId += Nports;
            }
		
		    return portId;
        }

        public static int CalculateVideoPortId(int inputIndex, int decimatedIndex, bool isAlternate)
        {
		    int portId = CalculateVideoPortId(inputIndex, isAlternate);
            if (portId == -1)
            {
                return -1;
            }
    		
		    // Uses the same 100-per-stream step as the TCP port overload.
		    portId += 100 *(1 + decimatedIndex);
    		
		    return portId;
        }

        /// <summary>
        /// Returns false unless a manufacturer rule matches. Manufacturers without a case, and the
        /// case grouped with default, never count as low latency.
        /// </summary>
        public static bool IsLowLatency(int gopSize, Manufacturers manufacturer, string model)
        {
            bool isLowLatency = false;

            switch (manufacturer)
            {
                case Manufacturers.GE:
                case Manufacturers.SVC:
                
                    // The first two cases share model-based rules: this prefix needs a GOP of
                    // exactly 10, the listed prefixes need exactly 8, and any other model is not
                    // low latency. A null model throws here.
                    if (model.StartsWith("GEC-IP2"))
                    {
                        if (gopSize == 10)
                        {
                            isLowLatency = true;
                        }
                    }
                    else if (model.StartsWith("DISCOVERY 105 E") ||
                             model.StartsWith("ULTRAVIEW FIXED DOME WIDE DYNAMIC RANGE") ||
                             model.StartsWith("ULTRAVIEW FIXED DOME STANDARD") ||
                             model.StartsWith("ULTRAVIEW BRICK CAMERA WIDE DYNAMIC RANGE") ||
                             model.StartsWith("ULTRAVIEW BRICK CAMERA STANDARD"))
                    {
                        if (gopSize == 8)
                        {
                            isLowLatency = true;
                        }
                    }
                    break;
                case Manufacturers.AXIS:
                    // Any GOP up to 8 counts, including zero or negative values.
                    if (gopSize <= 8)
                    {
                        isLowLatency = true;
                    }
                    break;
                case Manufacturers.PANASONIC:
                    // Only a GOP of exactly 10 counts.
                    if (gopSize == 10)
                    {
                        isLowLatency = true;
                    }
                    break;
                case Manufacturers.ACTI:
                default:
                    break;
            }
            return isLowLatency;
        }
    }
}
