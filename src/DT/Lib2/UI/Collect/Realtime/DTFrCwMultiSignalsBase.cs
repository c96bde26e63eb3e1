/*
 * Specializes the channel view for multi-patient signal display. Both constructors apply smaller
 * graph buffer sizes and set multi-patient mode 2, and data updates are dropped unless the view is
 * appearing or appeared.
 */
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.MDData;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// DTFrCwMultiSignalsBase Class is used to build multi patient signal control
    /// </summary>
    public class DTFrCwMultiSignalsBase : DTFrCwChannelsBase
    {

        public DTFrCwMultiSignalsBase(GALRALIX.Lib.Ctrl.IDSContext context) : base(context)
        {
            AfterInitializeComponent2();
        }

        public DTFrCwMultiSignalsBase()
        {
            AfterInitializeComponent2();
        }

        /// <summary>
        /// Sets the slow and fast graph buffers to 600 and 40 points. Because this runs after the
        /// base constructor, these values replace any set there.
        /// </summary>
        public void AfterInitializeComponent2()
        {
            this.gvDataSizeSlow = 600;
            this.gvDataSizeFast = 40;
            multi_patient_mode = 2;
        }

        public override async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            // Returns early while the view is not appearing or appeared, so hidden panels do not
            // process data updates.
            if (LifecycleStatus != DSLifecycleStatus.Appearing && LifecycleStatus != DSLifecycleStatus.Appeared)
            { return; }
            await base.collect_DataChanged(sender, e);
        }
    }
}
