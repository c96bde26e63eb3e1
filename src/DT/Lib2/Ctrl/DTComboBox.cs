/*
 * Extends DSComboBox with two overloads that select an item, one by a numeric value and one by a
 * string key, and return the helper's int result. Each overload saves DisableSelectedChangeEvent
 * and sets it from the caller's flag for the lookup only. It then restores the saved value, so the
 * control's own setting outlives the call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GALRALIX.Lib.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTComboBox : DSComboBox
	{
		public DTComboBox()
		{
		}

		public int SelectItemByValueKey(double key, bool disable_change_event = false)
		{
			var disableOld = DisableSelectedChangeEvent;
			DisableSelectedChangeEvent = disable_change_event;
			var select = DTUIHelper.SelectItemByValue(this, key);
			DisableSelectedChangeEvent = disableOld;
			return select;
		}

		public int SelectItemByValueKey(string key, bool disable_change_event = false)
		{
			var disableOld = DisableSelectedChangeEvent;
			DisableSelectedChangeEvent = disable_change_event;
			var select = DSUIHelper.SelectItemByKey(this, key);
			DisableSelectedChangeEvent = disableOld;
			return select;
		}
	}
}
