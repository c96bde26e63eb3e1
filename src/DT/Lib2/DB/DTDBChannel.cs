/*
 * Holds one channel record as flat public fields and maps it to and from a
 * GALRALIX.DT.Lib1.DO.Signal.DTChannel object. The fields cover start, step and size for the X, Y,
 * Z, T and V axes, their labels and unit types, filter types and settings, sensor and source
 * descriptors, value range and invalid-value limits. ToDTObj pushes the record onto a channel the
 * caller already holds, and FromDTObj pulls a channel's state back into the record. Both mappings
 * first run ch_type1 through DTDefinitions.CheckChType1. Links to the patient, session,
 * measurement and signal are stub objects holding an id, reached through long-valued properties
 * that create a stub on the first nonzero assignment.
 */
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.DB;
using GALRALIX.Lib.DB.Base;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using System;

using GALRALIX.Lib.DB1;
using GALRALIX.DT.Lib1.DO.Processing;
using GALRALIX.Lib.Graph;
using GALRALIX.Lib.DB.V2;

namespace GALRALIX.DT.Lib2.DB
{
    /// <summary>
    /// Database-side channel record derived from DTDBObject; the name and id used by both mappings
    /// are not declared here, so they come from that base class.
    /// </summary>
    public class DTDBChannel : DTDBObject
    {

        public int status;

        public long cuser;
        public long duser;
        public long user;
        public DSDateTime cdate;

        /// <summary>
        /// Used by ToString; neither mapping reads or writes it.
        /// </summary>
        public string code;
        public string code1;
        public string param;
        public string name_code;
        /// <summary>
        /// Fallback start date: ToDTObj uses it only when date is null, and FromDTObj sets it and
        /// date to the same StartDate.
        /// </summary>
        public DSDateTime resdate;
        public DSDateTime date;
        public string data;
        public string data_min;
        public string data_max;
        public int pos;
        /// <summary>
        /// FromDTObj fills this from the channel's Size with a cast to long, but ToDTObj never
        /// writes it to the channel.
        /// </summary>
        public long size;

        /// <summary>
        /// Passed together with ch_type1 to DTDefinitions.CheckChType1 in both mappings, and the
        /// result replaces ch_type1 before it is copied.
        /// </summary>
        public GALRALIX.DT.Lib1.DO.DTChCatType ch_cattype;
        public int ch_type1;
        public int ch_type2;

        public int channel_type_ref1;
        public int channel_type_ref2;
        public int mode;
        /// <summary>
        /// Neither mapping reads or writes this field: ToDTObj derives the channel's data_mode from
        /// data_type, and FromDTObj leaves it as it was.
        /// </summary>
        public int data_mode;
        public int data_mode1;
        public int data_chunk_size;

        public int view_type;
        public int view_type1;

        public double frequency;
        public double xstep;
        public double xstart;
        public double xsize;
        public double ystep;
        public double ystart;
        public double ysize;

        public double zstep;
        public double zstart;
        public double zsize;

        public double tstep;
        public double tstart;
        public double tsize;

        public double vstep;
        public double vstart;
        public double vsize;

        /// <summary>
        /// A fresh record starts with -99999999.0 here, while invalid_min and invalid_max start at
        /// 0; ToDTObj passes all three together to SetInvalidValue.
        /// </summary>
        public double invalid_value = -99999999.0;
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

        public string sensor_name;
        public string source_name;
        public string filter_name;


        public int sensor_type;
        public int sensor_type1;
        public int source_type;

        public double amplification;

        public string xlabel;
        public string ylabel;
        public string zlabel;
        public string tlabel;
        public string vlabel;

        public DSUnitType xlabel_type;
        public DSUnitType ylabel_type;
        public DSUnitType zlabel_type;
        public DSUnitType tlabel_type;
        public DSUnitType vlabel_type;


        public DSColor graph_color;

        public double min;
        public double max;
        public int bit;

        /// <summary>
        /// Besides being copied in both directions, this decides the channel's data_mode in
        /// ToDTObj: DSDataType.DSData gives 4 and any other value gives 3.
        /// </summary>
        public DSDataType data_type;
        public int data_type1;
        public int data_type2;

        /// <summary>
        /// Starts at 1 and is copied unchanged in both mapping directions.
        /// </summary>
        public int datetime_mode = 1;

        /// <summary>
        /// These pass-through properties read and write the matching fields directly with no
        /// checks, so a property and its field always hold the same value.
        /// </summary>
        public long Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }
        public double XStep
        {
            get
            {
                return this.xstep;
            }
            set
            {
                this.xstep = value;
            }
        }
        public double XStart
        {
            get
            {
                return this.xstart;
            }
            set
            {
                this.xstart = value;
            }
        }
        public double XSize
        {
            get
            {
                return this.xsize;
            }
            set
            {
                this.xsize = value;
            }
        }
        public double YStep
        {
            get
            {
                return this.ystep;
            }
            set
            {
                this.ystep = value;
            }
        }
        public double YStart
        {
            get
            {
                return this.ystart;
            }
            set
            {
                this.ystart = value;
            }
        }
        public double YSize
        {
            get
            {
                return this.ysize;
            }
            set
            {
                this.ysize = value;
            }
        }
        public double ZStep
        {
            get
            {
                return this.zstep;
            }
            set
            {
                this.zstep = value;
            }
        }
        public double ZStart
        {
            get
            {
                return this.zstart;
            }
            set
            {
                this.zstart = value;
            }
        }
        public double ZSize
        {
            get
            {
                return this.zsize;
            }
            set
            {
                this.zsize = value;
            }
        }
        public double TStep
        {
            get
            {
                return this.tstep;
            }
            set
            {
                this.tstep = value;
            }
        }
        public double TStart
        {
            get
            {
                return this.tstart;
            }
            set
            {
                this.tstart = value;
            }
        }
        public double TSize
        {
            get
            {
                return this.tsize;
            }
            set
            {
                this.tsize = value;
            }
        }
        public double VStep
        {
            get
            {
                return this.vstep;
            }
            set
            {
                this.vstep = value;
            }
        }
        public double VStart
        {
            get
            {
                return this.vstart;
            }
            set
            {
                this.vstart = value;
            }
        }
        public double VSize
        {
            get
            {
                return this.vsize;
            }
            set
            {
                this.vsize = value;
            }
        }

        /// <summary>
        /// Plain wrappers over the label fields; the channel's labels of the same names are set
        /// from the raw fields in ToDTObj.
        /// </summary>
        public string XLabel
        {
            get
            {
                return this.xlabel;
            }
            set
            {
                this.xlabel = value;
            }
        }
        public string YLabel
        {
            get
            {
                return this.ylabel;
            }
            set
            {
                this.ylabel = value;
            }
        }
        public string ZLabel
        {
            get
            {
                return this.zlabel;
            }
            set
            {
                this.zlabel = value;
            }
        }
        public string TLabel
        {
            get
            {
                return this.tlabel;
            }
            set
            {
                this.tlabel = value;
            }
        }
        public string VLabel
        {
            get
            {
                return this.vlabel;
            }
            set
            {
                this.vlabel = value;
            }
        }
        /// <summary>
        /// Wrappers over min and max; the mappings on this side use the fields, and the channel
        /// side uses its Min and Max properties.
        /// </summary>
        public double Min
        {
            get
            {
                return this.min;
            }
            set
            {
                this.min = value;
            }
        }
        public double Max
        {
            get
            {
                return this.max;
            }
            set
            {
                this.max = value;
            }
        }

        /// <summary>
        /// Related records held as stubs; the long properties below read and write only their id,
        /// so a stub they create has every other member at its default.
        /// </summary>
        public DTDBPatient patient_obj;
        public DTDBSession session_obj;
        public DTDBMeasurement measurement_obj;
        public DTDBSignal signal_obj;


        /// <summary>
        /// Returns 0 when no session object is attached. Setting 0 with no object leaves
        /// session_obj null, and any other value creates a DTDBSession on demand and stores the id.
        /// Setting 0 on an existing object keeps the object and only sets its id to 0.
        /// </summary>
        public long dt_session
        {
            get
            {
                if (session_obj == null)
                {
                    return 0L;
                }

                return session_obj.id;
            }
            set
            {
                if ((session_obj == null) && (value == 0))
                {
                    return;
                }

                if (session_obj == null)
                {
                    session_obj = new DTDBSession();
                }

                session_obj.id = value;
            }
        }

        /// <summary>
        /// Same pattern as dt_session for the patient link: patient = 12 on a fresh record creates
        /// a DTDBPatient with id 12, and the getter then returns 12.
        /// </summary>
        public long patient
        {
            get
            {
                if (patient_obj == null)
                {
                    return 0L;
                }

                return patient_obj.id;
            }
            set
            {
                if ((patient_obj == null) && (value == 0))
                {
                    return;
                }

                if (patient_obj == null)
                {
                    patient_obj = new DTDBPatient();
                }

                patient_obj.id = value;
            }
        }

        /// <summary>
        /// Same pattern for the measurement link; reading it never creates measurement_obj, so a
        /// link that was never set reads as 0.
        /// </summary>
        public long measurement
        {
            get
            {
                if (measurement_obj == null)
                {
                    return 0L;
                }

                return measurement_obj.id;
            }
            set
            {
                if ((measurement_obj == null) && (value == 0))
                {
                    return;
                }

                if (measurement_obj == null)
                {
                    measurement_obj = new DTDBMeasurement();
                }

                measurement_obj.id = value;
            }
        }

        /// <summary>
        /// Same pattern for the signal link; a later assignment reuses the existing DTDBSignal and
        /// only overwrites its id.
        /// </summary>
        public long signal
        {
            get
            {
                if (signal_obj == null)
                {
                    return 0L;
                }

                return signal_obj.id;
            }
            set
            {
                if ((signal_obj == null) && (value == 0))
                {
                    return;
                }

                if (signal_obj == null)
                {
                    signal_obj = new DTDBSignal();
                }

                signal_obj.id = value;
            }
        }


        public DTDBChannel()
        {
        }

        /// <summary>
        /// Concatenates the text GetText returns for "Channel" with code in parentheses, so code
        /// "ABC" gives that text followed by " (ABC)"; a null code yields empty parentheses,
        /// because string concatenation treats null as empty.
        /// </summary>
        public override String ToString()
        {
            return GetText("Channel") + " (" + code + ")";
        }


        /// <summary>
        /// Copies this record onto an existing channel object and ignores a null target. Members
        /// are assigned one by one, mostly to the same-named member, with the conversions noted
        /// below. Target members not assigned here keep their values, including the X size and the
        /// overall size.
        /// </summary>
        public virtual void ToDTObj(GALRALIX.DT.Lib1.DO.Signal.DTChannel item_to)
        {
            if (item_to == null)
                return;

            var item_from = this;

            // item_from is just this, so the result of CheckChType1 replaces this record's own
            // ch_type1 as well as being copied below.
            item_from.ch_type1 = DTDefinitions.CheckChType1(item_from.ch_cattype, item_from.ch_type1);

            item_to.name = item_from.name;
            // The numeric id travels as a string, so id 42 becomes "42", and FromDTObj parses it
            // back.
            item_to.DBID = item_from.id + "";
            item_to.StartDate = item_from.date;

            // A set date wins, and only a null date falls back to resdate; with both null,
            // StartDate stays null.
            if (item_to.StartDate == null)
            {
                item_to.StartDate = item_from.resdate;
            }

            item_to.datetime_mode = item_from.datetime_mode;

            item_to.pos = item_from.pos;
            item_to.frequency = item_from.frequency;

            item_to.status = item_from.status;
            item_to.ch_cattype = item_from.ch_cattype;
            item_to.ch_type1 = item_from.ch_type1;
            item_to.ch_type2 = item_from.ch_type2;

            item_to.channel_type_ref1 = item_from.channel_type_ref1;
            item_to.channel_type_ref2 = item_from.channel_type_ref2;
            item_to.mode = item_from.mode;
            item_to.view_type = item_from.view_type;
            item_to.view_type1 = item_from.view_type1;

            // The channel's data_mode is derived rather than copied: 4 for DSDataType.DSData,
            // otherwise 3.
            item_to.data_mode = 3;
            if (item_from.data_type == DSDataType.DSData)
            {
                item_to.data_mode = 4;
            }

            item_to.data_mode1 = item_from.data_mode1;
            item_to.data_chunk_size = item_from.data_chunk_size;
            item_to.param = item_from.param;

            item_to.YStep = item_from.ystep;
            item_to.YStart = item_from.ystart;
            // The axis sizes are doubles here but go in through setters fed a long, so the cast
            // truncates toward zero and a ysize of 12.9 becomes 12. Only Y, Z, T and V receive a
            // size; the X axis gets start and step only.
            item_to.SetSizeY((long)item_from.ysize);

            item_to.XStart = item_from.xstart;
            item_to.XStep = item_from.xstep;

            item_to.XLabel = item_from.xlabel;
            item_to.YLabel = item_from.ylabel;
            item_to.ZLabel = item_from.zlabel;
            item_to.TLabel = item_from.tlabel;
            item_to.VLabel = item_from.vlabel;

            item_to.xlabel_type = item_from.xlabel_type;
            item_to.ylabel_type = item_from.ylabel_type;
            item_to.zlabel_type = item_from.zlabel_type;
            item_to.tlabel_type = item_from.tlabel_type;
            item_to.vlabel_type = item_from.vlabel_type;

            item_to.graph_color = item_from.graph_color;
            item_to.name_code = item_from.name_code;

            item_to.ZStart = item_from.zstart;
            item_to.ZStep = item_from.zstep;
            item_to.SetSizeZ((long)item_from.zsize);

            item_to.TStart = item_from.tstart;
            item_to.TStep = item_from.tstep;
            item_to.SetSizeT((long)item_from.tsize);

            item_to.VStart = item_from.vstart;
            item_to.VStep = item_from.vstep;
            item_to.SetSizeV((long)item_from.vsize);

            // The invalid sentinel and its range go in through one call, while FromDTObj reads
            // them back as three separate members.
            item_to.SetInvalidValue(item_from.invalid_value, item_from.invalid_min, item_from.invalid_max);

            item_to.filters_high_pass = item_from.filters_high_pass;
            item_to.filters_low_pass = item_from.filters_low_pass;
            item_to.filters_notch = item_from.filters_notch;

            item_to.filter1_type = item_from.filter1_type;
            item_to.filter2_type = item_from.filter2_type;
            item_to.view_filter_type = item_from.view_filter_type;
            item_to.average_filter_type = item_from.average_filter_type;

            item_to.filter1_settings = item_from.filter1_settings;
            item_to.filter2_settings = item_from.filter2_settings;
            item_to.view_filter_settings = item_from.view_filter_settings;
            item_to.average_filter_settings = item_from.average_filter_settings;

            item_to.sensor_type = item_from.sensor_type;
            item_to.sensor_type1 = item_from.sensor_type1;
            item_to.source_type = item_from.source_type;

            item_to.sensor_name = item_from.sensor_name;
            item_to.source_name = item_from.source_name;
            item_to.filter_name = item_from.filter_name;
            

            item_to.amplification = item_from.amplification;

            item_to.Min = item_from.min;
            item_to.Max = item_from.max;
            item_to.bit = item_from.bit;

            item_to.data_type = item_from.data_type;
            item_to.data_type1 = item_from.data_type1;
            item_to.data_type2 = item_from.data_type2;
        }

        /// <summary>
        /// Reverse mapping that fills this record from a channel object and ignores a null source.
        /// Unlike ToDTObj it also copies xsize and size. It does not touch data_mode, code or the
        /// parent links, which keep their current values.
        /// </summary>
        public virtual void FromDTObj(GALRALIX.DT.Lib1.DO.Signal.DTChannel item_from)
        {
            if (item_from == null)
                return;

            var item_to = this;

            // Here the normalized ch_type1 is written onto the source channel, so the caller's
            // object is modified before this record copies the value.
            item_from.ch_type1 = DTDefinitions.CheckChType1(item_from.ch_cattype, item_from.ch_type1);

            item_to.name = item_from.name;
            // Converts the DBID string back to a long, passing 0L as the second argument of
            // DSConvert.ToInt64; after a round trip with ToDTObj, "42" becomes 42 again.
            item_to.id = DSConvert.ToInt64(item_from.DBID, 0L);
            // Both dates receive the same StartDate, so after a round trip in which date was null
            // and resdate held R, date and resdate both hold R.
            item_to.date = item_from.StartDate;
            item_to.resdate = item_from.StartDate;

            item_to.datetime_mode = item_from.datetime_mode;

            item_to.pos = item_from.pos;
            // Size is cast explicitly to long, while the axis sizes below are assigned without a
            // cast.
            item_to.size = (long)item_from.Size;
            item_to.frequency = item_from.frequency;

            item_to.status = item_from.status;
            item_to.ch_cattype = item_from.ch_cattype;
            item_to.ch_type1 = item_from.ch_type1;
            item_to.ch_type2 = item_from.ch_type2;

            item_to.channel_type_ref1 = item_from.channel_type_ref1;
            item_to.channel_type_ref2 = item_from.channel_type_ref2;
            item_to.mode = item_from.mode;
            item_to.view_type = item_from.view_type;
            item_to.view_type1 = item_from.view_type1;

            item_to.data_mode1 = item_from.data_mode1;
            item_to.data_chunk_size = item_from.data_chunk_size;
            item_to.param = item_from.param;

            item_to.ystep = item_from.YStep;
            item_to.ystart = item_from.YStart;
            item_to.ysize = item_from.YSize;

            item_to.xstart = item_from.XStart;
            item_to.xstep = item_from.XStep;
            item_to.xsize = item_from.XSize;

            item_to.xlabel = item_from.XLabel;
            item_to.ylabel = item_from.YLabel;
            item_to.zlabel = item_from.ZLabel;
            item_to.tlabel = item_from.TLabel;
            item_to.vlabel = item_from.VLabel;

            item_to.xlabel_type = item_from.xlabel_type;
            item_to.ylabel_type = item_from.ylabel_type;
            item_to.zlabel_type = item_from.zlabel_type;
            item_to.tlabel_type = item_from.tlabel_type;
            item_to.vlabel_type = item_from.vlabel_type;

            item_to.graph_color = item_from.graph_color;
            item_to.name_code = item_from.name_code;

            item_to.zstart = item_from.ZStart;
            item_to.zstep = item_from.ZStep;
            item_to.zsize = item_from.ZSize;

            item_to.tstart = item_from.TStart;
            item_to.tstep = item_from.TStep;
            item_to.tsize = item_from.TSize;

            item_to.vstart = item_from.VStart;
            item_to.vstep = item_from.VStep;
            item_to.vsize = item_from.VSize;

            // The three invalid-value members are read back one by one and stored unchanged,
            // matching the single SetInvalidValue call in ToDTObj.
            item_to.invalid_value = item_from.invalid_value;
            item_to.invalid_min = item_from.invalid_min;
            item_to.invalid_max = item_from.invalid_max;

            item_to.filters_high_pass = item_from.filters_high_pass;
            item_to.filters_low_pass = item_from.filters_low_pass;
            item_to.filters_notch = item_from.filters_notch;

            item_to.filter1_type = item_from.filter1_type;
            item_to.filter2_type = item_from.filter2_type;
            item_to.view_filter_type = item_from.view_filter_type;
            item_to.average_filter_type = item_from.average_filter_type;

            item_to.filter1_settings = item_from.filter1_settings;
            item_to.filter2_settings = item_from.filter2_settings;
            item_to.view_filter_settings = item_from.view_filter_settings;
            item_to.average_filter_settings = item_from.average_filter_settings;

            item_to.sensor_name = item_from.sensor_name;
            item_to.source_name = item_from.source_name;
            item_to.filter_name = item_from.filter_name;

            item_to.sensor_type = item_from.sensor_type;
            item_to.sensor_type1 = item_from.sensor_type1;
            item_to.source_type = item_from.source_type;

            item_to.amplification = item_from.amplification;

            item_to.min = item_from.Min;
            item_to.max = item_from.Max;
            item_to.bit = item_from.bit;

            item_to.data_type = item_from.data_type;
            item_to.data_type1 = item_from.data_type1;
            item_to.data_type2 = item_from.data_type2;
        }
    }
}
