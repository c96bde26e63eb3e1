/*
 * Wraps a captioned combo box in a list cell. BuildContent creates a grid holding a styled label
 * and a DTComboBox, installs the grid as the cell's View and keeps both controls in fields. The
 * public properties forward to those controls, so they only take effect after BuildContent has
 * run.
 */
using System.Collections.Generic;
using System.Text;

using Xamarin.Forms;


namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTComboBoxCell : ViewCell
	{
		/// <summary>
		/// Before BuildContent the getter returns null and any assignment is dropped, because the
		/// label does not exist yet.
		/// </summary>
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
        /// Reports true while no combo box has been built; after that it is the inverse of the
        /// combo box's IsEnabled.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if (comboBox == null) return true;
                return !comboBox.IsEnabled;
            }
            set
            {
                if (comboBox != null) comboBox.IsEnabled = !value;
            }
        }

        public IList<object> Items
        {
            get
            {
                // Until BuildContent runs, Items returns null and SelectedIndex returns -1, and
                // setters for both do nothing.
                if (comboBox == null) return null;
                return comboBox.Items;
            }
            set
            {
                if (comboBox != null) comboBox.Items = value;
            }
        }

        public object SelectedItem
        {
            get
            {
                if (comboBox == null) return null;
                return comboBox.SelectedItem;
            }
            set
            {
                // The combo box text is set from the value's DSConvert.GetString form first, and
                // then the selection itself is assigned.
                if (comboBox != null)
                {
                    comboBox.Text = GALRALIX.Lib.Utils.DSConvert.GetString(value);
                    comboBox.SelectedItem = value;
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                if (comboBox == null) return -1;
                return comboBox.SelectedIndex;
            }
            set
            {
                if (comboBox != null) comboBox.SelectedIndex = value;
            }
        }

        Label label;
        DTComboBox comboBox;

        public DTComboBoxCell()
		{
			
		}


		public View BuildContent()
		{
			Grid grd = new Grid();
			// No row is set on either child, so both stay in row 0, the Auto row; the label takes
			// column 0 and the combo box column 1.
			grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			grd.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

			label = new Label() { Text = " ", VerticalOptions=LayoutOptions.Center };			
			// The style is looked up by key relative to the new grid and cast to Style.
			label.Style = (Style)GALRALIX.Lib.Ctrl.DSUIHelper.GetResourcesStyle(grd, "DTPropertyLabelStyle");            
            Grid.SetColumn(label, 0);
			
			// ClassId is read from the cell when BuildContent runs, so a cell with ClassId "Unit"
			// yields "Unit_ComboBox". Changing the cell's ClassId later leaves this string as it
			// was.
			comboBox = new DTComboBox() { ClassId=this.ClassId+"_ComboBox", VerticalOptions=LayoutOptions.Center, HorizontalOptions=LayoutOptions.Fill };
			Grid.SetColumn(comboBox, 1);
	
			grd.Children.Add(label);			
			grd.Children.Add(comboBox);
			
			View = grd;
			return grd;
		}
	}
}
