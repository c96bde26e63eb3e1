/*
 * Exposes a 3D channel data store as 3D graph model data, adding a Z index and a T axis scale to
 * the 2D counterpart. Index access rejects an i outside dataXSize and stretches it by dataXScale
 * to a channel column, while Y and Z pass through unchanged. Coordinate reads map x, y and z to
 * indices through OScale or RScale and return raw * VScale + V. Unlike the raw index path, the
 * coordinate reads always use dataCH.GetValue, with no branch for nested IDSData items. The DataCH
 * setter and the size getters keep all three cached sizes in step with the channel.
 */
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DSGVModelData3DChannel : DSGVModelData3D
    {
        /// <summary>
        /// The field is assigned directly, so the cached sizes are not taken from this initial
        /// DTChannelData3D until DataCH is set or a size getter runs.
        /// </summary>
        protected DTChannelDataBase dataCH = new DTChannelData3D();

        public DSGVModelData3DChannel(IDSContext context) : base(context)
        {
            dataType = DSDataType.ChData;
        }

        public DSGVModelData3DChannel()
        {
            dataType = DSDataType.ChData;
        }

        public DSGVModelData3DChannel(DSDataType dataT, DSDataType data1T, DSDataType data2T) :
                       base(DSDataType.ChData, data1T, data2T)
        {
            dataType = DSDataType.ChData;
        }

        public DSGVModelData3DChannel(DTChannelDataBase ch)
        {
            DataCH = ch;
            dataType = DSDataType.ChData;
        }

        /// <summary>
        /// Carries the T axis start, step and label into RScale, along with X, Y, Z and V.
        /// </summary>
        public DSGVModelData3DChannel(DTChannel ch)
        {
            DataCH = ch.data;

            dataType = DSDataType.ChData;
            ChCatType = (int)ch.ch_cattype;
            ChType1 = ch.ch_type1;
            RDataType = ch.data_type;
            RDataType1 = ch.data_type1;
            RDataType2 = ch.data_type2;
            RScale.X = ch.XStart;
            RScale.XScale = ch.XStep;
            RScale.Y = ch.YStart;
            RScale.YScale = ch.YStep;
            RScale.Z = ch.ZStart;
            RScale.ZScale = ch.ZStep;
            RScale.T = ch.TStart;
            RScale.TScale = ch.TStep;
            RScale.V = ch.VStart;
            RScale.VScale = ch.VStep;

            InvalidValue = ch.invalid_value;
            InvalidMax = ch.invalid_max;
            InvalidMin = ch.invalid_min;

            // Converts Min and Max to raw units; for example, VStart 0, VStep 0.25 and ch.Max 3
            // give 12.
            Min = (ch.Min - ch.VStart) / ch.VStep;
            Max = (ch.Max - ch.VStart) / ch.VStep;
            RScale.XLabel = ch.XLabel;
            RScale.YLabel = ch.YLabel;
            RScale.ZLabel = ch.ZLabel;
            RScale.TLabel = ch.TLabel;
            RScale.VLabel = ch.VLabel;

        }


        /// <summary>
        /// Clears the channel before base cleanup, so IsDataEmpty returns true afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            dataCH = null;
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// For one-dimensional DSData channels, i1 and i2 both index inside the IDSData item at
        /// column i, and a null item yields InvalidValue. For other channels, all three indices go
        /// to dataCH.GetValue, with i already scaled by dataXScale.
        /// </summary>
        public override double GetRawValue(long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= dataXSize)
                return InvalidValue;

            if (dataXScale != 1.0)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                if (dataCH.data_type == DSDataType.DSData && dataCH.Dimensions == 1)
                {
                    IDSData d0 = (IDSData)dataCH.GetObj(i, 0, 0, 0);
                    if (d0 != null)
                        return d0.GetValue((int)i1, (int)i2);
                }
                else
                return dataCH.GetValue(i, i1, i2, 0);
            }
            return InvalidValue;
        }

        public override void SetRawValue(double v, long i, long i1 = 0, long i2 = 0)
        {
            if (i < 0 || i >= dataXSize)
                return;

            if (dataXScale != 1.0)
            {
                i = (int)(i * dataXScale);
            }
            if (dataType == DSDataType.ChData)
            {
                // A write goes inside the nested item only when i1 or i2 is positive. The index
                // (i, 0, 0) writes to the channel itself.
                if (dataCH.data_type == DSDataType.DSData && dataCH.Dimensions == 1 && (i1 > 0 || i2 > 0))
                {
                    IDSData d0 = (IDSData)dataCH.GetObj(i, 0, 0, 0);
                    if (d0 != null)
                        d0.SetValue(v, (int)i1, (int)i2);
                }
                else
                    dataCH.SetValue(v, i, i1, i2, 0);
            }
        }
        /// <summary>
        /// The target array is dataXSize by dataYSize by dataZSize, taken from the cached fields.
        /// Channel classes not listed give null.
        /// </summary>
        public override double[,,] GetData()
        {
            if (dataType == DSDataType.ChData)
            {
                if (dataCH is DTChannelData3DDouble)
                    return ((DTChannelData3DDouble)dataCH).CopyToArray(new double[dataXSize, dataYSize, dataZSize]);
                if (dataCH is DTChannelData3DByte)
                {
                    return ((DTChannelData3DByte)dataCH).CopyToArray(new double[dataXSize, dataYSize, dataZSize]);
                }
                if (dataCH is DTChannelData3DUInt16)
                    return ((DTChannelData3DUInt16)dataCH).CopyToArray(new double[dataXSize, dataYSize, dataZSize]);
                if (dataCH is DTChannelData3DInt32)
                    return ((DTChannelData3DInt32)dataCH).CopyToArray(new double[dataXSize, dataYSize, dataZSize]);
                if (dataCH is DTChannelData3DFloat32)
                    return ((DTChannelData3DFloat32)dataCH).CopyToArray(new double[dataXSize, dataYSize, dataZSize]);

                return null;
            }
            else
                return null;
        }
        public override void SetData(double[,,] dd)
        {
        }
        public override bool IsDataEmpty()
        {
            if (dataType == DSDataType.ChData)
                return (dataCH == null);
            return true;
        }

        /// <summary>
        /// For example, Z 0, ZScale 2 and z 7 give 3.5. That passes a bound of 4 and is read as
        /// layer 3 after the int cast. Only x is scaled by dataXScale.
        /// </summary>
        public override double GetData(double x, double y, double z)
        {
            x = (x - OScale.X) / OScale.XScale;
            y = (y - OScale.Y) / OScale.YScale;
            z = (z - OScale.Z) / OScale.ZScale;

            if (dataXScale != 1.0)
            {
                x = (int)(x * dataXScale);
            }

            if (dataType == DSDataType.ChData)
            {
                // Bounds use the channel's own sizes. A null channel exits before any of them is
                // queried.
                if (dataCH == null || dataCH.GetSize(0) <= x || dataCH.GetSizeY() <= y || dataCH.GetSizeZ()<=z)
                    return InvalidValue;
                if (x < 0 || y < 0 || z<0)
                    return InvalidValue;
                return dataCH.GetValue((int)x, (int)y, (int)z, 0) * OScale.VScale + OScale.V;
            }
            return InvalidValue;
        }
        /// <summary>
        /// Follows the same path as GetData(x, y, z), but through RScale; the T entries of RScale
        /// take no part in the lookup.
        /// </summary>
        public override double GetRData(double x, double y, double z)
        {
            x = (x - RScale.X) / RScale.XScale;
            y = (y - RScale.Y) / RScale.YScale;
            z = (z - RScale.Z) / RScale.ZScale;

            if (dataXScale != 1.0)
            {
                x = (int)(x * dataXScale);
            }

            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null || dataCH.GetSize(0) <= x || dataCH.GetSizeY() <= y || dataCH.GetSizeZ() <= z)
                    return InvalidValue;
                if (x < 0 || y < 0 || z < 0)
                    return InvalidValue;
                return dataCH.GetValue((int)x, (int)y, (int)z, 0) * RScale.VScale + RScale.V;
            }
            return InvalidValue;
        }

        /// <summary>
        /// Y and Z are applied to the channel before X. dataXSize keeps x1 in view units, while the
        /// channel receives x1 * dataXScale.
        /// </summary>
        public override void SetDataSize(int x1, int y, int z)
        {
            int x = x1;
            if (dataType == DSDataType.ChData)
            {
                if (dataCH == null)
                    return;
                if (dataXScale != 1.0)
                {
                    x = (int)(x * dataXScale);
                }
                dataCH.SetSizeY(y);
                dataCH.SetSizeZ(z);
                dataCH.SetSize(x);
                dataXSize = x1;
                dataYSize = y;
                dataZSize = z;
            }
        }
        
        public override void InitComponent()
        {
            base.InitComponent();
        }

        public override long DataXSize
        {
            get
            {
                if (dataType == DSDataType.ChData && dataCH != null)
                {
                    dataXSize = (long)(dataCH.GetSize(0) / dataXScale);
                }
                return dataXSize;
            }
            // value is stored even when SetDataSize did nothing because no channel was attached.
            set
            {
                SetDataSize((int)value, (int)dataYSize, (int)dataZSize);
                dataXSize = value;
            }
        }
        
        public override long DataYSize
        {
            get
            {
                if (dataType == DSDataType.ChData && dataCH != null)
                {
                    dataYSize = dataCH.GetLength(1);
                }
                return dataYSize;
            }
            set
            {
                SetDataSize((int)dataXSize, (int)value, (int)dataZSize);
                dataYSize = value;
            }
        }

        /// <summary>
        /// Z, like Y, is read straight from the channel's dimension 2 without scaling.
        /// </summary>
        public override long DataZSize
        {
            get
            {
                if (dataType == DSDataType.ChData && dataCH != null)
                {
                    dataZSize = dataCH.GetLength(2);
                }
                return dataZSize;
            }
            set
            {
                SetDataSize((int)dataXSize, (int)dataYSize, (int)value);
                dataZSize = value;
            }
        }
        /// <summary>
        /// Refreshes all three cached sizes from the channel. Null sets them to 0, so every index
        /// fails the range checks.
        /// </summary>
        public virtual DTChannelDataBase DataCH
        {
            get { return dataCH; }
            set {
                dataCH = value;
                if (dataCH != null)
                {
                    dataYSize = dataCH.GetLength(1);
                    dataZSize = dataCH.GetLength(2);
                    dataXSize = (long)(dataCH.GetSize(0) / dataXScale);
                }
                else
                {
                    dataYSize = 0;
                    dataZSize = 0;
                    dataXSize = 0;
                }
            }
        }

        public override DSGVModelData Copy()
        {
            DSGVModelData3DChannel g2 = new DSGVModelData3DChannel();
            g2 = (DSGVModelData3DChannel) CopyTo(g2);
            
            return g2; 
        }

        /// <summary>
        /// The target receives the same channel object by reference, so both models read and write
        /// the same values. A target of another class is returned without it.
        /// </summary>
        public override DSGVModelData CopyTo(DSGVModelData g2)
        {
            DSGVModelData3DChannel g1 = this;
            g2 = base.CopyTo(g2);
            if (!(g2 is DSGVModelData3DChannel))
                return g2;
            DSGVModelData3DChannel g3 = (DSGVModelData3DChannel)g2;
            g3.DataCH = g1.DataCH;
            return g3;

        }
        /// <summary>
        /// Stores the runtime type name. The channel is stored only while dataType is ChData, with
        /// an explicit null when none is attached.
        /// </summary>
        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["ClassType"] = this.GetType().ToString();

            if (dataType == DSDataType.ChData)
            {
                if (dataCH != null)
                {
                    ht["DataCH"] = dataCH.ToHashtable();
                }
                else
                    ht["DataCH"] = null;
            }
            return ht;
        }

        /// <summary>
        /// A missing key leaves the channel unchanged, and a null or non-hashtable value clears it.
        /// The setter recomputes the cached sizes.
        /// </summary>
        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null)
                return;
            if (dataType == DSDataType.ChData)
            {
                if (ht.ContainsKey("DataCH"))
                {
                    if (ht["DataCH"] != null && ht["DataCH"] is IDSHashtable)
                        DataCH = DTChannelDataBase.FromHashtableObj((IDSHashtable)ht["DataCH"]);
                    else
                        DataCH = null;
                }
            }
        }
    }
}
