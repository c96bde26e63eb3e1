/*
 * A label that can raise a Click event from taps and can fill its Text from a dynamic value
 * expression resolved by DTUIHelper.BuildDynamicValue, rounding numeric results when the
 * expression starts with "v".
 */
using System;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

using Xamarin.Forms;

using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTLabel : DSLabel
    {
        protected EventHandler onClick = null;

        public DTLabel() : base()
        {

        }

        /// <summary>
        /// Each true call adds another TapGestureRecognizer, and each one raises Click on a tap.
        /// False removes every gesture recognizer on the label, not only those added here.
        /// </summary>
        public void EnableClick(bool b)
        {
            if (b == true)
            {
                TapGestureRecognizer click = new TapGestureRecognizer();
                click.Tapped += OnTapped;
                this.GestureRecognizers.Add(click);
            }
            else
            {
                this.GestureRecognizers.Clear();
            }
        }

        private void OnTapped(object sender, EventArgs e)
        {
            OnClickChanged(sender, e);
        }

        /// <summary>
        /// Raises Click with the label as sender, whatever sender the tap reported.
        /// </summary>
        public void OnClickChanged(object sender, EventArgs e)
        {
            if (onClick != null)
            {
                onClick(this, e);
            }
        }

        public event EventHandler Click
        {
            add
            {
                onClick += value;
            }
            remove
            {
                onClick -= value;
            }
        }

        public String DynamicValue { get; set; } = null;

        public async virtual System.Threading.Tasks.Task SetDynamicValue()
        {
            await SetDynamicValue(this.DynamicValue);
        }
        /// <summary>
        /// Text changes only for a non-empty string result. For an expression starting with "v" and
        /// a non-zero number, fewer decimals are kept as the magnitude grows: 1234.567 becomes
        /// 1235, 56.78912 becomes 56.79, and 0.123456 becomes 0.1235. A value of exactly 1000 falls
        /// into the one-decimal band.
        /// </summary>
        public async virtual System.Threading.Tasks.Task SetDynamicValue(string dv)
        {
            object o = await BuildDynamicValue(dv);

            if (o != null && o is string && (string)o != "")
            {
                string g = DSConvert.GetString(o);

                if (dv?.IndexOf("v") == 0 && DSConvert.ToDouble(g) != 0)
                {
                    double d = DSConvert.ToDouble(g);

                    if (d > 1000 || d < -1000)
                    {
                        d = System.Math.Round(d, 0);
                    }
                    else if (d > 100 || d < -100)
                    {
                        d = System.Math.Round(d, 1);
                    }
                    else if (d > 10 || d < -10)
                    {
                        d = System.Math.Round(d, 2);
                    }
                    else if (d > 1 || d < -1)
                    {
                        d = System.Math.Round(d, 3);
                    }
                    else
                    {
                        d = System.Math.Round(d, 4);
                    }

                    // The rounded number is formatted with the current culture.
                    g = d.ToString();
                }

                this.Text = g;
            }
        }
        public async virtual System.Threading.Tasks.Task<object> BuildDynamicValue(String s)
        {
            return await DTUIHelper.BuildDynamicValue(s, this, null);
        }
    }
}
