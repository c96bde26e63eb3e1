namespace GALRALIX.DT.Lib2.UI
{
    /// <summary>
    /// Display settings for a heart-monitoring channel view.
    /// </summary>
    public class DTChannelGVViewParams
    {
		/// <summary>
		/// Larger neighbouring RR differences are presumably left out of the session display.
		/// </summary>
		public int rr_maxdif = 200; //ms, max allowable diference between neighbouring RR intervals to be shown in RR ssesion display
	}
}
