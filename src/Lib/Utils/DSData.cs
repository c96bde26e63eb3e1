/*
 * A data item contract with indexed get and set of double values, byte conversion and two type
 * IDs, plus the DSDataType codes.
 */
using System;
using GALRALIX.Lib.Collections;

namespace GALRALIX.Lib.Utils
{
    public interface IDSData : IDSHashtableSerializable
    {
        double GetValue(int p1 = 0, int p2 = 0);
        void SetValue(double v1, int p1 = 0, int p2 = 0);

        byte[] ToBytes();
        IDSData FromBytes(byte[] ba, uint data_info = 0);

        int DSDataType1ID { get; }
        int DSDataType2ID { get; }
    }

    /// <summary>
    /// Unknown and None are both 0. Single values take 21 to 36, Object takes 100, and collection
    /// types take 200 to 205. The numbers do not follow width: UInt16 is 25, UInt10 is 31.
    /// </summary>
    public enum DSDataType
    {
        Unknown = 0,
        None = 0,

        //Data Type - Single

        Byte = 21,
        Int16 = 22,
        Int32 = 23,
        Int64 = 24,
        UInt10 = 31,
        UInt12 = 32,
        UInt16 = 25,
        UInt24 = 33,
        UInt32 = 26,
        UInt64 = 27,
        Float32 = 28,
        Double64 = 29,
        RGBA32 = 30,
        Complex64 = 34,

        String = 35,
        DateTime = 36,
        Object = 100,

        //Data Type - Masive

        ChData = 200,
        ByteArray = 201,
        DoubleArray = 202,
        DSData = 203,

        JSON = 204,
        Hashtable = 205,
    }
}
