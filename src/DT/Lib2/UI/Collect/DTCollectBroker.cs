/*
 * Coordinates up to four collection engines (Collect to Collect3) and the timed test protocols
 * that run on them. CollectStart runs each engine's DoCollect on its own task and keeps it in
 * myThread to myThread3 until it ends; CollectStop and CollectCancel only raise events on the
 * engines. Callers pass the elapsed second to DoTestProcedure and GetMessage. DoTestProcedure
 * requests blood-pressure readings and reports when a test ends; GetMessage builds prompts, images
 * and sound cues. Both share the ts step schedule, which is initialised on first use. Static
 * helpers check signal length and quality, gather and merge device measurements, and save, list,
 * load, delete or upload backups.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.BC;
using GALRALIX.DT.Lib2.IO.ADinstruments;
using GALRALIX.DT.Lib2.IO.BBV;
using GALRALIX.DT.Lib2.IO.Bioharness3;
using GALRALIX.DT.Lib2.IO.ECGSim;
using GALRALIX.DT.Lib2.IO.ExpSim;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib2.IO.Nonin;
using GALRALIX.DT.Lib2.IO.PushOx;
using GALRALIX.DT.Lib2.IO.Xwerks;
using GALRALIX.DT.Lib2.IO.BMF;
using Android.Util;
using Android.Widget;
using Android.Media;
using GALRALIX.Lib.Utils;
using System.Linq;
using GALRALIX.DT.Lib2.IO;
using GALRALIX.Lib.Ctrl;
using System.IO;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Collect.ECG_Monitor;
using System.Numerics;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.DT.Proc.Ca;

namespace GALRALIX.DT.Lib2.UI.Collect
{
    /// <summary>
    /// The constructor registers each new broker as Current, so the static property reaches the
    /// most recently built one. The BP, photic and camera routing methods look at Collect first and
    /// then at Collect1, Collect2 and Collect3, in that order, and act on the first match only.
    /// </summary>
    public class DTCollectBroker: GALRALIX.DT.Lib2.Base.DTObjectBase
    {
        /// <summary>
        /// Task for the primary engine's run. It is non-null from CollectStart until the task
        /// body's last statement, which includes any disconnect. IsCollectRuning reads it, and
        /// CollectStart will not launch a second run for this engine while it is set.
        /// </summary>
        protected Task myThread;
        /// <summary>
        /// Tasks for Collect1 to Collect3 follow the same rule as myThread, one slot per engine, so
        /// all four engines can collect side by side.
        /// </summary>
        protected Task myThread1;
        protected Task myThread2;
        protected Task myThread3;
        #region Properties
        /// <summary>
        /// Display payload that GetMessage builds for one call. Message holds the composed line,
        /// TotalTime is the whole test length in seconds, and the SubTest fields describe the
        /// current phase. GetMessage does not assign Message1 or CurrentTime.
        /// </summary>
        public class DTCollectBroker_GetMessage_Result
        {
            /// <summary>
            /// Set only in display mode (type 2). It is OrangeRed during active phases and
            /// DarkGreen during preparation and relax windows. Custom procedures start from
            /// DarkBlue unless a step or substep supplies its own colour.
            /// </summary>
            public DSColor TextColor;
            public string Message;
            public string Message1;
            /// <summary>
            /// Starts as the elapsed second passed in and is replaced by the planned test length
            /// for most tests. Tests whose branch sets nothing keep the elapsed value.
            /// </summary>
            public double TotalTime;
            public double CurrentTime;

            /// <summary>
            /// SubTestTitle, SubTestMessage and SubTestMessage2 are joined into Message at the end
            /// of GetMessage. SubTestMessage2 is filled only by custom-procedure substeps in
            /// display mode.
            /// </summary>
            public string SubTestTitle;
            public string SubTestMessage;
            public string SubTestMessage2;
            /// <summary>
            /// Phase timer pair in seconds. SubTestCurrentTime is measured from the start of the
            /// phase or of its preparation, and SubTestTotalTime is that phase's length. The
            /// composed text shows the total only when it is larger than the current value.
            /// </summary>
            public double SubTestTotalTime;
            public double SubTestCurrentTime;
            /// <summary>
            /// Relative image path under Images/Collect, chosen by phase, posture and cuff
            /// configuration; it stays null when the phase has no picture.
            /// </summary>
            public string SubTestImage;
        }

        /// <summary>
        /// Primary engine. DoTestProcedure, the BP, photic and camera helpers and the data-save
        /// methods all read Collect.CollectOptions. The helpers return -1 or null when those
        /// options are missing, even if a secondary engine could serve the request.
        /// </summary>
        public GALRALIX.DT.Lib2.Collect.DTCollectBase2 Collect = null;
        /// <summary>
        /// Secondary engines. Each gets its own task in CollectStart and serves as a fallback, in
        /// this order, when a BP, photic or camera engine is looked up. SignalsDataLogSave uploads
        /// data from the first of them that has devices, alongside the primary data.
        /// </summary>
        public GALRALIX.DT.Lib2.Collect.DTCollectBase2 Collect1 = null;
        public GALRALIX.DT.Lib2.Collect.DTCollectBase2 Collect2 = null;
        public GALRALIX.DT.Lib2.Collect.DTCollectBase2 Collect3 = null;

        /// <summary>
        /// Stored through SetActiveCDevice and cleared in Dispose; this class does not read it
        /// otherwise.
        /// </summary>
        public DTCDevice ActiveCDevice;
        /// <summary>
        /// Elapsed second of the last periodic backup in telemonitoring tests. DoTestProcedure
        /// starts a new backup once curentTime exceeds it by more than 240.
        /// </summary>
        public int SignalsDataSaveLast = 0;
        /// <summary>
        /// Elapsed second of the last online log upload in telemonitoring tests, compared with
        /// SignalsDataLogSaveRefreshRate in the same strict way.
        /// </summary>
        public int SignalsDataSaveLast1 = 0;
        /// <summary>
        /// Holds 1 while a backup save is running. SignalsDataTempSave rejects new requests with -1
        /// until it returns to 0, so periodic requests do not pile up behind a slow write.
        /// </summary>
        public int SignalsDataTempSaveInProcess = 0;
        /// <summary>
        /// Holds 1 while SignalsDataLogSave is uploading. Both log-save entry points return -1
        /// while it is set, and every exit path of the upload resets it.
        /// </summary>
        public int SignalsDataLogSaveInProcess = 0;
        /// <summary>
        /// Set to true by DoTestProcedure whenever a call reaches its normal return of 1; calls
        /// that return early leave it as it was.
        /// </summary>
        public bool IsConfigurePreparationTime = false;
        public int test_config_status = 0;
        public int ToCloseInProcess = 0;

        /// <summary>
        /// Static, so all brokers share one player. PlayWavResource resets and releases it before
        /// each new sound, so a new cue cuts off any cue still playing.
        /// </summary>
        private static MediaPlayer lastMediaPlayer;

        public void SetActiveCDevice(DTCDevice value)
        {
            ActiveCDevice = value;
        }
        /// <summary>
        /// Set by the constructor and cleared by Dispose; the most recently constructed broker
        /// replaces any earlier one.
        /// </summary>
        public static DTCollectBroker Current { get; set; }
        #endregion

        /// <summary>
        /// Minimum gap in seconds between online log uploads during telemonitoring. Because the
        /// comparison is strict, with 10 and a last upload at 0, the next upload starts on the
        /// first call after 11.
        /// </summary>
        public int SignalsDataLogSaveRefreshRate = 10;
        /// <summary>
        /// Step schedule shared by DoTestProcedure and GetMessage. Each branch that uses it
        /// re-creates it when null, calls Init while Status is 0 or less, and calls Update on every
        /// call, so both methods see the same phase boundaries for a given second.
        /// </summary>
        public DTCollectBrokerTestSetting ts = new DTCollectBrokerTestSetting();
        public bool HeartRateSound = true;

        public DTCollectBroker(IDSUIContext c) : base(c) 
        {
            DTCollectBroker.Current = this;
        }

        /// <summary>
        /// Drops every reference and clears Current, even if another broker has since taken that
        /// place. Running collection tasks are neither awaited nor cancelled here, so engines
        /// should be stopped before disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Current = null;
            Collect = null;
            Collect1 = null;
            Collect2 = null;
            Collect3 = null;
            myThread = null;
            myThread1 = null;
            myThread2 = null;
            myThread3 = null;
            ActiveCDevice = null;
            base.Dispose(disposing);
        }
        #region Methods

        /// <summary>
        /// Chooses where collection runs. For the listed device types combined with the VitalSign,
        /// PhysicalActivity or Sleep test, DTCollectBackgroundTask.Start takes over with the UI
        /// context. Every other case starts in-process through CollectStart without
        /// auto-disconnect. Collect and its options must be set, because both are read here without
        /// a null check.
        /// </summary>
        public virtual async Task DoCollectStart()
        {
            bool bThread = false;
            if ((Collect.CollectOptions.DeviceType == DTHWType.HW6C ||
                Collect.CollectOptions.DeviceType == DTHWType.HW6E ||
                Collect.CollectOptions.DeviceType == DTHWType.HW6D ||
                Collect.CollectOptions.DeviceType == DTHWType.HW6T ||
                Collect.CollectOptions.DeviceType == DTHWType.HW9A ||
                Collect.CollectOptions.DeviceType == DTHWType.HW9S2 ||
                Collect.CollectOptions.DeviceType == DTHWType.HW9E ||
                Collect.CollectOptions.DeviceType == DTHWType.HW9S3 ||
                Collect.CollectOptions.DeviceType == DTHWType.HW9N) &&
                (Collect.CollectOptions.test == DTTestType.VitalSign
                || Collect.CollectOptions.test == DTTestType.PhysicalActivity
                || Collect.CollectOptions.test == DTTestType.Sleep))
                bThread = true;
            // Example: an HW9A device running Sleep is handed to the background task, while the
            // same device running ANS, or any device type not in the list, goes through
            // CollectStart.
            if (bThread)
            {
                // The broker passes itself, so the background task works with these same engines
                // and fields.
                await DTCollectBackgroundTask.Start(UICo, this);
            }
            else
            {
                // Awaiting CollectStart only waits for the tasks to be launched, not for
                // collection to finish.
                await this.CollectStart();
            }
        }
            /// <summary>
            /// True while any engine slot still holds its task. Slots are cleared at the very end
            /// of each task body, so the result stays true through the optional disconnect after
            /// collection.
            /// </summary>
            public virtual bool IsCollectRuning()
        {
            if (myThread != null || myThread1 != null || myThread2 != null || myThread3 != null)
                return true;
            else
                return false;

        }
        /// <summary>
        /// Launches one task per configured engine whose slot is empty, so a repeated call starts
        /// only engines that are not already running. It returns once the tasks are launched,
        /// without awaiting them. With autoCloseConnection each task disconnects its engine's
        /// connection after DoCollect returns.
        /// </summary>
        public virtual async Task CollectStart(bool autoCloseConnection = false)
        {
            if (Collect != null && myThread == null)
            {
                // The slot holds the task returned by the helper and is cleared by the body's last
                // statement; IsCollectRuning and the empty-slot check above rely on this.
                myThread = DSAsyncHelper.RunAsyncNewThreadCultureAware(async () => {
                    await DoCollect();
                    // DoCollect catches engine exceptions, so this disconnect also runs after a
                    // failed collection.
                    if (autoCloseConnection)
                    {
                        if (Collect?.conn != null)
                        {
                            await Collect?.conn?.Disconnect();
                        }
                    }
                    // Clearing the slot lets a later CollectStart restart this engine.
                    myThread = null;
                }, null);
            }
            // Same pattern for the second engine; its failures are handled by DoCollect1.
            if (Collect1 != null && myThread1 == null)
            {
                myThread1 = DSAsyncHelper.RunAsyncNewThreadCultureAware(async () => {
                    await DoCollect1();
                    if (autoCloseConnection)
                    {
                        if (Collect1?.conn != null)
                        {
                            await Collect1.conn.Disconnect();
                        }
                    }
                    myThread1 = null;
                }, null);
            }
            if (Collect2 != null && myThread2 == null)
            {
                myThread2 = DSAsyncHelper.RunAsyncNewThreadCultureAware(async () => {
                    await DoCollect2();
                    if (autoCloseConnection)
                    {
                        if (Collect2?.conn != null)
                        {
                            await Collect2.conn.Disconnect();
                        }
                    }
                    myThread2 = null;
                }, null);
            }
            if (Collect3 != null && myThread3 == null)
            {
                myThread3 = DSAsyncHelper.RunAsyncNewThreadCultureAware(async () => {
                    await DoCollect3();
                    if (autoCloseConnection)
                    {
                        if (Collect3?.conn != null)
                        {
                            await Collect3.conn.Disconnect();
                        }
                    }
                    myThread3 = null;
                }, null);
            }
        }
        /// <summary>
        /// Raises the stop event on every engine present and returns at once. The running tasks end
        /// on their own and clear their slots when the engines' DoCollect returns.
        /// </summary>
        public virtual async Task CollectStop()
        {
            if (Collect != null)
                Collect.OnStopChanged(EventArgs.Empty);
            if (Collect1 != null)
                Collect1.OnStopChanged(EventArgs.Empty);
            if (Collect2 != null)
                Collect2.OnStopChanged(EventArgs.Empty);
            if (Collect3 != null)
                Collect3.OnStopChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Works like CollectStop but raises the cancel event; the engines' handlers decide what
        /// differs between stop and cancel.
        /// </summary>
        public virtual async Task CollectCancel()
        {
            if (Collect != null)
                Collect.OnCancelChanged(EventArgs.Empty);
            if (Collect1 != null)
                Collect1.OnCancelChanged(EventArgs.Empty);
            if (Collect2 != null)
                Collect2.OnCancelChanged(EventArgs.Empty);
            if (Collect3 != null)
                Collect3.OnCancelChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Body of the primary engine's task. The culture is set to en-US first so the collection
        /// thread formats numbers and dates with it.
        /// </summary>
        public async Task DoCollect()
        {
            DSAsyncHelper.SetCurrentCulture("en-US");
            try
            {
                if (Collect != null)
                    await Collect.DoCollect();
            }
            catch (Exception e)
            {
                // Any exception is reported and then turned into a finished run: Error 400, a
                // localized message, processStatus 4 and a finish event, so listeners are told
                // that the run ended.
                DTUtilsStatic.SendExceptionError2("DTCollectBroker.DoCollect()", "", e, 1);
                if (Collect != null)
                {
                    Collect.Error = 400;
                    Collect.SError = GetText("Internal Application Error");
                    Collect.processStatus = 4;//Stop
                    Collect.OnFinishChanged(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Same as DoCollect for Collect1. The error text gets the suffix " 2" (" 3" and " 4" for
        /// the two later engines) so the failing engine can be told apart.
        /// </summary>
        public async Task DoCollect1()
        {
            DSAsyncHelper.SetCurrentCulture("en-US");
            try
            {
                if (Collect1 != null)
                    await Collect1.DoCollect();
            }
            catch (Exception e)
            {
                DTUtilsStatic.SendExceptionError2("DTCollectBroker.DoCollect1()", "", e, 1);
                if (Collect1 != null)
                {
                    Collect1.Error = 400;
                    Collect1.SError = GetText("Internal Application Error") + " 2";
                    Collect1.processStatus = 4;//Stop
                    Collect1.OnFinishChanged(EventArgs.Empty);
                }
            }
        }
        public async Task DoCollect2()
        {
            DSAsyncHelper.SetCurrentCulture("en-US");
            try
            {
                if (Collect2 != null)
                    await Collect2.DoCollect();
            }
            catch (Exception e)
            {
                DTUtilsStatic.SendExceptionError2("DTCollectBroker.DoCollect2()", "", e, 1);
                if (Collect2 != null)
                {
                    Collect2.Error = 400;
                    Collect2.SError = GetText("Internal Application Error") + " 3";
                    Collect2.processStatus = 4;//Stop
                    Collect2.OnFinishChanged(EventArgs.Empty);
                }
            }
        }
        public async Task DoCollect3()
        {
            DSAsyncHelper.SetCurrentCulture("en-US");
            try
            {
                if (Collect3 != null)
                    await Collect3.DoCollect();
            }
            catch (Exception e)
            {
                DTUtilsStatic.SendExceptionError2("DTCollectBroker.DoCollect3()", "", e, 1);
                if (Collect3 != null)
                {
                    Collect3.Error = 400;
                    Collect3.SError = GetText("Internal Application Error") + " 4";
                    Collect3.processStatus = 4;//Stop
                    Collect3.OnFinishChanged(EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Advances the protocol for one elapsed second. Returns 2 when the test has reached its
        /// end, after ts.Finalise where a step schedule is used. Returns 3 when the resting-signal
        /// quality check fails, with collect.Error set to 200 and SError filled. Otherwise returns
        /// 1, including when the device, its signal or the options are missing. It also requests
        /// cuff measurements at scheduled moments. These are keyed by
        /// CDevice.bloodPreasureMeasuerStatus, so each phase sends one request however often it is
        /// called.
        /// </summary>
        public async ValueTask<int> DoTestProcedure(DTCDevice CDevice, int curentTime, DTFrCollectFrameBase frCollect)
        {
            if (CDevice == null || CDevice.S == null || Collect == null || Collect.CollectOptions == null)
                return 1;
            DTCollectBroker frm = this;
            GALRALIX.DT.Lib2.Collect.DTCollectBase2 collect = this.Collect;
            DTDOCollectOptBase collectOptions = collect.CollectOptions;

            //refresh test procedure
            DTTestType test = CDevice.Test;
            // The vitality test has a fixed length: it ends on the first call after 300 s.
            if (CDevice.Test == DTTestType.VitalityTest)
            {
                if (curentTime > 300)
                {
                    return 2;
                }
            }
            else if (CDevice.Test == DTTestType.HRVHealthRisk) //Health Risk
            {
                // The schedule is created on demand and initialised only while Status is 0 or
                // less, so repeated calls keep the same phase boundaries; Update runs on every
                // call.
                if (ts == null)
                    ts = new DTCollectBrokerTestSetting();
                // Init receives the current second, so the schedule is anchored to the first call
                // that initialises it.
                if (ts.Status <= 0)
                    ts.Init(CDevice, collectOptions, curentTime);
                ts.Update(CDevice, collectOptions, curentTime);

                //check signal quality
                if (curentTime > ts.hr_Resting_end + 5 && CDevice.signalQualityCheckStatus == 0)
                {
                    // Quality is checked once, on the first call more than 5 s after resting ends,
                    // over the signal from 0 to hr_Resting_end. signalQualityCheckStatus moves
                    // from 0 to 1 on success or to -1 on failure, and any non-zero value stops
                    // further checks. Example: with hr_Resting_end at 180 and a call every second,
                    // the check runs at 186.
                    string sError = "";
                    if (!DTCollectBroker.CheckSignalQuality(CDevice.S, 0, ts.hr_Resting_end, 1, out sError))
                    {
                        // Recording the failure on the device prevents a repeat check; the engine
                        // error gives the caller the text to show.
                        CDevice.signalQualityCheckStatus = -1;
                        // The check's own error text is replaced by a localized artifacts message
                        // before it reaches the engine.
                        sError = GetText("Too many artifacts and/or extra-systoles. Data may be compromised.");
                        collect.Error = 200;
                        collect.SError = sError;
                        return 3;
                    }
                    else
                    {
                        // Success is recorded too, so the check runs only once per device.
                        CDevice.signalQualityCheckStatus = 1;
                    }
                }
                // The test ends after the sit-stand phase; Finalise is called with the current
                // second before 2 is returned.
                if (curentTime > ts.hr_SitStand_end)
                {
                    ts.Finalise(CDevice, collectOptions, curentTime);
                    return 2;
                }
            }
            else if (CDevice.Test == DTTestType.HRVBiofeedback)
            {
                //refresh test procedure
                if (collectOptions.duration > 0 && curentTime > collectOptions.duration)
                {
                    // Reached only with a positive duration; a non-positive duration leaves the
                    // biofeedback session without an automatic end.
                    return 2;
                }
            }
            else if (CDevice.Test == DTTestType.ANS) //ANS
            {
                // ANS uses the same on-demand schedule. Its resting window feeds the quality
                // check, and its phase bounds drive the cuff schedule below.
                if (ts == null)
                    ts = new DTCollectBrokerTestSetting();

                if (ts.Status <= 0) //procedure initialisation
                    ts.Init(CDevice, collectOptions, curentTime);
                ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                //defince BP cuff measurement setup
                int bloodPressureMeasuerCollectTimeOffset = curentTime; 


                //check signal quality
                if (bloodPressureMeasuerCollectTimeOffset > ts.ans_Resting_end + 5 && CDevice.signalQualityCheckStatus == 0)
                {
                    // Same one-time quality check as the health-risk test, over 0 to
                    // ans_Resting_end and more than 5 s after it ends.
                    string sError = "";
                    if (!DTCollectBroker.CheckSignalQuality(CDevice.S, 0, ts.ans_Resting_end, 1, out sError))
                    {
                        CDevice.signalQualityCheckStatus = -1;
                        sError = GetText("Too many artifacts and/or extra-systoles. Data may be compromised.");
                        collect.Error = 200;
                        collect.SError = sError;
                        return 3;
                    }
                    else
                    {
                        CDevice.signalQualityCheckStatus = 1;
                    }
                }

                //blood pressure measuerements
                int bpIsPresent = frm.BPIsPresent();
                // Cuff requests are made only when a BP source exists. Automatic cycling is
                // switched off on every call, so readings come from the requests below. Each phase
                // writes its own status code before calling BPDoMeasure, so a request is sent once
                // when the phase is entered even though this code runs every second.
                if (bpIsPresent > 0)
                {
                    frm.BPSetAutoMeasure(false);
                    //Resting
                    if (ts.ans_Resting && bloodPressureMeasuerCollectTimeOffset < ts.ans_Resting_end - 15)
                    {
                        // Resting request: sent on the first call while more than 15 s of rest
                        // remain.
                        if (CDevice.bloodPreasureMeasuerStatus != 1)
                        {
                            // Status 1 marks the resting request as sent; later calls in the same
                            // window skip it.
                            CDevice.bloodPreasureMeasuerStatus = 1;
                            frm.BPDoMeasure(1, -1);
                        }
                    }
                    //Deep Breathing Test
                    else if (ts.ans_DB && bloodPressureMeasuerCollectTimeOffset < ts.ans_DB_start - 15)
                    {
                        // Deep-breathing request: sent once the resting window is within 15 s of
                        // its end, and until 15 s before deep breathing starts. Example: resting
                        // ending at 300 and deep breathing starting at 330 give a request window
                        // of 285 to 314.
                        if (CDevice.bloodPreasureMeasuerStatus != 2)
                        {
                            CDevice.bloodPreasureMeasuerStatus = 2;
                            frm.BPDoMeasure(5, 0);
                        }
                    }
                    else if (!ts.ans_DB || bloodPressureMeasuerCollectTimeOffset >= ts.ans_DB_end - 15)
                    {
                        //Valsalva Maneuver
                        if (ts.ans_Valsalva && bloodPressureMeasuerCollectTimeOffset < ts.ans_Valsalva_start - 15)
                        {
                            // The Valsalva branch is reached only when deep breathing is disabled
                            // or within 15 s of its end. It sends its request until 15 s before
                            // Valsalva starts.
                            if (CDevice.bloodPreasureMeasuerStatus != 3)
                            {
                                CDevice.bloodPreasureMeasuerStatus = 3;
                                frm.BPDoMeasure(5, 0);
                            }
                        }
                        else if (!ts.ans_Valsalva || bloodPressureMeasuerCollectTimeOffset >= ts.ans_Valsalva_end - 15)
                        {
                            //Standing test
                            if (ts.ans_Standing && bloodPressureMeasuerCollectTimeOffset < ts.ans_Standing_start - 15)
                            {
                                // The request before standing follows the same 15 s lead rule,
                                // once Valsalva is disabled or within 15 s of its end.
                                if (CDevice.bloodPreasureMeasuerStatus != 4)
                                {
                                    CDevice.bloodPreasureMeasuerStatus = 4;
                                    frm.BPDoMeasure(5, 0);

                                }
                            }
                            else if (ts.ans_Standing && bloodPressureMeasuerCollectTimeOffset < ts.ans_Standing_end)
                            {
                                // During standing, a second request is sent once more than 60 s
                                // have passed since standing started, and only until standing
                                // ends.
                                if (bloodPressureMeasuerCollectTimeOffset > ts.ans_Standing_start + 60)
                                {
                                    if (CDevice.bloodPreasureMeasuerStatus != 5)
                                    {
                                        CDevice.bloodPreasureMeasuerStatus = 5;
                                        frm.BPDoMeasure(1, 0);
                                    }
                                }
                            }
                            else if (!ts.ans_SitStand || bloodPressureMeasuerCollectTimeOffset >= ts.ans_SitStand_start)
                            {
                                //Physical Activation Test
                                if (ts.ans_SitStand && bloodPressureMeasuerCollectTimeOffset < ts.ans_SitStand_end)
                                {
                                    //no BP in this test - managed in GetMessage
                                }
                            }
                        }
                    }
                }

                //End of test
                if ((!ts.ans_SitStand && curentTime > ts.ans_Standing_end) || (ts.ans_SitStand && curentTime > ts.ans_SitStand_end))
                {
                    // The test ends after standing, or after the sit-stand phase when that phase
                    // is enabled. The schedule is finalised with the current second before 2 is
                    // returned.
                    ts.Finalise(CDevice, collectOptions, bloodPressureMeasuerCollectTimeOffset);
                    return 2;
                }
            }
            else if (CDevice.Test == DTTestType.TrainingAssessment)
            {
                // The training assessment uses the same on-demand schedule; no cuff requests are
                // made for it in this method.
                if (ts == null)
                    ts = new DTCollectBrokerTestSetting();

                if (ts.Status <= 0) //procedure initialisation
                    ts.Init(CDevice, collectOptions, curentTime);
                ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                //defince BP cuff measurement setup
                int bloodPressureMeasuerCollectTimeOffset = curentTime;

                //check signal quality
                if (bloodPressureMeasuerCollectTimeOffset > ts.ta_Resting_end + 5 && CDevice.signalQualityCheckStatus == 0)
                {
                    // The quality check mirrors the other tests, over 0 to ta_Resting_end, but the
                    // error text from CheckSignalQuality is passed on unchanged instead of a
                    // localized message.
                    string sError = "";
                    if (!DTCollectBroker.CheckSignalQuality(CDevice.S, 0, ts.ta_Resting_end, 1, out sError))
                    {
                        CDevice.signalQualityCheckStatus = -1;
                        collect.Error = 200;
                        collect.SError = sError;
                        return 3;
                    }
                    else
                    {
                        CDevice.signalQualityCheckStatus = 1;
                    }
                }

                //End of test
                if ((!ts.ta_Squats15 && curentTime > ts.ta_Standing_end) 
                    || (ts.ta_Squats15 && !ts.ta_Squats45 && curentTime > ts.ta_Squats15_end) 
                    || (ts.ta_Squats15 && ts.ta_Squats45 && !ts.ta_Valsalva && curentTime > ts.ta_Squats45_end) 
                    || (ts.ta_Squats15 && ts.ta_Squats45 && ts.ta_Valsalva && curentTime > ts.ta_Valsalva_end))
                {
                    // The end follows the enabled phases in order: Squats45 counts only together
                    // with Squats15, and Valsalva only with both. Example: with Squats15 on and
                    // Squats45 off, the test ends after ta_Squats15_end whatever ta_Valsalva says.
                    ts.Finalise(CDevice, collectOptions, bloodPressureMeasuerCollectTimeOffset);
                    return 2;
                }
            }
            else if (CDevice.Test == DTTestType.ExerciseReserve)  //Exercise Reserve
            {
                // The exercise reserve schedule is a set of fixed offsets from the resting length
                // D, taken from collectOptions.duration.
                if (ts == null)
                    ts = new DTCollectBrokerTestSetting();

                if (ts.Status <= 0) //procedure initialisation
                    ts.Init(CDevice, collectOptions, curentTime);
                ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                //defince BP cuff measurement setup
                int bloodPressureMeasuerCollectTimeOffset = curentTime;

                // A non-positive duration is replaced by 240 and written back to the options, so
                // later reads, including GetMessage's schedule, use the same resting length.
                if (collectOptions.duration <= 0) collectOptions.duration = 240;
                double dblDuration = collectOptions.duration;

                //check signal quality
                if (bloodPressureMeasuerCollectTimeOffset > dblDuration + 5 && CDevice.signalQualityCheckStatus == 0)
                {
                    // Quality is checked once, more than 5 s after resting ends, over the whole
                    // resting window.
                    string sError = "";
                    if (!DTCollectBroker.CheckSignalQuality(CDevice.S, 0, dblDuration, 1, out sError))
                    {
                        CDevice.signalQualityCheckStatus = -1;
                        collect.Error = 200;
                        collect.SError = sError;
                        // As in the training assessment, the check's own error text goes to the
                        // engine unchanged.
                        return 3;
                    }
                    else
                    {
                        CDevice.signalQualityCheckStatus = 1;
                    }
                }

                //blood pressure measuerements
                int bpIsPresent = frm.BPIsPresent();
                // Cuff requests per phase, with D as the resting length: resting before D; none
                // during calibration up to D+120; easy bike up to D+235; medium bike from D+240 to
                // D+475; recovery from D+480 to D+590; fast bike from D+600 to D+715; final
                // recovery from D+720 to D+960. The short gaps between phases send no request.
                if (bpIsPresent > 0)
                {
                    frm.BPSetAutoMeasure(false);
                    //Resting
                    if (bloodPressureMeasuerCollectTimeOffset < dblDuration)
                    {
                        if (CDevice.bloodPreasureMeasuerStatus != 1)
                        {
                            CDevice.bloodPreasureMeasuerStatus = 1;
                            frm.BPDoMeasure(1, -1);
                        }
                    }
                    //Calibration
                    else if (bloodPressureMeasuerCollectTimeOffset < 120 + dblDuration)
                    {                       
                    }
                    //Bike easy 120 + 115
                    else if (bloodPressureMeasuerCollectTimeOffset < 235 + dblDuration)
                    {
                        if (CDevice.bloodPreasureMeasuerStatus != 2)
                        {
                            CDevice.bloodPreasureMeasuerStatus = 2;
                            frm.BPDoMeasure(1, -1);
                        }
                    }
                    //Readiness for Bike Medium 235 + 5
                    else if (bloodPressureMeasuerCollectTimeOffset >= 240 + dblDuration)
                    {
                        //Bike medium 240 + 235
                        if (bloodPressureMeasuerCollectTimeOffset < 475 + dblDuration)
                        {
                            if (CDevice.bloodPreasureMeasuerStatus != 3)
                            {
                                CDevice.bloodPreasureMeasuerStatus = 3;
                                frm.BPDoMeasure(1, -1);
                            }
                        }
                        //Readiness for Relax and Recovery 475 + 5
                        else if (bloodPressureMeasuerCollectTimeOffset >= 480 + dblDuration)
                        {
                            //Relax and Recovery
                            if (bloodPressureMeasuerCollectTimeOffset < 590 + dblDuration)
                            {
                                if (CDevice.bloodPreasureMeasuerStatus != 4)
                                {
                                    CDevice.bloodPreasureMeasuerStatus = 4;
                                    frm.BPDoMeasure(1, -1);
                                }
                            }
                            //Readiness for Bike Fast/High 590 + 10
                            else if (bloodPressureMeasuerCollectTimeOffset >= 600 + dblDuration)
                            {
                                //Bike Fast/High 600 + 115
                                if (bloodPressureMeasuerCollectTimeOffset < 715 + dblDuration)
                                {
                                    if (CDevice.bloodPreasureMeasuerStatus != 5)
                                    {
                                        CDevice.bloodPreasureMeasuerStatus = 5;
                                        frm.BPDoMeasure(1, -1);
                                    }
                                }
                                //Readiness for Relax and Recovery 715 + 5
                                else if (bloodPressureMeasuerCollectTimeOffset >= 720 + dblDuration)
                                {
                                    //Relax and Recovery 720 + 240
                                    if (bloodPressureMeasuerCollectTimeOffset < 960 + dblDuration)
                                    {
                                        if (CDevice.bloodPreasureMeasuerStatus != 6)
                                        {
                                            CDevice.bloodPreasureMeasuerStatus = 6;
                                            frm.BPDoMeasure(1, -1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //End of test
                if (bloodPressureMeasuerCollectTimeOffset > 960 + dblDuration)
                {
                    // The test ends after D+960; with the default D of 240, that is the first call
                    // after 1200 s.
                    ts.Finalise(CDevice, collectOptions, bloodPressureMeasuerCollectTimeOffset);
                    return 2;
                }
            }
            else if (CDevice.Test == DTTestType.ArterialVascular)  // Arterial Vascular
            {
                // Arterial vascular test. Cuff auto-measure is switched off without checking
                // BPIsPresent. The nested else-if chain walks the phases in order, and each deeper
                // level is entered only once the earlier phase's window has passed or that phase
                // is disabled.
                if (ts == null)
                    ts = new DTCollectBrokerTestSetting();

                if (ts.Status <= 0) //procedure initialisation
                    ts.Init(CDevice, collectOptions, curentTime);
                ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                //defince BP cuff measurement setup
                int bloodPressureMeasuerCollectTimeOffset = curentTime;

                //blood pressure measuerements
                frm.BPSetAutoMeasure(false);
                //Resting Right
                if (ts.av_RestingRight && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingRight_start
                    && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingRight_start + 40)
                {
                    // Right-side resting: a request in the first 40 s, using the knee-cuff variant
                    // when av_KneeCuff is set.
                    if (CDevice.bloodPreasureMeasuerStatus != 1)
                    {
                        CDevice.bloodPreasureMeasuerStatus = 1;
                        if (ts.av_KneeCuff)
                            frm.BPDoMeasure(4, 3);
                        else
                            frm.BPDoMeasure(4, -1);
                    }
                }
                else if (ts.av_RestingRight && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingRight_start + 50
                    && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingRight_start + 60)
                {
                    // A follow-up request between 50 and 60 s into right-side resting, sent only
                    // with a knee cuff. Without one the status stays unchanged and nothing is
                    // sent.
                    if (CDevice.bloodPreasureMeasuerStatus != 2)
                    {
                        if (ts.av_KneeCuff)
                        {
                            CDevice.bloodPreasureMeasuerStatus = 2;
                            // The status is written only when the knee-cuff request is actually
                            // sent.
                            frm.BPDoMeasure(1, 5);
                        }
                    }
                }
                //Standing
                else if (ts.av_RestingRight && ts.av_RestingRight_duration > 120 
                    && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingRight_start + ts.av_BP_ex_time
                    && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingRight_start + ts.av_BP_ex_time + 40)
                {
                    // When right-side resting lasts more than 120 s, another pair of requests is
                    // placed av_BP_ex_time into it: one in the next 40 s, and a knee-cuff one in
                    // the following 20 s.
                    if (CDevice.bloodPreasureMeasuerStatus != 15)
                    {
                        CDevice.bloodPreasureMeasuerStatus = 15;
                        if (ts.av_KneeCuff)
                            frm.BPDoMeasure(1, 3);
                        else
                            frm.BPDoMeasure(1, -1);
                    }
                }
                else if (ts.av_RestingRight && ts.av_RestingRight_duration > 120
                    && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingRight_start + ts.av_BP_ex_time + 40
                    && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingRight_start + ts.av_BP_ex_time + 60)
                {
                    if (CDevice.bloodPreasureMeasuerStatus != 16)
                    {
                        if (ts.av_KneeCuff)
                        {
                            CDevice.bloodPreasureMeasuerStatus = 16;
                            if (collectOptions.chBPType == 4)
                                frm.BPDoMeasure(1, 6);
                            else
                                frm.BPDoMeasure(1, 5);
                        }
                    }
                }
                else if ((!ts.av_RestingRight || bloodPressureMeasuerCollectTimeOffset < ts.av_RestingRight_start || bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingRight_start + ts.av_RestingRight_duration) && 
                    (!ts.av_RestingRight || !ts.av_Standing || bloodPressureMeasuerCollectTimeOffset >= ts.av_Standing_start))
                {
                    // Standing request in the first 30 s of standing. This level is reached only
                    // once right-side resting is over and standing has started, or when those
                    // phases are disabled.
                    if (ts.av_Standing && bloodPressureMeasuerCollectTimeOffset >= ts.av_Standing_start
                      && bloodPressureMeasuerCollectTimeOffset < ts.av_Standing_start + 30)
                    {
                        if (CDevice.bloodPreasureMeasuerStatus != 3)
                        {
                            CDevice.bloodPreasureMeasuerStatus = 3;
                            frm.BPDoMeasure(1, -1);
                        }
                    }
                    //Standing end
                    else if ((!ts.av_Standing || bloodPressureMeasuerCollectTimeOffset < ts.av_Standing_start || bloodPressureMeasuerCollectTimeOffset >= ts.av_Standing_start + ts.av_Standing_duration) && 
                        (!ts.av_RestingRight || !ts.av_DeepBreathing || bloodPressureMeasuerCollectTimeOffset >= ts.av_DeepBreathing_start))
                    {
                        //Respiration
                       if (ts.av_DeepBreathing && bloodPressureMeasuerCollectTimeOffset >= ts.av_DeepBreathing_start
                          && bloodPressureMeasuerCollectTimeOffset < ts.av_DeepBreathing_start + 30)
                        {
                            // Deep-breathing request in the first 30 s of that phase, reached only
                            // once standing has ended or is disabled.
                            if (CDevice.bloodPreasureMeasuerStatus != 5)
                            {
                                CDevice.bloodPreasureMeasuerStatus = 5;
                                frm.BPDoMeasure(1, -1);
                            }
                        }
                        //Respiration End
                        else if (!ts.av_DeepBreathing || bloodPressureMeasuerCollectTimeOffset < ts.av_DeepBreathing_start || bloodPressureMeasuerCollectTimeOffset >= ts.av_DeepBreathing_start + ts.av_DeepBreathing_duration)
                        {
                            //Resting Left
                            if (ts.av_RestingLeft && ts.av_RestingLeft_start0 > 0 && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingLeft_start0 && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingLeft_start)
                            {
                                // Between av_RestingLeft_start0 and av_RestingLeft_start, the
                                // left-side start is moved to the current second and saved with
                                // its length as collect parameters, so the next call falls into
                                // the left-side windows below.
                                ts.av_RestingLeft_start = bloodPressureMeasuerCollectTimeOffset;
                                SetCollectParam(collectOptions, CDevice, "RestingLeft_StartTime", (int)ts.av_RestingLeft_start);
                                SetCollectParam(collectOptions, CDevice, "RestingLeft_PTime", (int)ts.av_RestingLeft_duration);
                                if (ts.av_Exercise)
                                {
                                    // With exercise enabled, the exercise and post-exercise starts
                                    // are chained from the new left-side start. Example: left
                                    // start 600, left length 300 and exercise preparation 20 give
                                    // an exercise start of 920; exercise length 180 and
                                    // post-exercise preparation 20 then give 1120.
                                    ts.av_Exercise_start = ts.av_RestingLeft_start + ts.av_RestingLeft_duration + ts.av_Exercise_prepare;
                                    ts.av_PostExercise_start = ts.av_Exercise_start + ts.av_Exercise_duration + ts.av_PostExercise_prepare;
                                    SetCollectParam(collectOptions, CDevice, "Exercise_StartTime", (int)ts.av_Exercise_start);
                                    SetCollectParam(collectOptions, CDevice, "Exercise_PTime", (int)ts.av_Exercise_duration);
                                    SetCollectParam(collectOptions, CDevice, "Exercise_Reaction_StartTime", (int)ts.av_PostExercise_start);
                                    SetCollectParam(collectOptions, CDevice, "Exercise_Reaction_PTime", (int)ts.av_PostExercise_duration);
                                }

                            }
                            //Left
                            else if (ts.av_RestingLeft && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingLeft_start && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingLeft_start + 40)
                            {
                                // Left-side resting repeats the right-side pattern: a request in
                                // the first 40 s, a knee-cuff follow-up at 50 to 60 s, and, for
                                // resting longer than 120 s, a pair at av_BP_ex_time. It uses
                                // status codes 11 to 14.
                                if (CDevice.bloodPreasureMeasuerStatus != 11)
                                {
                                    CDevice.bloodPreasureMeasuerStatus = 11;
                                    if (ts.av_KneeCuff)
                                        frm.BPDoMeasure(4, 3);
                                    else
                                        frm.BPDoMeasure(4, -1);
                                }
                            }
                            else if (ts.av_RestingLeft && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingLeft_start + 50 && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingLeft_start + 60)
                            {
                                if (CDevice.bloodPreasureMeasuerStatus != 12)
                                {
                                    if (ts.av_KneeCuff)
                                    {
                                        CDevice.bloodPreasureMeasuerStatus = 12;
                                        frm.BPDoMeasure(1, 5);
                                    }
                                }
                            }
                            //Standing Left
                            else if (ts.av_RestingLeft && ts.av_RestingLeft_duration > 120 && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingLeft_start + ts.av_BP_ex_time
                                 && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingLeft_start + ts.av_BP_ex_time + 40)
                            {
                                if (CDevice.bloodPreasureMeasuerStatus != 13)
                                {
                                    CDevice.bloodPreasureMeasuerStatus = 13;
                                    if (ts.av_KneeCuff)
                                        frm.BPDoMeasure(1, 3);
                                    else
                                        frm.BPDoMeasure(1, -1);
                                }
                            }
                            else if (ts.av_RestingLeft && ts.av_RestingLeft_duration > 120 && bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingLeft_start + ts.av_BP_ex_time + 40
                                && bloodPressureMeasuerCollectTimeOffset < ts.av_RestingLeft_start + ts.av_BP_ex_time + 60)
                            {
                                if (CDevice.bloodPreasureMeasuerStatus != 14)
                                {
                                    if (ts.av_KneeCuff)
                                    { 
                                        CDevice.bloodPreasureMeasuerStatus = 14;
                                        if (collectOptions.chBPType == 4)
                                            frm.BPDoMeasure(1, 6);
                                        else
                                            frm.BPDoMeasure(1, 5);
                                    }
                                }
                            }
                            //Left End/Exercise
                            else if ((!ts.av_RestingLeft || bloodPressureMeasuerCollectTimeOffset < ts.av_RestingLeft_start || bloodPressureMeasuerCollectTimeOffset >= ts.av_RestingLeft_start + ts.av_RestingLeft_duration) && 
                                (!ts.av_RestingRight || !ts.av_Exercise || bloodPressureMeasuerCollectTimeOffset >= ts.av_Exercise_start))
                            {
                                // Exercise request in the first 30 s of exercise, reached only
                                // once left-side resting is over or disabled.
                                if (ts.av_Exercise && bloodPressureMeasuerCollectTimeOffset >= ts.av_Exercise_start
                                  && bloodPressureMeasuerCollectTimeOffset < ts.av_Exercise_start + 30)
                                {
                                    if (CDevice.bloodPreasureMeasuerStatus != 7)
                                    {
                                        CDevice.bloodPreasureMeasuerStatus = 7;
                                        frm.BPDoMeasure(1, -1);
                                    }
                                }
                                //Exercise End
                                else if ((!ts.av_Exercise || bloodPressureMeasuerCollectTimeOffset < ts.av_Exercise_start 
                                    || bloodPressureMeasuerCollectTimeOffset >= ts.av_Exercise_start + ts.av_Exercise_duration) && 
                                    (!ts.av_Exercise || !ts.av_PostExercise || bloodPressureMeasuerCollectTimeOffset >= ts.av_PostExercise_start))
                                {
                                    //Exercise reaction
                                    if (ts.av_Exercise && ts.av_PostExercise && bloodPressureMeasuerCollectTimeOffset >= ts.av_PostExercise_start
                                       && bloodPressureMeasuerCollectTimeOffset < ts.av_PostExercise_start + 30)
                                    {
                                        // Post-exercise request in the first 30 s of that phase.
                                        if (CDevice.bloodPreasureMeasuerStatus != 9)
                                        {
                                            CDevice.bloodPreasureMeasuerStatus = 9;
                                            frm.BPDoMeasure(1, -1);
                                        }
                                    }
                                    else if (!ts.av_Exercise || !ts.av_PostExercise || bloodPressureMeasuerCollectTimeOffset < ts.av_PostExercise_start || bloodPressureMeasuerCollectTimeOffset >= ts.av_PostExercise_start + ts.av_PostExercise_duration)
                                    {
                                        //PAT
                                        if (ts.av_PAT && ts.av_PAT_start0 > 0 && bloodPressureMeasuerCollectTimeOffset >= ts.av_PAT_start0 && bloodPressureMeasuerCollectTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1)
                                        {
                                            // Within the first PAT preparation window,
                                            // av_PAT_prepare1 is shrunk to the seconds elapsed
                                            // since av_PAT_start0, which closes that window at the
                                            // current second; the PAT start and this length are
                                            // saved. Example: start0 of 1500 at second 1510 sets
                                            // prepare1 to 10.
                                            ts.av_PAT_prepare1 = bloodPressureMeasuerCollectTimeOffset - ts.av_PAT_start0;
                                            SetCollectParam(collectOptions, CDevice, "PAT_StartTime", (int)ts.av_PAT_start0);
                                            SetCollectParam(collectOptions, CDevice, "PAT_PTime1", (int)ts.av_PAT_prepare1);
                                        }
                                        else if (!ts.av_PAT || bloodPressureMeasuerCollectTimeOffset < ts.av_PAT_start0 || bloodPressureMeasuerCollectTimeOffset >= ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1)
                                        {
                                            //PAT
                                            if (ts.av_PAT && bloodPressureMeasuerCollectTimeOffset >= ts.av_PAT_start0 && bloodPressureMeasuerCollectTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2)
                                            {
                                                // The second preparation length is likewise set to
                                                // the seconds elapsed since the first PAT
                                                // measurement ended, and the next measurement length
                                                // is fixed at 180 s; both are saved.
                                                ts.av_PAT_prepare2 = bloodPressureMeasuerCollectTimeOffset - (ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1);
                                                ts.av_PAT_duration2 = 180;
                                                SetCollectParam(collectOptions, CDevice, "PAT_PTime2", (int)ts.av_PAT_prepare2);
                                                SetCollectParam(collectOptions, CDevice, "PAT_PTime3", (int)ts.av_PAT_duration2);
                                            }
                                            else if (!ts.av_PAT || bloodPressureMeasuerCollectTimeOffset < ts.av_PAT_start0 || bloodPressureMeasuerCollectTimeOffset >= ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2)
                                            {
                                                //PAT
                                                if (ts.av_PAT && bloodPressureMeasuerCollectTimeOffset >= ts.av_PAT_start0 && bloodPressureMeasuerCollectTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2 + 15)
                                                {
                                                    // In the 15 s window after the second PAT
                                                    // measurement, one request is sent when chBP equals
                                                    // 1.
                                                    if (collectOptions != null && collectOptions.chBP == 1)
                                                    {
                                                        if (CDevice.bloodPreasureMeasuerStatus != 15)
                                                        {
                                                            CDevice.bloodPreasureMeasuerStatus = 15;
                                                            // Only the measurement type is passed here, so the
                                                            // cuff argument takes its default of -1.
                                                            frm.BPDoMeasure(2);
                                                        }
                                                    }
                                                }
                                                //end
                                                else if (!ts.av_PAT || bloodPressureMeasuerCollectTimeOffset < ts.av_PAT_start0 || bloodPressureMeasuerCollectTimeOffset >= ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2 + ts.av_PAT_duration3)
                                                {
                                                    // Reached once every enabled phase has passed. With
                                                    // PAT disabled, reaching this point at all ends the
                                                    // test. The schedule is finalised before 2 is
                                                    // returned.
                                                    ts.Finalise(CDevice, collectOptions, bloodPressureMeasuerCollectTimeOffset);
                                                    return 2;
                                                }
                                            }   
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (CDevice.Test == DTTestType.DopplerVascular)  //Device Vascular
            {
            }
            else if (CDevice.Test == DTTestType.BioImpedance)  //BioImpedance
            {
                //refresh test procedure
                if (collectOptions.duration > 0 && curentTime > collectOptions.duration)
                    return 2;  //END of test
            }
            else if (CDevice.Test == DTTestType.NeuroReaction || CDevice.Test == DTTestType.NeuroFeedback)
            {
                //refresh test procedure
                if (collectOptions.duration > 0 && curentTime > collectOptions.duration)
                    return 2;  //END of test
            }
            else if (CDevice.Test == DTTestType.HRVCustomTest)  //Custom test
            {
                //refresh test procedure
                if (collectOptions?.TestProcedure != null && collectOptions.TestProcedure is DTDBTestProcedure)
                {
                    // Custom procedures take their length from the procedure record on every call.
                    DTDBTestProcedure testProcedure = (DTDBTestProcedure)collectOptions.TestProcedure;
                    collectOptions.duration = testProcedure.Duration;

                    int bpIsPresent = frm.BPIsPresent();
                    if (bpIsPresent > 0 && collectOptions.TestProcedure != null && collectOptions.TestProcedure is DTDBTestProcedure && ((DTDBTestProcedure)collectOptions.TestProcedure).Steps != null && ((DTDBTestProcedure)collectOptions.TestProcedure).Steps.Count > 0)
                    {
                        frm.BPSetAutoMeasure(false);
                        // test steps - blood pressure measuerements
                        double startTime = 0;
                        // Top-level active steps (no Cat1, Status 1) are laid out in list order. A
                        // step with a positive StartTime uses it; a step without one is placed at
                        // a running cursor that only such steps advance. Example: A and B without
                        // start times, lasting 60 and 120, and C at 300 lasting 60, occupy 0-60,
                        // 60-180 and 300-360.
                        for (int i = 0; i < testProcedure.Steps.Count; i++)
                        {
                            DTDBTestProcedure testStep = testProcedure.Steps[i];
                            if (testStep != null && testStep.Cat1 == null && testStep.Status == 1)
                            {
                                double step_start = testStep.StartTime;
                                if (step_start <= 0)
                                {
                                    step_start = startTime;
                                    startTime += testStep.Duration;
                                }
                                double step_end = step_start + testStep.Duration;
                                if (curentTime >= step_start && curentTime < step_end)
                                {
                                    // The first step that covers the current second wins. Its ID
                                    // becomes the cuff status, so a step with BPMmeasurement above
                                    // 0 sends one request when entered and none for the rest of
                                    // the step.
                                    if (CDevice.bloodPreasureMeasuerStatus != testStep.ID && testStep.BPMmeasurement > 0)
                                    {
                                        // The step ID is cast to int to fit the device's status
                                        // field.
                                        CDevice.bloodPreasureMeasuerStatus = (int)testStep.ID;
                                        frm.BPDoMeasure(1, -1);
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // The end check sits inside the procedure check, so without a
                    // DTDBTestProcedure the custom test is not ended here.
                    if (collectOptions.duration > 0 && curentTime > collectOptions.duration)
                        return 2;  //END of test
                }
            }
            else if (GALRALIX.DT.Lib2.Collect.DTQHWChannelTools.IsTelemonitoringTest(CDevice.Test, 0))
            {
                //save signals in db every 4 minutes
                if (curentTime > SignalsDataSaveLast + 240)
                {
                    // Telemonitoring: a backup of the current signals starts, without being
                    // awaited, whenever more than 240 s have passed since the last one. With the
                    // field starting at 0, the first backup runs at 241.
                    SignalsDataSaveLast = curentTime;
                    DSAsyncHelper.RunAsync(SignalsDataTempSave(true));
                }
                if (curentTime > SignalsDataSaveLast1 + SignalsDataLogSaveRefreshRate && collectOptions.IsHWClient)
                {
                    // Online log uploads follow SignalsDataLogSaveRefreshRate, run only for
                    // hardware-client options, and are also started without being awaited.
                    SignalsDataSaveLast1 = curentTime;
                    DSAsyncHelper.RunAsync(SignalsDataLogSave1(true));
                }
                if (collectOptions.duration > 0 && curentTime > collectOptions.duration)
                    return 2;  //END of test
            }
            else
            {
                // Other tests end after a positive duration and run open-ended otherwise.
                if (collectOptions.duration > 0 && curentTime > collectOptions.duration)
                    return 2;  //END of test
            }
            // Reached only when no test branch returned early.
            IsConfigurePreparationTime = true;
            return 1;
        }

        /// <summary>
        /// Builds the prompt for one elapsed second. Type 1 produces the cue form, with short text,
        /// and plays sounds. Type 2 produces the display form, with phase timers, colours and
        /// images. collectStatus 1 means collection is running; collectStatus 0 with type 2 only
        /// picks a setup picture. A missing device, signal, engine or options give an empty result.
        /// </summary>
        public DTCollectBroker_GetMessage_Result GetMessage(int type, int type1, int curentTime, DTCDevice CDevice, DTDOCollectOptBase collectOptions, DTCollectBase2 collect, int collectStatus, bool playSound, bool playSoundCommands)
        {
            DTCollectBroker_GetMessage_Result results = new DTCollectBroker_GetMessage_Result();

            if (CDevice == null || CDevice.S == null || collect == null || collect.CollectOptions == null)
                return results;

            // Sound cues are de-duplicated through these status strings copied from the device.
            // Each branch plays its cue only when the status differs from its own code, then
            // stores that code. The strings are written back only in type 1, so display calls do
            // not consume a cue.
            string df_playSoundStatus = CDevice.playSoundStatus;
            string df_playSoundStatus1 = CDevice.playSoundStatus1;
            DTTestType test = CDevice.Test;
            // The device's Test1 value selects image variants in the arterial vascular branches.
            int format = CDevice.Test1;

            // Default total; most test branches below overwrite it.
            results.TotalTime = curentTime;

            if (collectStatus == 1)
            {
                if (type == 1)
                {
                    if (test == DTTestType.VitalityTest)
                    {
                        // TestMilestone is 0, so the parity term is below 30 and the rule reduces
                        // to standing whenever (curentTime + 2.5) mod 60 exceeds 30. Example: at
                        // 28 s the value is 30.5, so STANDUP; at 58 s it is 0.5, so SIT-DOWN.
                        // Seconds 28 to 57 of each minute are standing.
                        int TestMilestone = 0;
                        int vittimerCount = TestMilestone;

                        if ((((curentTime + 2.5) % 60) > 30) && vittimerCount % 60 < 30 || ((curentTime + 2.5) % 60) <= 30 && vittimerCount % 60 >= 30)
                        {
                            results.SubTestTitle = GetText("STANDUP");
                            // With playSoundCommands a spoken phrase plays, otherwise a generic
                            // tone. The status is set either way, so the cue is not repeated
                            // within the phase.
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Stand Up"));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "1";
                            }
                        }
                        else
                        {
                            results.SubTestTitle = GetText("SIT-DOWN");
                            if (playSound && df_playSoundStatus != "0")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Sit Down"));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "0";
                            }
                        }
                        // The vitality length shown is fixed at 300 s, matching the end in
                        // DoTestProcedure.
                        results.TotalTime = 300;

                    }
                    else if (test == DTTestType.HRVHealthRisk) //Health Risk
                    {
                        // Same on-demand schedule as DoTestProcedure, so prompt and procedure
                        // agree on phase bounds for the same second.
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();
                        if (ts.Status <= 0)
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime);


                        // The sit-stand alternation uses the same 60 s rule, but duration mod 60
                        // sets its phase: below 30 it matches the vitality pattern, from 30 on it
                        // is inverted. Example: a duration of 300 gives 0, so standing covers
                        // seconds 28 to 57 of each minute.
                        double dblDuration = collectOptions.duration;

                        // Prompts start only once the sit-stand phase begins; earlier seconds
                        // leave the title empty.
                        if (curentTime >= ts.hr_SitStand_start)
                        {
                            if ((((curentTime + 2.5) % 60) > 30) && dblDuration % 60 < 30 || ((curentTime + 2.5) % 60) <= 30 && dblDuration % 60 >= 30)
                            {
                                results.SubTestTitle = GetText("STANDUP");
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Please Stand Up"));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                            }
                            else
                            {
                                results.SubTestTitle = GetText("SIT-DOWN");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Please Sit Down"));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                        }

                        // The total shown is the end of the sit-stand phase, where DoTestProcedure
                        // ends this test.
                        results.TotalTime = ts.hr_SitStand_end;
                    }
                    else if (test == DTTestType.HRVBiofeedback)
                    {
                        results.SubTestTitle = GetText("Relax");

                        // Six-second breathing cycle: seconds 0 to 2 of each cycle inhale, 3 to 5
                        // exhale. The status is updated even when no sound plays, so sound
                        // switched on mid-phase waits for the next change.
                        if ((curentTime % 6) >= 3)
                        {
                            results.SubTestMessage = GetText("EXHALE 3 sec");
                            // The single & evaluates both sides but gives the same result as &&
                            // here; the spoken cue plays only with playSoundCommands.
                            if (playSound & df_playSoundStatus != "1" && playSoundCommands)
                                PlayWavResource(GetSoundFile("EXHALE"));
                            df_playSoundStatus = "1";
                        }
                        else
                        {
                            results.SubTestMessage = GetText("INHALE 3 sec");
                            if (playSound & df_playSoundStatus != "2" && playSoundCommands)
                                PlayWavResource(GetSoundFile("INHALE"));
                            df_playSoundStatus = "2";
                        }
                        // Total is the configured duration, which is also where DoTestProcedure
                        // ends a session with a positive duration.
                        results.TotalTime = collectOptions.duration;
                    }
                    else if (test == DTTestType.ANS) //ANS
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;

                        // ANS cue phases run in schedule order, and each preparation window sits
                        // between one phase's end and the next one's start. Status codes: 5 for
                        // resting, 2 for preparing and test over, 1 and 0 for the alternating
                        // in-phase cues, 3 and 4 for sit and stand.
                        if (ts.ans_Resting && targetTestTimeOffset < ts.ans_Resting_end)
                        {
                            results.SubTestTitle = GetText("Resting Test");
                            if (playSound && df_playSoundStatus != "5" && playSoundCommands)
                            {
                                // The supine_position option switches the resting instruction to
                                // the lying-down version.
                                if (collectOptions.param != null && (collectOptions.param["supine_position"]?.ToString() ?? "") == "1")
                                    PlayWavResource(GetSoundFile("Please Lie down, relax, breathe normally, avoid body movements"));
                                else
                                    PlayWavResource(GetSoundFile("Please relax, breathe normally, avoid body movements"));
                            }
                            // The resting status is set even when no sound plays, so sound
                            // switched on mid-phase waits for the next phase.
                            df_playSoundStatus = "5";
                        }
                        else if (ts.ans_DB && targetTestTimeOffset < ts.ans_DB_start)
                        {
                            results.SubTestTitle = GetText("Prepare for") + " " + GetText("Deep Breathing");
                            // ans_prepare_time_type 0 and 1 label the preparation as 30 s and 20
                            // s; any other value shows no length.
                            if (ts.ans_prepare_time_type == 0)
                                results.SubTestMessage = "(30s)";
                            else if (ts.ans_prepare_time_type == 1)
                                results.SubTestMessage = "(20s)";
                            // Preparation windows share status 2, so their cue plays once on
                            // entry; the in-phase cues that follow use other codes, which re-arms
                            // it for the next preparation.
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please be ready for Deep Breathing after 30s, 5 seconds inhale, 5 second exhale. Relax and breath in and breath out deeply"));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.ans_DB && targetTestTimeOffset < ts.ans_DB_end)
                        {
                            int prepareTimeStart = ts.ans_DB_start;
                            // Ten-second breathing cycle shifted by one second: (t - 1) mod 10 of
                            // 5 or more means exhale, and the first three seconds after the start
                            // are always inhale. Example with a start of 330: 331 gives 0, inhale;
                            // 336 gives 5, exhale.
                            results.SubTestTitle = GetText("Deep Breathing");
                            //5s
                            if (((targetTestTimeOffset - 1) % 10) >= 5 && targetTestTimeOffset > prepareTimeStart + 2)
                            {
                                results.SubTestMessage = GetText("EXHALE 5 sec");
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("EXHALE"));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";

                                }
                            }
                            else
                            {
                                results.SubTestMessage = GetText("INHALE 5 sec");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("INHALE"));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                        }
                        else if (ts.ans_Valsalva && targetTestTimeOffset < ts.ans_Valsalva_start)
                        {
                            results.SubTestTitle = GetText("Prepare for") + " " + GetText("Valsalva");
                            if (ts.ans_prepare_time_type == 0)
                                results.SubTestMessage = "(30s)";
                            else if (ts.ans_prepare_time_type == 1)
                                results.SubTestMessage = "(20s)";

                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Relax for 30 sec before commencing Valsalva Maneuver. Next phase is to grasp air and hold, release only when prompted."));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.ans_Valsalva && targetTestTimeOffset < ts.ans_Valsalva_end)
                        {
                            // Three Valsalva rounds of 30 s from ans_Valsalva_start: hold for 14
                            // s, exhale for 2, relax for the rest; after 76 s only Relax is shown.
                            // Hold and exhale cues alternate between status 1 and 0, so each round
                            // replays its sounds.
                            int prepareTimeStart = ts.ans_Valsalva_start;
                            results.SubTestTitle = GetText("Valsalva");
                            if (targetTestTimeOffset < prepareTimeStart + 14)
                            {
                                results.SubTestMessage = GetText("Grasp Air, Hold");
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Grasp Air, Hold, Pressure your chest and stomach, Forcefully release when prompted."));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 16)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Exhale Forcefully, Relax for 15 seconds."));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 30)
                                results.SubTestMessage = GetText("Relax for 15 sec.");

                            else if (targetTestTimeOffset < prepareTimeStart + 44)
                            {
                                results.SubTestMessage = GetText("Grasp Air, Hold");
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Grasp Air, Hold, Pressure your chest and stomach, Forcefully release when prompted."));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 46)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Exhale Forcefully, Relax for 15 seconds."));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 60)
                                results.SubTestMessage = GetText("Relax for 15 sec.");

                            else if (targetTestTimeOffset < prepareTimeStart + 74)
                            {
                                results.SubTestMessage = GetText("Grasp Air, Hold");
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Grasp Air, Hold, Pressure your chest and stomach, Forcefully release when prompted."));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 76)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Exhale Forcefully, Relax for 15 seconds."));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                            else
                                results.SubTestMessage = GetText("Relax");
                        }
                        else if (ts.ans_Standing && targetTestTimeOffset < ts.ans_Standing_start)
                        {
                            // The ab_tilt_table option swaps every standing text and sound for the
                            // tilt-table version. With preparation type 0 it also labels the
                            // preparation as 60 s instead of 30 s.
                            if (collectOptions.param != null && (collectOptions.param["ab_tilt_table"]?.ToString() ?? "") == "1")
                                results.SubTestTitle = GetText("Prepare for") + " " + GetText("Tilt Test");
                            else
                                results.SubTestTitle = GetText("Prepare for") + " " + GetText("Standing Test");
                            if (ts.ans_prepare_time_type == 0)
                            {
                                if (collectOptions.param != null && (collectOptions.param["ab_tilt_table"]?.ToString() ?? "") == "1")
                                    results.SubTestMessage = "(60s)";
                                else
                                    results.SubTestMessage = "(30s)";
                            }
                            else if (ts.ans_prepare_time_type == 1)
                                results.SubTestMessage = "(20s)";

                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                {
                                    if (collectOptions.param != null && (collectOptions.param["ab_tilt_table"]?.ToString() ?? "") == "1")
                                        PlayWavResource(GetSoundFile("Relax and breathe normally for 30 seconds; The next phase is the Tilt Test."));
                                    else
                                        PlayWavResource(GetSoundFile("Relax and breathe normally for 30 seconds; The next phase is the Standing Test."));
                                }
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.ans_Standing && targetTestTimeOffset < ts.ans_Standing_end)
                        {
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                {
                                    if (collectOptions.param != null && (collectOptions.param["ab_tilt_table"]?.ToString() ?? "") == "1")
                                        PlayWavResource(GetSoundFile("Please Tilt up. Relax, assume Tilt Position, Avoid body movements"));
                                    else
                                        PlayWavResource(GetSoundFile("Please Stand up. Relax, assume Standing Position, Avoid body movements"));
                                }
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "1";
                            }
                            if (collectOptions.param != null && (collectOptions.param["ab_tilt_table"]?.ToString() ?? "") == "1")
                            {
                                results.SubTestTitle = GetText("Tilt Test");
                                results.SubTestMessage = GetText("Tilt the patient");
                            }
                            else
                            {
                                results.SubTestTitle = GetText("Standing Test");
                                results.SubTestMessage = GetText("STANDUP");
                            }
                        }
                        else if (ts.ans_SitStand && targetTestTimeOffset < ts.ans_SitStand_start)
                        {
                            results.SubTestTitle = GetText("Prepare for") + " " + GetText("Physical Activation Test");
                            if (ts.ans_prepare_time_type == 0)
                                results.SubTestMessage = "(30s)";
                            else if (ts.ans_prepare_time_type == 1)
                                results.SubTestMessage = "(20s)";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Sit down and relax for 30 seconds. You will be asked to assume sitting and standing position at 30 seconds intervals"));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.ans_SitStand && targetTestTimeOffset < ts.ans_SitStand_end)
                        {
                            // Sit-stand alternation measured from the phase start: (t + 2.5 -
                            // start) mod 60 up to 30 is sitting, above 30 is standing. Example:
                            // offsets 0 to 27 sit, 28 to 57 stand, 58 to 87 sit again.
                            int prepareTimeStart = ts.ans_SitStand_start;
                            results.SubTestTitle = GetText("Physical Activation Test");

                            if ((targetTestTimeOffset + 2.5 - prepareTimeStart) % 60 <= 30)
                            {
                                // The first sitting stretch only shows Please remain seated and
                                // sets status 3 silently, so the Sit Down sound first plays after
                                // a standing stretch.
                                if (targetTestTimeOffset < prepareTimeStart + 30)
                                {
                                    results.SubTestMessage = GetText("Please remain seated");
                                    df_playSoundStatus = "3";
                                }
                                else
                                {
                                    results.SubTestMessage = GetText("Please Sit Down");
                                    if (playSound && df_playSoundStatus != "3")
                                    {
                                        if (playSoundCommands)
                                            PlayWavResource(GetSoundFile("Please Sit Down"));
                                        else
                                            PlayWavResource("HighSound");
                                        df_playSoundStatus = "3";
                                    }
                                }
                            }
                            else
                            {
                                results.SubTestMessage = GetText("Please Stand Up");
                                if (playSound && df_playSoundStatus != "4")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("Please Stand Up"));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = "4";
                                }
                            }

                        }
                        else
                        {
                            // After the last phase a test-over cue plays once.
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Remove all patient electrodes. Test Over."));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        //Total Time Length
                        if (!ts.ans_SitStand)
                        {
                            // Total length is the end of standing, or the end of the sit-stand
                            // phase when that phase is enabled; this matches the end rule in
                            // DoTestProcedure.
                            results.TotalTime = ts.ans_Standing_end;
                        }
                        if (ts.ans_SitStand)
                        {
                            results.TotalTime = ts.ans_SitStand_end;
                        }
                    }
                    else if (test == DTTestType.TrainingAssessment)
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps


                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;

                        // Training assessment cues: resting, standing with its preparation, then
                        // the optional 15 s squats, 40 s squats and Valsalva, each with its own
                        // preparation window. Each optional pair is skipped when its flag is off.
                        if (targetTestTimeOffset < ts.ta_Resting_end)
                        {
                            results.SubTestTitle = GetText("Resting Test");
                            if (playSound && df_playSoundStatus != "5" && playSoundCommands)
                                PlayWavResource(GetSoundFile("Please relax, breathe normally, avoid body movements"));

                            df_playSoundStatus = "5";
                        }
                        else if (targetTestTimeOffset < ts.ta_Standing_start)
                        {
                            // The preparation texts state 15 s as a literal, independent of the
                            // schedule's actual preparation length.
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Standing Test") + " " + GetText("after") + " 15s";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Relax and breathe normally for 15 seconds; The next phase is the Standing Test."));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (targetTestTimeOffset < ts.ta_Standing_end)
                        {
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Stand up. Relax, assume Standing Position, Avoid body movements"));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "1";
                            }
                            results.SubTestTitle = GetText("Standing Test");
                            results.SubTestMessage = GetText("STANDUP");
                        }
                        else if (ts.ta_Squats15 && targetTestTimeOffset < ts.ta_Squats15_start)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Squats") + " " + GetText("after") + " 15s";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Relax for 15 sec and be ready before commencing Squats. Relax and breath in and breath out normally."));
                                else
                                    PlayWavResource("HighSound");

                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.ta_Squats15 && targetTestTimeOffset < ts.ta_Squats15_end)
                        {
                            // In the squat window, when sound is on, the first call plays the
                            // count announcement and sets status 1. Later calls tick ShortSound1
                            // by switching the second status between 1 and 2 on even and odd
                            // seconds, so several calls within one second tick only once.
                            if (targetTestTimeOffset < ts.ta_Squats15_start + 15)
                            {
                                results.SubTestTitle = GetText("Squats") + " (15s - 10 times)";
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("10 Squats"));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                                else
                                {
                                    if (df_playSoundStatus1 != "1" && targetTestTimeOffset % 2 == 0)
                                    {
                                        PlayWavResource("ShortSound1");
                                        df_playSoundStatus1 = "1";
                                    }
                                    if (df_playSoundStatus1 != "2" && targetTestTimeOffset % 2 == 1)
                                    {
                                        df_playSoundStatus1 = "2";
                                        PlayWavResource("ShortSound1");
                                    }

                                }
                            }
                            else
                            {
                                // After the squats, the rest of the window is a relax period with
                                // a single cue.
                                results.SubTestTitle = GetText("Relax");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    PlayWavResource("HighSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                        }
                        else if (ts.ta_Squats45 && targetTestTimeOffset < ts.ta_Squats45_start)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Squats") + " " + GetText("after") + " 15s";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Relax for 15 sec and be ready before commencing Squats. Relax and breath in and breath out normally."));
                                else
                                    PlayWavResource("HighSound");

                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.ta_Squats45 && targetTestTimeOffset < ts.ta_Squats45_end)
                        {
                            if (targetTestTimeOffset < ts.ta_Squats45_start + 40)
                            {
                                results.SubTestTitle = GetText("Squats") + " (40s - 25 times)";
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("25 Squats"));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                                else
                                {
                                    if (df_playSoundStatus1 != "1" && targetTestTimeOffset % 2 == 0)
                                    {
                                        PlayWavResource("ShortSound1");
                                        df_playSoundStatus1 = "1";
                                    }
                                    if (df_playSoundStatus1 != "2" && targetTestTimeOffset % 2 == 1)
                                    {
                                        df_playSoundStatus1 = "2";
                                        PlayWavResource("ShortSound1");
                                    }
                                }
                            }
                            else
                            {
                                results.SubTestTitle = GetText("Relax");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    PlayWavResource("HighSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                        }
                        else if (ts.ta_Valsalva && targetTestTimeOffset < ts.ta_Valsalva_start)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Valsalva") + " " + GetText("after") + " 15s";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.ta_Valsalva && targetTestTimeOffset < ts.ta_Valsalva_end)
                        {
                            results.SubTestTitle = GetText("Valsalva");
                            // Valsalva runs in 30 s cycles from its start: offsets 0 to 14 hold,
                            // 15 and 16 exhale, 17 to 29 relax.
                            int tcount = targetTestTimeOffset - ts.ta_Valsalva_start;
                            if ((tcount % 30) < 15)
                            {
                                results.SubTestMessage = GetText("Grasp Air, Hold");
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                            }
                            else if ((tcount % 30) < 17)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    PlayWavResource("MediumSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                            else if ((tcount % 30) < 30)
                                results.SubTestMessage = GetText("Relax for 15 sec.");
                        }
                        else
                        {
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Remove all patient electrodes. Test Over."));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "2";
                            }
                        }

                        //Total Time Length
                        if (!ts.ta_Squats15)
                        {
                            // Total length follows the same enabling chain as the end check in
                            // DoTestProcedure.
                            results.TotalTime = ts.ta_Standing_end;
                        }
                        if (ts.ta_Squats15 && !ts.ta_Squats45)
                        {
                            results.TotalTime = ts.ta_Squats15_end;
                        }
                        if (ts.ta_Squats15 && ts.ta_Squats45 && !ts.ta_Valsalva)
                        {
                            results.TotalTime = ts.ta_Squats45_end;
                        }
                        if (ts.ta_Squats15 && ts.ta_Squats45 && ts.ta_Valsalva)
                        {
                            results.TotalTime = ts.ta_Valsalva_end;
                        }
                    }
                    else if (test == DTTestType.ExerciseReserve)  //Exercise Reserve
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;
                        // Exercise reserve cues use the resting length D exactly as given in the
                        // options; DoTestProcedure replaces a non-positive value with 240.
                        double dblDuration = collectOptions.duration;

                        if (targetTestTimeOffset < dblDuration)
                        {
                            results.SubTestTitle = GetText("Resting");
                            // Resting sets status -1, so the calibration cue plays when
                            // calibration begins.
                            df_playSoundStatus = "-1";

                        }
                        else if (targetTestTimeOffset < 110 + dblDuration)
                        {
                            results.SubTestTitle = GetText("Bike Calibration");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (targetTestTimeOffset < 120 + dblDuration)
                        {
                            // From here on, preparation windows use status 1 and workout or
                            // recovery windows use status 2, so HighSound plays once at each
                            // change. The preparation windows are D+110 to D+120, D+235 to D+240,
                            // D+475 to D+480, D+590 to D+600 and D+715 to D+720.
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Slow/Easy Bike Workout") + " " + GetText("after") + " 10s";
                            if (playSound && df_playSoundStatus != "1")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "1";
                            }
                        }
                        else if (targetTestTimeOffset < 235 + dblDuration)
                        {
                            results.SubTestTitle = GetText("Slow/Easy Bike Workout");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (targetTestTimeOffset < 240 + dblDuration)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Medium Bike Workout") + " " + GetText("after") + " 5s";
                            if (playSound && df_playSoundStatus != "1")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "1";
                            }
                        }
                        else if (targetTestTimeOffset < 475 + dblDuration)
                        {
                            results.SubTestTitle = GetText("Medium Bike Workout");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (targetTestTimeOffset < 480 + dblDuration)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Relax and Recovery") + " " + GetText("after") + " 5s";
                            if (playSound && df_playSoundStatus != "1")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "1";
                            }
                        }
                        else if (targetTestTimeOffset < 590 + dblDuration)
                        {
                            results.SubTestTitle = GetText("Relax and Recovery");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (targetTestTimeOffset < 600 + dblDuration)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Fast/High Bike Workout") + " " + GetText("after") + " 5s";
                            if (playSound && df_playSoundStatus != "1")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "1";
                            }
                        }
                        else if (targetTestTimeOffset < 715 + dblDuration)
                        {
                            results.SubTestTitle = GetText("Fast/High Bike Workout");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (targetTestTimeOffset < 720 + dblDuration)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Relax and Recovery") + " " + GetText("after") + " 5s";
                            if (playSound && df_playSoundStatus != "1")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "1";
                            }
                        }
                        else if (targetTestTimeOffset < 960 + dblDuration)
                        {
                            results.SubTestTitle = GetText("Relax and Recovery");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (playSound && df_playSoundStatus != "1")
                        {
                            // After D+960 a final MediumSound plays once.
                            PlayWavResource("MediumSound");
                            df_playSoundStatus = "1";
                        }

                        // The length shown is D+960, matching the end in DoTestProcedure; with D
                        // of 240 that is 1200.
                        results.TotalTime = 960 + dblDuration;
                    }
                    else if (test == DTTestType.ArterialVascular)  // ArterialVascular
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;
                        double dblDuration = collectOptions.duration;

                        //Resting Right
                        if (ts.av_RestingRight && targetTestTimeOffset >= ts.av_RestingRight_start && targetTestTimeOffset < ts.av_RestingRight_start + ts.av_RestingRight_duration)
                        {
                            // Arterial vascular cues test each phase by its own window rather than
                            // by a nested chain, so the first matching window in this order wins.
                            results.SubTestTitle = GetText("Resting Test") + " - " + GetText("Right side");
                            if (playSound && df_playSoundStatus != "1" && playSoundCommands)
                                PlayWavResource(GetSoundFile("Please relax, breathe normally, avoid body movements"));
                            // The status is stored even when no sound plays, so the resting cue is
                            // not replayed later in the same phase.
                            df_playSoundStatus = "1";
                        }
                        else if (ts.av_RestingRight && ts.av_Standing && targetTestTimeOffset < ts.av_Standing_start)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Standing Test") + " (20s)";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Relax and breathe normally for 30 seconds; The next phase is the Standing Test."));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.av_Standing && targetTestTimeOffset >= ts.av_Standing_start && targetTestTimeOffset < ts.av_Standing_start + ts.av_Standing_duration - 5)
                        {
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Stand up. Relax, assume Standing Position, Avoid body movements"));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "1";
                            }
                            results.SubTestTitle = GetText("Standing Test");
                            results.SubTestMessage = GetText("STANDUP");
                        }
                        else if (ts.av_Standing && targetTestTimeOffset >= ts.av_Standing_start && targetTestTimeOffset < ts.av_Standing_start + ts.av_Standing_duration)
                        {
                            // The last 5 s of standing switch to the sit-down cue.
                            if (playSound && df_playSoundStatus != "0")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please Sit Down"));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "0";
                            }
                            results.SubTestMessage = GetText("Please Sit Down");
                        }
                        else if (ts.av_RestingRight && ts.av_DeepBreathing && targetTestTimeOffset < ts.av_DeepBreathing_start)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Respiratory Test") + " (20s)";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please be ready for Deep Breathing after 30s, 5 seconds inhale, 5 second exhale. Relax and breath in and breath out deeply"));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.av_DeepBreathing && targetTestTimeOffset >= ts.av_DeepBreathing_start && targetTestTimeOffset < ts.av_DeepBreathing_start + ts.av_DeepBreathing_duration)
                        {
                            // The respiratory cycle uses t mod 10 without the one-second shift
                            // used by ANS, and still inhales for the first three seconds.
                            results.SubTestTitle = GetText("Respiratory Test");
                            //5s
                            if ((targetTestTimeOffset % 10) >= 5 && targetTestTimeOffset > ts.av_DeepBreathing_start + 2)
                            {
                                results.SubTestMessage = GetText("EXHALE 5 sec");
                                if (playSound && df_playSoundStatus != "1")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("EXHALE"));
                                    else
                                        PlayWavResource("HighSound");
                                    df_playSoundStatus = "1";
                                }
                            }
                            else
                            {
                                results.SubTestMessage = GetText("INHALE 5 sec");
                                if (playSound && df_playSoundStatus != "0")
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile("INHALE"));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = "0";
                                }
                            }
                        }
                        else if (ts.av_RestingLeft && ts.av_RestingLeft_start0 > 0 && targetTestTimeOffset >= ts.av_RestingLeft_start0 && targetTestTimeOffset < ts.av_RestingLeft_start)
                        {
                            // This window lies between av_RestingLeft_start0 and
                            // av_RestingLeft_start, the start that DoTestProcedure moves onto the
                            // current second.
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Resting Test") + " - " + GetText("Left side");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please move the Finger Sensor, Toe Sensor and the Blood Pressure Cuff to the Left body side."));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.av_RestingLeft && targetTestTimeOffset >= ts.av_RestingLeft_start && targetTestTimeOffset < ts.av_RestingLeft_start + ts.av_RestingLeft_duration)
                        {
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please relax, breathe normally, avoid body movements"));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "1";
                            }
                            results.SubTestTitle = GetText("Resting Test") + " - " + GetText("Left side");
                        }
                        else if (ts.av_RestingRight && ts.av_Exercise && targetTestTimeOffset < ts.av_Exercise_start)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Exercise Test") + " (20s)";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("The next phase is the Exercise Test."));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.av_Exercise && targetTestTimeOffset >= ts.av_Exercise_start && targetTestTimeOffset < ts.av_Exercise_start + ts.av_Exercise_duration)
                        {
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Medium Bike Workout"));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "1";
                            }
                            results.SubTestTitle = GetText("Exercise Test");
                        }
                        else if (ts.av_Exercise && ts.av_PostExercise && targetTestTimeOffset >= ts.av_Exercise_start + ts.av_Exercise_duration && targetTestTimeOffset < ts.av_PostExercise_start)
                        {
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Relax and Recovery") + " (20s)";
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("The next phase is the Relax and Recovery."));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.av_Exercise && ts.av_PostExercise && targetTestTimeOffset >= ts.av_PostExercise_start && targetTestTimeOffset < ts.av_PostExercise_start + ts.av_PostExercise_duration)
                        {
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Relax and Recovery"));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "1";
                            }
                            results.SubTestTitle = GetText("Relax and Recovery");
                        }
                        else if (ts.av_PAT && ts.av_PAT_start0 > 0 && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1)
                        {
                            // PAT cues follow cumulative windows from av_PAT_start0: first
                            // preparation, first measurement, second preparation and second
                            // measurement. Then come a 15 s release cue and a relax cue lasting
                            // until duration3 after the second measurement.
                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Endothelial Test");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please move the Toe Pulse Velocity Sensor (PL2) to the right arm index finger."));
                                else
                                    PlayWavResource("HighSound");
                                df_playSoundStatus = "2";
                            }
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1)
                        {
                            results.SubTestTitle = GetText("Endothelial Test");
                            results.SubTestMessage = GetText("Please relax");
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please relax, breathe normally, avoid body movements"));
                                else
                                    PlayWavResource("MediumSound");
                            }
                            df_playSoundStatus = "1";
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2)
                        {
                            results.SubTestTitle = GetText("Endothelial Test");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please inflate the manual blood pressure cuff on the right arm to 200 mmHg or 60 mmHg above the systolic pressure."));
                                else
                                    PlayWavResource("HighSound");
                            }
                            df_playSoundStatus = "2";
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2)
                        {
                            results.SubTestTitle = GetText("Endothelial Test");
                            results.SubTestMessage = GetText("Please relax");
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please relax, breathe normally, avoid body movements"));
                                else
                                    PlayWavResource("MediumSound");
                            }
                            df_playSoundStatus = "1";
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2 + 15)
                        {
                            results.SubTestTitle = GetText("Endothelial Test");
                            results.SubTestMessage = GetText("Release the pressure");
                            if (playSound && df_playSoundStatus != "2")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Quickly release the pressure from the manual blood pressure cuff on the right arm."));
                                else
                                    PlayWavResource("HighSound");
                            }
                            df_playSoundStatus = "2";
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2 + ts.av_PAT_duration3)
                        {
                            results.SubTestTitle = GetText("Endothelial Test");
                            results.SubTestMessage = GetText("Please relax");
                            if (playSound && df_playSoundStatus != "1")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Please relax, breathe normally, avoid body movements"));
                                else
                                    PlayWavResource("MediumSound");
                            }
                            df_playSoundStatus = "1";
                        }
                        else
                        {
                            if (playSound && df_playSoundStatus != "3")
                            {
                                if (playSoundCommands)
                                    PlayWavResource(GetSoundFile("Remove all patient electrodes. Test Over."));
                                else
                                    PlayWavResource("MediumSound");
                                df_playSoundStatus = "3";
                            }
                        }
                        //Total Time Length
                        results.TotalTime = 0;
                        // Total length is the latest end among the enabled phases. Example: right
                        // resting 0 + 300 and standing 320 + 180 give 500. For left resting,
                        // exercise and PAT, a start value of 3000 or more switches to an end
                        // computed from other fields instead.
                        if (ts.av_RestingRight)
                        {
                            // Each phase's end is compared against the running maximum, so
                            // disabled phases simply do not contribute.
                            int totalTime = ts.av_RestingRight_start + ts.av_RestingRight_duration;
                            if (totalTime > results.TotalTime)
                                results.TotalTime = totalTime;
                        }
                        if (ts.av_Standing)
                        {
                            int totalTime = ts.av_Standing_start + ts.av_Standing_duration;
                            if (totalTime > results.TotalTime)
                                results.TotalTime = totalTime;
                        }
                        if (ts.av_DeepBreathing)
                        {
                            int totalTime = ts.av_DeepBreathing_start + ts.av_DeepBreathing_duration;
                            if (totalTime > results.TotalTime)
                                results.TotalTime = totalTime;
                        }
                        if (ts.av_RestingLeft)
                        {
                            int totalTime = 0;
                            // Left-side end uses av_RestingLeft_start0 + 30 + duration when the
                            // start value is 3000 or more, otherwise the start itself.
                            if (ts.av_RestingLeft_start >= 3000)
                                totalTime = ts.av_RestingLeft_start0 + 30 + ts.av_RestingLeft_duration;
                            else
                                totalTime = ts.av_RestingLeft_start + ts.av_RestingLeft_duration;
                            if (totalTime > results.TotalTime)
                                results.TotalTime = totalTime;
                        }
                        if (ts.av_Exercise)
                        {
                            int totalTime = 0;
                            if (ts.av_Exercise_start >= 3000)
                                totalTime = ts.av_RestingRight_start + ts.av_RestingRight_duration + 30 + ts.av_Exercise_duration + ts.av_PostExercise_prepare;
                            else if (ts.av_PostExercise_start >= 3000)
                                totalTime = ts.av_Exercise_start + ts.av_Exercise_duration + ts.av_PostExercise_prepare;
                            else
                                totalTime = ts.av_PostExercise_start + ts.av_PostExercise_duration;
                            if (totalTime > results.TotalTime)
                                results.TotalTime = totalTime;
                        }
                        if (ts.av_PAT)
                        {
                            int totalTime = 0;
                            // The PAT total sums its parts and adds av_PAT_start0 only when
                            // neither start0 nor prepare2 has reached 3000.
                            if (ts.av_PAT_start0 >= 3000 || ts.av_PAT_prepare2 >= 3000)
                                totalTime = ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_duration2 + ts.av_PAT_duration3;
                            else
                                totalTime = ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 +
                                    ts.av_PAT_prepare2 + ts.av_PAT_duration2 + ts.av_PAT_duration3;
                            if (totalTime > results.TotalTime)
                                results.TotalTime = totalTime;
                        }
                    }
                    else if (test == DTTestType.DopplerVascular)  //Device Vascular
                    {
                    }
                    else if (test == DTTestType.BioImpedance)  //DTTestType.BioImpedance
                    {
                        // Bioimpedance follows a per-second script on the QHW4 engine. Msg and
                        // Sound are indexed by the elapsed second, guarded by Msg's length; beyond
                        // the script, or without one, the message is Scanning....
                        if (collect != null && collect is DTCollectQHW4 && ((DTCollectQHW4)collect).TestProcedure != null && ((DTCollectQHW4)collect).TestProcedure.Msg != null && ((DTCollectQHW4)collect).TestProcedure.Msg.Length > curentTime)
                        {
                            DTCollectQHW4TestProcedure currentTestStep = ((DTCollectQHW4)collect).TestProcedure;
                            if (currentTestStep.Msg[curentTime] != null)
                                results.SubTestMessage = currentTestStep.Msg[curentTime];
                            else
                                results.SubTestMessage = GetText("Scanning") + "...";

                            // The sound name itself serves as the status, so each new sound plays
                            // once. A silent second resets the status, so the same sound can play
                            // again afterwards.
                            if ((currentTestStep.Sound[curentTime] ?? "") != "")
                            {
                                if ((currentTestStep.Sound[curentTime] ?? "") != df_playSoundStatus)
                                {
                                    if (playSoundCommands)
                                        PlayWavResource(GetSoundFile(currentTestStep.Sound[curentTime] ?? ""));
                                    else
                                        PlayWavResource("MediumSound");
                                    df_playSoundStatus = (currentTestStep.Sound[curentTime] ?? "");
                                }
                            }
                            else
                                df_playSoundStatus = "";
                        }
                        else
                            results.SubTestMessage = GetText("Scanning") + "...";

                        // Total is the configured duration.
                        results.TotalTime = collectOptions.duration;
                    }
                    else if (test == DTTestType.RemoteSessionTest)  //DTTestType.RemoteSessionTest
                    {
                    }
                    else if (test == DTTestType.NeuroReaction || test == DTTestType.NeuroFeedback)  //DTTestType.NeuroReaction
                    {
                    }
                    else if (test == DTTestType.EEG)  //EEG
                    {
                    }
                    else if (test == DTTestType.Sleep)  // DTTestType.Sleep
                    {
                    }
                    else if (test == DTTestType.HRVCustomTest)  // DTTestType.HRVCustomTest
                    {
                        //refresh test procedure
                        DTDBTestProcedure testProcedure = null;
                        if (collectOptions?.TestProcedure != null && collectOptions.TestProcedure is DTDBTestProcedure)
                        {
                            testProcedure = (DTDBTestProcedure)collectOptions.TestProcedure;
                        }
                        if ((testProcedure != null) && (testProcedure.Steps != null) && (testProcedure.Steps.Count > 0))
                        {
                            //merge - forms target test procedure to measure
                            int targetTestTimeOffset = curentTime;

                            double startTime = 0;
                            // Steps are placed exactly as in DoTestProcedure, so the cue and the
                            // cuff request land on the same step for a given second.
                            for (int i = 0; i < testProcedure.Steps.Count; i++)
                            {
                                DTDBTestProcedure testStep = testProcedure.Steps[i];
                                if (testStep != null && testStep.Cat1 == null && testStep.Status == 1)
                                {
                                    double step_start = testStep.StartTime;
                                    if (step_start <= 0)
                                    {
                                        step_start = startTime;
                                        startTime += testStep.Duration;
                                    }
                                    double step_end = step_start + testStep.Duration;

                                    if (targetTestTimeOffset >= step_start && targetTestTimeOffset < step_end)
                                    {
                                        // Text takes precedence over Title for the message.
                                        if ((testStep.Text ?? "") != "")
                                            results.SubTestMessage = testStep.Text;
                                        else if ((testStep.Title ?? "") != "")
                                            results.SubTestMessage = testStep.Title;

                                        //new step reached - run its action and alert once
                                        string stepStatus = testStep.ID.ToString();
                                        // On entering a new step, identified by its ID, the status
                                        // is stored. An Action of 2 with more than one
                                        // ActionParams entry is set to 0, and HighSound plays when
                                        // AlertType is positive. The Action change is made on the
                                        // step object itself, so it persists across later calls.
                                        if (df_playSoundStatus != stepStatus)
                                        {
                                            df_playSoundStatus = stepStatus;
                                            if (testStep.Action == 2 && testStep.ActionParams != null && testStep.ActionParams.Length > 1)
                                                testStep.Action = 0;
                                            if (playSound && testStep.AlertType > 0)
                                                PlayWavResource("HighSound");
                                        }
                                        break;
                                    }
                                }
                            }     
                            // The total shown is the duration that DoTestProcedure copies from the
                            // procedure.
                            results.TotalTime = collectOptions.duration;
                        }
                    }
                    else
                    {
                        // Tests not handled above show the configured duration as the total.
                        results.TotalTime = collectOptions.duration;
                    }
                }
                else if (type == 2)
                {
                    // Display form of ANS: same phase order as the cue form, with phase timers
                    // added. Preparation timers count from the *_start0 fields and show their
                    // total only when ans_prepare_time_type is not 2.
                    if (test == DTTestType.ANS)
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;

                        if (ts.ans_Resting && targetTestTimeOffset < ts.ans_Resting_end)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            double prepareTimeStart = ts.ans_Resting_start;
                            // Resting time counts from ans_Resting_start.
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ans_Resting_duration;
                            results.SubTestTitle = GetText("RESTING TEST");
                            if (collectOptions.param != null && (collectOptions.param["supine_position"]?.ToString() ?? "") == "1")
                                results.SubTestMessage = GetText("Please Lie down, relax, breathe normally, avoid body movements");
                            else
                                results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");

                            // The resting picture depends on posture and cuff configuration; see
                            // GetMessageRestingImg.
                            results.SubTestImage = GetMessageRestingImg(collectOptions);
                        }
                        else if (ts.ans_DB && targetTestTimeOffset < ts.ans_DB_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ans_DB_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            if (ts.ans_prepare_time_type != 2)
                                results.SubTestTotalTime = ts.ans_DB_prepare;
                            results.SubTestMessage = GetText("Please be ready for Deep Breathing after 30s, 5 seconds inhale, 5 second exhale. Relax and breath in and breath out deeply");
                            // Preparation type 1 turns 30 into 20 in the translated text, so this
                            // relies on the translation keeping the digits.
                            if (ts.ans_prepare_time_type == 1)
                                results.SubTestMessage = results.SubTestMessage?.Replace("30", "20");

                            // Every preparation window shares one picture.
                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.ans_DB && targetTestTimeOffset < ts.ans_DB_end)
                        {
                            double prepareTimeStart = ts.ans_DB_start;
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ans_DB_duration;
                            results.SubTestTitle = GetText("DEEP BREATHING");
                            //5s
                            if (((targetTestTimeOffset - 1) % 10) >= 5 && targetTestTimeOffset > prepareTimeStart + 2)
                            {
                                results.SubTestMessage = GetText("EXHALE 5 seconds");
                                // The exhale and inhale images follow the same shifted 10 s cycle
                                // as the cue form.
                                results.SubTestImage = "Images/Collect/Exhale.png";
                            }
                            else
                            {
                                results.SubTestMessage = GetText("INHALE 5 seconds");
                                results.SubTestImage = "Images/Collect/Inhale.png";
                            }
                        }
                        else if (ts.ans_Valsalva && targetTestTimeOffset < ts.ans_Valsalva_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ans_Valsalva_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            if (ts.ans_prepare_time_type != 2)
                                results.SubTestTotalTime = ts.ans_Valsalva_prepare;
                            results.SubTestMessage = GetText("Please Relax for 30 sec before commencing Valsalva Maneuver. Next phase is to grasp air and hold, release only when prompted.");
                            if (ts.ans_prepare_time_type == 1)
                                results.SubTestMessage = results.SubTestMessage?.Replace("30", "20");
                            results.SubTestImage = GetMessagePrepareImg(collectOptions);

                        }
                        else if (ts.ans_Valsalva && targetTestTimeOffset < ts.ans_Valsalva_end)
                        {
                            double prepareTimeStart = ts.ans_Valsalva_start;
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ans_Valsalva_duration;
                            results.SubTestTitle = GetText("VALSALVA MANEUVER");

                            // Display windows differ slightly from the cue form: each exhale shows
                            // for 3 s (14 to 17, 44 to 47, 74 to 77) rather than 2, and the last
                            // relax text says 45 seconds.
                            if (targetTestTimeOffset < prepareTimeStart + 14)
                            {
                                results.TextColor = DSColor.OrangeRed;
                                results.SubTestMessage = GetText("Grasp Air, Hold, Pressure your chest and stomach, Forcefully release when prompted.");
                                results.SubTestImage = "Images/Collect/Valsalva.png";
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 17)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully, Relax for 15 seconds.");
                                results.SubTestImage = "Images/Collect/Exhale.png";
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 30)
                            {
                                results.TextColor = DSColor.DarkGreen;
                                results.SubTestMessage = GetText("Relax for 15 seconds.");
                                results.SubTestImage = GetMessageRestingImg(collectOptions);
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 44)
                            {
                                results.TextColor = DSColor.OrangeRed;
                                results.SubTestMessage = GetText("Grasp Air, Hold, Pressure your chest and stomach, Forcefully release when prompted.");
                                results.SubTestImage = "Images/Collect/Valsalva.png";
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 47)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully, Relax for 15 seconds.");
                                results.SubTestImage = "Images/Collect/Exhale.png";
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 60)
                            {
                                results.TextColor = DSColor.DarkGreen;
                                results.SubTestMessage = GetText("Relax for 15 seconds.");
                                results.SubTestImage = GetMessageRestingImg(collectOptions);
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 74)
                            {
                                results.TextColor = DSColor.OrangeRed;
                                results.SubTestMessage = GetText("Grasp Air, Hold, Pressure your chest and stomach, Forcefully release when prompted.");
                                results.SubTestImage = "Images/Collect/Valsalva.png";
                            }
                            else if (targetTestTimeOffset < prepareTimeStart + 77)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully, Relax for 45 seconds.");
                                results.SubTestImage = "Images/Collect/Exhale.png";
                            }
                            else
                            {
                                results.TextColor = DSColor.DarkGreen;
                                results.SubTestMessage = GetText("Relax for 45 seconds.");
                                results.SubTestImage = GetMessageRestingImg(collectOptions);
                            }
                        }
                        else if (ts.ans_Standing && targetTestTimeOffset < ts.ans_Standing_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ans_Standing_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            if (ts.ans_prepare_time_type != 2)
                                results.SubTestTotalTime = ts.ans_Standing_prepare;

                            if (collectOptions.param != null && (collectOptions.param["ab_tilt_table"]?.ToString() ?? "") == "1")
                                results.SubTestMessage = GetText("Relax and breathe normally for 60 seconds; The next phase is the Tilt Test.");
                            else
                                results.SubTestMessage = GetText("Relax and breathe normally for 30 seconds; The next phase is the Standing Test.");
                            if (ts.ans_prepare_time_type == 1)
                                results.SubTestMessage = results.SubTestMessage?.Replace("30", "20").Replace("60", "30");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.ans_Standing && targetTestTimeOffset < ts.ans_Standing_end)
                        {
                            double prepareTimeStart = ts.ans_Standing_start;
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ans_Standing_duration;
                            if (collectOptions.param != null && (collectOptions.param["ab_tilt_table"]?.ToString() ?? "") == "1")
                            {
                                results.SubTestTitle = GetText("TILT TEST");
                                results.SubTestMessage = GetText("Please Tilt the patient. Relax, assume Tilt Position, Avoid body movements");
                                results.SubTestImage = "Images/Collect/Tilt.png";
                            }
                            else
                            {
                                results.SubTestTitle = GetText("STANDING TEST");
                                results.SubTestMessage = GetText("Please Stand up. Relax, assume Standing Position, Avoid body movements");
                                // The standing picture depends on the cuff: with chBP at 1,
                                // chBPType 1 and chBPType 2 or more each select their own image.
                                if (collectOptions != null && collectOptions.chBP == 1)
                                {
                                    if (collectOptions != null && collectOptions.chBPType == 1)
                                        results.SubTestImage = "Images/Collect/StandUp_BP1.png";
                                    else if (collectOptions != null && collectOptions.chBPType >= 2)
                                        results.SubTestImage = "Images/Collect/StandUp_BP2.png";
                                    else
                                        results.SubTestImage = "Images/Collect/StandUp.png";
                                }
                                else
                                    results.SubTestImage = "Images/Collect/StandUp.png";
                            }
                        }
                        else if (ts.ans_SitStand && targetTestTimeOffset < ts.ans_SitStand_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ans_SitStand_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            if (ts.ans_prepare_time_type != 2)
                                results.SubTestTotalTime = ts.ans_SitStand_prepare;

                            results.SubTestMessage = GetText("Sit down and relax for 30 seconds. You will be asked to assume sitting and standing position at 30 seconds intervals");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.ans_SitStand && targetTestTimeOffset < ts.ans_SitStand_end)
                        {
                            double prepareTimeStart = ts.ans_SitStand_start;
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ans_SitStand_duration;
                            // The title is shown in upper case, like the other display-form
                            // titles.
                            results.SubTestTitle = GetText("Physical Activation Test").ToUpper();

                            // Same 60 s sit-stand rule as the cue form; at offset 28 the value is
                            // 30.5, so the display switches to standing.
                            if ((targetTestTimeOffset + 2.5 - prepareTimeStart) % 60 <= 30)
                            {
                                results.SubTestMessage = GetText("Please Sit Down");
                                results.SubTestImage = "Images/Collect/Sitting.png";
                            }
                            else
                            {
                                results.SubTestMessage = GetText("Please Stand Up");
                                results.SubTestImage = "Images/Collect/StandUp.png";
                            }
                        }
                        else
                        {
                            // After the last phase, the timer counts from the end of the sit-stand
                            // phase.
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.ans_SitStand_end;
                        }

                        //Total Time Length
                        if (!ts.ans_SitStand)
                        {
                            results.TotalTime = ts.ans_Standing_end;
                        }
                        // Once the elapsed time reaches this total, the final instruction replaces
                        // the phase message.
                        if (ts.ans_SitStand)
                        {
                            results.TotalTime = ts.ans_SitStand_end;
                        }


                        //Finale message
                        if (results.TotalTime > 0 && targetTestTimeOffset >= results.TotalTime)
                            results.SubTestMessage = GetText("Sit down. Remove all patient electrodes. Test Over.");
                    }
                    else if (test == DTTestType.HRVBiofeedback)
                    {
                        // Display form of the six-second breathing cycle, with matching inhale and
                        // exhale images.
                        results.SubTestTitle = GetText("Relax");

                        if ((curentTime % 6) >= 3)
                        {
                            results.SubTestMessage = GetText("EXHALE 3 sec");
                            results.SubTestImage = "Images/Collect/Exhale.png";
                        }
                        else
                        {
                            results.SubTestMessage = GetText("INHALE 3 sec");
                            results.SubTestImage = "Images/Collect/Inhale.png";
                        }
                        results.TotalTime = collectOptions.duration;
                    }
                    else if (test == DTTestType.TrainingAssessment)
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;

                        if (targetTestTimeOffset < ts.ta_Resting_end)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            // Resting time counts from zero.
                            results.SubTestCurrentTime = targetTestTimeOffset;
                            results.SubTestTotalTime = ts.ta_Resting_duration;
                            results.SubTestTitle = GetText("RESTING TEST");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");

                            results.SubTestImage = GetMessageRestingImg(collectOptions);
                        }
                        else if (targetTestTimeOffset < ts.ta_Standing_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ta_Standing_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            // The preparation timer counts from ta_Standing_start0 toward
                            // ta_Standing_prepare.
                            results.SubTestTotalTime = ts.ta_Standing_prepare;

                            results.SubTestMessage = GetText("Relax and breathe normally for 15 seconds; The next phase is the Standing Test.");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (targetTestTimeOffset < ts.ta_Standing_end)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            // Standing time counts from 15 s after ta_Standing_start. During those
                            // first 15 s the value is zero or negative, and the composed message
                            // leaves the time out.
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.ta_Standing_start - 15;
                            results.SubTestTotalTime = ts.ta_Standing_duration;

                            results.SubTestTitle = GetText("STANDING TEST");
                            results.SubTestMessage = GetText("Please Stand up. Relax, assume Standing Position, Avoid body movements");
                            if (collectOptions != null && collectOptions.chBP == 1)
                            {
                                if (collectOptions != null && collectOptions.chBPType == 1)
                                    results.SubTestImage = "Images/Collect/StandUp_BP1.png";
                                else if (collectOptions != null && collectOptions.chBPType >= 2)
                                    results.SubTestImage = "Images/Collect/StandUp_BP2.png";
                                else
                                    results.SubTestImage = "Images/Collect/StandUp.png";
                            }
                            else
                                results.SubTestImage = "Images/Collect/StandUp.png";
                        }
                        else if (ts.ta_Squats15 && targetTestTimeOffset < ts.ta_Squats15_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ta_Squats15_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ta_Squats15_prepare;

                            results.SubTestMessage = GetText("Please Relax for 15 sec and be ready before commencing Squats. Relax and breath in and breath out normally.");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.ta_Squats15 && targetTestTimeOffset < ts.ta_Squats15_end)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.ta_Squats15_start;
                            results.SubTestTotalTime = ts.ta_Squats15_duration;

                            if (targetTestTimeOffset < ts.ta_Squats15_start + 15)
                            {
                                results.TextColor = DSColor.OrangeRed;
                                // Squat counter: elapsed seconds times 11/15, rounded. Example: 7
                                // s gives 5.13, shown as 5; 14 s gives 10.27, shown as 10.
                                results.SubTestMessage = GetText("Squats") + " 15s (10 times):  " + Math.Round(((targetTestTimeOffset - ts.ta_Squats15_start) * 11.0 / 15.0)).ToString();
                                results.SubTestImage = "Images/Collect/Squats.png";
                            }
                            else
                            {
                                results.TextColor = DSColor.DarkGreen;
                                // After the 15 s of squats the rest of the window is shown as
                                // relax time.
                                results.SubTestMessage = GetText("Relax for 105 seconds.");
                            }
                        }
                        else if (ts.ta_Squats45 && targetTestTimeOffset < ts.ta_Squats45_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ta_Squats45_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ta_Squats45_prepare;

                            results.SubTestMessage = GetText("Please Relax for 15 sec and be ready before commencing Squats. Relax and breath in and breath out normally.");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.ta_Squats45 && targetTestTimeOffset < ts.ta_Squats45_end)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.ta_Squats45_start;
                            results.SubTestTotalTime = ts.ta_Squats45_duration;

                            if (targetTestTimeOffset < ts.ta_Squats45_start + 40)
                            {
                                results.TextColor = DSColor.OrangeRed;
                                // The counter for the 40 s set uses 26/40. Math.Round rounds
                                // halves to even, so at 10 s the value 6.5 shows as 6; 39 s gives
                                // 25.35, shown as 25.
                                results.SubTestMessage = GetText("Squats") + " 40s (25 times):  " + Math.Round(((targetTestTimeOffset - ts.ta_Squats45_start) * 26.0 / 40.0)).ToString();
                                results.SubTestImage = "Images/Collect/Squats.png";
                            }
                            else
                            {
                                results.TextColor = DSColor.DarkGreen;
                                results.SubTestMessage = GetText("Relax.");
                            }
                        }
                        else if (ts.ta_Valsalva && targetTestTimeOffset < ts.ta_Valsalva_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            double prepareTimeStart = ts.ta_Valsalva_start0;
                            results.SubTestCurrentTime = targetTestTimeOffset - prepareTimeStart;
                            results.SubTestTotalTime = ts.ta_Valsalva_prepare;

                            results.SubTestMessage = GetText("Sit down and relax for 15 seconds.");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.ta_Valsalva && targetTestTimeOffset < ts.ta_Valsalva_end)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.ta_Valsalva_start;
                            results.SubTestTotalTime = ts.ta_Valsalva_duration;

                            results.SubTestTitle = GetText("VALSALVA");
                            // The Valsalva display follows the same 30 s cycle as the cue form.
                            int tcount = targetTestTimeOffset - ts.ta_Valsalva_start;
                            if ((tcount % 30) < 15)
                            {
                                results.SubTestMessage = GetText("Grasp Air, Hold");
                                results.SubTestImage = "Images/Collect/Valsalva.png";
                            }
                            else if ((tcount % 30) < 17)
                            {
                                results.SubTestMessage = GetText("Exhale Forcefully");
                                results.SubTestImage = "Images/Collect/Exhale.png";
                            }
                            else if ((tcount % 30) < 30)
                            {
                                results.SubTestMessage = GetText("Relax for 15 sec.");
                                results.SubTestImage = GetMessageRestingImg(collectOptions);
                            }
                        }
                        else
                        {
                            // After the last phase, the timer counts from the Valsalva end.
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.ta_Valsalva_end;
                        }
                        // Total starts at the Valsalva end and is then narrowed by the enabling
                        // chain below.
                        results.TotalTime = ts.ta_Valsalva_end;

                        //Total Time Length
                        if (!ts.ta_Squats15)
                        {
                            results.TotalTime = ts.ta_Standing_end;
                        }
                        if (ts.ta_Squats15 && !ts.ta_Squats45)
                        {
                            results.TotalTime = ts.ta_Squats15_end;
                        }
                        if (ts.ta_Squats15 && ts.ta_Squats45 && !ts.ta_Valsalva)
                        {
                            results.TotalTime = ts.ta_Squats45_end;
                        }
                        if (ts.ta_Squats15 && ts.ta_Squats45 && ts.ta_Valsalva)
                        {
                            results.TotalTime = ts.ta_Valsalva_end;
                        }

                        //Finale message
                        if (results.TotalTime > 0 && targetTestTimeOffset >= results.TotalTime)
                            results.SubTestMessage = GetText("Remove all patient electrodes. Test Over.");
                    }
                    else if (test == DTTestType.ExerciseReserve)  //DTTestType.ExerciseReserve
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;
                        // Display timers per exercise-reserve phase, measured from that phase's
                        // offset from D. Example with D of 240 at 400 s: past 360 and before 475,
                        // so the easy workout shows 40 of 120.
                        double dblDuration = collectOptions.duration;

                        if (targetTestTimeOffset < dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset;
                            results.SubTestTotalTime = dblDuration;

                            results.SubTestTitle = GetText("RESTING TEST");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");

                            results.SubTestImage = GetMessageRestingImg(collectOptions);
                            df_playSoundStatus = "-1";

                        }
                        else if (targetTestTimeOffset < 110 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - dblDuration;
                            // The calibration total is given as 120 while its window ends at
                            // D+110; the next 10 s belong to the preparation window.
                            results.SubTestTotalTime = 120;

                            results.SubTestTitle = GetText("Bike Calibration");
                            results.SubTestMessage = GetText("Please reach and maintain") + " 25-30 " + GetText("RPM");

                            results.SubTestImage = "Images/Collect/Bike.png";
                        }
                        else if (targetTestTimeOffset < 120 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (110 + dblDuration);
                            results.SubTestTotalTime = 10;

                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Slow/Easy Bike Workout") + " " + GetText("after") + " 10s";


                            results.SubTestImage = "Images/Collect/Bike.png";
                        }
                        else if (targetTestTimeOffset < 235 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (120 + dblDuration);
                            results.SubTestTotalTime = 120;

                            results.SubTestTitle = GetText("Slow/Easy Bike Workout");
                            results.SubTestMessage = GetText("Please reach and maintain") + " 25-30 " + GetText("RPM");

                            results.SubTestImage = "Images/Collect/Bike.png";
                        }
                        else if (targetTestTimeOffset < 240 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (235 + dblDuration);
                            results.SubTestTotalTime = 5;

                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Medium Bike Workout") + " " + GetText("after") + " 5s";

                            results.SubTestImage = "Images/Collect/Bike.png";
                        }
                        else if (targetTestTimeOffset < 475 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (240 + dblDuration);
                            results.SubTestTotalTime = 240;

                            results.SubTestTitle = GetText("Medium Bike Workout");
                            results.SubTestMessage = GetText("Please reach and maintain") + " 45-50 " + GetText("RPM");

                            results.SubTestImage = "Images/Collect/Bike.png";
                        }
                        else if (targetTestTimeOffset < 480 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (475 + dblDuration);
                            results.SubTestTotalTime = 5;

                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Relax and Recovery") + " " + GetText("after") + " 5s";

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (targetTestTimeOffset < 590 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (480 + dblDuration);
                            results.SubTestTotalTime = 120;

                            results.SubTestTitle = GetText("Relax and Recovery");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");
                        }
                        else if (targetTestTimeOffset < 600 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (590 + dblDuration);
                            results.SubTestTotalTime = 10;

                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Fast/High Bike Workout") + " " + GetText("after") + " 10s";

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (targetTestTimeOffset < 715 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (600 + dblDuration);
                            results.SubTestTotalTime = 120;

                            results.SubTestTitle = GetText("Fast/High Bike Workout");
                            results.SubTestMessage = GetText("Please reach and maintain") + " 65-70 " + GetText("RPM");

                            results.SubTestImage = "Images/Collect/Bike.png";
                        }
                        else if (targetTestTimeOffset < 720 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (715 + dblDuration);
                            results.SubTestTotalTime = 5;

                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Relax and Recovery") + " " + GetText("after") + " 5s";

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);

                        }
                        else if (targetTestTimeOffset < 960 + dblDuration)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - (720 + dblDuration);
                            results.SubTestTotalTime = 240;

                            results.SubTestTitle = GetText("Relax and Recovery");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");
                            results.SubTestImage = GetMessageRestingImg(collectOptions);
                        }
                        else
                        {
                            results.SubTestMessage = GetText("Sit down. Remove all patient electrodes. Test Over.");
                        }
                        // The same D+960 total as the cue form.
                        results.TotalTime = 960 + dblDuration;
                    }
                    else if (test == DTTestType.ArterialVascular)  // ArterialVascular
                    {
                        if (ts == null)
                            ts = new DTCollectBrokerTestSetting();

                        if (ts.Status <= 0) //procedure initialisation
                            ts.Init(CDevice, collectOptions, curentTime);
                        ts.Update(CDevice, collectOptions, curentTime); //Update test steps

                        //merge - forms target test procedure to measure
                        int targetTestTimeOffset = curentTime;

                        //Resting Right
                        if (ts.av_RestingRight && targetTestTimeOffset >= ts.av_RestingRight_start && targetTestTimeOffset < ts.av_RestingRight_start + ts.av_RestingRight_duration)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_RestingRight_start;
                            results.SubTestTotalTime = ts.av_RestingRight_duration;
                            results.SubTestTitle = GetText("RESTING TEST");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");

                            // The resting picture depends on posture and cuff type; with chBPType
                            // 3 or more, Test1 of 8 selects the b variant.
                            if (collectOptions?.GetCollectOption("supine_position") == "1")
                            {
                                if (collectOptions != null && collectOptions.chBP == 1)
                                {
                                    if (collectOptions != null && collectOptions.chBPType >= 3)
                                    {
                                        // Test1 is read from the device at the top of GetMessage.
                                        if (format == 8)
                                            results.SubTestImage = "Images/Collect/lying_BP3b.png";
                                        else
                                            results.SubTestImage = "Images/Collect/lying_BP3.png";
                                    }
                                    else if (collectOptions != null && collectOptions.chBPType == 1)
                                        results.SubTestImage = "Images/Collect/lying_BP1.png";
                                    else if (collectOptions != null && collectOptions.chBPType >= 2)
                                        results.SubTestImage = "Images/Collect/lying_BP2.png";
                                    else
                                        results.SubTestImage = "Images/Collect/lying_BP0.png";
                                }
                                else
                                    results.SubTestImage = "Images/Collect/lying_BP0.png";
                            }
                            else
                            {
                                if (collectOptions != null && collectOptions.chBP == 1)
                                {
                                    if (collectOptions != null && collectOptions.chBPType == 1)
                                        results.SubTestImage = "Images/Collect/Sitting_BP1.png";
                                    else if (collectOptions != null && collectOptions.chBPType >= 2)
                                        results.SubTestImage = "Images/Collect/Sitting_BP2.png";
                                    else
                                        results.SubTestImage = "Images/Collect/Sitting.png";
                                }
                                else
                                    results.SubTestImage = "Images/Collect/Sitting.png";
                            }
                        }
                        else if (ts.av_RestingRight && ts.av_Standing && targetTestTimeOffset < ts.av_Standing_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            // Preparation timers here count from the phase start minus its
                            // preparation length.
                            results.SubTestCurrentTime = targetTestTimeOffset - (ts.av_Standing_start - ts.av_Standing_prepare);
                            results.SubTestTotalTime = ts.av_Standing_prepare;

                            results.SubTestMessage = GetText("Relax and breathe normally for 30 seconds; The next phase is the Standing Test.");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.av_Standing && targetTestTimeOffset >= ts.av_Standing_start && targetTestTimeOffset < ts.av_Standing_start + ts.av_Standing_duration)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_Standing_start;
                            results.SubTestTotalTime = ts.av_Standing_duration;

                            results.SubTestTitle = GetText("STANDING TEST");
                            results.SubTestMessage = GetText("Please Stand up. Relax, assume Standing Position, Avoid body movements");
                            if (collectOptions != null && collectOptions.chBP == 1)
                            {
                                if (collectOptions != null && collectOptions.chBPType == 1)
                                    results.SubTestImage = "Images/Collect/StandUp_BP1.png";
                                else if (collectOptions != null && collectOptions.chBPType >= 2)
                                    results.SubTestImage = "Images/Collect/StandUp_BP2.png";
                                else
                                    results.SubTestImage = "Images/Collect/StandUp.png";
                            }
                            else
                                results.SubTestImage = "Images/Collect/StandUp.png";
                        }
                        else if (ts.av_RestingRight && ts.av_DeepBreathing && targetTestTimeOffset < ts.av_DeepBreathing_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            results.SubTestCurrentTime = targetTestTimeOffset - (ts.av_DeepBreathing_start - ts.av_DeepBreathing_prepare);
                            results.SubTestTotalTime = ts.av_DeepBreathing_prepare;

                            results.SubTestMessage = GetText("Please be ready for Deep Breathing after 30s, 5 seconds inhale, 5 second exhale. Relax and breath in and breath out deeply");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.av_DeepBreathing && targetTestTimeOffset >= ts.av_DeepBreathing_start && targetTestTimeOffset < ts.av_DeepBreathing_start + ts.av_DeepBreathing_duration)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_DeepBreathing_start;
                            results.SubTestTotalTime = ts.av_DeepBreathing_duration;
                            results.SubTestTitle = GetText("RESPIRATORY TEST");
                            //5s
                            if ((targetTestTimeOffset % 10) >= 5 && targetTestTimeOffset > ts.av_DeepBreathing_start + 2)
                            {
                                results.SubTestMessage = GetText("EXHALE 5 seconds");
                                results.SubTestImage = "Images/Collect/Exhale.png";
                            }
                            else
                            {
                                results.SubTestMessage = GetText("INHALE 5 seconds");
                                results.SubTestImage = "Images/Collect/Inhale.png";
                            }
                        }
                        else if (ts.av_RestingLeft && ts.av_RestingLeft_start0 > 0 && targetTestTimeOffset >= ts.av_RestingLeft_start0 && targetTestTimeOffset < ts.av_RestingLeft_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_RestingLeft_start0;
                            results.SubTestMessage = GetText("Please move the Finger Sensor, Toe Sensor and the Blood Pressure Cuff to the Left body side.");

                            // The left-side instruction picture follows chBPType, checking 4 or
                            // more before 3 or more.
                            if (collectOptions != null && collectOptions.chBP == 1)
                            {
                                if (collectOptions != null && collectOptions.chBPType == 1)
                                    results.SubTestImage = "Images/Collect/HW10BP1_Vascular_Left.png";
                                else if (collectOptions != null && collectOptions.chBPType >= 4)
                                    results.SubTestImage = "Images/Collect/HW10BP4_Vascular_Left.png";
                                else if (collectOptions != null && collectOptions.chBPType >= 3)
                                    results.SubTestImage = "Images/Collect/HW10BP3_Vascular_Left.png";
                                else if (collectOptions != null && collectOptions.chBPType == 2)
                                    results.SubTestImage = "Images/Collect/HW10BP2_Vascular_Left.png";
                                else
                                    results.SubTestImage = "Images/Collect/HW6D_Vascular_Left.png";
                            }
                            else
                                results.SubTestImage = "Images/Collect/HW6D_Vascular_Left.png";

                        }
                        else if (ts.av_RestingLeft && targetTestTimeOffset >= ts.av_RestingLeft_start && targetTestTimeOffset < ts.av_RestingLeft_start + ts.av_RestingLeft_duration)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_RestingLeft_start;
                            results.SubTestTotalTime = ts.av_RestingLeft_duration;

                            results.SubTestTitle = GetText("RESTING TEST");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");
                            results.SubTestImage = GetMessageRestingImg(collectOptions);

                        }
                        else if (ts.av_RestingRight && ts.av_Exercise && targetTestTimeOffset < ts.av_Exercise_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            // The exercise preparation shows a timer but no total.
                            results.SubTestCurrentTime = targetTestTimeOffset - (ts.av_Exercise_start - ts.av_Exercise_prepare);

                            results.SubTestMessage = GetText("The next phase is the Exercise Test.");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.av_Exercise && targetTestTimeOffset >= ts.av_Exercise_start && targetTestTimeOffset < ts.av_Exercise_start + ts.av_Exercise_duration)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_Exercise_start;
                            results.SubTestTotalTime = ts.av_Exercise_duration;

                            results.SubTestTitle = GetText("EXERCISE TEST");
                            results.SubTestMessage = GetText("Medium Bike Workout");
                            results.SubTestImage = "Images/Collect/Squats.png";
                        }
                        else if (ts.av_Exercise && ts.av_PostExercise && targetTestTimeOffset < ts.av_PostExercise_start)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            results.SubTestCurrentTime = targetTestTimeOffset - (ts.av_PostExercise_start - ts.av_PostExercise_prepare);
                            results.SubTestTotalTime = ts.av_PostExercise_prepare;

                            results.SubTestMessage = GetText("Prepare for") + " " + GetText("Relax and Recovery");

                            results.SubTestImage = GetMessagePrepareImg(collectOptions);
                        }
                        else if (ts.av_Exercise && ts.av_PostExercise && targetTestTimeOffset >= ts.av_PostExercise_start && targetTestTimeOffset < ts.av_PostExercise_start + ts.av_PostExercise_duration)
                        {
                            results.TextColor = DSColor.OrangeRed;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_PostExercise_start;
                            results.SubTestTotalTime = ts.av_PostExercise_duration;
                            results.SubTestTitle = GetText("Relax and Recovery");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");
                            results.SubTestImage = GetMessageRestingImg(collectOptions);
                        }
                        else if (ts.av_PAT && ts.av_PAT_start0 > 0 && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1)
                        {
                            results.TextColor = DSColor.DarkGreen;
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_PAT_start0;
                            results.SubTestMessage = GetText("Please Sit Down") + ". " + GetText("Please move the Toe Pulse Velocity Sensor (PL2) to the right arm index finger.");
                            // The first PAT preparation picture is the same one used before start
                            // when Test1 is 4.
                            results.SubTestImage = "Images/Collect/HW10BP1_PAT.png";
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1)
                        {
                            // PAT timers subtract the preceding parts of the PAT sequence from the
                            // elapsed time.
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_PAT_start0 - ts.av_PAT_prepare1;
                            results.SubTestTotalTime = ts.av_PAT_duration1;
                            results.SubTestTitle = GetText("Endothelial Test");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");

                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_PAT_start0 - ts.av_PAT_prepare1 - ts.av_PAT_duration1;
                            results.SubTestMessage = GetText("Please inflate the manual blood pressure cuff on the right arm to 200 mmHg or 60 mmHg above the systolic pressure.");
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_PAT_start0 - ts.av_PAT_prepare1 - ts.av_PAT_duration1 - ts.av_PAT_prepare2;
                            results.SubTestTotalTime = ts.av_PAT_duration2;
                            results.SubTestTitle = GetText("Endothelial Test");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2 + 15)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_PAT_start0 - ts.av_PAT_prepare1 - ts.av_PAT_duration1 - ts.av_PAT_prepare2;
                            results.SubTestTotalTime = ts.av_PAT_duration3;
                            results.SubTestMessage = GetText("Please release fast the pressure from the manual blood pressure cuff on the right arm.");
                        }
                        else if (ts.av_PAT && targetTestTimeOffset >= ts.av_PAT_start0 && targetTestTimeOffset < ts.av_PAT_start0 + ts.av_PAT_prepare1 + ts.av_PAT_duration1 + ts.av_PAT_prepare2 + ts.av_PAT_duration2 + ts.av_PAT_duration3)
                        {
                            results.SubTestCurrentTime = targetTestTimeOffset - ts.av_PAT_start0 - ts.av_PAT_prepare1 - ts.av_PAT_duration1 - ts.av_PAT_prepare2 - ts.av_PAT_duration2;
                            results.SubTestTotalTime = ts.av_PAT_duration3;
                            results.SubTestTitle = GetText("Endothelial Test");
                            results.SubTestMessage = GetText("Please relax, breathe normally, avoid body movements");
                            results.SubTestImage = GetMessageRestingImg(collectOptions);

                        }
                        else
                        {
                            // Any second outside every enabled window shows the test-over
                            // instruction.
                            results.SubTestMessage = GetText("Remove all patient electrodes. Test Over.");
                        }
                    }
                    else if (test == DTTestType.DopplerVascular)  //DTTestType.DopplerVascular
                    {
                    }
                    else if (test == DTTestType.BioImpedance)  //DTTestType.BioImpedance
                    {
                        if (collect != null && collect is DTCollectQHW4 && ((DTCollectQHW4)collect).TestProcedure != null && ((DTCollectQHW4)collect).TestProcedure.Msg != null && ((DTCollectQHW4)collect).TestProcedure.Msg.Length > curentTime)
                        {
                            // The display form uses the same per-second script as the cue form,
                            // without sounds.
                            if (((DTCollectQHW4)collect).TestProcedure.Msg[curentTime] != null)
                                results.SubTestMessage = ((DTCollectQHW4)collect).TestProcedure.Msg[curentTime];
                            else
                                results.SubTestMessage = GetText("Scanning") + "...";
                        }
                        else
                            results.SubTestMessage = GetText("Scanning") + "...";

                        // Total is the configured duration.
                        results.TotalTime = collectOptions.duration;
                    }
                    else if (test == DTTestType.RemoteSessionTest)
                    {
                    }
                    else if (test == DTTestType.NeuroReaction || test == DTTestType.NeuroFeedback)  //DTTestType.NeuroReaction
                    {
                    }
                    else if (test == DTTestType.EEG)  //EEG
                    {
                    }
                    else if (test == DTTestType.Sleep)  // DTTestType.Sleep
                    {
                    }
                    else if (test == DTTestType.HRVCustomTest)  // DTTestType.HRVCustomTest
                    {
                        //refresh test procedure
                        IDTTestProcedure currentTestProcedure = collectOptions?.TestProcedure;
                        // Custom procedures default to DarkBlue text; a step's or substep's
                        // TextColor overrides it.
                        results.TextColor = DSColor.DarkBlue;
                        if ((currentTestProcedure != null) && (currentTestProcedure is DTDBTestProcedure) && (((DTDBTestProcedure)currentTestProcedure).Steps != null) && (((DTDBTestProcedure)currentTestProcedure).Steps.Count > 0))
                        {
                            //merge - forms target test procedure to measure
                            int targetTestTimeOffset = curentTime;
                            double dblDuration = collectOptions.duration;

                            double startTime = 0;
                            DTDBTestProcedure testProcedure = (DTDBTestProcedure)currentTestProcedure;
                            for (int i = 0; i < testProcedure.Steps.Count; i++)
                            {
                                DTDBTestProcedure testStep = testProcedure.Steps[i];
                                if (testStep != null && testStep.Cat1 == null && testStep.Status == 1)
                                {
                                    double step_start = testStep.StartTime;
                                    if (step_start <= 0)
                                    {
                                        step_start = startTime;
                                        startTime += testStep.Duration;
                                    }
                                    double step_end = step_start + testStep.Duration;

                                    if (targetTestTimeOffset >= step_start && targetTestTimeOffset < step_end)
                                    {
                                        if ((testStep.Text ?? "") != "")
                                            results.SubTestMessage = testStep.Text;
                                        else if ((testStep.Title ?? "") != "")
                                            results.SubTestMessage = testStep.Title;

                                        if (testStep.TextColor != null)
                                            results.TextColor = testStep.TextColor;
                                        //Get substep of test procedure
                                        double startTime1 = step_start;
                                        // Substeps are steps whose Cat1 points at the current
                                        // step's ID. They are placed from the parent's start: a
                                        // positive StartTime is an offset from it, otherwise a
                                        // cursor starting at the parent's start is used. Example:
                                        // for a parent at 60, a substep lasting 30 without a start
                                        // occupies 60-90, and a substep with StartTime 50 starts
                                        // at 110.
                                        for (int j = 0; j < testProcedure.Steps.Count; j++)
                                        {
                                            DTDBTestProcedure testStep1 = testProcedure.Steps[j];
                                            if (testStep1 != null && testStep1.Cat1 != null && testStep1.Cat1.ID == testStep.ID && testStep1.Status == 1)
                                            {
                                                double step_start1 = step_start + testStep1.StartTime;
                                                if (testStep1.StartTime <= 0)
                                                {
                                                    step_start1 = startTime1;
                                                    startTime1 += testStep1.Duration;
                                                }
                                                double step_end1 = step_start1 + testStep1.Duration;

                                                if (targetTestTimeOffset >= step_start1 && targetTestTimeOffset < step_end1)
                                                {
                                                    if ((testStep1.Text ?? "") != "")
                                                        results.SubTestMessage2 = testStep1.Text;
                                                    else if ((testStep1.Title ?? "") != "")
                                                        results.SubTestMessage2 = testStep1.Title;

                                                    if (testStep1.TextColor != null)
                                                        results.TextColor = testStep1.TextColor;

                                                    break;
                                                }
                                            }
                                        }
                                        // Only the first matching step is used, and within it only
                                        // the first matching substep fills SubTestMessage2.
                                        break;
                                    }
                                }
                            }
                            // Total is the procedure duration copied by DoTestProcedure.
                            results.TotalTime = collectOptions.duration;
                        }
                    }
                    else
                    {
                    }
                }
                
                // Composition for type 1: title, message and substep message are joined, skipping
                // empty parts, with " - " before each later part. Example: Deep Breathing and
                // INHALE 5 sec give Deep Breathing - INHALE 5 sec.
                if (type == 1)
                {
                    string subMessage = "";

                    subMessage = "";
                    if ((results.SubTestTitle ?? "") != "")
                    {
                        if (subMessage != "")
                            subMessage += "  ";
                        subMessage += results.SubTestTitle;
                    }
                    if ((results.SubTestMessage ?? "") != "")
                    {
                        if (subMessage != "")
                            subMessage += " - ";
                        subMessage += results.SubTestMessage;
                    }
                    if ((results.SubTestMessage2 ?? "") != "")
                    {
                        if (subMessage != "")
                            subMessage += " - ";
                        subMessage += results.SubTestMessage2;
                    }

                    results.Message = subMessage;

                    // Only type 1 writes the sound statuses back, so a later call for the same
                    // phase stays silent.
                    CDevice.playSoundStatus = df_playSoundStatus;
                    CDevice.playSoundStatus1 = df_playSoundStatus1;
                }
                else if (type == 2)
                {
                    // The display composition starts with Time: and the phase elapsed time when
                    // that time is positive, and adds of and the phase total when the total is
                    // larger. It then appends title, message and substep message.
                    string subMessage = "";

                    if (results.SubTestCurrentTime > 0)
                    {
                        subMessage = GetText("Time") + ": " + ToTimeFromSec(results.SubTestCurrentTime);
                        if (results.SubTestTotalTime > results.SubTestCurrentTime)
                        {
                            subMessage = subMessage + " " + GetText("of") + " " + ToTimeFromSec(results.SubTestTotalTime);
                        }
                    }

                    if ((results.SubTestTitle ?? "") != "")
                    {
                        if (subMessage != "")
                            subMessage += "  ";
                        subMessage += results.SubTestTitle;
                    }
                    if ((results.SubTestMessage ?? "") != "")
                    {
                        if (subMessage != "")
                            subMessage += " - ";
                        subMessage += results.SubTestMessage;
                    }
                    if ((results.SubTestMessage2 ?? "") != "")
                    {
                        if (subMessage != "")
                            subMessage += " - ";
                        subMessage += results.SubTestMessage2;
                    }

                    results.Message = subMessage;
                }
            }
            else if (collectStatus == 0 && type == 2)
            {
                // Before collection starts, type 2 picks a setup picture for ANS and arterial
                // vascular tests from the cuff and pulse channel settings; other tests get none.
                if (test == DTTestType.ANS)
                {
                    if (collectOptions != null && collectOptions.chBP == 1)
                    {
                        // Cuff types are checked from 1 upward; type 3 or more with chPPG of 3 or
                        // more selects the b variant.
                        if (collectOptions != null && collectOptions.chBPType == 1)
                            results.SubTestImage = "Images/Collect/HW10BP1_ANS.png";
                        else if (collectOptions != null && collectOptions.chBPType == 2)
                            results.SubTestImage = "Images/Collect/HW10BP2_ANS.png";
                        else if (collectOptions != null && collectOptions.chBPType >= 3 && collectOptions != null && collectOptions.chPPG >= 3)
                            results.SubTestImage = "Images/Collect/HW10BP3b_ANS.png";
                        else if (collectOptions != null && collectOptions.chBPType >= 3)
                            results.SubTestImage = "Images/Collect/HW10BP3_ANS.png";
                        else
                            results.SubTestImage = "Images/Collect/HW6D_ANS.png";
                    }
                    else
                        results.SubTestImage = "Images/Collect/HW6D_ANS.png";

                }
                else if (test == DTTestType.HRVStressTest || test == DTTestType.HRVHealthRisk || test == DTTestType.NeuroReaction || test == DTTestType.NeuroFeedback)
                {
                }
                else if (test == DTTestType.ArterialVascular)
                {
                    // Device Test1 of 4 takes the PAT picture. 8 selects the right-side images for
                    // cuff types 4 and 3, checked in that order, before the general cuff checks.
                    if (format == 4)
                        results.SubTestImage = "Images/Collect/HW10BP1_PAT.png";
                    else if (format == 8 && collectOptions != null && collectOptions.chBP == 1 && collectOptions.chBPType >= 4)
                        results.SubTestImage = "Images/Collect/HW10BP4_Vascular_Right.png";
                    else if (format == 8 && collectOptions != null && collectOptions.chBP == 1 && collectOptions.chBPType >= 3)
                        results.SubTestImage = "Images/Collect/HW10BP3_Vascular_Right.png";
                    else if (collectOptions != null && collectOptions.chBP == 1 && collectOptions.chBPType == 1)
                        results.SubTestImage = "Images/Collect/HW10BP1_Vascular_Right.png";
                    else if (collectOptions != null && collectOptions.chBP == 1 && collectOptions.chBPType == 2)
                        results.SubTestImage = "Images/Collect/HW10BP2_Vascular_Right.png";
                    else if (collectOptions != null && collectOptions.chBP == 1 && collectOptions.chBPType == 3 && collectOptions.chPPG >= 3)
                        results.SubTestImage = "Images/Collect/HW10BP3b_Vascular.png";
                    else if (collectOptions != null && collectOptions.chBP == 1 && collectOptions.chBPType == 3)
                        results.SubTestImage = "Images/Collect/HW10BP3_Vascular.png";
                    else if (collectOptions != null && collectOptions.chBP == 1 && collectOptions.chBPType > 3)
                        results.SubTestImage = "Images/Collect/HW10BP4_Vascular.png";
                    else
                        results.SubTestImage = "Images/Collect/HW6D_Vascular_Right.png";
                }
            }
            return results;
        }
        /// <summary>
        /// Resting picture: lying or sitting according to the supine_position option, then the cuff
        /// variant when chBP is 1. Null options give the sitting picture without a cuff.
        /// </summary>
        private string GetMessageRestingImg(DTDOCollectOptBase collectOptions)
        {
            string imgName = null;
            if (collectOptions?.GetCollectOption("supine_position") == "1")
            {
                if (collectOptions != null && collectOptions.chBP == 1)
                {
                    if (collectOptions != null && collectOptions.chBPType == 1)
                        imgName = "Images/Collect/lying_BP1.png";
                    else if (collectOptions != null && collectOptions.chBPType >= 2)
                        imgName = "Images/Collect/lying_BP2.png";
                    else
                        imgName = "Images/Collect/lying_BP0.png";
                }
                else
                    imgName = "Images/Collect/lying_BP0.png";
            }
            else
            {
                if (collectOptions != null && collectOptions.chBP == 1)
                {
                    if (collectOptions != null && collectOptions.chBPType == 1)
                        imgName = "Images/Collect/Sitting_BP1.png";
                    else if (collectOptions != null && collectOptions.chBPType >= 2)
                        imgName = "Images/Collect/Sitting_BP2.png";
                    else
                        imgName = "Images/Collect/Sitting.png";
                }
                else
                    imgName = "Images/Collect/Sitting.png";
            }
            return imgName;
        }
        /// <summary>
        /// The same preparation picture is returned for every option set.
        /// </summary>
        private string GetMessagePrepareImg(DTDOCollectOptBase collectOptions)
        {
            return "Images/Collect/Prepare.png";
        }

        public static DSColor HexStringToColor(string hexColor)
        {
            return DSColor.GetColorFromHexa(hexColor);
        }


        /// <summary>
        /// Maps a spoken phrase to a sound resource name through the application properties;
        /// PlayWavResource then loads that name.
        /// </summary>
        public string GetSoundFile(string s)
        {
            return GetAppContext().Properties.GetSound(s);
        }
        /// <param name="s">file name</param>
        /// <returns>>0 success</returns>
        public static int PlayWavResource(string s)
        {
            // Returns -1 only for a null, empty or single-space name, and 1 otherwise. It returns
            // 1 even when the resource is missing or playback fails, since both try blocks swallow
            // exceptions.
            if (s == null || s == "" || s == " ")
                return -1;
            try
            {
                // The previous player is reset and released first, so a new cue stops the previous
                // one.
                if (lastMediaPlayer != null)
                {
                    lastMediaPlayer.Reset();
                    lastMediaPlayer.Release();
                }
                // The field is cleared even if releasing threw, so a new player is created below.
                lastMediaPlayer = null;
            }
            catch (Exception)
            {
            }
            try
            {
                // Without a default Android context nothing plays, and 1 is still returned.
                Android.Content.Context context = DSUIContextWrapper.GetAContextDefault();
                if (context != null)
                {
                    // The name is lowercased and looked up as a raw resource of the application
                    // package; for example HighSound is looked up as highsound. An unknown name
                    // yields id 0, MediaPlayer.Create then returns null, and nothing plays.
                    int resId = context.Resources.GetIdentifier(s.ToLower(), "raw", context.PackageName);
                    if (lastMediaPlayer == null)
                        lastMediaPlayer = MediaPlayer.Create(context, resId);
                    if (lastMediaPlayer != null)
                        lastMediaPlayer.Start();
                }
            }
            catch (Exception)
            {
            }

            return 1;
        }
        /// <summary>
        /// Records the actual start time on the first step of a DTnTestProcedure whose Code
        /// matches. It does nothing for other procedure types or an unmatched code. A null item
        /// list makes the lifted comparison false, so the loop is skipped.
        /// </summary>
        public void SetTestProcedureStartTime(DTCDevice CDevice, string procedure_code, double time)
        {
            IDTTestProcedure testProcedure = this.Collect?.CollectOptions?.TestProcedure;
            if (testProcedure != null && (testProcedure is DTnTestProcedure))
                for (int i = 0; i < ((DTnTestProcedure)testProcedure).GetItems()?.Count; i++)
                {
                    DTnTestStepBase step = (DTnTestStepBase)((DTnTestProcedure)testProcedure).GetItems()[i];
                    if ((step != null) && (step.Code == procedure_code))
                    {
                        step.ActualStartTime = time;
                        break;
                    }
                }
        }
        /// <summary>
        /// Same lookup as SetTestProcedureStartTime, recording the actual duration instead.
        /// </summary>
        public void SetTestProcedureDuration(DTCDevice CDevice, string procedure_code, double duration)
        {
            IDTTestProcedure testProcedure = this.Collect?.CollectOptions?.TestProcedure;
            if (testProcedure != null && (testProcedure is DTnTestProcedure))
                for (int i = 0; i < ((DTnTestProcedure)testProcedure).GetItems()?.Count; i++)
                {
                    DTnTestStepBase step = (DTnTestStepBase)((DTnTestProcedure)testProcedure).GetItems()[i];
                    if ((step != null) && (step.Code == procedure_code))
                    {
                        step.ActualDuration = duration;
                        break;
                    }
                }
        }
        
        /// <summary>
        /// Elapsed time for the signal. For RR-only options, or when channel 0 is an RR channel,
        /// the wall-clock time since startTime is used, or 0 without a start. Otherwise it is
        /// XStart plus ds steps of XStep. Example: XStart 0, XStep 0.004 and ds 2500 give 10.
        /// </summary>
        public double GetTime(DSDateTime startTime, DTSignal sig, double ds)
        {
            if (this.Collect?.CollectOptions == null)
                return 0;
            if (sig == null || sig[0] == null || this.Collect.CollectOptions.chRROnly || sig[0].ch_cattype == DTChCatType.RR || sig[0].ch_cattype == DTChCatType.RR1)
            {
                if (startTime == null)
                    return 0.0;
                else
                    return DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - startTime.Ticks);
            }
            return sig[0].XStart + ds * sig[0].XStep;
        }

        /// <summary>
        /// Stores a value both in the option table and in the query-style string kept under
        /// collectoptions, which is mirrored into the device signal's measurement info. Each call
        /// appends, so setting a key twice leaves two pairs. Example: starting empty, A=1 and then
        /// B=2 give A=1&amp;B=2; a null value gives A=.
        /// </summary>
        public static void SetCollectParam(DTDOCollectOptBase collectOptions, DTCDevice CDevice, string key, object value)
        {
            if (collectOptions == null)
                return;

            // A missing table is created, so the first call on fresh options still records its
            // value.
            if (collectOptions.param == null)
                collectOptions.param = new DSHashtable();

            string param_s = (collectOptions.param?["collectoptions"]?.ToString() ?? "");
            collectOptions.param[key] = value;
            if (param_s == "")
                param_s = (param_s + key + "=" + (value != null ? value.ToString() : null));
            else
                param_s = (param_s + "&" + key + "=" + (value != null ? value.ToString() : null));

            // The table entry is rewritten with the whole accumulated string on every call.
            collectOptions.param["collectoptions"] = param_s;

            if (CDevice?.S != null && CDevice.S.measurementinfo != null)
                CDevice.S.measurementinfo.collectoptions = param_s;
        }

        public static string ToTimeFromSec(double sec)
        {
            return DSConvert.DurationToString(sec);
        }

        /// <summary>
        /// Runs HRV RR processing on channel 0 of the signal, over timeLength starting at start.
        /// Both are converted to a start index and a count with GetChannelLength. The check fails
        /// when processing yields no result, with the processor's error text, or when the analysed
        /// time falls more than 3000 short of timeLength times 1000. Example: timeLength 180 needs
        /// res1.time of at least 177000. Any exception returns false.
        /// </summary>
        public static bool CheckSignalQuality(DTSignal sig, long start, double timeLength, int type, out string sErr)
        {
            sErr = "";

            try
            {
                bool res = true;
                if (sig == null) return false;
                DTChannel ch = sig[0];
                if (ch == null) return false;
                // The start is converted first, then the length counted from that index.
                int iStart = DTCollectBase2.GetChannelLength(ch, 0, start);
                int iLenght = DTCollectBase2.GetChannelLength(ch, iStart, timeLength);

                DTDOHRVStressResult res1 = new DTDOHRVStressResult();
                DTCaHRV ca = new DTCaHRV((IDSContext)null, res1);
                if (ca.ProcessRR(ch, iStart, iLenght, 0) <= 0)
                {
                    sErr = ca.SError;
                    res = false;
                }
                // The short-data message replaces any processing error when both apply.
                if (res1.time < timeLength * 1000 - 3000)
                {
                    sErr = "Data size is too short.";
                    res = false;
                }
                return res;
            }
            catch { return false; }
        }

        /// <summary>
        /// Maximum heart rate estimate. Training level 5 or more uses a sex-specific formula, with
        /// sex 2 taking the second one; lower levels use 206.9 - 0.67 x age. The cast truncates.
        /// Examples: level 5, age 30, sex 1 gives 185 (185.5); level 5, age 40, sex 2 gives 172
        /// (172.4); level 3, age 40 gives 180 (180.1).
        /// </summary>
        public static int GetHRmax(int age, int sex, int traininglevel, int weight, int height)
        {
            int hr_max = 0;

            //Male	    202-(0.55 x Age)	
            //Female	216-(1.09 x Age)
            if (traininglevel >= 5) // 5..9 - elite professional
            {
                if (sex != 2)
                {
                    hr_max = (int)(202 - 0.55 * (double)age);
                }
                else
                {
                    hr_max = (int)(216 - 1.09 * (double)age);
                }
            }
            else // 0..4 - professional
            {
                hr_max = (int)(206.9 - 0.67 * (double)age);
            }
            return hr_max;
        }


        /// <summary>
        /// Decides whether a recording is long enough for its test. It returns -1 for missing data,
        /// or when channel 0 of the first signal is shorter than the test's minimum, and 1
        /// otherwise. test1 selects the variant for tests with several minimums. Telemonitoring
        /// with more than one measurement always passes. Example: ANS with test1 of 3 passes at 200
        /// s, while test1 of 1 needs 280.
        /// </summary>
        public static int CheckSignalTestLenght(DSArrayListMeasurement measurements, DTTestType test, long test1)
        {
            if (measurements == null || measurements.Count <=0)
                return -1;

            //multi link
            if (measurements.Count > 1 && DTQHWChannelTools.IsTelemonitoringTest(test, 0))
                return 1;

            IList<DTSignal> sigs = null;
            // Only the first measurement's first signal is measured.
            if (measurements[0] != null) sigs = measurements[0].signals;
            if ((sigs == null) || (sigs.Count <= 0))
                return -1;

            DTSignal ss = null;
            if (sigs != null && sigs.Count > 0 && sigs[0] != null)
                ss = sigs[0];
            if (ss == null)
                return -1;

            // The channel time length is divided by 1000 before it is compared with the
            // second-based minimums below.
            double dsDuration = DTCollectBase2.GetChannelTimeLength(ss?.GetChannel(0), 0, 0) / 1000;

            // The 28 s floor applies to every test before the per-test minimums.
            if (ss != null && (dsDuration < 28))  //ECG
                return -1;
            if ((test == DTTestType.HRVStressTest) && ss != null && (dsDuration < 170)) // 3 minutes
                return -1;
            if ((test == DTTestType.VitalityTest) && ss != null && (dsDuration < 170)) // 3 minutes
                return -1;
            if ((test == DTTestType.HRVBiofeedback) && ss != null && (dsDuration < 70)) // 1 minutes
                return -1;
            if ((test == DTTestType.NeuroFeedback) && ss != null && (dsDuration < 70)) // 1 minutes
                return -1;
            if ((test == DTTestType.ECG) && ss != null && (dsDuration < 28)) // 28 sec
                return -1;
            if ((test == DTTestType.EEG) && ss != null && (dsDuration < 28)) // 28 sec
                return -1;
            if ((test == DTTestType.NeuroReaction) && ss != null && (dsDuration < 100)) // 100 sec
                return -1;
            if ((test == DTTestType.PWV) && ss != null && (dsDuration < 50)) // 50s BP - 5s calibration + 5s 6 BP calibration
                return -1;
            if ((test == DTTestType.Valsalva) && ss != null && (dsDuration < 80)) // 35s BP - 5s calibration + 5s 6 BP + 35 waiting
                return -1;
            if ((test == DTTestType.DeepBreathing) && ss != null && (dsDuration < 50)) // 50s BP - 5s calibration + 5s 6 BP calibration
                return -1;
            if ((test == DTTestType.Standing) && ss != null && (dsDuration < 110)) // 60s BP - 5s calibration + 5s 6 BP + 60 waiting + Oscillometric
                return -1;
            if ((test == DTTestType.ExerciseReserve) && ss != null && (dsDuration < 1050)) // 1000s BP - ExerciseReserve
                return -1;
            if (test == DTTestType.ArterialVascular && test1 == 1 && ss != null && (dsDuration < 110)) // ArterialVascularLeg1
                return -1;
            if (test == DTTestType.ArterialVascular && test1 == 2 && ss != null && (dsDuration < 110)) // ArterialVascularLeg2
                return -1;
            // The arterial vascular variants 1 and 2 need 110 s, variant 3 needs 530 s; other
            // variants have only the 28 s floor.
            if (test == DTTestType.ArterialVascular && test1 == 3 && ss != null && (dsDuration < 530)) // ArterialVascular
                return -1;
            if ((test == DTTestType.DopplerVascular && test1 == 1) && ss != null && (dsDuration < 170))
                return -1;
            if (test == DTTestType.BioImpedance && test1 == 1 && ss != null && (dsDuration < 170))  //DTTestType.BioImpedance
                return -1;
            if ((test == DTTestType.HRVHealthRisk) && ss != null && (dsDuration < 470)) //Health Risk
                return -1;
            if (test == DTTestType.ANS && test1 == 1 && ss != null && (dsDuration < 280)) //ANS Break Duration
                return -1;
            if (test == DTTestType.ANS && test1 == 3 && ss != null && (dsDuration < 170)) //ANS Break Duration
                return -1;
            if (test == DTTestType.ANS && test1 == 4 && ss != null && (dsDuration < 170)) //ANS Break Duration
                return -1;
            if (test == DTTestType.ANS && test1 == 2 && ss != null && (dsDuration < 280)) //ANS Break Duration
                return -1;
            // A training assessment with test1 of 1 or less needs 350 s, and variants 2 to 4 need
            // 360 s.
            if ((test == DTTestType.TrainingAssessment) && test1 <= 1 && ss != null && (dsDuration < 350)) //Training Assessment - Squats none
                return -1;
            if ((test == DTTestType.TrainingAssessment) && test1 == 2 && ss != null && (dsDuration < 360)) //Training Assessment - Squats 15s
                return -1;
            if ((test == DTTestType.TrainingAssessment) && test1 == 3 && ss != null && (dsDuration < 360)) //Training Assessment - Squats 45s
                return -1;
            if ((test == DTTestType.TrainingAssessment) && test1 == 4 && ss != null && (dsDuration < 360)) //Training Assessment - Squats 15s 45s
                return -1;
            return 1;
        }

        /// <summary>
        /// Wraps each device's signals into a measurement and returns null when there are no
        /// devices. Mode 2 counts only devices with an S signal. When exactly one is counted and
        /// devices[0] carries several signals, it returns a single measurement of those. Events are
        /// attached only from DTQHWDevice devices.
        /// </summary>
        public static DSArrayListMeasurement GetSignalsFromDevices(DTHWCollectDeviceArrayList devices, int mode, int collect_nb = 0)
        {
            if (devices == null || devices.Count <= 0)
                return null;

            DSArrayListMeasurement measurements = null;

            int devices_c = devices.Count;
            if (mode == 2)
            {
                devices_c = 0;
                for (int i = 0; i < devices.Count; i++)
                {
                    if (devices[i]?.S != null)
                        devices_c++;
                }
            }

            // This single-device shortcut reads devices[0] directly.
            if (devices_c == 1 && devices[0] != null && devices[0].Signals != null && devices[0].Signals.Count > 1 && mode == 2)
            {
                DTHWCollectDevice dev = devices[0];
                measurements = new DSArrayListMeasurement();

                // ready to send current rr signal, and event from a 10 seconds temp file
                DTMeasurement tmpMeasurement = new DTMeasurement(dev.Signals);
                if (dev?.Signals?[0] != null)
                {
                    if (dev?.Events != null && dev.Events.Count > 0 && dev is DTQHWDevice)
                        tmpMeasurement[0].eventList = dev?.Events;
                }
                measurements.Add(tmpMeasurement);
            }
            else
            {
                measurements = new DSArrayListMeasurement();
                for (int i = 0; i < devices.Count; i++)
                {
                    // Mode 2 leaves out devices without S, so later entries shift. Other modes
                    // keep one entry per device, null for a null device, so indexes line up with
                    // the device list; SignalsDataLogSave relies on this when it pairs
                    // measurements with devices.
                    if (devices[i]?.S != null || mode != 2)
                    {
                        if (devices[i] == null)
                            measurements.Add(null);
                        else
                        {
                            DTHWCollectDevice dev = devices[i];

                            // ready to send current rr signal, and event from a 10 seconds temp file
                            DTMeasurement tmpMeasurement = null;
                            // A device with several signals is wrapped whole; otherwise only its S
                            // signal is wrapped.
                            if (dev?.Signals?.Count > 1)
                                tmpMeasurement = new DTMeasurement(dev.Signals);
                            else
                                tmpMeasurement = new DTMeasurement(dev.S, null);
                            if (tmpMeasurement?[0] != null)
                            {
                                if (dev?.Events != null && dev.Events.Count > 0 && dev is DTQHWDevice)
                                    tmpMeasurement[0].eventList = dev?.Events;
                            }
                            measurements.Add(tmpMeasurement);
                        }
                    }
                }
            }
            return measurements;
        }

        /// <summary>
        /// Merges the second list into the first in place, pairing entries and signals by index.
        /// Non-empty channels and events not already present are appended. Returns the first list,
        /// or whichever list is not null.
        /// </summary>
        public static DSArrayListMeasurement MergeMeasurements(DSArrayListMeasurement measurements, DSArrayListMeasurement measurements1)
        {
            if (measurements1 == null)
                return measurements;
            if (measurements == null)
                return measurements1;

            for (int i = 0; i < measurements1.Count; i++)
            {
                if (measurements1[i] != null && measurements1[i].signals != null)
                {
                    IList<DTSignal> signals_add = measurements1[i].signals;
                    if (measurements[i] != null && measurements[i].signals != null)
                    {
                        IList<DTSignal> signals1 = measurements[i].signals;

                        for (int j = 0; j < signals_add.Count; j++)
                        {
                            // Signals beyond the first list's count are ignored.
                            if (signals_add[j] != null && signals1.Count > j && signals1[j] != null && signals_add[j].Channels != null && signals1[j].Channels != null)
                            {
                                //update signals channels - sometimes multiple ECG channel from device
                                if (signals1[j].Channels != signals_add[j].Channels)
                                {
                                    for (int c = 0; c < signals_add[j].Channels?.Count; c++)
                                    {
                                        // IndexOf prevents adding a channel object already
                                        // present, and empty channels are skipped.
                                        if (signals_add[j].Channels[c] != null && signals_add[j].Channels[c].GetSize() > 0 
                                            && signals1[j].Channels.IndexOf(signals_add[j].Channels[c]) < 0)
                                            signals1[j].AddChannel(signals_add[j].Channels[c]);
                                    }
                                }
                                if (signals1[j].eventList != signals_add[j].eventList)
                                {
                                    for (int k = 0; k < signals_add[j]?.eventList?.Count; k++)
                                    {
                                        if (signals_add[j]?.eventList?[k] != null)
                                        {
                                            // The target event list is created on demand, and
                                            // events already present are not added again.
                                            if (signals1[j].eventList == null)
                                                signals1[j].eventList = new DSArrayListEvent();
                                            if (signals1[j].eventList.IndexOf(signals_add[j].eventList[k]) < 0)
                                                signals1[j].eventList.Add(signals_add[j].eventList[k]);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return measurements;
        }

        /// <summary>
        /// Returns 1 when the primary options declare a BP channel (chBP above 0, other than 3 and
        /// 19) or any engine is a BP engine. Returns -1 otherwise, including when the primary
        /// options are missing.
        /// </summary>
        public int BPIsPresent()
        {
            if (Collect?.CollectOptions == null)
                return -1;

            if (Collect.CollectOptions.chBP > 0 && Collect.CollectOptions.chBP != 3 && Collect.CollectOptions.chBP != 19)
                return 1;
            else if (Collect != null && Collect is DTBloodPressureCollectBase)
                return 1;
            else if (Collect1 != null && Collect1 is DTBloodPressureCollectBase)
                return 1;
            else if (Collect2 != null && Collect2 is DTBloodPressureCollectBase)
                return 1;
            else if (Collect3 != null && Collect3 is DTBloodPressureCollectBase)
                return 1;

            return -1;
        }
        /// <summary>
        /// Routes a measurement request to one cuff: the primary QHW engine for the four listed
        /// device types with a BP channel, otherwise the first BP engine in order. Only that target
        /// receives the request, cuff_type is passed only on the QHW route, and 1 is returned even
        /// when no target exists.
        /// </summary>
        public int BPDoMeasure(int measurement_type, int cuff_type = -1)
        {
            if (Collect?.CollectOptions == null)
                return -1;

            if ((Collect.CollectOptions.DeviceType == DTHWType.HW10A || Collect.CollectOptions.DeviceType == DTHWType.HW10C
                     || Collect.CollectOptions.DeviceType == DTHWType.HW6T || Collect.CollectOptions.DeviceType == DTHWType.HW7T)
                 && Collect.CollectOptions.chBP > 0 && Collect.CollectOptions.chBP != 3 && Collect.CollectOptions.chBP != 19)
                ((DTCollectQHW)Collect).BPDoMeasure(measurement_type, cuff_type);
            else if (Collect != null && Collect is DTBloodPressureCollectBase)
                ((DTBloodPressureCollectBase)Collect).BPDoMeasure(measurement_type);
            else if (Collect1 != null && Collect1 is DTBloodPressureCollectBase)
                ((DTBloodPressureCollectBase)Collect1).BPDoMeasure(measurement_type);
            else if (Collect2 != null && Collect2 is DTBloodPressureCollectBase)
                ((DTBloodPressureCollectBase)Collect2).BPDoMeasure(measurement_type);
            else if (Collect3 != null && Collect3 is DTBloodPressureCollectBase)
                ((DTBloodPressureCollectBase)Collect3).BPDoMeasure(measurement_type);

            return 1;
        }
        /// <summary>
        /// Same routing as BPDoMeasure; the flag is written only when it differs from the current
        /// value.
        /// </summary>
        public int BPSetAutoMeasure(bool autoMeasure)
        {
            if (Collect?.CollectOptions == null)
                return -1;
            if ((Collect.CollectOptions.DeviceType == DTHWType.HW10A || Collect.CollectOptions.DeviceType == DTHWType.HW10C
                      || Collect.CollectOptions.DeviceType == DTHWType.HW6T || Collect.CollectOptions.DeviceType == DTHWType.HW7T)
                  && Collect.CollectOptions.chBP > 0 && Collect.CollectOptions.chBP != 3 && Collect.CollectOptions.chBP != 19)
            {
                if (((DTCollectQHW)Collect).BPAutoMeasure != autoMeasure)
                    ((DTCollectQHW)Collect).BPAutoMeasure = autoMeasure;
            }
            else if (Collect != null && Collect is DTBloodPressureCollectBase)
            {
                if (((DTBloodPressureCollectBase)Collect).autoMeasure != autoMeasure)
                    ((DTBloodPressureCollectBase)Collect).autoMeasure = autoMeasure;
            }
            else if (Collect1 != null && Collect1 is DTBloodPressureCollectBase)
            {
                if (((DTBloodPressureCollectBase)Collect1).autoMeasure != autoMeasure)
                    ((DTBloodPressureCollectBase)Collect1).autoMeasure = autoMeasure;
            }
            else if (Collect2 != null && Collect2 is DTBloodPressureCollectBase)
            {
                if (((DTBloodPressureCollectBase)Collect2).autoMeasure != autoMeasure)
                    ((DTBloodPressureCollectBase)Collect2).autoMeasure = autoMeasure;
            }
            else if (Collect3 != null && Collect3 is DTBloodPressureCollectBase)
            {
                if (((DTBloodPressureCollectBase)Collect3).autoMeasure != autoMeasure)
                    ((DTBloodPressureCollectBase)Collect3).autoMeasure = autoMeasure;
            }
            return 1;
        }
        /// <summary>
        /// Photic and camera lookups find the first engine of the matching kind, in order Collect
        /// to Collect3. They return -1 or null when the primary options are missing.
        /// </summary>
        public int PhoticIsPresent()
        {
            if (Collect?.CollectOptions == null)
                return -1;

            if (Collect != null && Collect is DTPhoticCollectBase)
                return 1;
            else if (Collect1 != null && Collect1 is DTPhoticCollectBase)
                return 1;
            else if (Collect2 != null && Collect2 is DTPhoticCollectBase)
                return 1;
            else if (Collect3 != null && Collect3 is DTPhoticCollectBase)
                return 1;

            return -1;
        }
        /// <summary>
        /// Forwards the stimulation settings to the first photic engine only, and returns 1 even
        /// when none exists.
        /// </summary>
        public int SetPhotic(int cycle_type, double frequency_rate, int intensity = 200, int flash_duration = 200)
        {
            if (Collect?.CollectOptions == null)
                return -1;

            if (Collect != null && Collect is DTPhoticCollectBase)
                ((DTPhoticCollectBase)Collect).SetPhotic(cycle_type, frequency_rate, intensity, flash_duration);
            else if (Collect1 != null && Collect1 is DTPhoticCollectBase)
                ((DTPhoticCollectBase)Collect1).SetPhotic(cycle_type, frequency_rate, intensity, flash_duration);
            else if (Collect2 != null && Collect2 is DTPhoticCollectBase)
                ((DTPhoticCollectBase)Collect2).SetPhotic(cycle_type, frequency_rate, intensity, flash_duration);
            else if (Collect3 != null && Collect3 is DTPhoticCollectBase)
                ((DTPhoticCollectBase)Collect3).SetPhotic(cycle_type, frequency_rate, intensity, flash_duration);
            return 1;
        }

        public int CameraIsPresent()
        {
            if (Collect?.CollectOptions == null)
                return -1;

            if (Collect != null && Collect is DTCameraCollectBase)
                return 1;
            else if (Collect1 != null && Collect1 is DTCameraCollectBase)
                return 1;
            else if (Collect2 != null && Collect2 is DTCameraCollectBase)
                return 1;
            else if (Collect3 != null && Collect3 is DTCameraCollectBase)
                return 1;

            return -1;
        }
        public DTCameraCollectBase GetCameraCollect()
        {
            // Returns the engine itself, so callers work with the live camera collection.
            if (Collect?.CollectOptions == null)
                return null;
            if (Collect != null && Collect is DTCameraCollectBase)
                return (DTCameraCollectBase)Collect;
            else if (Collect1 != null && Collect1 is DTCameraCollectBase)
                return (DTCameraCollectBase)Collect1;
            else if (Collect2 != null && Collect2 is DTCameraCollectBase)
                return (DTCameraCollectBase)Collect2;
            else if (Collect3 != null && Collect3 is DTCameraCollectBase)
                return (DTCameraCollectBase)Collect3;

            return null;
        }

        //log all data save
        public virtual async Task<int> SignalsDataTempSave(bool run_as_thread)
        {
            // Saves a backup of the primary device signal. It returns -1 while a save is running,
            // for the two server device types, in multi-device mode, or when the device, its
            // signal or its patient or measurement info is missing.
            if (this.SignalsDataTempSaveInProcess == 1
                || this.Collect.CollectOptions.DeviceType == DTHWType.ServerDB || this.Collect.CollectOptions.DeviceType == DTHWType.ServerQSocket
                || this.Collect.CollectOptions.IsMultiDeviceMode == 1)
                return -1;

            try
            {
                if (this.Collect == null || this.Collect.Devices == null || this.Collect.Device == null || 
                    this.Collect.Device.S == null || this.Collect.Device.S.patientinfo == null || this.Collect.Device.S.measurementinfo == null)
                    return -1;

                // The flag is raised before launching, and the background body lowers it when it
                // finishes, so further requests fail until that save ends. In thread mode a return
                // of 1 only means the save started; the synchronous path returns 1 only when a key
                // comes back.
                this.SignalsDataTempSaveInProcess = 1;
                if (run_as_thread)
                {
                    DSAsyncHelper.RunAsyncNewThreadCultureAware(async () =>
                    {
                        try
                        {
                            this.SignalsDataTempSaveInProcess = 1;
                            await SignalsDataTempSave(new DTMeasurement(this.Collect.Device.S, null));
                        }
                        catch (Exception ue)
                        {
                            DTUtilsStatic.SendExceptionError("DTCollectBroker.SignalsDataTempSave()", "", ue);
                        }
                        this.SignalsDataTempSaveInProcess = 0;
                    }, null);
                    return 1;
                }
                else
                {
                    // The synchronous path waits for the file write and lowers the flag itself.
                    string key = await SignalsDataTempSave(new DTMeasurement(this.Collect.Device.S, null));
                    this.SignalsDataTempSaveInProcess = 0;
                    if (key == null)
                        return -1;
                    else
                        return 1;
                }
            }
            catch (Exception e)
            {
                DTUtilsStatic.SendExceptionError("DTFrCollectFrame.SignalsDataTempSave()", "", e);
                this.SignalsDataTempSaveInProcess = 0;
                return -1;
            }
        }
        /// <summary>
        /// Deletes the backup of the current measurement, found by its date-based key. Without a
        /// device, signal or infos there is nothing to delete, and 1 is returned.
        /// </summary>
        public virtual async Task<int> SignalsDataTempDelete()
        {
            try
            {
                if (this.Collect == null || this.Collect.Device == null || 
                    this.Collect.Device.S == null || this.Collect.Device.S.patientinfo == null || this.Collect.Device.S.measurementinfo == null)
                    return 1;
                return await SignalsDataTempDelete(GetSignalsDataTempKey(Collect.Device.S.measurementinfo));
            }
            catch (Exception e)
            {
                DTUtilsStatic.SendExceptionError("DTFrCollectFrame.SignalsDataTempDelete()", "", e);
                return -1;
            }
        }

        //telemonitoring data save
        public virtual async Task<int> SignalsDataLogSave1(bool run_as_thread)
        {
            // Starts an online upload of the collected data. It is skipped for the ServerDB type
            // and in multi-device mode unless the type is ServerQSocket. It is also skipped for
            // ServerQSocket with chEventsCalc of 0 or less, unless the CLOUD_ONLINE_MODE property
            // is Y, and without the save-to-web-server permission. SignalsDataLogSave repeats
            // these checks.
            if (this.SignalsDataLogSaveInProcess == 1 || this.Collect.CollectOptions.DeviceType == DTHWType.ServerDB
                || (this.Collect.CollectOptions.IsMultiDeviceMode == 1 && this.Collect.CollectOptions.DeviceType != 
                DTHWType.ServerQSocket))
                return -1;
            if (this.Collect.CollectOptions.DeviceType == DTHWType.ServerQSocket && ((DTDOCollectOptServerQSocket)this.Collect.CollectOptions).chEventsCalc <= 0)
                return -1; //don't save data

            if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N").CompareTo("Y") != 0)
                return -1;
            DTDBDataAccess da = GetAppContext().GetOnlineDataAccess();
            if (CheckPermission(DTUG.NM_T_207_SaveToWebServer) == 0) return -1;


            // In thread mode the upload is started and 1 is returned at once; otherwise 1 is
            // returned after it ends, whatever its result.
            if (run_as_thread)
            {
                DSAsyncHelper.RunAsyncNewThreadCultureAware(async () =>
                {
                    await SignalsDataLogSaveRun();
                }, null);
            }
            else
                await this.SignalsDataLogSave();
            return 1;
        }
        public async Task SignalsDataLogSaveRun()
        {
            await this.SignalsDataLogSave();
        }
        /// <summary>
        /// Uploads one measurement per primary device, each with an optional secondary measurement.
        /// Returns 1 when at least one upload produced a record with a positive ID.
        /// </summary>
        public async Task<int> SignalsDataLogSave()
        {
            if (SignalsDataLogSaveInProcess == 1 || this.Collect.CollectOptions.DeviceType == DTHWType.ServerDB
                || (this.Collect.CollectOptions.IsMultiDeviceMode == 1 && this.Collect.CollectOptions.DeviceType != DTHWType.ServerQSocket))
                return -1;
            if (this.Collect.CollectOptions.DeviceType == DTHWType.ServerQSocket && ((DTDOCollectOptServerQSocket)this.Collect.CollectOptions).chEventsCalc <= 0)
                return -1; //don't save data

            if (GetPropString("VAL", "", "CLOUD_ONLINE_MODE", "N").CompareTo("Y") != 0)
                return -1;
            DTDBDataAccess da = GetAppContext().GetOnlineDataAccess();
            if (CheckPermission(DTUG.NM_T_207_SaveToWebServer) == 0) return -1;

            bool CheckHeartRate = false;
            DSAsyncHelper.SetCurrentCulture("en-US");
            // The in-process flag is raised only after all checks pass and is lowered on every
            // exit below.
            SignalsDataLogSaveInProcess = 1;
            try
            {
                int compress = 0;
                compress = 0;

                // Mode 1 keeps one entry per device, so measurements[i] matches Collect.Devices[i]
                // and measurements1[i].
                DSArrayListMeasurement measurements = GetSignalsFromDevices(this.Collect.Devices, 1, 0);
                if (measurements == null || measurements.Count <= 0)
                {
                    SignalsDataLogSaveInProcess = 0;
                    return -1;
                }
                // Only the first secondary engine with devices contributes, in order Collect1,
                // Collect2, Collect3.
                DSArrayListMeasurement measurements1 = null;
                if (Collect1 != null && Collect1.Devices != null)
                    measurements1 = GetSignalsFromDevices(Collect1.Devices, 1, 1);
                else if (Collect2 != null && Collect2.Devices != null)
                    measurements1 = GetSignalsFromDevices(Collect2.Devices, 1, 2);
                else if (Collect3 != null && Collect3.Devices != null)
                    measurements1 = GetSignalsFromDevices(Collect3.Devices, 1, 3);

                int kk = 0;
                for (int i = 0; i < measurements.Count; i++)
                {
                    // Entries need hwremote_level 2 or less and both info records.
                    if (measurements != null && measurements.Count > i && measurements[i] != null && measurements[i].hwremote_level <= 2 &&
                        measurements[i].patientinfo != null && measurements[i].measurementinfo != null)
                    {
                        DTMeasurement curr_measurement = measurements[i];
                        // A measurement without a patient DBID takes the ID from the current
                        // patient context; with no current patient it is skipped.
                        if (DSConvert.ToInt64(curr_measurement.patientinfo.DBID) <= 0)
                        {
                            long id = GetAppContext().GetPatientContext().PatientID;
                            if (id <= 0) continue;
                            curr_measurement.patientinfo.DBID = id + "";
                        }

                        if (CheckHeartRate)
                        {
                            if (Collect == null || Collect.Devices == null || Collect.Devices.Count <= i || Collect.Devices[i] == null)
                                continue;
                            DTHWCollectDevice dev = Collect.Devices[i];
                            double last_greater = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - dev.DataDeviceLast);
                            double last_hr = DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - dev.channels_info.last_realdata_time["hr"]);
                            if (last_greater > 1800 || CheckHeartRate && dev.channels_info.channel["hr"] != null && last_hr > 900) //15 min max for heart rate
                                continue;
                        }

                        // A measurement is uploaded only when some channel of its first signal
                        // holds more than one sample. The secondary one is attached only when it
                        // passes the same test; otherwise null is sent.
                        int not_eqro = 0;
                        if (curr_measurement != null && curr_measurement.signals != null && curr_measurement.signals.Count > 0 && curr_measurement.signals[0] != null)
                        {
                            for (int k = 0; k < curr_measurement.signals[0].GetChannelCount(); k++)
                            {
                                if (curr_measurement.signals[0].GetChannel(k) != null && curr_measurement.signals[0].GetChannel(k).Size > 1)
                                {
                                    not_eqro = 1;
                                    break;
                                }
                            }
                            if (not_eqro != 0)
                            {
                                DTMeasurement measurement1 = null;
                                if (measurements1 != null && measurements1.Count > i && measurements1[i] != null && measurements1[i].signals != null && measurements1[i].signals.Count > 0)
                                    measurement1 = measurements1[i];
                                not_eqro = 0;
                                if (measurement1 == null || measurement1.signals == null || measurement1.signals.Count <= 0 || measurement1.signals[0] == null)
                                    measurement1 = null;
                                else
                                {
                                    for (int k = 0; k < measurement1.signals[0].GetChannelCount(); k++)
                                    {
                                        if (measurement1.signals[0].GetChannel(k) != null && measurement1.signals[0].GetChannel(k).Size > 1)
                                        {
                                            not_eqro = 1;
                                            break;
                                        }
                                    }
                                }
                                if (not_eqro == 0)
                                    measurement1 = null;

                                // The register and customer codes come from application
                                // properties; other1 is sent as empty when null.
                                DTDBMeasurement m = await da.AddMeasurement1(curr_measurement.patientinfo.DBID, curr_measurement.measurementinfo.sessioncode, curr_measurement.measurementinfo.DBID, curr_measurement, measurement1, "R", false, GetPropString("VAL", "", "REGISTER_CODE", ""), GetPropString("VAL", "", "CUSTOMER_CODE", ""), curr_measurement.measurementinfo.other1 ?? "", compress);
                                if (m != null && m.ID > 0)
                                    kk++;
                            }
                        }
                    }
                }
                // A pass with no successful upload is reported as -1.
                if (kk == 0)
                {
                    SignalsDataLogSaveInProcess = 0;
                    return -1;
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported and the flag is lowered, so the next periodic upload can
                // run.
                DTUtilsStatic.SendExceptionError("DTFrCollectFrame.SignalsDataLogSave()", "", e);
                SignalsDataLogSaveInProcess = 0;
                return -1;
            }
            SignalsDataLogSaveInProcess = 0;
            return 1;
        }

        /// <summary>
        /// Deletes the backup file for a key when it exists; returns -1 only when an exception
        /// occurs.
        /// </summary>
        public static async Task<int> SignalsDataTempDelete(string signal_key)
        {
            try
            {
                IDSStorageFile file = await SignalsDataTempGetFile(signal_key);
                if (file != null)
                    await file.DeleteFile();
            }
            catch
            {
                return -1;
            }
            return 1;
        }
        /// <summary>
        /// Backup files are named key.bmf inside the collect application-data folder.
        /// </summary>
        public static async Task<IDSStorageFile> SignalsDataTempGetFile(string signal_key)
        {
            return await DSStorageUtils.GetApplicationDataFile(signal_key + ".bmf", "collect");
        }
        /// <summary>
        /// Builds the key from the measurement date down to the minute, unpadded (month 3 is
        /// written as 3) and wrapped in DTS_ and _DTS, so measurements started in the same minute
        /// share one file. Returns null without info or date.
        /// </summary>
        public static string GetSignalsDataTempKey(DTMeasurementInfo measurementinfo)
        {
            if (measurementinfo == null || measurementinfo.date == null)
                return null;
            return "DTS_" + measurementinfo.date.Year.ToString() + "_" + measurementinfo.date.Month.ToString() + "_" + measurementinfo.date.Day.ToString() + "_" +
                    measurementinfo.date.Hour.ToString() + "_" + measurementinfo.date.Minute.ToString() + "_DTS";
        }
        /// <summary>
        /// Writes the measurement as BMF bytes into its backup file through
        /// DSAsyncHelper.RunSyncNewThreadAsync and returns the key. Returns null when signals or
        /// measurement info are missing, when patient info is missing while a first signal exists,
        /// or when writing fails; failures are logged.
        /// </summary>
        public static async Task<string> SignalsDataTempSave(DTMeasurement measurement)
        {
            string signal_key = "";
            return await DSAsyncHelper.RunSyncNewThreadAsync(async () =>
            {
                try
                {
                    if (measurement == null || measurement.signals == null || (measurement.signals.Count > 0 && measurement.signals[0] != null && measurement.patientinfo == null) || measurement.measurementinfo == null)
                        return null;
                    // signal_key starts empty, so the key is always derived from the measurement
                    // date.
                    if ((signal_key ?? "") == "")
                        signal_key = GetSignalsDataTempKey(measurement.measurementinfo);

                    DTFileWrite fwrite = new DTFileWrite(await SignalsDataTempGetFile(signal_key));
                    // The temp file is a backup: its data are written without WriteBMF, which would
                    // make its path the measurement's own file name.
                    await fwrite.WriteFileData(await DTFileWrite.MeasurementToBMF(measurement));
                    return signal_key;
                }
                catch (Exception e)
                {
                    DSLog.Log(1, "DTCollectBroker", "SignalsDataTempSave(" + signal_key + ")", e);
                    return null;
                }
            });
        }
        /// <summary>
        /// Lists backup keys: files ending in _DTS.bmf in the shared collect folder, with .bmf
        /// removed, ready for SignalsDataTempGet or SignalsDataTempDelete. Returns null, not an
        /// empty array, when none are found or on error.
        /// </summary>
        public static async Task<string[]> SignalsDataTempGetList()
        {
            try
            {
                string[] filesEntries = null;
                IDSStorageFolder f = await DSStorageUtils.GetOrCreateFolder("collect", DSStorageType.SharedLocalFolderStorage);
                if (f == null) return null;

                // The pattern matches the suffix that GetSignalsDataTempKey produces plus the file
                // extension.
                IList<IDSStorageFile> files = await f.GetFiles(new string[] { "*" + "_DTS.bmf" });
                if (files != null && files.Count > 0)
                {
                    filesEntries = new string[files.Count];
                    for (int i = 0; i < files.Count; i++)
                        filesEntries[i] = files[i].Name.Replace(".bmf", "");
                }
                return filesEntries;
            }
            catch (Exception e)
            {
                DSLog.Log(1, "DTCollectBroker", "SignalsDataTempGetList()", e);
                return null;
            }
        }
        /// <summary>
        /// Loads a backup by key and converts it back to a measurement; any failure is logged and
        /// gives null.
        /// </summary>
        public static async Task<DTMeasurement> SignalsDataTempGet(string signal_key)
        {
            return await DSAsyncHelper.RunSyncNewThreadAsync(async () =>
            {
                try
                {

                    DTFileRead fread = new DTFileRead(await SignalsDataTempGetFile(signal_key));
                    DTMeasurement measurement = await DTFileRead.MeasurementFromBMF(await fread.ReadFileData());
                    if (measurement == null) return null;
                    return measurement;
                }
                catch (Exception e)
                {
                    DSLog.Log(1, "DTCollectBroker", "SignalsDataTempGet(" + signal_key + ")", e);
                    return null;
                }
            });
        }

        #endregion
    }
}
