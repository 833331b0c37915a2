/*
 * Declares the enumerations for configuration tools, digital line kinds, required file kinds,
 * codecs, resolutions, video processing, video formats and recording types. Most members carry
 * both a StringValue text and an XmlEnum name, and wherever both appear they match, so the XML
 * form and the string form read alike.
 */
using System.Xml.Serialization;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    public enum ConfigurationToolName
    {
        GENav=0,
        CCS=1,
        EWS=2,
        VideoAnalytics=3
    }

    public enum DigitalLineType
    {
        DIO_USB=0,
        DIO_NOT_USB=1
    }

    public enum RequiredFileType
    {
        
        /// <summary>
        /// Members without XmlEnum, such as Undefined, are written to XML under their own member
        /// name.
        /// </summary>
        Undefined = 0,
        
        /// <summary>
        /// Here the XML and string name differs from the member name, so DataPluginConfiguration is
        /// written as DataPluginsConfig.
        /// </summary>
        [XmlEnumAttribute("DataPluginsConfig")]
        [StringValue("DataPluginsConfig")]
        DataPluginConfiguration = 1,

        [StringValue("DataPluginsWindows")]
        [XmlEnumAttribute("DataPluginsWindows")]
        DataWindowsPluginFile = 2, 
        
        [XmlEnumAttribute("DataPluginsLinux")]
        [StringValue("DataPluginsLinux")]
        DataLinuxPluginFile = 3,

        [StringValue("Fonts")]
        [XmlEnumAttribute("Fonts")]
        FontFile = 4,

        [XmlEnumAttribute("MobCamProtos")]
        [StringValue("MobCamProtos")]
        PtzCameraProtocolFile = 5,
 
        [XmlEnumAttribute("Upgrades")]
        [StringValue("Upgrades")]
        SystemUpgradeFile = 6,
       
        [StringValue("PluginsConfig")]
        [XmlEnumAttribute("PluginsConfig")]
        VideoPluginConfiguration = 7,

        [StringValue("PluginsWindows")]
        [XmlEnumAttribute("PluginsWindows")]
        VideoWindowsPluginFile = 8,

        [XmlEnumAttribute("PluginsLinux")]
        [StringValue("PluginsLinux")]
        VideoLinuxPluginFile = 9,

        [StringValue("AlertFiles")]
        [XmlEnumAttribute("AlertFiles")]
        VisualAlertFile = 10,
        
    }

    public enum Codecs
    {
        /// <summary>
        /// MJPEG has no attribute, so XmlSerializer writes it as MJPEG.
        /// </summary>
        MJPEG,
        [StringValue("MPEG4-ASP")]
        [XmlEnum("MPEG4-ASP")]
        MPEG4,
        [StringValue("H.264")]
        [XmlEnum("H.264")]
        H264,
        /// <summary>
        /// UNKNOWN maps to empty text, so an empty XML value reads back as UNKNOWN.
        /// </summary>
        [StringValue("")]
        [XmlEnumAttribute("")]
        UNKNOWN
    }

    public enum Resolutions
    {
        [StringValue("FULL")]
        [XmlEnumAttribute("FULL")]
        FULL,

        [XmlEnumAttribute("CIF")]
        [StringValue("CIF")]
        CIF,
      
        [XmlEnumAttribute("QCIF")]
        [StringValue("QCIF")]
        QCIF
    }

    public enum VideoProcessingType
    {
        /// <summary>
        /// None has no XmlEnum, so it is written as None, unlike the uppercase codes of the other
        /// members.
        /// </summary>
        None,

        [XmlEnumAttribute("AD")]
        [StringValue("AD")]
        Ad,

        [StringValue("CMA")]
        [XmlEnumAttribute("CMA")]
        Cma,

        [StringValue("ISA")]
        [XmlEnumAttribute("ISA")]
        Isa,

        [StringValue("EXT")]
        [XmlEnumAttribute("EXT")]
        Ext
    }

    public enum VideoFormat
    {
        [StringValue("PAL_BGHI")]
        [XmlEnumAttribute("PAL_BGHI")]
        PAL_BGHI,

        [XmlEnumAttribute("NTSC_M")]
        [StringValue("NTSC_M")]
        NTSC_M,

        /// <summary>
        /// As with Codecs.UNKNOWN, an empty XML value stands for this member.
        /// </summary>
        [StringValue("")]
        [XmlEnumAttribute("")]
        UNKNOWN
    }

    /// <summary>
    /// Defines reccording type.
    /// </summary>
    public enum StorageType { 
    
        /// <summary>
        /// StorageType has no XmlEnum attributes, so XML uses CONTINUOUS and EVENT, while
        /// StringValue gives the longer names.
        /// </summary>
        [StringValue("ContinuousRecording")]
        CONTINUOUS,
       
        [StringValue("EventRecording")]
        EVENT
    };

}
