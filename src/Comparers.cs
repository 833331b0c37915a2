using System.Collections;
using System.Xml.Serialization;

namespace UltraViewEVP.Vos
{
    internal static class Comparers
    {
        /// <summary>
        /// Adds up the items' hashes, so lists with equal items hash alike in any order, as those
        /// that Equals sorts first must. A null list gives 0.
        /// </summary>
        public static int GetContentHashCode(IEnumerable items)
        {
            int hash = 0;
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (item != null)
                    {
                        hash += item.GetHashCode();
                    }
                }
            }
            return hash;
        }
    }
}
