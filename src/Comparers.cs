using System.Xml.Serialization;

namespace UltraViewEVP.Vos
{
}
