/*
 * Two enums that tag collected data with the device model that produced it and the link it came
 * over. Every member has an explicit value, so the numbers, not the declaration order, identify a
 * member.
 */
namespace GALRALIX.DT.Lib1.DO.Collect
{
    public enum DTHWType
    {
        /// <summary>
        /// Zero is the value of an unset enum field, so an uninitialised DTHWType reads as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// This is the only negative member of DTHWType, which keeps it apart from the positive
        /// device codes.
        /// </summary>
        AllHW9 = -9,
        HW1 = 70,
        HW7 = 42,
        HW7T = 105,
        HW3 = 39,
        HW8 = 43,
        HW6A = 41,
        HW6C = 45,
        HW6D = 101,
        HW6E = 77,
        HW6T = 103,
        HW5 = 40,
        HW4 = 90,
        HW4T = 104,
        HW10A = 92,
        HW10C = 107,
        HW10T = 108,
        MegaECG = 83,
        Zephyr = 86,
        BluetoothLEBelt = 85,
        ServerDB = 97,
        ServerQSocket = 29,
        HW9A = 91,
        HW9S2 = 98,
        HW9E = 99,
        HW9S3 = 102,
        HW9N = 106,
        BP_Yahorng = 221,
        BP_AND = 222,
        Bike_Monark = 421,
        Bike_LodeBike = 423,
        Bike_LodeTreadmill = 424,
        Bike_Daum = 425,
        Camera_Generic = 520,
        Photic_LifeLines = 521,
        Photic_PH22A = 522,
        GPS = 322
    }

    public enum DTHWConnectionType
    {
        /// <summary>
        /// NA is -1, so an uninitialised DTHWConnectionType field holds 0 and reads as ComPort, not
        /// NA.
        /// </summary>
        NA = -1,
        ComPort = 0,
        IR = 1,
        USB_FTDI = 2,
        /// <summary>
        /// The numbers are not contiguous (6–11, 13, 16, 17 are unused). Do not iterate over a
        /// numeric range to enumerate connection types.
        /// </summary>
        USB_MANUFACTURER = 3,
        BluetoothRF = 4,
        File = 5,
        BluetoothLE = 12,
        GPS = 14,
        /// <summary>
        /// Telnet (18) is declared before DBServer (15), so sorting by value differs from the order
        /// written here.
        /// </summary>
        Telnet = 18,
        DBServer = 15,
        QSocketServer = 19,
        WiFiDirect = 20,
        WebSocket = 21,
        QHWDataFrame = 22,
        WiFiHost = 23,
        Camera = 24
    }
}
