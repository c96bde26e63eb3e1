/*
 * Holds the UI-side state for one collection device: the hardware device, the signal taken from
 * it, the channels chosen for primary, bit and RR data, the QRS settings and assorted last-seen
 * values. Setting D, ChBits or ChRR raises its own change event to subscribers before the setter
 * returns, while ChPrimary and the public fields raise nothing. Dispose clears the references and
 * every subscriber list, so handlers added earlier stop receiving events.
 */
using System;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Utils.UI.Chart;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Module.UI3.Chart;

namespace GALRALIX.DT.Lib2.UI.Collect
{
    public class DTCDevice
    {
        DTSignal signal       = null;
        DTHWCollectDevice device = null;

        /// <summary>
        /// Only drops references, calling nothing on the device, signal or channels; public fields
        /// such as rr, LastBit and the status strings keep their values.
        /// </summary>
        public virtual void Dispose()
        {
            signal  = null;
            device  = null;
            onDevice = null;
            onChBits = null;
            onChRR   = null;

            chPrimary = null;
            chBits    = null;
            chRR      = null;
            rrState   = null;
        }

        event EventHandler onDevice   = null;
        event EventHandler onChBits   = null;
        event EventHandler onChRR     = null;

        public event EventHandler DeviceChanged
        {
            add    { onDevice   += value; }
            remove { onDevice   -= value; }
        }

        public virtual void OnDeviceChanged(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot turn the invocation into a null call.
            EventHandler handler = onDevice;
            if (handler != null) handler(this, e);
        }

        public event EventHandler ChBitsChanged
        {
            add    { onChBits   += value; }
            remove { onChBits   -= value; }
        }

        public virtual void OnChBitsChanged(EventArgs e)
        {
            EventHandler handler = onChBits;
            if (handler != null) handler(this, e);
        }

        public event EventHandler ChRRChanged
        {
            add { onChRR   += value; }
            remove { onChRR   -= value; }
        }

        public virtual void OnChRRChanged(EventArgs e)
        {
            EventHandler handler = onChRR;
            if (handler != null) handler(this, e);
        }

        public string playSoundStatus = "0";
        public string playSoundStatus1 = "0";

        /// <summary>
        /// Keeps signal in step with device: a null device gives a null signal, otherwise device.S
        /// is read once here, so a later change to device.S is not seen until D is set again.
        /// DeviceChanged fires on every assignment, even when the same device is set twice.
        /// </summary>
        public DTHWCollectDevice D {
            get { return device; }
            set {
                device = value;
                if (device == null)
                    signal = null;
                else
                    signal = device.S;
                OnDeviceChanged(EventArgs.Empty);
            }
        }

        public DTSignal S {
            get { return signal; }
        }

        /// <summary>
        /// Falls back to Unknown when there is no signal or the signal has no measurement info.
        /// </summary>
        public DTTestType Test {
            get {
                if ((signal == null) || (signal.measurementinfo == null))
                    return DTTestType.Unknown;
                return signal.measurementinfo.test;
            }
        }

        /// <summary>
        /// Under the same missing-data conditions as Test, this falls back to 1 rather than 0.
        /// </summary>
        public int Test1
        {
            get
            {
                if ((signal == null) || (signal.measurementinfo == null))
                    return 1;
                return signal.measurementinfo.test1;
            }
        }

        DTChannel chPrimary = null;
        /// <summary>
        /// Unlike ChBits and ChRR, assigning this raises no event.
        /// </summary>
        public virtual DTChannel ChPrimary {
            get { return chPrimary; }
            set {
                chPrimary = value;
            }
        }

        DTChannel chBits = null;
        public DTChannel ChBits {
            get { return chBits; }
            set {
                chBits = value;
                OnChBitsChanged(EventArgs.Empty);
            }
        }

        DTChannel chRR   = null;
        /// <summary>
        /// Stored only; nothing in this class updates it when ChRR changes.
        /// </summary>
        int       dataSizeRR = 0;

        public DTChannel ChRR {
            get { return chRR; }
            set {
                chRR = value;
                OnChRRChanged(EventArgs.Empty);
            }
        }

        public int DataSizeRR {
            get { return dataSizeRR; }
            set { dataSizeRR = value; }
        }

        public long LastHeartRateTime = 0;
        public long LastHeartRate = 0;


        int lastBit;
        int lastBit1;

        public int LastBit {
            get { return lastBit; }
            set { lastBit = value; }
        }

        public int LastBit1
        {
            get { return lastBit1; }
            set { lastBit1 = value; }
        }

        DTQRSSettings rrState = null;

        public DTQRSSettings QRSSettings {
            get { return rrState; }
            set { rrState = value; }
        }

        public bool chRROnly;
        public int rr = 0;
        public int rr1 = 0;
        public int rr2 = 0;

        public DSDateTime startTime;

        public int signalQualityCheckStatus = 0;

        public int bloodPreasureMeasuerStatus = 0;
    }
}
