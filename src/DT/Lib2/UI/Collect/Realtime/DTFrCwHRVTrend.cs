/*
 * Realtime HRV trend view built on the tachogram base: it runs the base UI loading first, then
 * sets a white background and loads its own layout onto itself.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib2.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTFrCwHRVTrend : DTFrCwTachoBase
    {
        public DTFrCwHRVTrend() : base()
        {
        }

        public DTFrCwHRVTrend(IDSContext context) : base(context)
        {
        }

        public override async Task LoadUI()
        {
            await base.LoadUI();

            BackgroundColor = (Color)DSColor.White;
            await DTView.LoadXamlUIFromFile(this, "DTLib1", "Layout/DTFrCwHRVTrend", this, true);
        }
    }
}
