/*
 * Wraps a captioned date box in a list cell. BuildContent creates a grid with a styled label and a
 * DTDateBox, sets the grid as the cell's View and stores both controls. Text, ReadOnly and Date
 * forward to those controls and do nothing before that call.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;


namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTDatePickerCell : ViewCell
	{
	    public new string Text
		{
			get 
			{
				return label?.Text;
			}
			set 
			{
				if (label != null) label.Text = value;
			}
		}


        /// <summary>
        /// True until the date box exists; afterwards it is the inverse of the date box's
        /// IsEnabled.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (datePicker == null) return true;
                return !datePicker.IsEnabled;
            }
            set
            {
                if (datePicker != null) datePicker.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Returns null before BuildContent.
        /// </summary>
        public GALRALIX.Lib.Utils.DSDateTime Date
        {
            get
            {
                if (datePicker == null) return null;
                // The picker's Date is converted to DSDateTime through an explicit cast; the
                // setter casts back to DateTime.
                var d = datePicker.Date;
                return (GALRALIX.Lib.Utils.DSDateTime)d;
            }
            set
            {
                if (datePicker != null) datePicker.Date = (DateTime)value;
            }
        }

        Label label;
        DTDateBox datePicker;

        public DTDatePickerCell()
		{
			
		}


		public View BuildContent()
		{
			Grid grd = new Grid();

			label = new Label() { Text = " ", VerticalOptions = LayoutOptions.Center };			
			label.Style = (Style)GALRALIX.Lib.Ctrl.DSUIHelper.GetResourcesStyle(grd, "DTPropertyLabelStyle");
            
			// The child's ClassId is built from the cell's ClassId at this moment, so "Birth"
			// gives "Birth_DatePicker".
			datePicker = new DTDateBox() { ClassId=this.ClassId+"_DatePicker", VerticalOptions=LayoutOptions.Center, HorizontalOptions= LayoutOptions.Fill };			        
	
			grd.Children.Add(label);			
			grd.Children.Add(datePicker);
			
			View = grd;
			return grd;
		}
	}
}
