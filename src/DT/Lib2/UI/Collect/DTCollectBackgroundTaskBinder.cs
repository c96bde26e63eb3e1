using Android.OS;
namespace GALRALIX.DT.Lib2.UI.Collect
{
    /// <summary>
    /// Helper class that encapsulates a reference to the Background Service.
    /// It contains code that is called by a subscribing client in order to
    /// get a reference for the service.
    /// </summary>
    public class DTCollectBackgroundTaskBinder : Binder
    {
        #region Properties
        #region Fields
        private DTCollectBackgroundTask service;

        public DTCollectBackgroundTaskBinder(DTCollectBackgroundTask _service)
        {
            this.service = _service;
        }

        public DTCollectBackgroundTask GetCollectBackgroundTask()
        {
            return this.service;
        }

        #endregion Fields
        #endregion Properties
    }
}
