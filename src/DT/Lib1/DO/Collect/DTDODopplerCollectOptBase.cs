/*
 * Base preset that only turns on the Doppler channel on top of DTDOCollectOptBase.
 */
namespace GALRALIX.DT.Lib1.DO.Collect {
    public class DTDODopplerCollectOptBase : DTDOCollectOptBase {
        public DTDODopplerCollectOptBase() {
            chDoppler = 1;
        }
    }
}
