using System;
using System.Collections.Generic;
using System.IO;
using GALRALIX.Lib.Utils;
#if MONO
using System.Text;
#endif
#if DS_LIB1_INDEP_PROJECT
#else
using GALRALIX.DT.Lib2.Base;
#endif

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DTChannelDataBase : IDSChannelDataBase, IDSHashtableSerializable
    {
        public int DataChunkSize = -1;
        public int ArrayType = 1; //1 - ByteArray

        public bool EnableEmptyChunks = false;

        public double InvalidValue = -99999999.0;
        public double InvalidMin;
        public double InvalidMax;

        public long size = 0;
        public int buffer;

        public object thisLock = new object();

        public int offset_enable = 1;
        public int offset = 0;
        public int bytes_per_item = 8;
        public bool IsFixItemDataSize = true;
        public DSDataType data_type;
        public int data_type1 = 0;
        public int data_type2 = 0;
        public int[] offset_item_pointer = null;
        public int[] offset_item_sizes = null;
        public Stream fs = null;
        public string offsetfileName = "";
        public DTChannelDataBase()
        {
            ResetOffset();
        }
        public DTChannelDataBase(long l)
        {
            initValues(l);
        }

        ~DTChannelDataBase()
        {
            ResetOffset();
        }

        public virtual void Dispose()
        {
            initWithOffset(0, 0);
            ResetOffset();
        }

        public virtual double GetValue(long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            return InvalidValue;
        }
        public virtual void SetValue(double v, long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
        }
        public virtual void GetValues(IList<double> to_date, int to_start, int from_start, int size)
        {
        }
        public virtual void SetValues(IList<double> from_date, int from_start, int to_start, int size)
        {
        }
        public virtual IDSData GetObj(long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            return null;
        }
        public virtual void SetObj(IDSData v, long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
        }

        public virtual double GetSize(int dimension = 0)
        {
            if (dimension == 0) return (double)size;
            else if(dimension == 1) return GetSizeY();
            else if (dimension == 2) return GetSizeZ();
            else if (dimension == 3) return 1;
            return 0;
        }
        public virtual double GetSizeY()
        {
            return 1;
        }
        public virtual double GetSizeZ()
        {
            return 1;
        }
        public virtual void SetSize(long l)
        {
            if (l == GetSize())
                return;
            size = l;
        }
        public virtual void SetSizeY(long l)
        {
        }
        public virtual void SetSizeZ(long l)
        {
        }

        public virtual void initValues(long l)
        {
            ResetOffset();
            size = l;
        }
        public virtual int Dimensions
        {
            get
            {
                return 1;
            }
        }
        public virtual long GetLength(int dimension)
        {
            if (dimension == 0) return (long)GetSize();
            else if(dimension == 1) return (long)GetSizeY();
            else if(dimension == 2) return (long)GetSizeZ();
            else if(dimension == 3) return 1;
            return 0;
        }
        public virtual Array CopyToArray()
        {
            return null;
        }

        public virtual string ToXML()
        {
            return (string)(DSStringBuilder)"";
        }

        public virtual void SetInvalidValue(double invalidValue, double invalidMin, double invalidMax)
        {
            InvalidMin = invalidMin;
            InvalidMax = invalidMax;
            InvalidValue = invalidValue;
        }
        public virtual void SetBufferSize(int b)
        {
            buffer = b;
        }
        public virtual int GetBufferSize()
        {
            return buffer;
        }

        //----------------------------------------------------------------------------
        public virtual double GetOffsetValue(long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            byte[] ba = GetOffsetValueBytes(i, i1, i2, i3);
            return GetValueFromBytes(ba);
        }
        public virtual void SetOffsetValue(double v, long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            byte[] ba = GetBytesFromValue(v);
            SetOffsetValueBytes(ba, i, i1, i2, i3);
        }
        public virtual byte[] GetBytesFromValue(double d)
        {
            return null;
        }
        public virtual double GetValueFromBytes(byte[] ba)
        {
            if (ba == null || ba.Length == 0) return InvalidValue;
            return 0;
        }
        //----
        public virtual IDSData GetOffsetObj(long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            byte[] ba = GetOffsetValueBytes(i, i1, i2, i3);
            return GetObjFromBytes(ba);
        }
        public virtual void SetOffsetObj(IDSData v, long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            byte[] ba = GetBytesFromObj(v);
            SetOffsetValueBytes(ba, i, i1, i2, i3);
        }
        public virtual byte[] GetBytesFromObj1(IDSData d)
        {
            if (d == null) return null;
            byte[] ba = d.ToBytes();
            if (ba == null) return null;
            if (offset_enable == 1 && ba.Length != bytes_per_item) return null;
            return ba;
        }
        public virtual byte[] GetBytesFromObj(IDSData d)
        {
            if (IsFixItemDataSize) return GetBytesFromObj1(d);

            if (d == null) return null;
            byte[] ba = d.ToBytes();
            if (ba == null) return null;
            int sz = ba.Length;
            if (offset_enable == 1) sz = bytes_per_item - 8;
            if (ba.Length > sz) return null;
            if (ba.Length <= sz)
            {
                byte[] ba1 = new byte[sz + 8];
                byte[] bsz = BitConverter.GetBytes((uint)ba.Length);
                for (int i = 0; i < bsz.Length; i++)
                { ba1[i] = bsz[i]; }
                bsz = BitConverter.GetBytes((UInt16)d.DSDataType1ID);
                for (int i = 0; i < bsz.Length; i++)
                { ba1[i + 4] = bsz[i]; }
                bsz = BitConverter.GetBytes((UInt16)d.DSDataType2ID);
                for (int i = 0; i < bsz.Length; i++)
                { ba1[i + 6] = bsz[i]; }
                for (int i = 0; i < ba.Length; i++)
                { ba1[i + 8] = ba[i]; }
                ba = ba1;
            }
            return ba;
        }
        public virtual IDSData GetObjFromBytes1(Byte[] ba, int data_type1_id, int data_type2_id)
        {
            if (ba == null || ba.Length == 0) return null;
            IDSData d = DSDataTools.CreateObj(data_type1_id, data_type2_id);
            d.FromBytes(ba, (uint)0);
            return d;
        }
        public virtual IDSData GetObjFromBytes(Byte[] ba)
        {
            if (IsFixItemDataSize) return GetObjFromBytes1(ba, this.data_type1, this.data_type2);

            if (ba == null || ba.Length < 8) return null;
            int sz = (int)BitConverter.ToUInt32(ba, (int)0);
            if (sz > ba.Length - 8) sz = ba.Length - 8;
            int type_id = BitConverter.ToUInt16(ba, (int)4);
            if (type_id <= 0) type_id = this.data_type1;
            int type_id1 = BitConverter.ToUInt16(ba, (int)6);
            if (type_id1 <= 0) type_id1 = this.data_type2;
            byte[] ba1 = new Byte[sz];
            for (int i = 0; i < sz; i++) ba1[i] = ba[i + 8];
            return GetObjFromBytes1(ba1, type_id, type_id1);
        }

        public virtual void ResetOffset()
        {
            if (fs != null)
            {
                Stream fs1 = fs;
                fs = null;
                lock (thisLock)
                {
                    try
                    {
                        fs1.Close();
                        fs1.Dispose();
                    }
                    catch { }
                    fs1 = null;
                }
                fs = null;

                try
                {
#if DS_LIB1_INDEP_PROJECT
#elif SETUP_PROJECT
#else
                    if ((offsetfileName ?? "") != "")
                    {
                        System.IO.File.Delete(offsetfileName);
                        offsetfileName = "";
                    }
#endif
                }
                catch { }
            }
            offset_item_pointer = null;
            offset_item_sizes = null;
            offset = 0;
        }

        public virtual void initWithOffset(long offset1, long l)
        {
            ResetOffset();
            SetSize(1);

            if (fs == null)
            {
                try
                {
                    if ((offsetfileName ?? "") == "")
                    {
#if DS_LIB1_INDEP_PROJECT
                        offsetfileName = "";
#else
                        offsetfileName = GALRALIX.Lib.Utils.DSStorageUtils.GetApplicationDataFilePath("DTS_" + GALRALIX.Lib.Utils.DSConvert.Random(9999, 9999999).ToString() + ".dat", null);
#endif
                    }
                        
                    fs = GALRALIX.Lib.Utils.DSStorageUtils.OpenFileSync(offsetfileName, FileAccess.ReadWrite, 1);
                }
                catch (Exception)
                {
                    offset = 0;
                    fs = null;
                    return;
                }
            }
            lock (thisLock)
            {
                if (offset_enable == 2)
                {
                    offset_item_pointer = new int[offset1];
                    offset_item_sizes = new int[offset1];
                }
                else
                {
                    int chunk_item_size = bytes_per_item;
                    int szy = (int)GetSizeY();
                    int szz = (int)GetSizeZ();
                    fs.SetLength(offset1);
                }
            }
            this.offset = (int)offset1;
            SetSize((long)l);
        }

        public virtual void SetOffset(int m)
        {
            if (m > GetSize()) m = (int)GetSize();
            if (m <= 0 || offset_enable <= 0)
            {
                ResetOffset();
                return;
            }
            if (m == offset)
            {
                offset = m;
                return;
            }
            if (m < offset)
            {
                int mo = offset;
                SetOffsetSize(m);

                lock (thisLock)
                {
                    int q = (int)0;
                    int szy = (int)this.GetSizeY();
                    int szz = (int)this.GetSizeZ();
                    for (int i = m; i < mo; i++)
                    {
                        for (int j = 0; j < szy; j++)
                        {
                            for (int k = 0; k < szz; k++)
                            {
                                this.SetValue(GetOffsetValue(i, j, k, q), i, j, k, q);
                            }
                        }
                    }
                    if (offset_enable == 2)
                    {
                        int[] offset_item_pointer1 = new int[m * szy * szz];
                        int[] offset_item_sizes1 = new int[m * szy * szz];
                        for (int i = 0; i < offset_item_pointer1.Length; i++)
                        {
                            offset_item_pointer1[i] = -1;
                            offset_item_sizes1[i] = -1;
                        }
                        if (offset_item_pointer != null)
                        {
                            for (int i = 0; i < offset_item_pointer.Length; i++)
                            {
                                if (i >= offset_item_pointer1.Length) break;
                                offset_item_pointer1[i] = offset_item_pointer[i];
                                offset_item_sizes1[i] = offset_item_sizes[i];
                            }
                        }
                        offset_item_pointer = offset_item_pointer1;
                        offset_item_sizes = offset_item_sizes1;
                    }
                }
                offset = m;
                return;
            }
            if (fs == null)
            {
                try
                {
                    if ((offsetfileName ?? "") == "")
                    {
#if DS_LIB1_INDEP_PROJECT
                        offsetfileName = "";
#else
                        offsetfileName = GALRALIX.Lib.Utils.DSStorageUtils.GetApplicationDataFilePath("DTS_" + GALRALIX.Lib.Utils.DSConvert.Random(9999, 9999999).ToString() + ".dat", null);
#endif
                    }
                    fs = GALRALIX.Lib.Utils.DSStorageUtils.OpenFileSync(offsetfileName, FileAccess.ReadWrite, 1);
                }
                catch (Exception)
                {
                    offset = 0;
                    fs = null;
                    return;
                }
            }
            if (fs != null)
            {
                lock (thisLock)
                {
                    int szy = (int)this.GetSizeY();
                    int szz = (int)this.GetSizeZ();
                    if (offset_enable == 2)
                    {
                        int[] offset_item_pointer1 = new int[m * szy * szz];
                        int[] offset_item_sizes1 = new int[m * szy * szz];
                        for (int i = 0; i < offset_item_pointer1.Length; i++)
                        {
                            offset_item_pointer1[i] = -1;
                            offset_item_sizes1[i] = -1;
                        }
                        if (offset_item_pointer != null)
                        {
                            for (int i = 0; i < offset_item_pointer.Length; i++)
                            {
                                if (i >= offset_item_pointer1.Length) break;
                                offset_item_pointer1[i] = offset_item_pointer[i];
                                offset_item_sizes1[i] = offset_item_sizes[i];
                            }
                        }
                        offset_item_pointer = offset_item_pointer1;
                        offset_item_sizes = offset_item_sizes1;
                    }
                    else
                    {
                        long l = (long)(bytes_per_item * m * GetSizeY() * GetSizeZ());
                        if (fs.Length < l)
                        {
                            fs.SetLength(l);
                        }
                    }
                    int q = (int)0;
                    for (int i = offset; i < m; i++)
                    {
                        for (int j = 0; j < szy; j++)
                        {
                            for (int k = 0; k < szz; k++)
                            {
                                SetOffsetValue(GetValue(i, j, k, q), i, j, k, q);
                            }
                        }
                    }
                    SetOffsetSize(m);
                    offset = m;
                }
            }
        }
        public virtual void SetOffsetSize(int m)
        {
        }

        public virtual byte[] GetOffsetValueBytes(long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            int sz = 0;
            int ptr = 0;
            byte[] ba1 = null;
            if (offset_enable == 2)
            {
                int offset = (int)(i * (int)GetSizeY()* (int)GetSizeZ() + i1* (int)GetSizeZ() + i2);
                if (offset_item_pointer == null || offset >= offset_item_pointer.Length) return null;
                ptr = offset_item_pointer[offset];
                sz = offset_item_sizes[offset];
                if (ptr < 0 || sz <= 0) return null;
                ba1 = new byte[sz];
            }
            else
            {
                sz = bytes_per_item;
                ptr = (int)(bytes_per_item * (i * GetSizeY() * GetSizeZ() + i1 * GetSizeZ() + i2));
                ba1 = new byte[sz];
            }
            if (ba1 == null || ba1.Length == 0) return null;
            try
            {
                if (fs.Position != ptr) fs.Seek(ptr, SeekOrigin.Begin);
                fs.Read(ba1, 0, sz);
                return ba1;
            }
            catch
            {
                return null;
            }
        }
        public virtual void SetOffsetValueBytes(byte[] ba, long i, long i1 = (long)0, long i2 = (long)0, long i3 = (long)0)
        {
            if (ba == null) return;

            if (offset_enable == 2)
            {
                int offset = (int)(i * (int)GetSizeY()* (int)GetSizeZ() + i1* (int)GetSizeZ() + i2);
                if (offset_item_pointer == null || offset >= offset_item_pointer.Length) return;
                if (fs.Position != fs.Length) fs.Seek(0, SeekOrigin.End);
                offset_item_pointer[offset] = (int)(fs.Position);
                fs.Write(ba, 0, ba.Length);
                offset_item_sizes[offset] = ba.Length;
            }
            else
            {
                int ptr = (int)(bytes_per_item * (i * GetSizeY() * GetSizeZ() + i1 * GetSizeZ() + i2));
                if (fs.Position != ptr) fs.Seek(ptr, SeekOrigin.Begin);
                fs.Write(ba, 0, ba.Length);
            }
        }

        //----------------------------------------------------------------------------
        public virtual DSHashtable ToHashtable()
        {
            DSHashtable hashTable = new DSHashtable();
            hashTable["ClassType"] = "" + this.GetType().ToString();
            hashTable["Size"] = GetSize();
            if (GetSizeY() != 1)
            {
                hashTable["SizeY"] = GetSizeY();
            }
            if (GetSizeZ() != 1)
            {
                hashTable["SizeZ"] = GetSizeZ();
            }
            if(offset != 0)
                hashTable["Offset"] = offset;

            return hashTable;
        }
        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null) return;
            double sz = GetSize();
            double sz1 = GetSizeY(); ;
            double sz2 = GetSizeZ(); ;
            if (ht.ContainsKey("Size")) sz = DSConvert.ToDouble(ht["Size"], 0);
            if (ht.ContainsKey("SizeY")) sz1 = DSConvert.ToDouble(ht["SizeY"], 0);
            if (ht.ContainsKey("SizeZ")) sz2 = DSConvert.ToDouble(ht["SizeZ"], 0);
            if (ht.ContainsKey("Offset")) offset = DSConvert.ToInt(ht["Offset"], 0);
        }
        public static DTChannelDataBase FromHashtableObj(IDSHashtable ht)
        {
            if (ht == null) return null;
            DTChannelDataBase p = null;
            string stype = ht["ClassType"]?.ToString()??"";
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData")
            {
                p = new DTChannelData();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData1DDouble")
            {
                p = new DTChannelData1DDouble();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData1DByte")
            {
                p = new DTChannelData1DByte();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData1DUInt16")
            {
                p = new DTChannelData1DUInt16();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData1DInt32")
            {
                p = new DTChannelData1DInt32();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData1DFloat32")
            {
                p = new DTChannelData1DFloat32();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData2D")
            {
                p = new DTChannelData2D();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData2DDouble")
            {
                p = new DTChannelData2DDouble();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData2DByte")
            {
                p = new DTChannelData2DByte();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData2DUInt16")
            {
                p = new DTChannelData2DUInt16();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData2DInt32")
            {
                p = new DTChannelData2DInt32();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData2DFloat32")
            {
                p = new DTChannelData2DFloat32();
            }
            else
            if(stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData1DTrend")
            {
                p = new DTChannelData1DTrend();
            }

            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData3D")
            {
                p = new DTChannelData3D();
            }
            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData3DDouble")
            {
                p = new DTChannelData3DDouble();
            }
            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData3DByte")
            {
                p = new DTChannelData3DByte();
            }
            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData3DUInt16")
            {
                p = new DTChannelData3DUInt16();
            }
            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData3DInt32")
            {
                p = new DTChannelData3DInt32();
            }
            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData3DFloat32")
            {
                p = new DTChannelData3DFloat32();
            }

            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData1DObj")
            {
                p = new DTChannelData1DObj();
            }
            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData2DObj")
            {
                p = new DTChannelData2DObj();
            }
            else
            if (stype == "GALRALIX.DT.Lib1.DO.Signal.DTChannelData3DObj")
            {
                p = new DTChannelData3DObj();
            }
            else
            if (stype == "")
            {
                p = new DTChannelData();
            }
            else
            {
                try
                {
                    System.Type t = System.Type.GetType(stype);
                    if (t != null && typeof(DTChannelDataBase).IsAssignableFrom(t))
                        p = (DTChannelDataBase)System.Activator.CreateInstance(t);
                } catch { p = null; }
            }
            if (p != null) p.FromHashtable(ht);
            return p;
        }

    }
}
