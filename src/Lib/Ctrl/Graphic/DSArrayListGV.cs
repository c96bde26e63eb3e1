using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    /// <summary>
    /// Represents a strongly typed list of DSGV objects.
    /// </summary>
    public class DSArrayListGV : DSArrayList<DSGV>
    {
        /// <summary>
        /// Creates a new instance of DSArrayListGV.
        /// </summary>
        public DSArrayListGV() : base()
        {
        }
    }

    /// <summary>
    /// Strongly typed list of controllers; holds any IDSGVCtrl, so it can mix DSGVCtrl instances
    /// and DSGVCtrl2 wrappers.
    /// </summary>
    public class DSArrayListGVCtrl : DSArrayList<IDSGVCtrl>
    {
        /// <summary>
        /// Creates a new instance of DSArrayListGVCtrl.
        /// </summary>
        public DSArrayListGVCtrl() : base()
        {
        }
    }
}
