/*
 * Groups one device's per-channel bookkeeping: a channel table and parallel hashtables of
 * last-update, last-data, last-value and alert markers, plus an alert list and a channel list.
 * Clear resets all of it to new empty tables and sets both lists to null.
 */
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.BT;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib2.Collect
{
	public class DTHWDeviceChannelsInfo
	{
		public DTChannelList channel_list;
		public DSArrayListEvent alerts;

		public DSHashtableChannel channel = new DSHashtableChannel();

		public DSHashtableDouble last_update_index = new DSHashtableDouble();

		public DSHashtableDateTime last_update_date = new DSHashtableDateTime();

		public DSHashtableLong last_update_time = new DSHashtableLong();
		public DSHashtableLong last_realdata_time = new DSHashtableLong();
		public DSHashtableLong last_realdata_index = new DSHashtableLong();

		public DSHashtableDouble last_value = new DSHashtableDouble();
		public DSHashtable last_object = new DSHashtable();

		public DSHashtableLong last_alert = new DSHashtableLong();
		public DSHashtableLong last_alert_new = new DSHashtableLong();
		public DSHashtable last_alert_obj = new DSHashtable();

		/// <summary>
		/// The channel, last_object and last_alert_obj tables are emptied before being replaced, so
		/// code still holding those old instances sees them empty; the other tables are only
		/// replaced, so earlier holders keep their old contents.
		/// </summary>
		public virtual void Clear()
		{
			if (channel != null)
				channel.Clear();
			channel = new DSHashtableChannel();

			last_update_index = new DSHashtableDouble();

			last_update_date = new DSHashtableDateTime();

			last_update_time = new DSHashtableLong();
			last_realdata_time = new DSHashtableLong();
			last_realdata_index = new DSHashtableLong();

			last_value = new DSHashtableDouble();
			if (last_object != null)
				last_object.Clear();
			last_object = new DSHashtable();

			last_alert = new DSHashtableLong();
			last_alert_new = new DSHashtableLong();
			if (last_alert_obj != null)
				last_alert_obj.Clear();
			last_alert_obj = new DSHashtable();
			alerts = null;
			channel_list = null;
			
		}

	}
}
