/*
 * Selection contract: one selected item and index, plus get-only lists of the selected items and
 * of all items, which callers can read but not replace.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
    public interface IDSSelectorControl
    {
        object SelectedItem { get; set; }
        int SelectedIndex { get; set; }

        IList<object> SelectedItems { get; }
        IList<object> ItemsList { get; }
    }
}
