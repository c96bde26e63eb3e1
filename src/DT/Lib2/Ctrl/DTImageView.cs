/*
 * Image whose Source is set from the string result of evaluating a dynamic-value expression
 * through DTUIHelper. Results that are not strings, or are empty, leave the current image in
 * place.
 */
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Model;
using GALRALIX.Lib.Reporting;
using GALRALIX.Lib.Script;
using GALRALIX.Lib.Utils;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTImageView : Image
    {
		public string DynamicValue { get; set; }

		public virtual async Task SetDynamicValue()
		{
			await SetDynamicValue(DynamicValue);
		}

		public virtual async Task SetDynamicValue(string dv)
		{
			object o = await BuildDynamicValue(dv);
			if (o != null && o is String && ((string)o) != "")
			{
				string s = DSConvert.GetString(o);
				// The string is converted to an ImageSource by the implicit conversion from
				// string.
				Source = s;
			}
		}

		public virtual async Task<object> BuildDynamicValue(string s)
		{
			return await DTUIHelper.BuildDynamicValue(s, this);
		}
	}
}
