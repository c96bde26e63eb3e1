/*
 * Channel helpers for the continuous engine. Two static wrappers forward to DTQHWChannelTools, and
 * SetupChannelChunkSize picks a storage class for a channel and configures chunking. SetFilters2
 * builds a filter from a channel's settings and stores it in filters2 under "ch:<code>:filter1",
 * where CalculateFilters2 finds it and applies it to one sample. GetChannelSize and CalcDivide are
 * small numeric helpers.
 */
using System;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Utils;


namespace GALRALIX.DT.Proc
{
    public partial class DTHRContinuesEngine: DTObjectBase
    {

        public static DTChannel AddChannel(DTChannel chE, string ch_code, DTSignal signal, DSHashtableChannel channels, int replaceIfExist)
        {
            return DTQHWChannelTools.AddChannel(chE, ch_code, signal, channels, replaceIfExist);
        }

        public static DTChannel SetupChannelData(DTChannel chE, double data_chunk_size_sec, double buffer_size, double invalid_value = 0, double  invalid_min = 0, double invalid_max = 0, long size_x = 0, long size_y = 1, long size_z = 1)
        {
            return DTQHWChannelTools.SetupChannelData(chE, data_chunk_size_sec, buffer_size, invalid_value, invalid_min, invalid_max, size_x, size_y, size_z);
        }

        public static DTChannel SetupChannelChunkSize(DTChannel chE, double data_chunk_size_sec)
        {
            // Mode 2 is checked before the data type; Int16 channels get Int32 storage, and a type
            // matching no branch keeps the existing data object, which the chunk block below then
            // uses.
            if (chE.mode == 2)
            {
                chE.data = new DTChannelData2DByte(0, 64);
            }
            else if (chE.data_type == DSDataType.Byte)
            {
                chE.data = new DTChannelData1DByte();
            }
            else if (chE.data_type == DSDataType.UInt16 || chE.data_type == DSDataType.UInt12 || chE.data_type == DSDataType.UInt10)
            {
                chE.data = new DTChannelData1DUInt16();
            }
            else if (chE.data_type == DSDataType.Int16)
            {
                chE.data = new DTChannelData1DInt32();
            }
            else if (chE.data_type == DSDataType.Int32)
            {
                chE.data = new DTChannelData1DInt32();
            }
            else if (chE.data_type == DSDataType.Float32)
            {
                chE.data = new DTChannelData1DFloat32();
            }

            // The chunk length in samples is the frequency times the seconds, truncated; for
            // example, 250 Hz and 2.5 s give 625.
            if (data_chunk_size_sec > 0)
            {
                chE.data_chunk_size = (int)(chE.frequency * data_chunk_size_sec);
                chE.data.EnableEmptyChunks = true;
                chE.data.DataChunkSize = chE.data_chunk_size;
                chE.data.offset_enable = 0;
            }
            return chE;
        }

        public void SetFilters2(DTChannel chE, string ch_code)
        {
            IDTQFilter qFilter = null;
            if (chE == null)
            {
                return;
            }


            // A type of 0 or less leaves the channel without a filter, and the settings string is
            // read only for a positive type.
            int fType = DSConvert.ToInt(DTDefinitions.G(DSC).GetChannelSetting(chE.ch_cattype, chE.ch_type1, "filter1_type", 1), 0);
            if (fType > 0)
            {
                string fSet = DSConvert.GetString(DTDefinitions.G(DSC).GetChannelSetting(chE.ch_cattype, chE.ch_type1, "filter1_settings", 1));
                qFilter = DTQFilterCreator.GetFilter(fType, fSet, chE);
                // The type and settings are stored on the channel only when a filter was built; a
                // filter already under the same key is replaced.
                if (qFilter != null)
                {
                    if (filters2 == null)
                    {
                        filters2 = new DSHashtable<IDTQFilter>();
                    }
                    filters2["ch:" + ch_code + ":" + "filter1"] = qFilter;
                    chE.filter1_type = fType;
                    chE.filter1_settings = fSet;
                }
            }
        }

        /// <summary>
        /// The key has to match the one built in SetFilters2; Calculate1 discards the filter's
        /// delay, so values come back unshifted.
        /// </summary>
        public double CalculateFilters2(string ch_code, long index, double value)
        {
            DSHashtable<IDTQFilter> filters = this.filters2;
            if (filters == null)
            {
                return value;
            }

            // When the lookup yields null, the value is returned unchanged.
            IDTQFilter filter = filters["ch:" + ch_code + ":" + "filter1"];
            if (filter != null)
            {
                value = filter.Calculate1(value, index);
            }
            return value;
        }

        public double GetChannelSize(DTChannel ch)
        {
            if (ch == null)
            {
                return 0;
            }

            // Outside continuous mode the plain size is used; in continuous mode the continuous
            // size SizeC is used.
            if (ContinuesMode == false)
            {
                return ch.Size;
            }
            else
            {
                return ch.SizeC;
            }
        }

        /// <summary>
        /// When d1 equals d the result is 1, even when both are 0, where plain division would give
        /// NaN; a d1 of 1 returns d as is. Other zero divisors follow floating-point rules, so
        /// CalcDivide(3, 0) is positive infinity.
        /// </summary>
        public static double CalcDivide(double d, double d1)
        {
            if (d1 == 1)
            {
                return d;
            }
            else if (d1 == d)
            {
                return 1;
            }
            return d / d1;
        }

   }

}
