using System.Resources;

namespace UltraViewEVP.Configuration.Registry
{
    /// <summary>
    /// Defaults of the network interface that the device writes, from NetworkInterfaceDefualts.resx.
    /// </summary>
    internal static class NetworkInterfaceDefualts
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(NetworkInterfaceDefualts));

        internal static ResourceManager ResourceManager
        {
            get { return resourceManager; }
        }
    }
}
