/*
 * Holds one channel log record: its status, three timestamps, the logged data as text and as
 * numbers with min and max, counters and size, type, mode and view codes, axis scaling and labels,
 * and a link to its channel. The property wrappers read and write the public fields directly, so
 * both paths share one value. The channel id lives inside a referenced channel object, which is
 * created only when a nonzero id is first set.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib1;

namespace GALRALIX.DT.Lib2.DB
{
    public class DTDBChannelLog : DTDBObject
    {
        public DT.Lib1.DO.DTChCatType ch_cattype;

        public int status = 0;
        public DSDateTime cdate;
        public DSDateTime resdate;
        public DSDateTime date;

        public string data;
        public string data_min;
        public string data_max;
        public double data_value = 0;
        public double data_min_value = 0;
        public double data_max_value = 0;

        public long start_nb = 0;
        public long package_nb = 0;

        public long size = 0;
        public long Size
        {
            get { return size; }
            set { size = value; }
        }
        
        public int ch_type1 = 0;
        public int ch_type2 = 0;
        public int mode = 0;
        public int data_mode = 0;
        public int data_mode1 = 0;
        public int view_type = 0;
        public int view_type1 = 0;

        public double frequency = 0;
        public double xstep = 0;
        public double xstart = 0;
        public double xsize = 0;
        public double vstep = 0;
        public double vstart = 0;
        public double vsize = 0;

        public string xlabel;
        public string vlabel;

        public double XStep { get { return xstep; } set { xstep = value; } }
        public double XStart { get { return xstart; } set { xstart = value; } }
        public double XSize { get { return xsize; } set { xsize = value; } }
        public double VStep { get { return vstep; } set { vstep = value; } }
        public double VStart { get { return vstart; } set { vstart = value; } }
        public double VSize { get { return vsize; } set { vsize = value; } }
        public string XLabel { get { return xlabel; } set { xlabel = value; } }
        public string VLabel { get { return vlabel; } set { vlabel = value; } }

        public double min = 0;
        public double Min { get { return min; } set { min = value; } }

        public double max = 0;
        public double Max { get { return max; } set { max = value; } }

        public int bit = 0;
        public DSDataType data_type;
        public int data_type1 = 0;
        public int data_type2 = 0;
        public int datetime_mode = 1;

        /// <summary>
        /// Stays null until the channel property is set to a nonzero id or an object is assigned
        /// here directly.
        /// </summary>
        public DTDBChannel channel_obj = null;
        public long channel
        {
            // A missing channel object reads as 0, so 0 stands for no channel.
            get
            {
                if (channel_obj == null) return 0;
                return channel_obj.id;
            }
            set
            {
                // Setting 0 with no object leaves it null rather than creating an empty channel.
                // Once an object exists, 0 is written into it: setting 5 creates an object with id
                // 5, and setting 0 afterwards keeps that object with id 0.
                if ((channel_obj == null) && (value == 0)) return;
                if (channel_obj == null) channel_obj = new DTDBChannel();
                channel_obj.id = value;
            }
        }

        public DTDBChannelLog() { }

        public override string ToString()
        {
            // Appends the record id in parentheses to the text GetText returns for the label, so
            // id 42 ends in " (42)".
            return GetText("Channel Log") + " (" + id.ToString() + ")";
        }
    }
}
