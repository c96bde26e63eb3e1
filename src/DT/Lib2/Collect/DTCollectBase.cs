/*
 * Holds the shared state of one collection run (connections, options, device list and status
 * codes) and raises an event whenever that state changes. The start, stop and cancel notifiers
 * first set ProcessStatus to 2, 0 or 3. That setter always raises ProcessStatusChanged, so its
 * subscribers hear the new status before the specific event fires. DoCollect here only signals the
 * start and returns null, so subclasses are expected to do the real collecting. Dispose gives a
 * run that is still initialising or processing a short grace period, then marks it cancelled,
 * drops the connections and devices, and clears every handler before the base dispose.
 */
using System;
using System.ComponentModel;

using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;


using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;

namespace GALRALIX.DT.Lib2.Collect
{    
    public class DTCollectBase : DT.Lib2.Base.DTObjectBase
	{
        public DTHWConnect conn;
        public DTHWConnect conn2;

        public DTHWCollectDeviceArrayList devices = new DTHWCollectDeviceArrayList();

        public DTDOCollectOptBase collectOpt;
        /// <summary>
        /// Starts at -1; the Status setter raises StatusChanged only when the value really changes.
        /// </summary>
        public int status = -1;
        public int processStatus = 1;//0 -stop, 1-initalization, 2-processing, 3-cancel, 4-error

        public int DataTransferType = -1;

        public int type = -1;//collect type code
        public int error = -1;
        public int error1 = -1;
        public string sError = "";

        /// <summary>
        /// Passes the session context derived from c to the base, or null when no context is given.
        /// </summary>
        public DTCollectBase(IDSContext c) :
            base((c != null)? DSUIContextHelper.GetDSSessionContext(c): null)
        {
        }
        /// <summary>
        /// Also stores the connection and collect options; conn2 is left null.
        /// </summary>
        public DTCollectBase(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base((c != null) ? DSUIContextHelper.GetDSSessionContext(c) : null)
        {
            conn = conn1;
            collectOpt = co;
        }
        public override void Dispose()
        {
             // For a run at 1 or 2 it calls DSAsyncHelper.Sleep(400) and then checks again, so a
             // run that ends during the wait keeps its final status. If the run is still active,
             // the field is set to 3 directly, which raises no ProcessStatusChanged.
             if ((processStatus == 2)|| (processStatus == 1))
            {
                DSAsyncHelper.Sleep(400);
                if ((processStatus == 2) || (processStatus == 1))
                    processStatus = 3;
            }
            conn = null;
            conn2 = null;
            // The devices are disposed and cleared before the reference is dropped, so that later
            // code sees null rather than a disposed list.
            if (devices != null) devices.DisposeAndClear();
            devices = null;
            // Nulling each delegate releases its subscribers, which the handlers would otherwise
            // keep referenced from this object.
            onStatus = null;
            onStart = null;
            onStop = null;
            onCancel = null;
            onFinish = null;
            onError = null;
            onType = null;
            onProcessStatus = null;
            onDevices = null;

            base.Dispose();
        }

        /// <summary>
        /// Base version: raises StartChanged, which sets ProcessStatus to 2, and returns null. With
        /// no await inside, it completes synchronously. Overrides that call base get the start
        /// signal for free.
        /// </summary>
        public virtual async Task<DTHWCollectDeviceArrayList> DoCollect()
        {
            OnStartChanged(EventArgs.Empty);
           
            return null;
        }
        /// <summary>
        /// Replaces the whole list, even with null, and then raises DevicesChanged.
        /// </summary>
        public virtual void SetDevices(DTHWCollectDeviceArrayList s)
        {
            devices = s;
            OnDevicesChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Goes through the virtual Devices property, so an override of it is honoured. It creates
        /// the list on demand and, unlike SetDevices, raises no DevicesChanged.
        /// </summary>
        public virtual void AddDevice(DTHWCollectDevice s)
        {
            if (Devices == null) Devices = new DTHWCollectDeviceArrayList();
            Devices.Add(s);
        }
        /// <summary>
        /// Each event keeps its own private delegate behind explicit add/remove accessors, which
        /// lets Dispose clear it in one assignment.
        /// </summary>
        private EventHandler onStatus;
        public event EventHandler StatusChanged
        {
            add { onStatus += value; }
            remove { onStatus -= value; }
        }
        public virtual void OnStatusChanged(EventArgs e)
        {
            if (onStatus != null)
                onStatus(this, e);
        }
        private EventHandler onStart;
        public event EventHandler StartChanged
        {
            add { onStart += value; }
            remove { onStart -= value; }
        }
        /// <summary>
        /// ProcessStatus is set to 2 before the start handlers run, so ProcessStatusChanged
        /// subscribers are notified first.
        /// </summary>
        public virtual void OnStartChanged(EventArgs e)
        {
            ProcessStatus = 2;
            if (onStart != null)
                onStart(this, e);
        }
        private EventHandler onStop;
        public event EventHandler StopChanged
        {
            add { onStop += value; }
            remove { onStop -= value; }
        }
        /// <summary>
        /// Sets ProcessStatus to 0 before the stop handlers run.
        /// </summary>
        public virtual void OnStopChanged(EventArgs e)
        {
            ProcessStatus = 0;
            if (onStop != null)
                onStop(this, e);
        }
        private EventHandler onCancel;
        public event EventHandler CancelChanged
        {
            add { onCancel += value; }
            remove { onCancel -= value; }
        }
        /// <summary>
        /// Sets ProcessStatus to 3 before the cancel handlers run.
        /// </summary>
        public virtual void OnCancelChanged(EventArgs e)
        {
            ProcessStatus = 3;
            if (onCancel != null)
                onCancel(this, e);
        }
        private EventHandler onFinish;
        public event EventHandler FinishChanged
        {
            add { onFinish += value; }
            remove { onFinish -= value; }
        }
        /// <summary>
        /// Unlike start, stop and cancel, finishing leaves ProcessStatus untouched.
        /// </summary>
        public virtual void OnFinishChanged(EventArgs e)
        {
            if (onFinish != null)
                onFinish(this, e);
        }


        private EventHandler onError;
        public event EventHandler ErrorChanged
        {
            add { onError += value; }
            remove { onError -= value; }
        }
        /// <summary>
        /// Only a positive error code moves ProcessStatus to 4. With -1 or 0, for example, the
        /// event still fires but the status is unchanged.
        /// </summary>
        public virtual void OnErrorChanged(EventArgs e)
        {
            if (error > 0)
                ProcessStatus = 4;
            if (onError != null)
                onError(this, e);
        }
        private EventHandler onType;
        public event EventHandler TypeChanged
        {
            add { onType += value; }
            remove { onType -= value; }
        }
        /// <summary>
        /// Fires on every Type assignment, including one that repeats the current value.
        /// </summary>
        public virtual void OnTypeChanged(EventArgs e)
        {
           
            if (onType != null)
                onType(this, e);
        }
        
        private EventHandler onProcessStatus;
        public event EventHandler ProcessStatusChanged
        {
            add { onProcessStatus += value; }
            remove { onProcessStatus -= value; }
        }
        public virtual void OnProcessStatusChanged(EventArgs e)
        {

            if (onProcessStatus != null)
                onProcessStatus(this, e);
        }
        private EventHandler onDevices;
        public event EventHandler DevicesChanged
        {
            add { onDevices += value; }
            remove { onDevices -= value; }
        }
        /// <summary>
        /// Protected, unlike the other notifiers, so only this class and subclasses can raise
        /// DevicesChanged.
        /// </summary>
        protected virtual void OnDevicesChanged(EventArgs e)
        {

            if (onDevices != null)
                onDevices(this, e);
        }

        [Bindable(false)] 
        public DTHWConnect HWConnect
        {
            get { return conn; }
            set { conn = value; }
        }
        [Bindable(false)] 
        public DTDOCollectOptBase CollectOptions
        {
            get { return collectOpt; }
            set { collectOpt = value; }
        }
        public int Type
        {
            get { return type; }
            // Every assignment raises TypeChanged, with no equality check.
            set { type = value; OnTypeChanged(EventArgs.Empty); }
        }
        public int Status
        {
            get { return status; }
            // The equality check means setting Status to its current value raises nothing.
            set { if (status != value) { status = value; OnStatusChanged(EventArgs.Empty); } }
        }
        public int ProcessStatus
        {
            get { return processStatus; }
            // Raises ProcessStatusChanged on every assignment, even when the value is the same.
            set { processStatus = value; OnProcessStatusChanged(EventArgs.Empty); }
        }
        public int Error
        {
            get { return error; }
            // Routed through OnErrorChanged: Error = 5 sets ProcessStatus to 4, while Error = 0
            // only raises ErrorChanged.
            set { error = value; OnErrorChanged(EventArgs.Empty); }
        }


        /// <summary>
        /// Error1 and SError are stored without raising any event.
        /// </summary>
        public int Error1
        {
            get { return error1; }
            set { error1 = value;}
        }
        public string SError
        {
            get { return sError; }
            set { sError = value; }
        }

        /// <summary>
        /// Virtual and read by AddDevice, so a subclass can redirect where devices are kept.
        /// </summary>
        [Bindable(false)]
        public virtual DTHWCollectDeviceArrayList Devices
        {
            get { return devices; }
            set { devices = value; }
        }
	}
}
