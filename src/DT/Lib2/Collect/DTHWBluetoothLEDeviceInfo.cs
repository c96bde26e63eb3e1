/*
 * A struct of fields for one Bluetooth LE device and its last heart rate; assignment copies every
 * field.
 */
using System;

namespace GALRALIX.DT.Lib2.Collect
{
    public struct DTHWBluetoothLEDeviceInfo
    {
        public String Manufacturer;

        public String Name;
        public string BodySensorLocation;

        public double HeartRate;
        public Int64 HeartRate_LastTimestamp;
    }
}
