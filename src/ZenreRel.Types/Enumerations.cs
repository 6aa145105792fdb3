/*
 * Groups badge, board and time-unit enums as nested types, referenced as Enumerations.BadgeType
 * and so on.
 */
namespace ZenreRel.Types
{
    public class Enumerations
    {
        /// <summary>
        /// Values in each enum start at 1, so the default value 0 matches no member.
        /// </summary>
        public enum BadgeType
        {
            Kontakt = 1,
            BluVision = 2
        }

        public enum BoardType
        {
            GenaitechV1 = 1,
            GenaitechV2 = 2,
            ESP32 = 3,
            Mist = 4
        }

        public enum UnitOfTime
        {
            Milliseconds = 1,
            Seconds = 2,
            Minutes = 3,
            Hours = 4,
            Days = 5,
            Months = 6,
            Years = 7
        }
    }
}
