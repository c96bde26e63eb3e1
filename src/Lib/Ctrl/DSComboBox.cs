/*
 * Turns the Xamarin.Forms picker into a combo box over arbitrary objects. The caller supplies a
 * list of objects through Items. The class keeps that list and fills the base picker with one
 * display string per object. Text, SelectedItem and SelectedItems all turn the base SelectedIndex
 * back into an entry of that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Xamarin.Forms;

using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;


namespace GALRALIX.Lib.Ctrl
{
    public class DSComboBox : Picker, IDSSelectorControl
    {
        public bool DisableSelectedChangeEvent = false;
        /// <summary>
        /// The caller's own object list, kept alongside the base picker's string entries. Index i
        /// in one corresponds to index i in the other, because the Items setter fills both in the
        /// same order.
        /// </summary>
        protected IList<object> items = null;
        public string Text
        {
            get
            {
                // Returns null when nothing is selected. A selected entry whose object is null
                // gives the empty string instead.
                if (this.SelectedIndex >= 0 && Items != null && Items.Count > 0)
                {
                    return Items[this.SelectedIndex]?.ToString() ?? "";
                }
                return null;
            }
            // Selects the first item whose string form equals the value exactly. For example, with
            // items "A", "B" and "B", setting "B" selects index 1. When there is no match, or no
            // items, the selection is cleared to -1.
            set
            {
                var sN = value;
                if (Items != null && Items.Count > 0)
                {
                    int iIndex = -1;
                    for (int i = 0; i < Items.Count; i++)
                    {
                        var sText = Items[i]?.ToString() ?? "";
                        if (sText == sN)
                        {
                            iIndex = i;
                            break;
                        }
                    }
                    this.SelectedIndex = iIndex;
                }
                else
                {
                    this.SelectedIndex = -1;
                }
            }
        }
        public string TitleText
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }
        public new IList<object> Items
        {
            get
            {
                if (this.items == null) { return null; }
                return items;
            }
            set
            {
                // The base strings are cleared and the selection is reset before the new list is
                // copied in. A null list therefore leaves an empty picker with nothing selected.
                base.Items.Clear();
                this.items = value;
                this.SelectedIndex = -1;
                if (this.items == null) { return; }
                for (int i = 0; i < this.items.Count; i++)
                {
                    base.Items.Add(DSConvert.GetString(this.items[i]));
                }
            }
        }
        public new object SelectedItem
        {
            get
            {
                if (items != null && this.SelectedIndex >= 0 && this.SelectedIndex < items?.Count) { return this.items[this.SelectedIndex]; }
                return null;
            }
            set
            {
                if (this.items == null)
                {
                    this.SelectedIndex = -1;
                    return;
                }
                // Matching uses object reference equality. A different instance with an equal
                // value, including a separately boxed number, selects nothing and clears the
                // selection.
                var oSelectedValue = value;

                for (int i = 0; i < this.items.Count; i++)
                {
                    if (this.items[i] == oSelectedValue)
                    {
                        this.SelectedIndex = i;
                        return;
                    }
                }
                this.SelectedIndex = -1;
            }
        }
        /// <summary>
        /// Wraps the single selection in a one-element array, or returns null when nothing is
        /// selected.
        /// </summary>
        public virtual IList<object> SelectedItems
        {
            get
            {
                var item = this.SelectedItem;
                if (item == null) { return null; }
                return new object[] { item };
            }
        }
        public virtual IList<object> ItemsList
        {
            get
            {
                return this.Items;
            }
        }
        public DSComboBox()
        {
        }
        /// <summary>
        /// The interface's SelectedIndex goes straight to the base picker's index.
        /// </summary>
        int IDSSelectorControl.SelectedIndex
        {
            get { return base.SelectedIndex; }
            set { base.SelectedIndex = value; }
        }
    }
}
