namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    /// <summary>
    /// One position of a device's route on the map, read from its GPS channels.
    /// </summary>
    public class DTLocPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Speed { get; set; }

        public DTLocPoint()
        {
        }
    }
}
