/*
 * Label that shows one glyph from the FontAwesome font: setting IconCode, directly or through the
 * bindable property, turns the enum value into a one-character Text. EnableClick turns taps into
 * the Click event.
 */
using System;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
	public class DSIconFA4 : DSLabel , IDSIcon
	{
		/// <summary>
		/// Changes to the bound value go through the IconCode setter, so Text follows bindings as
		/// well as direct sets.
		/// </summary>
		public static Xamarin.Forms.BindableProperty IconCodeProperty =
		Xamarin.Forms.BindableProperty.Create("IconCode", typeof(DSIconFA4Icon), typeof(DSIconFA4),
		   DSIconFA4Icon.Empty,  Xamarin.Forms.BindingMode.TwoWay
		   , propertyChanging: (BindableObject d, object oldValue, object newValue) => { ((DSIconFA4)d).IconCode = (DSIconFA4Icon)newValue; }
		   );

        public static string FontFA4Name { get; } = UXDivers.Artina.Shared.FontAwesome.FontName;
        public DSIconFA4() {
			this.FontFamily = FontFA4Name;
		}

		public static String GetIconStr(DSIconFA4Icon icon)
		{
			string astr = "";
			// Values of 0 or below give an empty string; others become the character with that
			// code.
			if ((int)icon > 0)
				astr = ((Char)icon) + "";
			return astr;
		}

		private DSIconFA4Icon icon_code;
		public DSIconFA4Icon IconCode
		{
			get
			{
				return icon_code;
			}
			set
			{
				icon_code = value;
				this.Text = DSIconFA4.GetIconStr(icon_code);
			}
		}

		protected EventHandler onClick;
		public event EventHandler Click
		{
			add { onClick += value; }
			remove { onClick -= value; }
		}

		public void EnableClick(bool b)
		{
			// Each call with true adds one more recognizer; false removes every gesture recognizer
			// on the label.
			if (b) {
				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += this.OnTapped;
				this.GestureRecognizers.Add(tapGestureRecognizer);
			}
			else {
				this.GestureRecognizers.Clear();
			}
		}


		private void OnTapped(object sender, EventArgs e)
		{
			OnClickChanged(sender, e);
		}

		/// <summary>
		/// Raises Click with the label as sender, whatever the tap's own sender was.
		/// </summary>
		public void OnClickChanged(object sender, EventArgs e)
		{
			if (onClick != null)
				onClick(this, e);
		}
	}

}
