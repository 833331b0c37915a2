using System.Collections.Generic;
using System.Globalization;

namespace UltraViewEVP.Vos
{
    /// <summary>
    /// Frame-rate skip tables of the encoders. A skip of n keeps one frame in n + 1, and an encoder
    /// can only drop whole layers of its frame group: the SVC encoder keeps 1/2, 1/4, 1/8 or 1/16
    /// of its 16-frame group (1/8 of the 8-frame low latency group), the AXIS and PSIA cameras a
    /// divisor of their 12-frame group. Each entry is keyed "max x rate" by the rate that the
    /// layer shows, rounded to 0.5 as GetFpsFromSkip reads it back, e.g. 30000/8008 gives 3.5.
    /// </summary>
    public static class CameraSettings
    {
        private static readonly Dictionary<string, int> Gop12 = new Dictionary<string, int>
        {
            { "30x15", 1 }, { "30x10", 2 }, { "30x7.5", 3 }, { "30x5", 5 }, { "30x2.5", 11 },
            { "25x12.5", 1 }, { "25x8.5", 2 }, { "25x6.5", 3 }, { "25x4", 5 }, { "25x2", 11 }
        };

        private static readonly Dictionary<string, Dictionary<string, int>> Tables = new Dictionary<string, Dictionary<string, int>>
        {
            { "SVC16", new Dictionary<string, int>
                {
                    { "30x15", 1 }, { "30x7.5", 3 }, { "30x3.5", 7 }, { "30x2", 15 },
                    { "25x12.5", 1 }, { "25x6.5", 3 }, { "25x3", 7 }, { "25x1.5", 15 }
                }
            },
            { "SVC8", new Dictionary<string, int>
                {
                    { "30x15", 1 }, { "30x7.5", 3 }, { "30x3.5", 7 },
                    { "25x12.5", 1 }, { "25x6.5", 3 }, { "25x3", 7 }
                }
            },
            { "AXIS", Gop12 },
            { "PSIA", Gop12 }
        };

        /// <summary>
        /// Replaces skipValue with the table's skip for the "max x rate" key; a key the table does
        /// not list leaves it as it is.
        /// </summary>
        public static void GetSkipValue(string table, string key, ref int skipValue)
        {
            int listed;
            if (Tables[table].TryGetValue(key, out listed))
            {
                skipValue = listed;
            }
        }

        /// <summary>
        /// The rate that the table lists for this skip at the maximum rate, or 0 when it lists
        /// none.
        /// </summary>
        public static double RetrieveFrameRate(string table, int skipValue, int maxFrameRate)
        {
            string prefix = maxFrameRate.ToString(CultureInfo.InvariantCulture) + "x";
            foreach (KeyValuePair<string, int> entry in Tables[table])
            {
                if (entry.Value == skipValue && entry.Key.StartsWith(prefix))
                {
                    return double.Parse(entry.Key.Substring(prefix.Length), CultureInfo.InvariantCulture);
                }
            }
            return 0;
        }
    }
}
