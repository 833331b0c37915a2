/*
 * Defines the camera manufacturer codes and the days of the week, with each day carrying its
 * display name through a StringValue attribute.
 */
using System.Xml.Serialization;
using UltraViewEVP.Tools;

namespace UltraViewEVP.Vos
{
    public enum Manufacturers
    {
        GE=3,
        SVC=4,
        AXIS=5,
        PANASONIC=6,
        ACTI=7,
        PSIA=8
    }

    public enum Week
    {
        /// <summary>
        /// Numbers run from Sunday 0 to Saturday 6, the same order and values as System.DayOfWeek.
        /// </summary>
        [StringValue("Sunday")]
        SUNDAY = 0,

        [StringValue("Monday")]
        MONDAY = 1,

        [StringValue("Tuesday")]
        TUESDAY = 2,

        [StringValue("Wednesday")]
        WEDNESDAY = 3,

        [StringValue("Thursday")]
        THURSDAY = 4,

        [StringValue("Friday")]
        FRIDAY = 5,

        [StringValue("Saturday")]
        SATURDAY = 6
    }
}
