namespace UltraViewEVP.Vos
{
    /// <summary>
    /// First ports of the recorder's services, as text. Each input, PTZ camera or serial port adds
    /// its index to its start port.
    /// </summary>
    public static class PortValues
    {
        public const string VideoStartupPort = "5001";
        public const string VideoProcessingStartupPort = "7001";
        public const string PtzStartupPort = "8001";
        public const string ComStartupPort = "8101";
    }

    /// <summary>
    /// Session name endings of the derived streams. They are found again with Contains, so none of
    /// them holds another.
    /// </summary>
    public static class PostfixValues
    {
        public const string AlternatePostfix = "_ALT";
        public const string SlavePostfix = "_SLAVE";
        public const string LowBandwidthPostfix = "_LOWBW";
        public const string ActivityDetectionPostfix = "_AD";
    }

    public static class Keywords
    {
        /// <summary>
        /// Marks a recording of a decimated stream, e.g. "PrimaryDecimated_0".
        /// </summary>
        public const string Decimated = "Decimated";
    }

    public static class DefaultConfigurationValues
    {
        /// <summary>
        /// Storage quantum in minutes, parsed with the invariant culture.
        /// </summary>
        public const string Quantum = "1";
    }
}
