using System.Resources;

namespace UltraViewEVP.Configuration.Registry
{
    /// <summary>
    /// Default registry values of the recorder's services, shipped as resources: VWRegistry.resx
    /// holds them as "&lt;Section&gt;_&lt;key&gt;", and the network interface section has a resource
    /// of its own.
    /// </summary>
    public static class VWRegistry
    {
        public enum Section
        {
            AccessManagerGlobal,
            AccessManagerPlugins,
            AccessManagerSource,
            DIO_IN,
            DIO_UDP,
            DIO_USB,
            NetworkInterfaceConfiguration,
            PluginDataClip,
            PluginDataData,
            PluginDataMedia,
            PluginDataSecurity,
            StorageManagerMedia,
            SurveillanceServices,
            VIDEO_PROCESSING_MANAGER,
            VIDEO_STREAM_MANAGER,
            VWSystem
        }

        private static readonly ResourceManager defaults = new ResourceManager(typeof(VWRegistry));

        /// <summary>
        /// The default's text, or null when the section has no such key.
        /// </summary>
        public static string GetDefault(Section section, string key)
        {
            if (section == Section.NetworkInterfaceConfiguration)
            {
                return NetworkInterfaceDefualts.ResourceManager.GetString(key);
            }
            return defaults.GetString(section.ToString() + "_" + key);
        }
    }
}
