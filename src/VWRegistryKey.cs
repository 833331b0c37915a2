using System.Globalization;

namespace UltraViewEVP.Configuration.Registry
{
    /// <summary>
    /// A registry value: a number or a text. Either kind can be read as the other.
    /// </summary>
    public class VWRegistryKey
    {
        private object keyValue;

        internal VWRegistryKey(object keyValue)
        {
            this.keyValue = keyValue;
        }

        public object KeyValue
        {
            get { return keyValue; }
        }

        public string KeyValueStr
        {
            get { return System.Convert.ToString(keyValue, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// A text value is parsed, so "9600" reads as 9600 and a text that is no number throws.
        /// </summary>
        public int KeyValueInt
        {
            get
            {
                if (keyValue is int)
                {
                    return (int)keyValue;
                }
                return int.Parse(KeyValueStr, CultureInfo.InvariantCulture);
            }
        }

        public void SetValue(object value)
        {
            keyValue = value;
        }

        /// <summary>
        /// The text of the named key of the node, or an empty text when the node has no such key.
        /// </summary>
        public static string GetKeyStrValue(VWRegistryNode inRegistryNode, string keyName)
        {
            VWRegistryKey key;
            if (inRegistryNode.SubKeys.TryGetValue(keyName, out key))
            {
                return key.KeyValueStr;
            }
            return string.Empty;
        }
    }
}
