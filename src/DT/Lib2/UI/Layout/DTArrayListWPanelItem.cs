/*
 * Defines a named list type for DTFrWPanelItem entries by fixing the generic DSArrayList to that
 * type.
 */
using GALRALIX.Lib.Utils;


namespace GALRALIX.DT.Lib2.UI.Layout
{
    public class DTArrayListWPanelItem : DSArrayList<DTFrWPanelItem>
    {
        public DTArrayListWPanelItem()
        {

        }
    }
}
