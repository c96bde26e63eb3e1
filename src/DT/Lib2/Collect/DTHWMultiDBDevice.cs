/*
 * Holds a collect device's database identifiers, display name, serial number and last package
 * number, and each constructor marks the device as not a hardware client. DoCopy first copies the
 * base state, then these fields when the source is the same type.
 */
using System;
using System.Linq;
using Accord.Math;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.Utils;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWMultiDBDevice : DTHWMultiDeviceBase
    {
        public long id;
        public long resultID;
        public long patientID;
        public long userID;
        public string name = "";
        public string deviceSN = "";
        public long DataDeviceLastPackageNb = 0;

        public DTHWMultiDBDevice()
            : base()
        {
            // Set after the base constructor runs, so it overrides whatever value the base set.
            IsHWClient = false;
        }

        public DTHWMultiDBDevice(DTSignal s)
            : base(s)
        {
            IsHWClient = false;
        }

        public DTHWMultiDBDevice(String code)
            : base(code)
        {
            IsHWClient = false;
        }

        /// <summary>
        /// Используется всеми драйверами с прямой связью с устройством
        /// </summary>
        public override IDTHWDevice ConnDevice { get => this; set { } }

        public override void DoCopy(DTHWCollectDevice from)
        {
            // A null source leaves this object unchanged, and the base copy is skipped as well.
            if (null == from) return;
            base.DoCopy(from);
            // Any other device type gets only the base state copied, so these fields keep their
            // current values.
            if (from is DTHWMultiDBDevice)
            {
                name = ((DTHWMultiDBDevice)from).name;
                id = ((DTHWMultiDBDevice)from).id;
                deviceSN = ((DTHWMultiDBDevice)from).deviceSN;
                resultID = ((DTHWMultiDBDevice)from).resultID;
                patientID = ((DTHWMultiDBDevice)from).patientID;
                userID = ((DTHWMultiDBDevice)from).userID;
                DataDeviceLastPackageNb = ((DTHWMultiDBDevice)from).DataDeviceLastPackageNb;
            }
        }
    }
}
