/*
 * Plain data object implementing IDTEvent. Each value lives in a protected field with a matching
 * get/set property that stores and returns it unchanged, with no validation or change tracking.
 * Subclasses can reach the fields directly. type, view_type and datetime_mode start at 1, the
 * other numeric fields at 0, and the string fields at null until assigned.
 */
using System;

using GALRALIX.Lib.Utils;

using GALRALIX.DT.Lib.DO;

namespace GALRALIX.DT.Lib1.DO
{
    public class DTEvent : IDTEvent
    {
        /// <summary>
        /// type starts at 1 here and again in the constructor, so a new event reports Type 1 unless
        /// a caller changes it. Nothing here ties type, type1 and type2 together.
        /// </summary>
        protected int type = 1;
        protected int type1 = 0;
        protected int type2 = 0;

        protected int severity_level = 0;

        protected int annotation_type = 0;

        protected int view_type = 1;

        protected int datetime_mode = 1;

        protected DSDateTime date;

        protected int status = 0;

        protected int mode = 0;

        protected double duration = 0;

        protected double time = 0;

        protected double offset = 0;

        /// <summary>
        /// With no initializer, alert_value starts at 0.0 like the other doubles. alert_text,
        /// alert_units, comments and parameters start null, so readers must allow for null strings.
        /// </summary>
        protected double alert_value;

        protected string alert_text;

        protected string alert_units;

        protected string comments;

        protected string parameters;

        protected DTChCatType ch_cattype;

        protected int channel_type = 0;

        protected long channel_index;

        protected int dt_parameter = 0;

        protected long alert_setting = 0;

        protected int step = 0;

        // DB id
        protected string event_code = null;
        /// <summary>
        /// event_code is exposed as DBID and channel_code as ChannelDBID; both stay null until a
        /// caller sets them.
        /// </summary>
        protected string channel_code = null;

        /// <summary>
        /// A public field with no property. It is not linked to channel_code, ChannelIndex or
        /// ChannelType, so setting one does not update the others.
        /// </summary>
        public GALRALIX.DT.Lib1.DO.Signal.DTChannel channel_obj = null;

        /// <summary>
        /// Repeats the field initializer, so every new instance has Type 1 either way.
        /// </summary>
        public DTEvent() : base()
        {
            this.type = 1;
        }

        public int Step
        {
            get { return step; }
            set { step = value; }
        }

        public double Time
        {
            get { return time; }
            set { time = value; }
        }

        /// <summary>
        /// Reads and writes event_code; no separate id field exists.
        /// </summary>
        public string DBID
        {
            get { return event_code; }
            set { event_code = value; }
        }

        public string ChannelDBID
        {
            get { return channel_code; }
            set { channel_code = value; }
        }

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public int Type1
        {
            get { return type1; }
            set { type1 = value; }
        }

        public int Type2
        {
            get { return type2; }
            set { type2 = value; }
        }

        public int SeverityLevel
        {
            get { return severity_level; }
            set { severity_level = value; }
        }

        public int AnnotationType
        {
            get { return annotation_type; }
            set { annotation_type = value; }
        }

        public int ViewType
        {
            get { return view_type; }
            set { view_type = value; }
        }

        public int Status
        {
            get { return status; }
            set { status = value; }
        }

        public int DateTimeMode
        {
            get { return datetime_mode; }
            set { datetime_mode = value; }
        }

        public DSDateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public int Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public DTChCatType ChCatType
        {
            get { return ch_cattype; }
            set { ch_cattype = value; }
        }

        public int ChannelType
        {
            get { return channel_type; }
            set { channel_type = value; }
        }

        public int DTParameter
        {
            get { return dt_parameter; }
            set { dt_parameter = value; }
        }

        public long ChannelIndex
        {
            get { return channel_index; }
            set { channel_index = value; }
        }

        public string AlertText
        {
            get { return alert_text; }
            set { alert_text = value; }
        }

        public string AlertUnits
        {
            get { return alert_units; }
            set { alert_units = value; }
        }

        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        public string Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        public double AlertValue
        {
            get { return alert_value; }
            set { alert_value = value; }
        }

        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public long AlertSetting
        {
            get { return alert_setting; }
            set { alert_setting = value; }
        }
    };
}
