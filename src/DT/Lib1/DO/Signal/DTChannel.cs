/*
 * Holds one channel of sampled values (1D, 2D or 3D, or trend) with its metadata in public fields,
 * and hands sample storage to the DTChannelDataBase in data. When EnableAutoVStep is set, the
 * scalar getters, setters and indexers convert between stored raw values and scaled values using
 * VStep and VStart, and treat anything IsInvalidValue rejects as invalid. The range copy methods
 * and the object accessors skip that conversion. Range methods turn time-based DSRange values into
 * sample indices with the channel frequency and resolve reserved negative codes against Size and
 * SizeC; GetSlice and PercentNotEmpty build on them. DoCopy1 copies metadata, DoCopy also chooses
 * a storage class through GetChannelData, and ToXML writes metadata and then lets storage append
 * its own XML; most members use data without a null check, so it must stay non-null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.Util;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    /// <summary>
    /// Besides the channel interface, the members at the end give list-style access: reading,
    /// indexer writes and Clear work, while the other list edits throw NotSupportedException.
    /// </summary>
    public class DTChannel : IDSChannel<double>
    {
        /// <summary>
        /// GetChannelData reads this to pick the storage family; values outside 0 to 4 leave the
        /// storage as it is there.
        /// </summary>
        public int mode = 1; // режим 0,1 - 1D, 2 - 2D, 3 - 3D, 4 - trend
        public int group2 = -1; // id конволюции каналов
        public int view_type = 1;
        public int view_type1 = 1;
        public int hwremote_level = 1;
        public int datetime_mode = 1;
        public string name;
        /// <summary>
        /// Sample count last set by initData, initDataWithBuffer, initDataWithOffset, SetSize or
        /// DoCopy. Size, XSize and Count read storage instead, and within this class the field is
        /// read only when ToXML writes the size element.
        /// </summary>
        private long size;
        /// <summary>
        /// ch_cattype and ch_type1 are combined by the ChannelType property on every read.
        /// </summary>
        public DTChCatType ch_cattype;	public int ch_type1;    public int ch_type2;
        public int channel_type_ref1;         public int channel_type_ref2; 
        public int group;    public int status;    public int status1;    public int view_type_collect=0;
        public double frequency;
        /// <summary>
        /// bit is refreshed from DSConvert.GetDataTypeInfo only by the DataType setter; assigning
        /// data_type directly, as DoCopy1 does, leaves bit as it was unless it is copied too.
        /// </summary>
        public DSDataType data_type;	public int data_type1;    public int data_type2;   public int bit;
        public int pos;
        public double XStep = 1;
        public double YStep = 1;
        public double ZStep = 1;
        public double TStep = 1;
        /// <summary>
        /// With EnableAutoVStep, a stored value d reads as d * VStep + VStart; with the commented
        /// 20 / 65535 and VStart -10, raw 0 reads as -10 and raw 65535 as +10.
        /// </summary>
        public double VStep = 1; // уровень преобразования из АЦП в напряжение 20 / 65535
        /// <summary>
        /// Storage is created as DTChannelData by initData when missing, or replaced by
        /// GetChannelData inside DoCopy; almost every accessor below calls it without checking for
        /// null.
        /// </summary>
        public DTChannelDataBase data;
        public DSDateTime StartDate;
        public string param;
        /// <summary>
        /// Written only by SetSizeC; CalcRangeIndex and CalcRangeTime use it when a range bound
        /// holds the code -2147483645.
        /// </summary>
        private double sizeC;
        public double XStart;
        public double YStart;
        public double ZStart;
        public double TStart;
        /// <summary>
        /// Kept here rather than in storage: SetSizeT writes it, TSize reads it, and GetSize and
        /// GetLength return it for dimension 3.
        /// </summary>
        public double sizeT;
        public double VStart; // низ шкалы АЦП -10
        public DSUnitType xlabel_type;
        public string XLabel = "";
        public DSUnitType ylabel_type;
        public string YLabel = "";
        public DSUnitType zlabel_type;
        public string ZLabel = "";
        public DSUnitType tlabel_type;
        public string TLabel = "";
        public DSUnitType vlabel_type;
        public string VLabel = "";
        public DSColor graph_color;
        /// <summary>
        /// The scaled setters also write this value in place of MaxValue, NaN or infinity, so later
        /// reads see those as invalid. SetInvalidValue keeps it in step with storage.
        /// </summary>
        public double invalid_value = -9.9999999E+7; // Значение в массиве, которое определяет что значение невалидно
        public double Min;
        public double Max;
        /// <summary>
        /// Together with invalid_max this forms a closed valid range for IsInvalidValue; equal
        /// bounds, as in the default 0 and 0, switch the range test off.
        /// </summary>
        public double invalid_min;
        public double invalid_max;
        public double filters_high_pass;
        public double filters_low_pass;
        public double filters_notch;
        public int filter1_type;
        public int filter2_type;
        public int view_filter_type;
        public int average_filter_type;
        public string filter1_settings;
        public string filter2_settings;
        public string view_filter_settings;
        public string average_filter_settings;
        public int sensor_type = 1;
        public int sensor_type1 = 1;
        public int source_type = 1;
        public double amplification;
        public string sensor_name;
        public string source_name;
        public string filter_name;
        public string channel_code;
        public string name_code;
        public double zoom_min; // обратные единице и ищем приближая к концу
        public double zoom_max; // обратные единице и ищем приближая к концу
        /// <summary>
        /// Turns on raw-to-scaled conversion and invalid detection in GetValue, SetValue and both
        /// indexers. GetValues, SetValues, GetObj and SetObj ignore it, and DoCopy1 does not copy
        /// it, so a copied channel starts with it off.
        /// </summary>
        public bool EnableAutoVStep;

        // How a graph shows the channel (DTChannelTools.SetGVChannels): the vertical scale and its
        // limits, the normal-range corridor, the 2D colour view (samples kept, loading factor,
        // colour mode, low cut), the events channel it targets and the picture behind the values.
        public double VScaleMin;
        public double VScaleMax;
        public bool AutoVScale2Enabled;
        public bool LimitVMin;
        public double LimitVMinValue;
        public bool LimitVMax;
        public double LimitVMaxValue;
        public double VCorridorMin;
        public double VCorridorMax;
        public bool AutoMinWidth;
        public bool LowCutEnabled;
        public long data_2d_MaxSampleCount;
        public double data2D_Factor = 1;
        public int DefaultColorMode;
        public int ch_event_target;
        public object VBitmap;

        public int round_value = -1; // Количество знаков после запятой. Если -1 - не округлять

        // режим хранения сырых данных data_mode=0/1 - 1D, data_mode=2 - 2D (паттерны), data_mode=3 - 3D (паттерны)
        public int data_mode = 3;
        public int data_mode1 = 1;
        public int data_chunk_size = 0;

        /// <summary>
        /// Set only through SetSizeV and read through VSize; it never resizes storage.
        /// </summary>
        public double sizeV = 1;
        public double SizeU;
        public object o;
        public object online_obj;

        // получить значение канала в индексе
        public double GetValue(long i, double invalid_value = double.NaN)
        {
            // Reads the first-axis sample as stored, then maps it. Example with VStep 0.5 and
            // VStart -10: stored 40 reads as 40 * 0.5 - 10 = 10. A stored value that
            // IsInvalidValue rejects returns the invalid_value argument, NaN by default, which
            // here hides the field of the same name.
            if (EnableAutoVStep)
            {
                double d = data.GetValue(i, 0, 0, 0);
                if (IsInvalidValue(d))
                    return invalid_value;
                else
                    return d * VStep + VStart;
            }
            else
            {
                return data.GetValue(i, 0, 0, 0);
            }
        }
        // записать значение канала в индекс
        public void SetValue(double v, long i)
        {
            // Reverses GetValue: with VStep 0.5 and VStart -10, writing 10 stores (10 + 10) / 0.5
            // = 40. MaxValue, NaN and infinities are replaced by the channel's invalid_value
            // field. When VStep is 0 the value is stored as given, since the inverse would divide
            // by zero.
            if (EnableAutoVStep)
            {
                if (VStep != 0)
                {
                    if (v == double.MaxValue || double.IsNaN(v) || double.IsInfinity(v))
                        v = invalid_value;
                    else
                        v = (v - VStart) / VStep;
                }
            }
            data.SetValue(v, i, 0, 0, 0);
        }

        // получить значение канала в индексе
        public double GetValue(long i, long i1, long i2 = 0, double invalid_value = double.NaN)
        {
            // Same conversion as the one-index GetValue, reading row i1 and layer i2; the fourth
            // storage coordinate is always 0.
            if (EnableAutoVStep)
            {
                double d = data.GetValue(i, i1, i2, 0);
                if (IsInvalidValue(d))
                    return invalid_value;
                else
                    return d * VStep + VStart;
            }
            else
            {
                return data.GetValue(i, i1, i2, 0);
            }
        }
        // записать значение канала в индекс
        public void SetValue(double v, long i, long i1, long i2 = 0)
        {
            // Same inverse conversion and invalid substitution as the one-index SetValue, writing
            // row i1 and layer i2.
            if (EnableAutoVStep)
            {
                if (VStep != 0)
                {
                    if (v == double.MaxValue || double.IsNaN(v) || double.IsInfinity(v))
                        v = invalid_value;
                    else
                        v = (v - VStart) / VStep;
                }
            }
            data.SetValue(v, i, i1, i2, 0);
        }

        // получить диапазон значений в массив в том же формате данных что указан в массиве
        public void GetValues(IList<double> to_date, int to_start, int from_start, int size)
        {
            // Copies size values straight from storage, starting at from_start, into to_date at
            // to_start. There is no VStep scaling or invalid mapping, so with EnableAutoVStep the
            // list receives raw values.
            data.GetValues(to_date, to_start, from_start, size);
        }
        // записать диапазон значений в канал из массива в том формате данных что указан в массиве
        public void SetValues(IList<double> from_date, int from_start, int to_start, int size)
        {
            // Writes raw values from from_date into storage without the inverse scaling that
            // SetValue applies.
            data.SetValues(from_date, from_start, to_start, size);
        }

        // получить значение объекта
        public IDSData GetObj(long i)
        {
            // Object access is meant for channels where IsObj is true; none of these four methods
            // applies scaling, and the fourth storage coordinate is always 0.
            return data.GetObj(i, 0, 0, 0);
        }
        // записать значение объекта
        public void SetObj(IDSData v, long i)
        {
            data.SetObj(v, i, 0, 0, 0);
        }
        // получить значение объекта с высоким уровнем абстракции координат
        public IDSData GetObj(long i, long i1, long i2 = 0)
        {
            return data.GetObj(i, i1, i2, 0);
        }
        // записать значение объекта с высоким уровнем абстракции координат
        public void SetObj(IDSData v, long i, long i1, long i2 = 0)
        {
            data.SetObj(v, i, i1, i2, 0);
        }
        /// <summary>
        /// True when samples are objects rather than numbers, meaning data_mode 4 or data type
        /// DSData. PercentNotEmpty and GetSlice use it to choose between GetObj/SetObj and the
        /// numeric indexer.
        /// </summary>
        public bool IsObj()
        {
            return (data_mode == 4) || (data_type == DSDataType.DSData);
        }
        // индексатор
        public double this[int i]
        {
            get
            {
                // Same conversion as GetValue, except that an invalid stored value reads as 0, not
                // NaN; the enumerators yield values through this getter.
                if (EnableAutoVStep)
                {
                    double d = data.GetValue(i, 0, 0, 0);
                    if (IsInvalidValue(d))
                        return 0;
                    else
                        return d * VStep + VStart;
                }
                else
                {
                    return data.GetValue(i, 0, 0, 0);
                }
            }
            // Same inverse scaling and invalid substitution as SetValue.
            set
            {
                if (EnableAutoVStep)
                {
                    if (VStep != 0)
                    {
                        if (value == double.MaxValue || double.IsNaN(value) || double.IsInfinity(value))
                            value = invalid_value;
                        else
                            value = (value - VStart) / VStep;
                    }
                }
                data.SetValue(value, i, 0, 0, 0);
            }
        }
        // индексатор
        public double this[long i, long i1 = 0, long i2 = 0, long i3 = 0]
        {
            get
            {
                // Used by PercentNotEmpty and GetSlice. Like the int indexer, it reads invalid
                // values as 0. The i3 argument is accepted, but storage is always addressed with 0
                // as its fourth coordinate.
                if (EnableAutoVStep)
                {
                    double d = data.GetValue(i, i1, i2, 0);
                    if (IsInvalidValue(d))
                        return 0;
                    else
                        return d * VStep + VStart;
                }
                else
                {
                    return data.GetValue(i, i1, i2, 0);
                }
            }
            // Writes with the same inverse scaling as SetValue; i3 is not passed on to storage.
            set
            {
                if (EnableAutoVStep)
                {
                    if (VStep != 0)
                    {
                        if (value == double.MaxValue || double.IsNaN(value) || double.IsInfinity(value))
                            value = invalid_value;
                        else
                            value = (value - VStart) / VStep;
                    }
                }
                data.SetValue(value, i, i1, i2, 0);
            }
        }
        // установить невалидное значение
        public virtual void SetInvalidValue(double _invalid_value = -9.9999999E+7, double _invalid_min = 0, double _invalid_max = 0)
        {
            invalid_value = _invalid_value;
            invalid_min = _invalid_min;
            invalid_max = _invalid_max;
            // Storage keeps its own copy of the invalid settings, so both are updated together;
            // DoCopy1 relies on this to transfer the source settings.
            data.SetInvalidValue(_invalid_value, _invalid_min, _invalid_max);
        }
        // определить что переданное значение невалидно, например нуль
        public virtual bool IsInvalidValue(double d)
        {
            // Tests the value as given, and the getters pass the stored raw value from before
            // VStep scaling. The fixed markers (invalid_value, double.MaxValue, NaN and both
            // infinities) are invalid whatever the range.
            if (d == invalid_value || d == double.MaxValue || double.IsNaN(d) || d == double.NegativeInfinity || d == double.PositiveInfinity)
                return true;
            // The range test runs only when the bounds differ. Example: invalid_min 0 and
            // invalid_max 100 make -1 and 150 invalid, while 0, 50 and 100 stay valid.
            if (invalid_min != invalid_max)
            {
                if (d < invalid_min)
                    return true;
                if (d > invalid_max)
                    return true;
            }
            return false;
        }
        // установить размер буфера для записи
        public virtual void SetBufferSize(double b)
        {
            // The int cast drops any fractional part of b before storage sees it.
            data.SetBufferSize((int)b);
        }
        // получить размер буфера для записи
        public virtual int GetBufferSize()
        {
            return data.GetBufferSize();
        }

        // установить размер N0 и размер SizeC
        public void SetSizeC(double l)
        {
            // Resizes the first axis to l truncated toward zero, and keeps the untruncated l as
            // SizeC.
            SetSize((long)l);
            sizeC = l;
        }

        // подготовить канал к использованию
        public DTChannel()
        {
            // Starts with unit steps and frequency 1, so time ranges convert with a frequency of 1
            // until the field is set. initData(0) then creates empty DTChannelData.
            XStep = 1;
            YStep = 1;
            VStep = 1;
            frequency = 1;
            initData(0);
        }
        // подготовить канал к использованию
        // size - размер в отсчетах
        public DTChannel(long l)
        {
            XStep = 1;
            YStep = 1;
            VStep = 1;
            frequency = 1;
            // Same defaults as the parameterless constructor, with storage sized to l samples.
            initData((int)l);
        }
        // размер в отсчетах, при изменении меняется размер данных, перет 1D
        public void initData(long l)
        {
            // A negative size is clamped to 0.
            if (l < 0)
                l = 0;
            size = l;
            // The first call creates DTChannelData; later calls resize whatever storage is present
            // and keep its class, so Clear keeps a typed storage chosen earlier.
            if (data == null)
                data = new DTChannelData(l);
            else
                data.initValues(l);
        }
        // установить размер буфера для записи
        public void initDataWithBuffer(double buffer, long l)
        {
            if (l < 0)
                l = 0;
            size = l;
            if (data == null)
                data = new DTChannelData();
            // Unlike initData, missing storage is created empty, and its buffer size is set before
            // the values are sized.
            data.SetBufferSize((int)buffer);
            data.initValues(l);
        }
        // установить размер данных со смещением от 0
        public void initDataWithOffset(long offset1, long l)
        {
            if (l < 0)
                l = 0;
            size = l;
            if (data == null)
                data = new DTChannelData();
            // Both the offset and the length go to storage; the size field keeps only the length.
            data.initWithOffset(offset1, l);
        }

        // размер всех измерений
        public double GetSize(int dimension = 0)
        {
            // Dimensions 0 to 2 come from storage and 3 from the sizeT field; any other dimension,
            // or missing storage, gives 0.
            if (data == null)
                return 0;
            if (dimension == 0)
                return data.GetSize(0);
            else if (dimension == 1)
                return data.GetSizeY();
            else if (dimension == 2)
                return data.GetSizeZ();
            else if (dimension == 3)
                return TSize;
            return 0;
        }

        /// <summary>
        /// Same dimension mapping as GetSize, with each result truncated to long.
        /// </summary>
        public virtual long GetLength(int dimension)
        {
            if (data == null)
                return 0;
            if (dimension == 0)
                return (long)data.GetSize(0);
            else if (dimension == 1)
                return (long)data.GetSizeY();
            else if (dimension == 2)
                return (long)data.GetSizeZ();
            else if (dimension == 3)
                return (long)TSize;
            return 0;
        }
        // Размер N1 (2D)
        public double GetSizeY()
        {
            // Missing storage reads as size 0 here and in GetSizeZ.
            if (data == null)
                return 0;
            return data.GetSizeY();
        }
        // Размер N2 (3D)
        public double GetSizeZ()
        {
            if (data == null)
                return 0;
            return data.GetSizeZ();
        }

        // установить размер N0
        public void SetSize(long l)
        {
            // Storage must already exist, because unlike GetSize this has no null check.
            data.SetSize(l);
            size = (int)l;
        }
        // установить размер N1 (2D)
        public void SetSizeY(long l)
        {
            data.SetSizeY(l);
        }
        // установить размер N2 (3D)
        public void SetSizeZ(long l)
        {
            data.SetSizeZ(l);
        }
        // установить размер по времени (trend)
        public void SetSizeT(double l)
        {
            // Only records the trend time size used by TSize and GetSize(3); storage is not
            // touched.
            sizeT = l;
        }

        // установить размер по значениям (trend)
        public void SetSizeV(double l)
        {
            sizeV = l;
        }

        // размер в карте от -1 до 1
        public double SizeC
        {
            get
            {
                return sizeC;
            }
        }

        // размер N0
        public long Size
        {
            // Size, XSize and Count read the first axis from storage rather than the size field,
            // so they follow resizes made directly on data.
            get
            {
                return (long)GetSize(0);
            }
        }

        // размер N0
        public double XSize
        {
            get
            {
                return GetSize(0);
            }
        }

        // размер N1
        public double YSize
        {
            get
            {
                return GetSizeY();
            }
        }

        // размер N2
        public double ZSize
        {
            get
            {
                return GetSizeZ();
            }
        }

        // размер времени
        public double TSize
        {
            get
            {
                return sizeT;
            }
        }

        // размер напряжения
        public double VSize
        {
            get
            {
                return sizeV;
            }
        }

        // количество измерений канала
        public virtual int Dimensions
        {
            get
            {
                return data.Dimensions;
            }
        }

        public virtual double Frequency
        {
            get
            {
                return frequency;
            }
        }

        // получить тип канала
        public int ChannelType
        {
            get
            {
                // Computed on every read through DTUtilsStatic.GetChannelType; nothing is cached.
                return DTUtilsStatic.GetChannelType(ch_cattype, ch_type1);
            }
        }

        public DSDataType DataType
        {
            get
            {
                return data_type;
            }
            set
            {
                data_type = value;
                // Only the bit count is kept from the returned information. The storage is not
                // replaced, so a new data type reaches storage only through DoCopy or
                // GetChannelData.
                DSConvert.GetDataTypeInfo(data_type, data_type1, data_type2, out int b, out int n, out bool obj, out bool ar);
                bit = (byte)b;
            }
        }
        /// <summary>
        /// Проверка что внутри список все одни нули
        /// </summary>
        /// <param name="range">Параметры проверки среза</param>
        public bool IsEmpty(DSRange range = null)
        {
            // Under 2 percent of non-empty values counts as empty, and fast mode lets
            // PercentNotEmpty stop scanning early. A channel of 10 samples or fewer gets 0 percent
            // and is therefore always empty.
            return this.PercentNotEmpty(range, true) < 2; // 0 or 1 -> true
        }

        /// <summary>
        /// Процент непустых значений в списке
        /// </summary>
        /// <param name="range">Параметры проверки среза</param>
        /// <param name="fast_mode">Оптимизация: досрочный выход, если непустых значений уже достаточно</param>
        public double PercentNotEmpty(DSRange range = null, bool fast_mode = false)
        {
            DTChannel _this = (DTChannel)this;
            if (_this == null)
                return 0;
            // Short channels of 10 samples or fewer are reported as 0 percent without scanning.
            if (_this.GetSize(0) <= 10)
            {
                return 0;
            }

            int n = 0;

            // The range may be in time units; after conversion From and To are sample indices, and
            // a null range covers the whole first axis.
            range = _this.CalcRangeIndex(range);

            long start = 0;
            long end = (long)(_this.GetSize(0));
            if (range != null)
            {
                start = (long)range.From;
                end = (long)range.To;
            }

            // Object channels count non-null objects over every row of the second axis.
            if (_this.IsObj())
            {
                for (int j = 0; j < _this.GetSizeY(); j++)
                {
                    for (long i = start; i < end; i++)
                    {
                        if (_this.GetObj(i, j) != null)
                        {
                            n++;
                            // The early exit is tested only while scanning row 0, after more than
                            // 500 hits.
                            if ((j == 0) && fast_mode && n > 500 && (n / (end - start)) * 100 > 2)
                                return (n / (end - start)) * 100;
                        }
                    }
                }
            }
            else
            {
                double v;
                for (int j = 0; j < _this.GetSizeY(); j++)
                {
                    for (long i = start; i < end; i++)
                    {
                        // Values come through the scaled indexer, so with EnableAutoVStep an
                        // invalid stored value arrives as 0 and counts as empty.
                        v = _this[i, j];
                        // Besides the invalid markers, integer type limits such as int.MaxValue,
                        // uint.MaxValue, short.MaxValue and 65535, and the values 0, 100, 255,
                        // 127, 128 and -1, all count as empty. A genuine reading equal to one of
                        // them is therefore not counted.
                        if (v != int.MaxValue && v != 2147483648d && v != uint.MaxValue && v != short.MaxValue && v != 32768 && v != 65535 && v != double.MaxValue && !double.IsNaN(v) && !double.IsInfinity(v) && v != _this.invalid_value && v != 0 && v != 100 && v != 255 && v != 127 && v != 128 && v != -1) // эти значения отрицательные и положительные
                        {
                            n++;
                            if ((j == 0) && fast_mode && n > 500 && (n / (end - start)) * 100 > 2)
                                return (n / (end - start)) * 100;
                        }
                    }
                }
            }
            // The divisor is the number of scanned cells: range length times rows. Example: 1000
            // samples, 2 rows and 300 counted values give 300 / 2000 * 100 = 15.
            double size = (end - start) * _this.GetSizeY();

            return ((double)n / size) * 100.0d;
        }

        /// <summary>
        /// Another name for channel_code, read and written directly.
        /// </summary>
        public string DBID
        {
            get
            {
                return channel_code;
            }
            set
            {
                channel_code = value;
            }
        }

        // получить диапазон в орсчетах из диапазона в в секундах
        public DSRange GetRangeIndex(DSRange d)
        {
            if (d == null)
                return null;
            // Units outside 2 to 7 are treated as indices already, and the same object is returned
            // rather than a copy, so changing the result changes the argument.
            if ((d.Units < 2) || (d.Units > 7))
                return d;

            DTChannel channel = this;
            // The range's own Frequency is only a fallback. Because channel is this and never
            // null, the channel frequency always replaces it.
            double frequency = d.Frequency;
            if (channel != null)
                frequency = channel.frequency;

            // The result keeps the argument's subtype, so GetIndex can cast it back to DSPosition
            // or DSDuration.
            DSRange r = new DSRange();
            if (d is DSPosition)
                r = new DSPosition();
            if (d is DSDuration)
                r = new DSDuration();
            r.From = d.From;
            // Reserved negative codes pass through unscaled so that CalcRangeIndex can resolve
            // them later; other values are multiplied. Example: if GetUnitCoeff returns 1 for the
            // given units and frequency is 1000, From 2.5 becomes 2500.
            if (r.From != 0 && r.From != -2147483647 && r.From != -2147483646 && r.From != -2147483645 && r.From != -2147483643 && r.From != -2147483644)
                r.From = r.From * frequency * DSRange.GetUnitCoeff(d.Units);
            r.To = d.To;
            // To has the same exceptions as From except 0, which scales to 0 anyway.
            if (r.To != -2147483647 && r.To != -2147483646 && r.To != -2147483645 && r.To != -2147483643 && r.To != -2147483644)
                r.To = r.To * frequency * DSRange.GetUnitCoeff(d.Units);
            r.OffsetOutputIndex = d.OffsetOutputIndex;
            r.Step = d.Step;
            // Units 1 marks the result as indices, so passing it through GetRangeIndex again
            // returns it unchanged.
            r.Units = 1;
            r.Frequency = frequency;
            return r;
        }

        // получить индекс из времени позиции
        public long GetIndex(DSDuration d)
        {
            // A null argument gives index 0 in both GetIndex overloads.
            if (d == null)
                return 0;
            d = (DSDuration)GetRangeIndex(d);
            if (d == null)
                return 0;
            // A Duration equal to -2147483644 after conversion is reported as -1.
            if (d.Duration == -2147483644)
                return -1;
            return (long)d.Duration;
        }

        // получить индекс из времени позиции
        public long GetIndex(DSPosition d)
        {
            if (d == null)
                return 0;
            d = (DSPosition)GetRangeIndex(d);
            if (d == null)
                return 0;
            // A Position equal to -2147483644 after conversion is reported as -1.
            if (d.Position == -2147483644)
                return -1;
            return (long)d.Position;
        }

        // рассчитать диапазон в индексах
        public DSRange CalcRangeIndex(DSRange d)
        {
            if (d == null)
                return null;
            // Converts to indices first, then resolves the reserved codes that GetRangeIndex left
            // unscaled.
            d = GetRangeIndex(d);
            if (d == null)
                return null;

            long start = (long)d.From;
            long end = (long)d.To;
            long _out = d.OffsetOutputIndex;
            // Start codes not listed below, including -2147483644, stay as they are; SizeC is
            // truncated to a whole index.
            if (start == -2147483647)
                start = 0; // [0..size)
            else if (start == -2147483646 || start == -2147483643)
                start = Size; // [size..size]
            else if (start == -2147483645)
                start = (long)SizeC; // размер этой информации задается в канале SizeC

            // Example on a 500-sample channel: From -2147483647 with To -2147483646 resolves to
            // [0, 500).
            if (end == -2147483647)
                end = 0; // [0..size+1) - можно сделать diff (формально брать еще и предыдущий сэмпл) чтобы получить значения первого сэмпла
            else if (end == -2147483646 || end == -2147483643)
                end = Size; // [size..size+1) - можно сделать diff (формально брать еще и предыдущий сэмпл) чтобы получить значения последнего сэмпла
            else if (end == -2147483645)
                end = (long)SizeC;

            // Any OffsetOutputIndex value other than these two codes is kept unchanged.
            if (_out == -2147483641)
                _out = start; // Reset OutputIndex
            else if (_out == -2147483642)
                _out = 0; // Сбросить OutputIndex на ноль


            DSRange r = new DSRange();
            if (d is DSPosition)
                r = new DSPosition();
            if (d is DSDuration)
                r = new DSDuration();
            // A position covers a single sample: From 42 gives [42, 43), whatever To held.
            if (d is DSPosition)
                end = start + 1;
            r.From = start;
            r.To = end;
            r.OffsetOutputIndex = _out;
            r.Step = d.Step;
            r.IndexMap = d.IndexMap;
            r.Units = 1; // результат в индексах
            // The stored frequency is the channel's own, the same one used for the conversion.
            r.Frequency = frequency;
            return r;
        }

        // вычислить временной диаспазон (код индекса) по диапазну в индексах
        public DSRange GetRangeTime(DSRange d)
        {
            if (d == null)
                return null;
            // The range itself converts back to time using the channel frequency.
            return d.GetRangeTime(frequency);
        }

        // рассчитать диапазон во времени (в секундах)
        public DSRange CalcRangeTime(DSRange d)
        {
            if (d == null)
                return null;
            // Repeats the resolution steps of CalcRangeIndex; only the final return differs.
            d = GetRangeIndex(d);
            if (d == null)
                return null;

            long start = (long)d.From;
            long end = (long)d.To;
            long _out = d.OffsetOutputIndex;
            if (start == -2147483647)
                start = 0; // [0..size)
            else if (start == -2147483646 || start == -2147483643)
                start = Size; // [size..size]
            else if (start == -2147483645)
                start = (long)SizeC; // размер этой информации задается в канале SizeC

            if (end == -2147483647)
                end = 0; // [0..size+1) - можно сделать diff (формально брать еще и предыдущий сэмпл) чтобы получить значения первого сэмпла
            else if (end == -2147483646 || end == -2147483643)
                end = Size; // [size..size+1) - можно сделать diff (формально брать еще и предыдущий сэмпл) чтобы получить значения последнего сэмпла
            else if (end == -2147483645)
                end = (long)SizeC;

            if (_out == -2147483641)
                _out = start; // Reset OutputIndex
            else if (_out == -2147483642)
                _out = 0; // Сбросить OutputIndex на ноль


            DSRange r = new DSRange();
            if (d is DSPosition)
                r = new DSPosition();
            if (d is DSDuration)
                r = new DSDuration();
            if (d is DSPosition)
                end = start + 1;
            r.From = start;
            r.To = end;
            r.OffsetOutputIndex = _out;
            r.Step = d.Step;
            r.IndexMap = d.IndexMap;
            r.Units = 1; // результат в индексах
            r.Frequency = frequency;
            // The resolved index range is turned back into time with the channel frequency, so
            // reserved codes come out as concrete times.
            return r.GetRangeTime(frequency);
        }

        public DTChannel GetSlice(DSRange range)
        {
            DTChannel _this = (DTChannel)this;
            // A missing or whole range, or an empty channel, needs no slicing. The same instance
            // is returned rather than a copy, so callers must not assume they own the result.
            if (range == null || range.IsAll || _this == null || _this.Size <= 0)
                return _this;
            range = _this.CalcRangeIndex(range);
            // The end is clamped to the channel length. Example on a 100-sample channel: [90, 120)
            // becomes [90, 100), giving 10 samples.
            if (range.To > _this.Size)
                range.To = _this.Size;
            // An empty or reversed range yields null rather than an empty channel.
            if (range.To - range.From <= 0)
                return null;

            long size2 = (long)(range.To - range.From);
            DTChannel channel = new DTChannel();
            // With scaling on, the copy gets metadata only plus the Double64 type. Since
            // EnableAutoVStep is not copied, the loop below stores already scaled values, and the
            // slice returns them unchanged. Otherwise DoCopy builds storage of the matching class
            // with zero length.
            if (_this.EnableAutoVStep && (!_this.IsObj()))
            {
                channel.DoCopy1(_this);
                channel.DataType = DSDataType.Double64;
            }
            else
                channel.DoCopy(_this, 0);
            // Both calls resize the first axis, and the second leaves it at the slice length; the
            // second axis was already taken from the source by DoCopy1.
            channel.SetSize((long)_this.YSize);
            channel.SetSize(size2);

            // Считать из from срез и заполнить данными новый канал
            if (_this.IsObj())
            {
                // Sample i of the slice comes from sample From + i of the source, for every row of
                // the second axis.
                for (int i = 0; i < size2; i++)
                    for (int i1 = 0; i1 < _this.YSize; i1++)
                        channel.SetObj(_this.GetObj((long)(range.From + i), i1, 0), i, i1, 0);
            }
            else
            {
                // Values are read through the scaled indexer, so invalid source values arrive as
                // 0.
                for (int i = 0; i < size2; i++)
                    for (int i1 = 0; i1 < _this.YSize; i1++)
                        channel[i, i1, 0] = _this[(long)(range.From + i), i1, 0];
            }

            return channel;
        }

        // скопировать параметры канала
        public void DoCopy1(DTChannel from)
        {
            // Copies metadata only. Samples, EnableAutoVStep, channel_code, name_code, the display
            // fields, zoom limits, round_value and SizeC are left unchanged.
            if (from == null)
                return;
            name = from.name;
            ch_cattype = from.ch_cattype;
            ch_type1 = from.ch_type1;
            ch_type2 = from.ch_type2;
            channel_type_ref1 = from.channel_type_ref1;
            channel_type_ref2 = from.channel_type_ref2;
            mode = from.mode;
            view_type = from.view_type;
            view_type_collect = from.view_type_collect;
            view_type1 = from.view_type1;
            status = from.status;
            status1 = from.status1;
            data_type = from.data_type;
            data_type1 = from.data_type1;
            data_type2 = from.data_type2;
            frequency = from.frequency;
            group = from.group;
            bit = from.bit;
            StartDate = from.StartDate;
            datetime_mode = from.datetime_mode;
            XStep = from.XStep;
            YStep = from.YStep;
            XStart = from.XStart;
            YStart = from.YStart;
            XLabel = from.XLabel;
            YLabel = from.YLabel;
            ZLabel = from.ZLabel;
            TLabel = from.TLabel;
            VLabel = from.VLabel;

            // These resize the target's own storage on the second and third axes and set the trend
            // sizes; the first axis is left to the caller.
            SetSizeY((long)from.YSize);
            SetSizeZ((long)from.ZSize);
            SetSizeT(from.TSize);
            SetSizeV(from.VSize);
            // Goes through SetInvalidValue so that storage receives the invalid settings too.
            SetInvalidValue(from.invalid_value, from.invalid_min, from.invalid_max);

            filters_high_pass = from.filters_high_pass;
            filters_low_pass = from.filters_low_pass;
            filters_notch = from.filters_notch;
            filter1_type = from.filter1_type;
            filter2_type = from.filter2_type;
            view_filter_type = from.view_filter_type;
            average_filter_type = from.average_filter_type;
            filter1_settings = from.filter1_settings;
            filter2_settings = from.filter2_settings;
            view_filter_settings = from.view_filter_settings;
            average_filter_settings = from.average_filter_settings;
            sensor_type = from.sensor_type;
            sensor_type1 = from.sensor_type1;
            source_type = from.source_type;
            sensor_name = from.sensor_name;
            source_name = from.source_name;
            filter_name = from.filter_name;
            amplification = from.amplification;
            Min = from.Min;
            Max = from.Max;
            // Copying the storage modes makes IsObj answer as it does for the source, until DoCopy
            // adjusts data_mode.
            data_mode = from.data_mode;
            data_mode1 = from.data_mode1;
            data_chunk_size = from.data_chunk_size;
            ZStep = from.ZStep;
            ZStart = from.ZStart;
            TStep = from.TStep;
            TStart = from.TStart;
            VStep = from.VStep;
            VStart = from.VStart;
            xlabel_type = from.xlabel_type;
            ylabel_type = from.ylabel_type;
            zlabel_type = from.zlabel_type;
            tlabel_type = from.tlabel_type;
            vlabel_type = from.vlabel_type;
            graph_color = from.graph_color;
            param = from.param;
            pos = from.pos;
        }

        // скопировать параметры и подготовить хранилище данных нужного размера
        public void DoCopy(DTChannel from, long size_x = -1, long size_y = -1, long size_z = -1)
        {
            DoCopy1(from);

            // -1 means take the size from the source storage, truncated to int.
            if (size_x == -1)
                size_x = (int)from.GetSize(0);
            if (size_y == -1)
                size_y = (int)from.GetSizeY();
            if (size_z == -1)
                size_z = (int)from.GetSizeZ();

            // Object data forces data_mode 4, so IsObj stays true even if data_type changes later.
            if (data_type == DSDataType.DSData)
                data_mode = 4;
            // Storage is picked from mode, which was copied from the source, and from the data
            // type; it replaces the target's previous storage object.
            data = DTChannel.GetChannelData(data, mode, data_type, data_type1, data_type2, size_x, size_y, size_z);
            size = size_x;
        }
        // подобрать хранилище данных по режиму и типу данных
        public static DTChannelDataBase GetChannelData(DTChannelDataBase data, long mode, DSDataType data_type, int data_type1, int data_type2 = 0, long size_x = 0, long size_y = -1, long size_z = -1)
        {
            // Null storage comes back unchanged, so callers must pass existing storage.
            if (data == null)
                return data;
            // Any size given as -1 falls back to the current storage size on that axis.
            if (size_x == -1)
                size_x = (int)data.GetSize(0);
            if (size_y == -1)
                size_y = (int)data.GetSizeY();
            if (size_z == -1)
                size_z = (int)data.GetSizeZ();

            // Each typed branch creates new storage only when the current one is not already of
            // that class. If it is, the chain runs on to the final branch, which keeps, resizes or
            // replaces it according to its class.
            if (mode == 0 || mode == 1) // 1D
            {
                if (data_type == DSDataType.Byte && (data == null || !(data is DTChannelData1DByte)))
                {
                    data = new DTChannelData1DByte(size_x);
                }
                else if ((data_type == DSDataType.UInt16 || data_type == DSDataType.UInt12 || data_type == DSDataType.UInt10) && (data == null || !(data is DTChannelData1DUInt16)))
                {
                    // UInt10, UInt12 and UInt16 share 16-bit storage, in all three dimensions.
                    data = new DTChannelData1DUInt16(size_x);
                }
                else if (data_type == DSDataType.Int16 && (data == null || !(data is DTChannelData1DInt32)))
                {
                    // Int16 is held in 32-bit storage, in all three dimensions.
                    data = new DTChannelData1DInt32(size_x);
                }
                else if ((data_type == DSDataType.Int32 || data_type == DSDataType.UInt24) && (data == null || !(data is DTChannelData1DInt32)))
                {
                    // In 1D, UInt24 also uses 32-bit storage. The 2D and 3D chains do not list it,
                    // so there it reaches the generic branch.
                    data = new DTChannelData1DInt32(size_x);
                }
                else if (data_type == DSDataType.Float32 && (data == null || !(data is DTChannelData1DFloat32)))
                {
                    data = new DTChannelData1DFloat32(size_x);
                }
                else if ((data_type == DSDataType.Double64 || data_type == DSDataType.UInt32) && (data == null || !(data is DTChannelData1DDouble)))
                {
                    // In 1D, UInt32 is held in double storage; the 2D and 3D chains have no case
                    // for it.
                    data = new DTChannelData1DDouble(size_x);
                }
                else if (data_type == DSDataType.DSData && (data == null || !(data is DTChannelData1DObj)))
                {
                    // Object storage also records the two data subtypes.
                    data = new DTChannelData1DObj(size_x);
                    data.data_type1 = data_type1;
                    data.data_type2 = data_type2;
                }
                else
                {
                    // Generic 1D storage is resized only when its length differs from size_x.
                    if (data == null || !(data is DTChannelData))
                        data = new DTChannelData(size_x);
                    else if (data != null && data is DTChannelData && size_x != data.size)
                        data.initValues(size_x);
                }
            }
            else if (mode == 2) // 2D
            {
                if (data_type == DSDataType.Byte && (data == null || !(data is DTChannelData2DByte)))
                {
                    data = new DTChannelData2DByte(size_x, size_y);
                }
                else if ((data_type == DSDataType.UInt16 || data_type == DSDataType.UInt12 || data_type == DSDataType.UInt10) && (data == null || !(data is DTChannelData2DUInt16)))
                {
                    data = new DTChannelData2DUInt16(size_x, size_y);
                }
                else if (data_type == DSDataType.Int16 && (data == null || !(data is DTChannelData2DInt32)))
                {
                    data = new DTChannelData2DInt32(size_x, size_y);
                }
                else if (data_type == DSDataType.Int32 && (data == null || !(data is DTChannelData2DInt32)))
                {
                    data = new DTChannelData2DInt32(size_x, size_y);
                }
                else if (data_type == DSDataType.Float32 && (data == null || !(data is DTChannelData2DFloat32)))
                {
                    data = new DTChannelData2DFloat32(size_x, size_y);
                }
                else if (data_type == DSDataType.Double64 && (data == null || !(data is DTChannelData2DDouble)))
                {
                    data = new DTChannelData2DDouble(size_x, size_y);
                }
                else if (data_type == DSDataType.DSData && (data == null || !(data is DTChannelData2DObj)))
                {
                    data = new DTChannelData2DObj(size_x, size_y);
                    data.data_type1 = data_type1;
                    data.data_type2 = data_type2;
                }
                else
                {
                    // Generic 2D storage is resized when either axis differs.
                    if (data == null || !(data is DTChannelData2D))
                        data = new DTChannelData2D(size_x, size_y);
                    else if (data != null && data is DTChannelData2D && (size_x != data.GetSize(0) || size_y != data.GetSizeY()))
                        ((DTChannelData2D)data).initValues(size_x, size_y);
                }

            }
            else if (mode == 3) // 3D
            {
                if (data_type == DSDataType.Byte && (data == null || !(data is DTChannelData3DByte)))
                {
                    data = new DTChannelData3DByte(size_x, size_y, size_z);
                }
                else if ((data_type == DSDataType.UInt16 || data_type == DSDataType.UInt12 || data_type == DSDataType.UInt10) && (data == null || !(data is DTChannelData3DUInt16)))
                {
                    data = new DTChannelData3DUInt16(size_x, size_y, size_z);
                }
                else if (data_type == DSDataType.Int16 && (data == null || !(data is DTChannelData3DInt32)))
                {
                    data = new DTChannelData3DInt32(size_x, size_y, size_z);
                }
                else if (data_type == DSDataType.Int32 && (data == null || !(data is DTChannelData3DInt32)))
                {
                    data = new DTChannelData3DInt32(size_x, size_y, size_z);
                }
                else if (data_type == DSDataType.Float32 && (data == null || !(data is DTChannelData3DFloat32)))
                {
                    data = new DTChannelData3DFloat32(size_x, size_y, size_z);
                }
                else if (data_type == DSDataType.Double64 && (data == null || !(data is DTChannelData3DDouble)))
                {
                    data = new DTChannelData3DDouble(size_x, size_y, size_z);
                }
                else if (data_type == DSDataType.DSData && (data == null || !(data is DTChannelData3DObj)))
                {
                    data = new DTChannelData3DObj(size_x, size_y, size_z);
                    data.data_type1 = data_type1;
                    data.data_type2 = data_type2;
                }
                else
                {
                    // Generic 3D storage is created when the current storage is not already 3D,
                    // and resized when any axis differs.
                    if (data == null || !(data is DTChannelData3D))
                        data = new DTChannelData3D(size_x, size_y, size_z);
                    else if (data != null && data is DTChannelData && (size_x != data.GetSize(0) || size_y != data.GetSizeY() || size_z != data.GetSizeZ()))
                        ((DTChannelData3D)data).initValues(size_x, size_y, size_z);
                }

            }
            else if (mode == 4) // тренды
            {
                // Trend storage takes only the first-axis size and is not resized when it already
                // exists.
                if (data == null || !(data is DTChannelData1DTrend))
                    data = new DTChannelData1DTrend(size_x);
            }
            // Any other mode returns the storage unchanged.
            return data;
        }

        // сохранить XML информацию о себе
        public string ToXML(int id)
        {
            // Builds the element by string concatenation, so numbers appear in their default
            // ToString form.
            DSStringBuilder r = (DSStringBuilder)"";
            DTChannel channel = this;
            r += "<channel>\n";
            // The size element writes the private size field, while XSize, YSize and ZSize read
            // storage, so the two can differ if storage was resized directly.
            r += "<index>" + id + "</index>" +
                    "<name>" + System.Security.SecurityElement.Escape(channel.name) + "</name>" +
                    "<name_code>" + System.Security.SecurityElement.Escape(channel.name_code) + "</name_code>" +
                    "<mode>" + channel.mode + "</mode>" +
                    "<type>" + (int)channel.ch_cattype + "</type>" +
                    "<type1>" + channel.ch_type1 + "</type1>" +
                    "<type2>" + channel.ch_type2 + "</type2>" +
                    "<status>" + channel.status + "</status>" +
                    "<size>" + channel.size + "</size>" +
                    "<view_type>" + channel.view_type + "</view_type>" +
                    "<view_type1>" + channel.view_type1 + "</view_type1>" +
                    "<pos>" + channel.pos + "</pos>" +
                    "<date>" + (string)channel.StartDate + "</date>" +
                    "<datetime_mode>" + channel.datetime_mode + "</datetime_mode>" +
                    "<data_type>" + (int)channel.data_type + "</data_type>" +
                    "<data_type1>" + channel.data_type1 + "</data_type1>" +
                    "<data_type2>" + channel.data_type2 + "</data_type2>" +
                    "<frequency>" + channel.frequency + "</frequency>" +
                    "<bit>" + channel.bit + "</bit>" +
                    "<group>" + channel.group + "</group>" +
                    "<XStep>" + channel.XStep + "</XStep>" +
                    "<XStart>" + channel.XStart + "</XStart>" +
                    "<XLabel>" + System.Security.SecurityElement.Escape(channel.XLabel) + "</XLabel>" +
                    "<xlabel_type>" + (int)channel.xlabel_type + "</xlabel_type>" +
                    "<XSize>" + channel.XSize + "</XSize>" +
                    "<YStep>" + channel.YStep + "</YStep>" +
                    "<YStart>" + channel.YStart + "</YStart>" +
                    "<YLabel>" + System.Security.SecurityElement.Escape(channel.YLabel) + "</YLabel>" +
                    "<ylabel_type>" + (int)channel.ylabel_type + "</ylabel_type>" +
                    "<YSize>" + channel.YSize + "</YSize>" +
                    "<ZStep>" + channel.ZStep + "</ZStep>" +
                    "<ZStart>" + channel.ZStart + "</ZStart>" +
                    "<ZLabel>" + System.Security.SecurityElement.Escape(channel.ZLabel) + "</ZLabel>" +
                    "<zlabel_type>" + (int)channel.zlabel_type + "</zlabel_type>" +
                    "<ZSize>" + channel.ZSize + "</ZSize>" +
                    "<TStep>" + channel.TStep + "</TStep>" +
                    "<TStart>" + channel.TStart + "</TStart>" +
                    "<TLabel>" + System.Security.SecurityElement.Escape(channel.TLabel) + "</TLabel>" +
                    "<tlabel_type>" + (int)channel.tlabel_type + "</tlabel_type>" +
                    "<TSize>" + channel.TSize + "</TSize>" +
                    "<VStep>" + channel.VStep + "</VStep>" +
                    "<VStart>" + channel.VStart + "</VStart>" +
                    "<VLabel>" + System.Security.SecurityElement.Escape(channel.VLabel) + "</VLabel>" +
                    "<vlabel_type>" + (int)channel.vlabel_type + "</vlabel_type>" +
                    "<VSize>" + channel.VSize + "</VSize>" +
                    "<Min>" + channel.Min + "</Min>" +
                    "<Max>" + channel.Max + "</Max>" +
                    "<sizeC>" + channel.SizeC + "</sizeC>" +
                    "<invalid_value>" + channel.invalid_value + "</invalid_value>" +
                    "<invalid_min>" + channel.invalid_min + "</invalid_min>" +
                    "<invalid_max>" + channel.invalid_max + "</invalid_max>" +
                    "<param>" + channel.param + "</param>\n" +
                    "<data_mode>" + channel.data_mode + "</data_mode>" +
                    "<data_mode1>" + channel.data_mode1 + "</data_mode1>" +
                    "<data_chunk_size>" + channel.data_chunk_size + "</data_chunk_size>" +
                    "<graph_color>" + channel.graph_color + "</graph_color>\n" +
                    "<filters_high_pass>" + channel.filters_high_pass + "</filters_high_pass>" +
                    "<filters_low_pass>" + channel.filters_low_pass + "</filters_low_pass>" +
                    "<filters_notch>" + channel.filters_notch + "</filters_notch>\n" +
                    "<sensor_type>" + channel.sensor_type + "</sensor_type>" +
                    "<sensor_type1>" + channel.sensor_type1 + "</sensor_type1>" +
                    "<source_type>" + channel.source_type + "</source_type>" +
                    "<amplification>" + channel.amplification + "</amplification>\n";
            // The storage writes its own XML inside the channel element. Name and label fields
            // are escaped; other text fields are concatenated as they are.
            r += channel.data.ToXML();
            r += "</channel>\n";
            return (string)r;
        }

        /// <summary>
        /// Narrows the first-axis size to int for the list-style members and the enumerators.
        /// </summary>
        public int Count
        {
            get
            {
                return (int)GetSize(0);
            }
        }

        /// <summary>
        /// Reports the channel as writable, but only the indexer setters and Clear change contents;
        /// the list edit methods below throw.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Clear()
        {
            // Keeps the storage object and resizes it to zero samples.
            initData(0);
        }

        public void CopyTo(double[] array, int index)
        {
            // CopyTo, Contains, IndexOf, Add, Remove, Insert and RemoveAt all throw
            // NotSupportedException; contents change through the indexers, SetValues or initData.
            throw new NotSupportedException();
        }

        public bool Contains(double value)
        {
            throw new NotSupportedException();
        }

        public int IndexOf(double value)
        {
            throw new NotSupportedException();
        }

        public void Add(double value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(double value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, double value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
        public IEnumerator<double> GetEnumerator()
        {
            // The count is read once, so a resize during enumeration is not seen. Values pass
            // through the int indexer, scaled, with invalid ones yielded as 0.
            int count = Count;
            for (int i = 0; i < count; ++i)
            {
                yield return this[i];
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator yields the same values, boxed.
            int count = Count;
            for (int i = 0; i < count; ++i)
            {
                yield return this[i];
            }
        }
    }
}
