/*
 * GPS presets: the base enables the GPS channel at refresh level 4, and DTDOGPSCollectOpt adds GPS
 * device and connection types.
 */
namespace GALRALIX.DT.Lib1.DO.Collect {
    public class DTDOGPSCollectOptBase : DTDOCollectOptBase {
        public DTDOGPSCollectOptBase() {
            DataRefreshLevel = 4;
            chGPS = 1;

        }
    }
    public class DTDOGPSCollectOpt : DTDOGPSCollectOptBase {
        public DTDOGPSCollectOpt() {
            DeviceType = DTHWType.GPS;
            ConnectionType = DTHWConnectionType.GPS;
            DataTransferType = 0;
            chGPS = 1;
        }
    }
}
