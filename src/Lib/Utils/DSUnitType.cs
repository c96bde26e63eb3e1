/*
 * Unit codes, each group opening with a general unit followed by specific ones (Time_sec 6 to
 * Time_day 10; Voltage 11, then mV and uV). DTQHWFrequencyType takes its unknown value from
 * DSUnitType.Unknown, which is 0.
 */
using Xamarin.Forms.Internals;

namespace GALRALIX.Lib.Utils
{
    public enum DSUnitType
    {
        Unknown = 0,

        Other = 1,
        ArbitraryUnits = 2,
        Ratio = 3,
        Stage = 4,
        Group = 5,

        Time_sec = 6,
        Time_ms = 7,
        Time_min = 8,
        Time_hour = 9,
        Time_day = 10,

        Voltage = 11,
        Voltage_mV = 12,
        /// <summary>
        /// No member has 13, which falls between Voltage_mV at 12 and Voltage_uV at 14.
        /// </summary>
        Voltage_uV = 14,

        Current = 15,
        Current_mA = 16,
        Current_uA = 17,

        Temperature = 18,
        Pressure = 19,
        Pressure_mmHg = 20,
        Percentage = 21,
        Distance = 22,
        Distance_meter = 23,
        Distance_mm = 24,
        Distance_cm = 25,
        Distance_km = 26,
        Mass = 27,
        Mass_gram = 28,
        Mass_kg = 29,
        Resistance = 30,
        Frequency = 31,
        RPM = 32,
        Speed = 33,
        Calories = 34,
        Location = 35,
        Angle = 36,
        Count = 37,
        PartsCount = 38,
        Area = 39,
    }
}
