namespace GALRALIX.DT.Lib2.Ctrl
{
    /// <summary>
    /// The phone form of the split view: main content with one drawer laid over it.
    /// </summary>
    public class DTSplitView : DTSplitView2
    {
        public DTSplitView()
        {
        }
    }
}
