/*
 * Represents one user's settings for a channel type as a record: display zoom range, invalid-value
 * range, rounding, four colours, filter frequencies and the types and settings of four filters.
 * ToString shows the name, or a label built from channel_type when the name is empty.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.DB;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.Utils;

namespace GALRALIX.DT.Lib2.DB
{
	public class DTDBUserChannelType : DTDBObject
	{
        public DTChCatType ch_cattype;
        public int ch_type1;

		public int status;
		public string name_short;

		public int channel_type;
		public int channel_type_ref1;
		public int channel_type_ref2;

        public double zoom_min;
        public double zoom_max;
        public double invalid_min;
        public double invalid_max;
        public int round_value=-1;
        public double invalid_value=-99999999;

        public string color;
        public string color2;
        public string color3;
        public string color4;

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

        public long cuser;
		public long duser;
		public long user;
        public string user_name;

        public DSDateTime cdate;


		public DTDBUserChannelType()
		{
		}
        /// <summary>
        /// With name "" and channel_type 4 this gives "ChannelType:4". Only the empty string is
        /// tested, so a null name is returned as null.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            if (name == "") s = "ChannelType:" + channel_type;
            else s = name;
            return s;
        }
    }
}
