/*
 * Runs a stepwise bio-impedance measurement and turns its raw readings into corrected values.
 * GetBioImpedanceTestProcedure builds a procedure of parallel per-step arrays, and
 * GetCalibrateData turns a recorded calibration signal into gain, offset and phase parameters.
 * Before the collection loop, callers hand the procedure and calibration data in through the
 * setters. On each cycle, DoCollectCycle stamps the active settings onto the new samples and
 * corrects the readings in channels 0 to 3. It then sends the settings of the current procedure
 * step through SetBioimpedanceParams. The lastX fields are shared by every setter as a
 * per-connection cache, so a setting is sent to the device only when it changes.
 */
using System;
using System.Text;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.DAL;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Timing;
using GALRALIX.DT.Proc.ResultProcess;
using GALRALIX.DT.Proc.SignalProcess;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Measurement;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Sound;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Display;
using GALRALIX.DT.Lib1.DO.ECGBasics;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.API;
using GALRALIX.Lib.Comm;
using GALRALIX.DT.Lib1.DO.Definitions;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;


namespace GALRALIX.DT.Lib2.Collect
{
    /// <summary>
    /// Keeps two copies of each cached setting and of the calibration data, an unsuffixed one for
    /// connection index 0 and one ending in 2 for connection index 1; every method picks between
    /// them with the same deviceConnIndex == 1 test.
    /// </summary>
    public class DTCollectQHW4 : DTCollectQHW
    {
        /// <summary>
        /// Sentinel for "no value" in readings, procedure arrays and caches; because it is
        /// Int32.MaxValue, a real reading or setting equal to that value cannot be told apart from
        /// an unset one.
        /// </summary>
        public const int InvalidVal = Int32.MaxValue;

        /// <summary>
        /// Calibration table for connection 0; DoCollectCycle also falls back to it for connection
        /// 1 whenever CalibrationData2 is null.
        /// </summary>
        public DTCollectQHW4CalibrationData CalibrationData = null;
        /// <summary>
        /// Calibration table for connection 1; leaving it null makes both connections share
        /// CalibrationData.
        /// </summary>
        public DTCollectQHW4CalibrationData CalibrationData2 = null;

        /// <summary>
        /// Step table driving the device; when it is null DoCollectCycle still stamps and corrects
        /// samples but never sends new settings.
        /// </summary>
        public DTCollectQHW4TestProcedure TestProcedure = null;

        /// <summary>
        /// Last value sent or recorded for each integer setting; starting at InvalidVal means the
        /// first real value always differs and is sent.
        /// </summary>
        public int lastResistance = InvalidVal;
        public int lastResistance2 = InvalidVal;
        public int lastReactance = InvalidVal;
        public int lastReactance2 = InvalidVal;
        public int lastVoltage = InvalidVal;
        public int lastVoltage2 = InvalidVal;
        public int lastCurrent = InvalidVal;
        public int lastCurrent2 = InvalidVal;
        public int lastFrequency = InvalidVal;
        public int lastFrequency2 = InvalidVal;
        /// <summary>
        /// Byte-sized settings start at 255 instead of InvalidVal, which matches the 255 sentinel
        /// SetBioimpedanceParams and the procedure defaults use for "not given".
        /// </summary>
        public int lastSegment = 255;
        public int lastSegment2 = 255;
        public int lastSegmentMode = 255;
        public int lastSegmentMode2 = 255;
        public int lastSegmentAmplification = 255;
        public int lastSegmentAmplification2 = 255;
        /// <summary>
        /// Recorded by SetTestType and SetBioimpedanceParams and stamped into channel 7, but never
        /// part of a device packet or of a change comparison.
        /// </summary>
        public int lastTestType = 255;
        public int lastTestType2 = 255;

        public DTCollectQHW4(IDSContext c) : base(c) { }
	    public DTCollectQHW4(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base(c, conn1, co) { }

	    /// <summary>
	    /// This method needs to be called from the template collection loop
	    /// to collect the actual acquisitions from the device and the insert them in the signal
	    /// </summary>
	    public override async ValueTask<int> DoCollectCycle(DTQHWDevice device, int deviceConnIndex, DTSignal signal, double oldDataSize, double newDataSize)
	    {
	        // Needs a device, a first channel and at least four channels, because channels 0 to 3
	        // are read and written below; anything else returns -1 without touching state.
	        if (device != null && signal?.GetChannel(0) != null && signal.GetChannelCount() >= 4)
	        { 
	            // Index of the procedure step for this cycle: the device's sample count divided by
	            // channel 0's frequency, truncated. For example kksize 5000 at frequency 500 gives
	            // step 10.
	            int newDataSizeOne = (int)(device.kksize / signal.GetChannel(0).frequency);

                // Copies the cached settings before this cycle sends anything, so the samples are
                // stamped and calibrated with the settings that were in force while they were
                // acquired, not with the step sent at the end of this cycle.
                int lastSegment1 = this.lastSegment;
                int lastFrequency1 = this.lastFrequency;
                int lastSegmentMode1 = this.lastSegmentMode;
                int lastSegmentAmplification1 = this.lastSegmentAmplification;
                int lastTestType1 = this.lastTestType;
                DTCollectQHW4CalibrationData CalibrationData1 = this.CalibrationData;
                // Connection 1 reads the suffixed caches; lastSegmentAmplification1 is taken from
                // lastSegmentAmplification2 here as well, so calibration lookup uses the
                // amplification of the right connection.
                if (deviceConnIndex == 1)
                {
                    lastSegment1 = this.lastSegment2;
                    lastFrequency1 = this.lastFrequency2;
                    lastSegmentMode1 = this.lastSegmentMode2;
                    lastSegmentAmplification1 = this.lastSegmentAmplification2;
                    lastTestType1 = this.lastTestType2;
                    CalibrationData1 = this.CalibrationData2;
                    // Without this fallback, connection 1 would skip calibration entirely whenever
                    // only one table was loaded.
                    if (CalibrationData1 == null)
                    {
                        CalibrationData1 = this.CalibrationData;
                    }
                }

	            // For the main bio-impedance channel group, channels 4 to 7 (when they exist) get
	            // frequency, segment, segment mode and test type for each new sample, which
	            // GetCalibrateData later reads back to group samples.
	            if (device?.cg?.channelgroup_type == (uint)DTEnumsQHW.QHWChannelGroup_cgID.qhw_CID_BIOIMPCH_DATA)
	            { 
	                // Covers indices from device.DataSize up to but not including device.kksize;
	                // when the two are equal the loop does nothing.
	                for (int runnerData = (int)device.DataSize; runnerData < device.kksize; runnerData++)
	                {
	                    if (signal.GetChannelCount() > 4)
	                    {
	                        // Grows the channel to hold this index before writing, since the extra
	                        // channels are not filled by the device and could otherwise be shorter
	                        // than channels 0 to 3.
	                        signal.GetChannel(4).SetSizeC(runnerData + 1);
                            signal.GetChannel(4)[runnerData] = (double)lastFrequency1;
	                    }
	                    if (signal.GetChannelCount() > 5)
	                    {
	                        signal.GetChannel(5).SetSizeC(runnerData + 1);
                            signal.GetChannel(5)[runnerData] = (double)lastSegment1;
	                    }
	                    if (signal.GetChannelCount() > 6)
	                    {
	                        signal.GetChannel(6).SetSizeC(runnerData + 1);
                            signal.GetChannel(6)[runnerData] = (double)lastSegmentMode1;
	                    }
	                    if (signal.GetChannelCount() > 7)
	                    {
	                        signal.GetChannel(7).SetSizeC(runnerData + 1);
                            signal.GetChannel(7)[runnerData] = (double)lastTestType1;
	                    }
	                }
	            }
	            // The second channel group only gets its test type stamped; channels 4 to 6 are
	            // left as they are for it.
	            if (device?.cg?.channelgroup_type == (uint)DTEnumsQHW.QHWChannelGroup_cgID.qhw_CID_BIOIMPCH_DATA2)
	            {
	                for (int runnerData = (int)device.DataSize; runnerData < device.kksize; runnerData++)
	                {
	                    if (signal.GetChannelCount() > 7)
	                    {
	                        signal.GetChannel(7).SetSizeC(runnerData + 1);
                            signal.GetChannel(7)[runnerData] = (double)lastTestType1;
	                    }
	                }
	            }

	            // Both channel groups share the same correction: channel 0 and 1 are the two
	            // components, 2 and 3 are the values z and r that can be derived from them.
	            if (device?.cg?.channelgroup_type == (uint)DTEnumsQHW.QHWChannelGroup_cgID.qhw_CID_BIOIMPCH_DATA ||
	                device?.cg?.channelgroup_type == (uint)DTEnumsQHW.QHWChannelGroup_cgID.qhw_CID_BIOIMPCH_DATA2)
	            { 
	                for (int runnerData = (int)device.DataSize; runnerData < device.kksize; runnerData++)
	                {
	                    // Each index in this range must already exist in channels 0 to 3; only
	                    // channels 4 to 7 were grown above.
	                    double v = signal.GetChannel(0)[runnerData];
	                    double i = signal.GetChannel(1)[runnerData];
	                    double z = signal.GetChannel(2)[runnerData];
	                    double r = signal.GetChannel(3)[runnerData];
	                    // Rebuilds a missing v as r / z when both are present and z is non-zero;
	                    // e.g. r = 600 and z = 3 give v = 200.
	                    if (v == InvalidVal && z != 0 && z != InvalidVal && r != InvalidVal)
	                    {
	                        v = r / z;
	                    }
	                    // A missing i is treated as zero, so the magnitude below then equals v
	                    // alone.
	                    if (i == InvalidVal)
	                    {
	                        i = 0;
	                    }
	                    // Uncalibrated magnitude of the pair; used as is when no calibration table
	                    // or no matching parameters exist.
	                    double impedance = Math.Sqrt(v * v + i * i);
	                    if (CalibrationData1 != null)
	                    {
	                        // Arguments go in the same order segment, frequency, mode,
	                        // amplification, 1 that GetCalibrateData uses with
	                        // SetCalibrationParams, so the lookup finds the parameters stored for
	                        // that exact step.
	                        DTCollectQHW4CalibrationParams cp = CalibrationData1.GetCalibrationParams(lastSegment1, lastFrequency1, lastSegmentMode1, lastSegmentAmplification1, 1);
	                        // When v is still InvalidVal (it could not be rebuilt), the sample is
	                        // left uncalibrated.
	                        if (cp != null && i != InvalidVal && v != InvalidVal)
	                        {
	                            // Removes the offset measured on reference segment 21;
	                            // GetCalibrateData leaves ShiftR and ShiftI at their defaults for
	                            // segment 21 itself.
	                            v -= cp.ShiftR;
	                            i -= cp.ShiftI;
	                            impedance = Math.Sqrt(v * v + i * i);
	                            // For segment modes 1 and 2 at listed frequencies, adds 120 to
	                            // Shift and a frequency-dependent radian amount to PhaseShift on
	                            // the cp instance before they are used; other frequencies and
	                            // modes use cp as returned.
	                            if (lastSegmentMode1 == 1 || lastSegmentMode1 == 2)
	                            {
	                                if (lastFrequency1 == 1000)
	                                {
	                                    cp.Shift += 120; cp.PhaseShift += 0.017453292519943295;
	                                }
	                                if (lastFrequency1 == 2000)
	                                {
	                                    cp.Shift += 120; cp.PhaseShift += 0.017453292519943295;
	                                }
	                                if (lastFrequency1 == 5000)
	                                {
	                                    cp.Shift += 120; cp.PhaseShift += 0.022689280275926284;
	                                }
	                                if (lastFrequency1 == 10000)
	                                {
	                                    cp.Shift += 120; cp.PhaseShift += 0.03490658503988659;
	                                }
	                                if (lastFrequency1 == 50000)
	                                {
	                                    cp.Shift += 120; cp.PhaseShift += 0.06981317007977318;
	                                }
	                                if (lastFrequency1 == 100000)
	                                {
	                                    cp.Shift += 120; cp.PhaseShift += 0.10471975511965977;
	                                }
	                            }
	                            // Scales by the calibration gain and subtracts the shift, e.g.
	                            // magnitude 5 with Gain 2 and Shift 0 gives 10.
	                            impedance = impedance * cp.Gain - cp.Shift;
	                            // Rotates the pair only when there is a phase correction and both
	                            // v and the corrected magnitude are non-zero, which also keeps i /
	                            // v below from dividing by zero.
	                            if (cp.PhaseShift != 0 && v != 0 && impedance != 0)
	                            {
	                                // Math.Atan returns values in (-π/2, π/2); the branches below
	                                // move the angle into the quadrant of (v, i) so that theta
	                                // ends up in [0, 2π).
	                                double theta = Math.Atan(i / v);
	                                if (v > 0 && i > 0)
                                    { theta = theta + 0; }
	                                if (v < 0 && i > 0)
	                                { theta = theta + Math.PI; }
	                                if (v < 0 && i < 0)
	                                { theta = theta + Math.PI; }
	                                if (v > 0 && i < 0)
	                                { theta = theta + 2 * Math.PI; }
	                                // Rebuilds the pair from the corrected magnitude at the angle
	                                // less PhaseShift. With v = 3, i = 4, Gain 2, Shift 0 and
	                                // PhaseShift equal to atan(4/3), magnitude 10 gives v = 10 and
	                                // i = 0.
	                                v = impedance * Math.Cos(theta - cp.PhaseShift);
	                                i = impedance * Math.Sin(theta - cp.PhaseShift);
	                            }
	                            else
	                            {
	                                // Without phase correction only the gain is applied to each
	                                // component; Shift is not subtracted on this path.
	                                v = v * cp.Gain;
	                                i = i * cp.Gain;
	                            }
	                        }
	                    }
	                    // Fills a missing z as r divided by the magnitude; zero and sentinel
	                    // checks keep the division finite.
	                    if (z == InvalidVal && r != InvalidVal && impedance != InvalidVal && v != InvalidVal && impedance != 0 && v != 0)
	                    {
	                        z = r / impedance;
	                    }
	                    // Fills a missing r as magnitude times z, the inverse of the step above,
	                    // so at most one of z and r is derived per sample.
	                    if (r == InvalidVal && z != InvalidVal && impedance != InvalidVal && v != InvalidVal )
	                    {
	                        r = impedance * z;
	                    }
	                    // All four channels are overwritten in place, so running this loop twice
	                    // over the same index would apply the calibration twice.
	                    signal.GetChannel(0)[runnerData] = v;
	                    signal.GetChannel(1)[runnerData] = i;
	                    signal.GetChannel(2)[runnerData] = z;
	                    signal.GetChannel(3)[runnerData] = r;
	                }
	            }

	            // Step sending runs only after the samples are corrected, so the new settings
	            // affect the next cycle's samples.
	            if (TestProcedure != null)
	            {
	                // Stops sending once the step index passes the end of the Segment array, and
	                // needs a live device connection for the command.
	                if (TestProcedure?.Segment?.Length > newDataSizeOne && device.QHWConn != null)
	                {
	                    // Defaults are the sentinels that SetBioimpedanceParams ignores when
	                    // updating its cache, so a missing or short procedure array leaves that
	                    // cached setting unchanged.
	                    var lastSegment = (int)255;
	                    var lastVoltage = (int)InvalidVal;
	                    var lastCurrent = (int)InvalidVal;
	                    var lastFrequency = (int)InvalidVal;
	                    var lastSegmentMode = (int)255;
	                    var lastSegmentAmplification = (int)255;
	                    var lastTestType = (int)255;
	                    var lastResistance = (int)InvalidVal;
	                    var lastReactance = (int)InvalidVal;

	                    // Each value is read from index newDataSizeOne only when its array exists
	                    // and is long enough; a connection index other than 0 or 1 sends only the
	                    // defaults.
	                    if (deviceConnIndex == 0)
	                    {
	                        if (TestProcedure.Resistance != null && TestProcedure.Resistance.Length > newDataSizeOne)
	                        { lastResistance = TestProcedure.Resistance[newDataSizeOne]; }
	                        if (TestProcedure.Reactance != null && TestProcedure.Reactance.Length > newDataSizeOne)
	                        { lastReactance = TestProcedure.Reactance[newDataSizeOne]; }
	                        if (TestProcedure.Current != null && TestProcedure.Current.Length > newDataSizeOne)
	                        { lastCurrent = TestProcedure.Current[newDataSizeOne]; }
	                        if (TestProcedure.Voltage != null && TestProcedure.Voltage.Length > newDataSizeOne)
	                        { lastVoltage = TestProcedure.Voltage[newDataSizeOne]; }
	                        if (TestProcedure.Frequency != null && TestProcedure.Frequency.Length > newDataSizeOne)
	                        { lastFrequency = TestProcedure.Frequency[newDataSizeOne]; }
	                        if (TestProcedure.Segment != null && TestProcedure.Segment.Length > newDataSizeOne)
	                        { lastSegment = TestProcedure.Segment[newDataSizeOne]; }
	                        if (TestProcedure.SegmentMode != null && TestProcedure.SegmentMode.Length > newDataSizeOne)
	                        { lastSegmentMode = TestProcedure.SegmentMode[newDataSizeOne]; }
	                        if (TestProcedure.TestType != null && TestProcedure.TestType.Length > newDataSizeOne)
	                        { lastTestType = TestProcedure.TestType[newDataSizeOne]; }
	                        if (TestProcedure.SegmentAmplification != null && TestProcedure.SegmentAmplification.Length > newDataSizeOne)
	                        { lastSegmentAmplification = TestProcedure.SegmentAmplification[newDataSizeOne]; }
	                    }
	                    else if (deviceConnIndex == 1)
	                    {
	                        // Connection 1 reads the suffixed arrays, which
	                        // GetBioImpedanceTestProcedure fills only when two channels are
	                        // configured.
	                        if (TestProcedure.Resistance2 != null && TestProcedure.Resistance2.Length > newDataSizeOne)
	                        { lastResistance = TestProcedure.Resistance2[newDataSizeOne]; }
	                        if (TestProcedure.Reactance2 != null && TestProcedure.Reactance2.Length > newDataSizeOne)
	                        { lastReactance = TestProcedure.Reactance2[newDataSizeOne]; }
	                        if (TestProcedure.Current2 != null && TestProcedure.Current2.Length > newDataSizeOne)
	                        { lastCurrent = TestProcedure.Current2[newDataSizeOne]; }
	                        if (TestProcedure.Voltage2 != null && TestProcedure.Voltage2.Length > newDataSizeOne)
	                        { lastVoltage = TestProcedure.Voltage2[newDataSizeOne]; }
	                        if (TestProcedure.Frequency2 != null && TestProcedure.Frequency2.Length > newDataSizeOne)
	                        { lastFrequency = TestProcedure.Frequency2[newDataSizeOne]; }
	                        if (TestProcedure.Segment2 != null && TestProcedure.Segment2.Length > newDataSizeOne)
	                        { lastSegment = TestProcedure.Segment2[newDataSizeOne]; }
	                        if (TestProcedure.SegmentMode2 != null && TestProcedure.SegmentMode2.Length > newDataSizeOne)
	                        { lastSegmentMode = TestProcedure.SegmentMode2[newDataSizeOne]; }
	                        if (TestProcedure.TestType2 != null && TestProcedure.TestType2.Length > newDataSizeOne)
	                        { lastTestType = TestProcedure.TestType2[newDataSizeOne]; }
	                        if (TestProcedure.SegmentAmplification2 != null && TestProcedure.SegmentAmplification2.Length > newDataSizeOne)
	                        { lastSegmentAmplification = TestProcedure.SegmentAmplification2[newDataSizeOne]; }
	                    }
	                    // Mode byte 1 is passed here; SetBioimpedanceParams skips the device call
	                    // when nothing relevant changed since the last step, so calling it every
	                    // cycle is cheap.
	                    await SetBioimpedanceParams(device, deviceConnIndex, lastSegment, lastVoltage, lastCurrent, lastFrequency, lastSegmentMode, lastSegmentAmplification, lastTestType, lastResistance, lastReactance, 1);
	                }
	            }
	        }
	        else
	        {
	            // Signals that the preconditions failed and nothing was processed.
	            return -1;
	        }
	        // Returned after any processed cycle; the result of SetBioimpedanceParams is not
	        // passed back.
	        return 1;
	    }

        /// <summary>
        /// Replaces the connection 0 table; also the fallback for connection 1, so setting it
        /// affects both connections when CalibrationData2 is null.
        /// </summary>
        public void SetCalibrationData(DTCollectQHW4CalibrationData calibrationData)
        {
            this.CalibrationData = calibrationData;
        }

        /// <summary>
        /// Setting null here makes connection 1 use CalibrationData again.
        /// </summary>
        public void SetCalibrationData2(DTCollectQHW4CalibrationData calibrationData)
        {
            this.CalibrationData2 = calibrationData;
        }

        /// <summary>
        /// Takes effect on the next DoCollectCycle call; the step index there restarts from the
        /// device's sample count, not from the moment this is set.
        /// </summary>
        public void SetTestProcedure(DTCollectQHW4TestProcedure testProcedure)
        {
            this.TestProcedure = testProcedure;
        }

        /// <summary>
        /// Each single setter follows one pattern: compare with the cached value for the
        /// connection, return 1 without a device call when equal, otherwise store the new value and
        /// send it.
        /// </summary>
        public async ValueTask<int> SetResistance(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            if (deviceConnIndex == 1)
            {
                if (lastResistance2 == s)
                {
                    return 1;
                }
                lastResistance2 = s;
            }
            else
            {
                if (lastResistance == s)
                {
                    return 1;
                }
                lastResistance = s;
            }

            // Payload is the mode byte followed by the four bytes of the value as BitConverter
            // gives them, low byte first on little-endian hosts; a negative value goes out as its
            // two's-complement bit pattern.
            byte[] b = BitConverter.GetBytes((uint)s);
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_REZ, new byte[] { mode, b[0], b[1], b[2], b[3] });
        }

        /// <summary>
        /// Same cache-then-send pattern as SetResistance, using the reactance caches.
        /// </summary>
        public async ValueTask<int> SetReactance(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            if (deviceConnIndex == 1)
            {
                if (lastReactance2 == s)
                {
                    return 1;
                }
                lastReactance2 = s;
            }
            else
            {
                if (lastReactance == s)
                {
                    return 1;
                }
                lastReactance = s;
            }

            byte[] b = BitConverter.GetBytes((uint)s);
            // Sent under the qhw_SCTL_BIA_REZ control with the same five-byte layout as
            // SetResistance.
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_REZ, new byte[] { mode, b[0], b[1], b[2], b[3] });
        }

        /// <summary>
        /// Same cache-then-send pattern, using the voltage caches.
        /// </summary>
        public async ValueTask<int> SetVoltage(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            if (deviceConnIndex == 1)
            {
                if (lastVoltage2 == s)
                {
                    return 1;
                }
                lastVoltage2 = s;
            }
            else
            {
                if (lastVoltage == s)
                {
                    return 1;
                }
                lastVoltage = s;
            }

            byte[] b = BitConverter.GetBytes((uint)s);
            // Sent under the qhw_SCTL_BIA_REZ control with the same five-byte layout as
            // SetResistance.
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_REZ, new byte[] { mode, b[0], b[1], b[2], b[3] });
        }

        /// <summary>
        /// Same cache-then-send pattern, sent under the qhw_SCTL_BIA_AMP control.
        /// </summary>
        public async ValueTask<int> SetCurrent(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            if (deviceConnIndex == 1)
            {
                if (lastCurrent2 == s)
                {
                    return 1;
                }
                lastCurrent2 = s;
            }
            else
            {
                if (lastCurrent == s)
                {
                    return 1;
                }
                lastCurrent = s;
            }

            byte[] b = BitConverter.GetBytes((uint)s);
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_AMP, new byte[] { mode, b[0], b[1], b[2], b[3] });
        }

        /// <summary>
        /// Same cache-then-send pattern for frequency; the cache keeps the value as requested,
        /// before the remapping below.
        /// </summary>
        public async ValueTask<int> SetFrequency(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        { 
            if (deviceConnIndex == 1)
            {
                if (lastFrequency2 == s)
                {
                    return 1;
                }
                lastFrequency2 = s;
            }
            else
            {
                if (lastFrequency == s)
                {
                    return 1;
                }
                lastFrequency = s;
            }
			// Frequency 1 goes out as 0 and 1000 goes out as 2000; SetBioimpedanceParams applies
			// the same two remappings, so both paths send the same value for the same request.
			if(s == 1)
			{
				s = 0;
			}
			if(s == 1000)
			{
				s = 2000;
			}
            byte[] b = BitConverter.GetBytes((uint)s);
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_FRQ, new byte[] { mode, b[0], b[1], b[2], b[3] });
        }
        
        /// <summary>
        /// Segment paramters
        /// </summary>
        public async ValueTask<int> SetSegment(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            // Same cache-then-send pattern for the segment number.
            if (deviceConnIndex == 1)
            {
                if (lastSegment2 == s)
                {
                    return 1;
                }
                lastSegment2 = s;
            }
            else
            {
                if (lastSegment == s)
                {
                    return 1;
                }
                lastSegment = s;
            }

            // Only the low byte of the segment is sent, e.g. 256 would go out as 0, so segments
            // must stay in 0..255.
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_SEG, new byte[] { mode, (byte)s });
        }
        
        /// <summary>
        /// SegmentMode paramters
        /// </summary>
        public async ValueTask<int> SetSegmentMode(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            // Same cache-then-send pattern for the segment mode.
            if (deviceConnIndex == 1)
            {
                if (lastSegmentMode2 == s)
                {
                    return 1;
                }
                lastSegmentMode2 = s;
            }
            else
            {
                if (lastSegmentMode == s)
                {
                    return 1;
                }
                lastSegmentMode = s;
            }
            
            // Two-byte payload of mode and the low byte of the value, sent under the
            // qhw_SCTL_BIA_CAL control.
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_CAL, new byte[] { mode, (byte)s });
        }
        /// <summary>
        /// SegmentAmplification paramters
        /// </summary>
        public async ValueTask<int> SetSegmentAmplification(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            // Same cache-then-send pattern for the amplification.
            if (deviceConnIndex == 1)
            {
                if (lastSegmentAmplification2 == s)
                {
                    return 1;
                }
                lastSegmentAmplification2 = s;
            }
            else
            {
                if (lastSegmentAmplification == s)
                {
                    return 1;
                }
                lastSegmentAmplification = s;
            }
            
            // Two-byte payload sent under the qhw_SCTL_BIA_GAIN control; values above 255 lose
            // their high bytes.
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA_GAIN, new byte[] { mode, (byte)s });
        }
        /// <summary>
        /// TestType paramters
        /// </summary>
        public async ValueTask<int> SetTestType(DTQHWDevice device, int deviceConnIndex, int s, byte mode)
        {
            // Updates the test type cache with the same compare-and-store logic, but no branch
            // contacts the device.
            if (deviceConnIndex == 1)
            {
                if (lastTestType2 == s)
                {
                    return 1;
                }
                lastTestType2 = s;
            }
            else
            {
                if (lastTestType == s)
                {
                    return 1;
                }
                lastTestType = s;
            }

            // Reports success both when the value changed and when it did not.
            return 1;
        }

        /// <summary>
        /// Sends all step settings in one 24-byte command. The cache is checked twice: once with
        /// every value, then with only the values that decide whether a new packet is needed.
        /// </summary>
        public async ValueTask<int> SetBioimpedanceParams(DTQHWDevice device, int deviceConnIndex, int segment, int voltage, int current, int frequency, int segmentMode, int segmentAmplification, int testType, int resistance, int reactance, byte mode)
        {
            if (deviceConnIndex == 1)
            {
                // If all eight values match the cache the call does nothing; the test type is not
                // part of this comparison.
                if (lastSegment2 == segment && lastVoltage2 == voltage && lastCurrent2 == current && lastFrequency2 == frequency &&
                    lastSegmentMode2 == segmentMode && lastSegmentAmplification2 == segmentAmplification &&
                    lastResistance2 == resistance && lastReactance2 == reactance)
                {
                    return 1;
                }
                // Sentinel arguments (InvalidVal or 255) never overwrite the cache, so an unset
                // field keeps its last real value.
                if (resistance != InvalidVal)
                { lastResistance2 = resistance; }
                if (reactance != InvalidVal)
                { lastReactance2 = reactance; }
                if (voltage != InvalidVal)
                { lastVoltage2 = voltage; }
                if (testType != 255)
                { lastTestType2 = testType; }
                // A step that only changes voltage, resistance, reactance or test type updates the
                // cache above but sends nothing, because only segment, current, frequency, mode
                // and amplification trigger a packet.
                if (lastSegment2 == segment && lastCurrent2 == current && lastFrequency2 == frequency &&
                    lastSegmentMode2 == segmentMode && lastSegmentAmplification2 == segmentAmplification)
                {
                    return 1;
                }
                // The cache is updated before the device call, so if the send fails the same
                // request on the next cycle is treated as already sent.
                if (segment != 255)
                { lastSegment2 = segment; }
                if (current != InvalidVal)
                { lastCurrent2 = current; }
                if (frequency != InvalidVal)
                { lastFrequency2 = frequency; }
                if (segmentMode != 255)
                { lastSegmentMode2 = segmentMode; }
                if (segmentAmplification != 255)
                { lastSegmentAmplification2 = segmentAmplification; }
            }
            else
            {
                if (lastSegment == segment && lastVoltage == voltage && lastCurrent == current && lastFrequency == frequency &&
                    lastSegmentMode == segmentMode && lastSegmentAmplification == segmentAmplification &&
                    lastResistance == resistance && lastReactance == reactance)
                {
                    return 1;
                }
                if (resistance != InvalidVal)
                { lastResistance = resistance; }
                if (reactance != InvalidVal)
                { lastReactance = reactance; }
                if (voltage != InvalidVal)
                { lastVoltage = voltage; }
                if (testType != 255)
                { lastTestType = testType; }
                if (lastSegment == segment && lastCurrent == current && lastFrequency == frequency &&
                    lastSegmentMode == segmentMode && lastSegmentAmplification == segmentAmplification)
                {
                    return 1;
                }
                if (segment != 255)
                { lastSegment = segment; }
                if (current != InvalidVal)
                { lastCurrent = current; }
                if (frequency != InvalidVal)
                { lastFrequency = frequency; }
                if (segmentMode != 255)
                { lastSegmentMode = segmentMode; }
                if (segmentAmplification != 255)
                { lastSegmentAmplification = segmentAmplification; }
            }
            // Packet layout: [0] mode, [1] segment, [2..5] voltage, [6..9] current, [10..13]
            // frequency, [14] segment mode, [15] amplification, [16..19] resistance, [20..23]
            // reactance; multi-byte fields use BitConverter order.
            byte[] b = new byte[24];
            b[0] = mode;
            // Arguments are packed as given, so a sentinel goes out as 255 in a byte field or as
            // the InvalidVal bit pattern in a four-byte field.
            b[1] = (byte)segment;
            byte[] bb = BitConverter.GetBytes((uint)voltage);
            b[2] = bb[0];
            b[3] = bb[1];
            b[4] = bb[2];
            b[5] = bb[3];
            bb = BitConverter.GetBytes((uint)current);
            b[6] = bb[0];
            b[7] = bb[1];
            b[8] = bb[2];
            b[9] = bb[3];
			// Same remapping as SetFrequency (1 to 0, 1000 to 2000); it is applied after the cache
			// update, so the cache keeps the requested value.
			if(frequency == 1)
			{
				frequency = 0;
			}
			if(frequency == 1000)
			{
				frequency = 2000;
			}
            bb = BitConverter.GetBytes((uint)frequency);
            b[10] = bb[0];
            b[11] = bb[1];
            b[12] = bb[2];
            b[13] = bb[3];
            b[14] = (byte)segmentMode;
            b[15] = (byte)segmentAmplification;
            // Resistance and reactance are packed as raw 32-bit values even when they are
            // InvalidVal.
            bb = BitConverter.GetBytes((uint)resistance);
            b[16] = bb[0];
            b[17] = bb[1];
            b[18] = bb[2];
            b[19] = bb[3];
            bb = BitConverter.GetBytes((uint)reactance);
            b[20] = bb[0];
            b[21] = bb[1];
            b[22] = bb[2];
            b[23] = bb[3];

            // Returns the device's result only when a packet was actually built; the early exits
            // above return 1.
            return await device.QHWConn.cmSetSensorValue(device.deviceID, (uint)DTEnumsQHW.QHWSensorCtrl_enum.qhw_SCTL_BIA, b);
        }

        /// <summary>
        /// Builds calibration parameters from a recorded run. Samples are grouped by step settings
        /// and averaged, then each procedure step gets a gain, an offset taken from segment 21 and
        /// a phase angle. The procedure arrays are read for every line, so they must be at least as
        /// long as Frequency.
        /// </summary>
        public static DTCollectQHW4CalibrationData GetCalibrateData(DTSignal signal, DTCollectQHW4TestProcedure testProcedure)
        {
            int startAdd = 0;
            // Line count comes from channel 0; channels 1 to 7 must be at least that long, or the
            // reads below go out of range.
            int linesCount = (int)signal.GetChannel(0).GetSize(0);
    
            DTDOBioImpedanceResult collmodeiiAllResults = new DTDOBioImpedanceResult();  

            // Samples per second derived from the X step, e.g. XStep 0.001 gives 1000.
            double sampling_Freq = 1 / signal.GetChannel(0).XStep;

            for (int i = startAdd; i < startAdd + linesCount; i++)
            {
                // Reads channels in the order GetCalibrateData expects: 0 resistance, 1 reactance,
                // 2 current, 3 voltage, then frequency, segment, mode and test type from the
                // channels DoCollectCycle stamps.
                int resistance = (int)signal.GetChannel(0)[i];
                int reactance =  (int)signal.GetChannel(1)[i];
                int voltage = (int)signal.GetChannel(3)[i];
                int current = (int)signal.GetChannel(2)[i];
                int amphasefrequency = (int)signal.GetChannel(4)[i];
                int diffusion = 0;
                int sgmmnt_segment = (int)signal.GetChannel(5)[i];
                int sgmmnt_mode = (int)signal.GetChannel(6)[i];
                int sgmmnt_type = (int)signal.GetChannel(7)[i];

                int electrodeDistanceValue = 1;

                // For frequencies strictly between 1 and 100, one sample is not enough, so
                // resistance and voltage are replaced by half the peak-to-peak value over one
                // period and reactance is set to zero.
                if (amphasefrequency > 1 && amphasefrequency < 100)
                {
                    reactance = 0;
                    // Samples in one period, e.g. 1000 samples per second at frequency 10 gives
                    // 100, so j runs from i - 50 to i + 49.
                    double nSamples = sampling_Freq / amphasefrequency;
                    double min = double.MaxValue;
                    double max = double.MinValue;
                    // The bounds test clips the window at the start and end of the signal; near
                    // the edges fewer samples are used.
                    for (int j = (int)(i - nSamples / 2); j < (i + nSamples / 2); j++)
                    {
                        if (j >= startAdd && j < (startAdd + linesCount))
                        {
                            double tmpAbsImpSegement = (double)signal.GetChannel(3)[j];
                            if (tmpAbsImpSegement < min)
                            {
                                min = tmpAbsImpSegement;
                            }
                            if (tmpAbsImpSegement > max)
                            {
                                max = tmpAbsImpSegement;
                            }
                        }
                    }
                    // Half the span of channel 3 in the window, e.g. max 120 and min 80 give 20,
                    // truncated to int.
                    voltage = (int)((max - min) / 2);
                    
                    min = double.MaxValue;
                    max = double.MinValue;
                    for (int j = (int)(i - nSamples / 2); j < (i + nSamples / 2); j++)
                    {
                        if (j >= startAdd && j < (startAdd + linesCount))
                        {
                            double tmpImpSegement = (double)signal.GetChannel(0)[j];
                            if (tmpImpSegement < min)
                            {
                                min = tmpImpSegement;
                            }
                            if (tmpImpSegement > max)
                            {
                                max = tmpImpSegement;
                            }
                        }
                    }
                    // Same half-span measure on channel 0, replacing the single-sample resistance.
                    resistance = (int)((max - min) / 2);
                }
				
				// Allocates the grouping table lazily on the first sample.
				if (collmodeiiAllResults.PathwayFrequencies == null)
				{
                   collmodeiiAllResults.PathwayFrequencies = new DSHashtable<DTDOBioImpedanceResult>();
				}
                // Groups samples by segment, mode, frequency and test type, e.g. segment 22, mode
                // 9, frequency 2000, type 1002 gives the key "22&9&2000&1002"; the lookup later
                // must build the key the same way.
                if (collmodeiiAllResults.PathwayFrequencies[(sgmmnt_segment.ToString() + "&" + sgmmnt_mode.ToString() + "&" + amphasefrequency.ToString() + "&" + sgmmnt_type.ToString())] == null)
                {
                    collmodeiiAllResults.PathwayFrequencies[(sgmmnt_segment.ToString() + "&" + sgmmnt_mode.ToString() + "&" + amphasefrequency.ToString() + "&" + sgmmnt_type.ToString())] = new DTDOBioImpedanceResult();
                }
                DTDOBioImpedanceResult u1 = collmodeiiAllResults.PathwayFrequencies[(sgmmnt_segment.ToString() + "&" + sgmmnt_mode.ToString() + "&" + amphasefrequency.ToString() + "&" + sgmmnt_type.ToString())];

                if (u1.CurrentVoltages == null)
                {
                    u1.CurrentVoltages = new DSHashtable<DTDOBioImpedanceResultBase>();
                }
                // Within a group, samples are sub-grouped by current, with a trailing "&" in the
                // key.
                if (u1.CurrentVoltages[(current.ToString() + "&")] == null)
                {
                    u1.CurrentVoltages[(current.ToString() + "&")] = new DTDOBioImpedanceResultBase();
                }

                DTDOBioImpedanceResultBase r1 = u1.CurrentVoltages[(current.ToString() + "&")];

                // The group entry is overwritten on each sample, so its scalar fields end up
                // holding the last sample of that group; the full series goes into ResultCurve
                // below.
                r1.Resistance = resistance;
                r1.Reactance = reactance;
                r1.Impedance = Math.Sqrt(reactance * reactance + resistance * resistance);
                // A zero resistance gives conductance 1 instead of a division by zero.
                if (r1.Resistance != 0)
                {
                    r1.Conductance = 1 / r1.Resistance;
                }
                else
                {
                    r1.Conductance = 1;
                }
                r1.Voltage = voltage;
                r1.Current = current;
                r1.Frequency = amphasefrequency;
                r1.ElectrodeDistance = electrodeDistanceValue;
                if (electrodeDistanceValue != 0)
                {
                    r1.Conductivity = r1.Conductance / electrodeDistanceValue;
                }
                r1.Diffusion = diffusion;
                r1.Segment = sgmmnt_segment;
                r1.SegmentMode = sgmmnt_mode;
                r1.TestType = sgmmnt_type;
                r1.Time = 0;
                // Start time is the sample index times the X step, e.g. index 250 at 0.004 gives
                // 1.0.
                r1.StartTime = i * signal.GetChannel(0).XStep;
                r1.PTime = signal.GetChannel(0).XStep;
                r1.rrCurrentSec = r1.StartTime;	
                if (r1.ResultCurve == null)
                {
                    r1.ResultCurve = new DSArrayList<DTDOBioImpedanceResultBase>();
                }
                // A fresh copy is appended per sample so that later samples overwriting r1 do not
                // change earlier points of the curve.
                DTDOBioImpedanceResultBase r2 = new DTDOBioImpedanceResultBase();
                r2.Resistance = r1.Resistance;
                r2.Reactance = r1.Reactance;
                r2.Impedance = r1.Impedance;
                r2.Conductance = r1.Conductance;
                r2.Voltage = r1.Voltage;
                r2.Current = r1.Current;
                r2.Frequency = r1.Frequency;
                r2.Conductivity = r1.Conductivity;
                r2.ElectrodeDistance = r1.ElectrodeDistance;
                r2.Diffusion = 0;
                r2.Segment = r1.Segment;
                r2.SegmentMode = r1.SegmentMode;
                r2.TestType = r1.TestType;
                r2.StartTime = r1.StartTime;
                r2.PTime = r1.PTime;
                r2.rrCurrentSec = r1.rrCurrentSec;
                // Each point's Time is its position in the curve, 0 for the first sample of the
                // group.
                r2.Time = r1.ResultCurve.Count;
                r1.ResultCurve.Add(r2);
            }
            
            if (collmodeiiAllResults == null)
            {
                return null;
            }
            // Averages are computed by DTRpBioImpedanceBase; a null result aborts and no
            // calibration is returned.
            collmodeiiAllResults = DTRpBioImpedanceBase.GetAverages(collmodeiiAllResults, true, true);
            if (collmodeiiAllResults == null)
            {
                return null;
            }
    
            // One calibration entry is attempted per procedure line; Segment, SegmentMode,
            // TestType and SegmentAmplification are indexed up to this length as well.
            int lines = testProcedure.Frequency.Length;
            DTCollectQHW4CalibrationData cd = new DTCollectQHW4CalibrationData();
            // Header records the current time and the hardware serial number; a missing
            // measurement info yields null for the serial.
            cd.SetHeader(DSDateTime.Now, signal?.measurementinfo?.hw_sn);
            for (int iLine = 0; iLine < lines; iLine++)
            {
                DTCollectQHW4CalibrationParams cp = new DTCollectQHW4CalibrationParams();
                int var_segment = testProcedure.Segment[iLine];
                int var_SegmentMode = testProcedure.SegmentMode[iLine];
                int var_TestType = testProcedure.TestType[iLine];
                int currFrequency = testProcedure.Frequency[iLine];
                int var_SegmentAmplification = testProcedure.SegmentAmplification[iLine];

                // Expected magnitude per segment mode: 400 by default, 422 for modes 5, 6, 9, 10
                // and 15 to 18, 444 for modes 13 and 14.
                int gainValue = 200;
                int gainUnit = 22;
                int gain = gainValue * 2;
                int gain2 = 0;
                if (var_SegmentMode == 1)
                {
                    gain = gainValue * 2;
                }
                if (var_SegmentMode == 2)
                {
                    gain = gainValue * 2;
                }
                if (var_SegmentMode == 3)
                {
                    gain = gainValue * 2;
                }
                if (var_SegmentMode == 4)
                {
                    gain = gainValue * 2;
                }
                // Modes 5, 6, 9 and 10 add one gainUnit, giving 2 × 200 + 22 = 422.
                if (var_SegmentMode == 5)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 6)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 7)
                {
                    gain = gainValue * 2;
                }
                if (var_SegmentMode == 8)
                {
                    gain = gainValue * 2;
                }
                if (var_SegmentMode == 9)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 10)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 11)
                {
                    gain = gainValue * 2;
                }
                if (var_SegmentMode == 12)
                {
                    gain = gainValue * 2;
                }
                // Modes 13 and 14 add two units, giving 444.
                if (var_SegmentMode == 13)
                {
                    gain = gainValue * 2 + gainUnit * 2;
                }
                if (var_SegmentMode == 14)
                {
                    gain = gainValue * 2 + gainUnit * 2;
                }
                if (var_SegmentMode == 15)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 16)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 17)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 18)
                {
                    gain = gainValue * 2 + gainUnit;
                }
                if (var_SegmentMode == 19)
                {
                    gain = gainValue * 2;
                }
                if (var_SegmentMode == 20)
                {
                    gain = gainValue * 2;
                }
                // Segments 21 to 24 override the mode-based value with fixed targets 1, 300, 750
                // and 15000, which the M2, M3 and M4 procedures measure.
                if (var_segment == 21)
                {
                    gain = 1;
                }
                if (var_segment == 22)
                {
                    gain = 300;
                }
                if (var_segment == 23)
                {
                    gain = 750;
                }
                if (var_segment == 24)
                {
                    gain = 15000;
                }

                // Looks up the averaged group for this line with the same key format used when
                // grouping; lines without recorded samples get no calibration entry.
                DTDOBioImpedanceResult des1 = collmodeiiAllResults.PathwayFrequencies[var_segment.ToString() + "&" + var_SegmentMode.ToString() + "&" + testProcedure.Frequency[iLine].ToString() + "&" + testProcedure.TestType[iLine].ToString()];
                if (des1 != null)
                {
                    double ff = testProcedure.Frequency[iLine];
                    // Segment 21 with the same mode, frequency and test type serves as the offset
                    // reference for the other segments.
                    DTDOBioImpedanceResult des2 = collmodeiiAllResults.PathwayFrequencies["21&" + var_SegmentMode.ToString() + "&" + testProcedure.Frequency[iLine].ToString() + "&" + testProcedure.TestType[iLine].ToString()];
                    if (des2 != null && ff > 0.0 && var_segment != 21)
                    {
                        cp.ShiftR = des2.Resistance;
                        cp.ShiftI = des2.Reactance;
                    }
                    //Calculo do factor de multiplicação
                    des1.Resistance = des1.Resistance - cp.ShiftR;
                    des1.Reactance = des1.Reactance - cp.ShiftI;
                    // Magnitude after removing the reference offset; with resistance 160,
                    // reactance 80 and reference 10 and 0, this is √(150² + 80²) = 170.
                    des1.Impedance = Math.Sqrt(des1.Resistance * des1.Resistance + des1.Reactance * des1.Reactance); 
                    if (des1.Impedance != 0)
                    {
                        // Gain maps the measured magnitude to the target, e.g. target 300 over 170
                        // gives about 1.765; a zero magnitude gives gain 0.
                        cp.Gain = (double)gain / des1.Impedance;
                    }
                    else
                    {
                        cp.Gain = 0;
                    }
                    // Stores the offset-corrected measurement and the target magnitude for
                    // reference; Reactance1 is always 0.
                    cp.Resistance = des1.Resistance;
                    cp.Reactance = des1.Reactance;
                    cp.Resistance1 = gain;
                    cp.Reactance1 = gain2;
                    
                    //Calcula do PhaseShift
                    if (des1.Reactance != 0 && des1.Resistance != 0)
                    {
                        // The angle of the corrected pair, moved into [0, 2π) the same way
                        // DoCollectCycle does, becomes the phase correction; when either component
                        // is zero PhaseShift stays at its default.
                        double theta = Math.Atan(des1.Reactance / des1.Resistance);
                        if (des1.Resistance > 0 && des1.Reactance > 0)
                        { theta = theta + 0; }
                        if (des1.Resistance < 0 && des1.Reactance > 0)
                        { theta = theta + Math.PI; }
                        if (des1.Resistance < 0 && des1.Reactance < 0)
                        { theta = theta + Math.PI; }
                        if (des1.Resistance > 0 && des1.Reactance < 0)
                        { theta = theta + 2 * Math.PI; }
                        cp.PhaseShift = theta;
                    }
    
                    int segment = var_segment;
                    int segmentMode = var_SegmentMode;
                    // Stored under segment, frequency, mode, amplification and 1, the same
                    // argument order DoCollectCycle uses to look it up.
                    cd.SetCalibrationParams(segment, currFrequency, segmentMode, var_SegmentAmplification, 1, cp); 
                }
            }
            return cd;
        }

        /// <summary>
        /// Builds the step table for a test: every step has one entry at the same index in each
        /// parallel array. Sections are filled by index ranges that must not overlap and must add
        /// up to the total allocated. Returns null for a test type with no branch; an unlisted
        /// test1 gives empty arrays.
        /// </summary>
        public static DTCollectQHW4TestProcedure GetBioImpedanceTestProcedure(DTTestType test, int test1, ref string collectoptions, int mode, DTDOCollectOptHW4 collectOpt)
        {
            DSHashtable.FromString(collectoptions != null ? collectoptions : "", "&", "=");
            DTCollectQHW4TestProcedure testProcedure = null;

            int segmentsTotal = 0;
            // Number of bio-impedance channels; 2 enables the second-connection arrays, and 1 is
            // assumed without options.
            int c = 1;
            if (collectOpt != null)
            {
                c = collectOpt.chBioImpedance;
            }

            bool useQuick5_8min = false;
            // The BIA_Test5_8MIN setting lengthens tests 5 and 14 from 345 to 510 steps.
            if (DSConvert.ToBool(MivoNexContext.Global.GetPropString("REGKEY", "", "BIA_Test5_8MIN", "N")))
            {
                useQuick5_8min = true;
            }

            if (test == DTTestType.BioImpedance)
            {
                // Test 15 needs two channels, so with fewer it runs as test 12; this also means
                // test 15 always has its second-channel arrays.
                if (test1 == 15 && c < 2)
                {
                    test1 = 12;
                }
                testProcedure = new DTCollectQHW4TestProcedure();
                // Step totals per test equal the sum of the sections filled below, e.g. test 12 is
                // 180 steps in section A plus 480 in section D, 660 in all.
                if (test1 == 2)
                {
                    segmentsTotal = 360;
                }
                if (test1 == 3)
                {
                    segmentsTotal = 110;
                }
                if (test1 == 4)
                {
                    segmentsTotal = 220;
                }
                if (test1 == 5 || test1 == 14)
                {
                    segmentsTotal = 345;
                    if (useQuick5_8min)
                    {
                        segmentsTotal = 510;
                    }
                }
                if (test1 == 6)
                {
                    segmentsTotal = 330;
                } 
                if (test1 == 7)
                {
                    segmentsTotal = 240;
                }
                if (test1 == 8)
                {
                    segmentsTotal = 1440;
                }
                if (test1 == 9)
                {
                    segmentsTotal = 720;
                }
                if (test1 == 10)
                {
                    segmentsTotal = 540;
                }
                if (test1 == 11)
                {
                    segmentsTotal = 180;
                }
                if (test1 == 12)
                {
                    segmentsTotal = 660;
                }
                if (test1 == 13)
                {
                    segmentsTotal = 180;
                }
                if (test1 == 15)
                {
                    segmentsTotal = 385;
                }
    
                // The requested duration is set to the same numbers as the step totals, one
                // duration unit per step.
                if (collectOpt != null)
                {
                    if (test1 == 2)
                    {
                        collectOpt.duration = 360;
                    }
                    if (test1 == 3)
                    {
                        collectOpt.duration = 110;
                    }
                    if (test1 == 4)
                    {
                        collectOpt.duration = 220;
                    }
                    if (test1 == 5 || test1 == 14)
                    {
                        collectOpt.duration = 345;
                        if (useQuick5_8min)
                        {
                            collectOpt.duration = 510;
                        }
                    }
                    if (test1 == 6)
                    {
                        collectOpt.duration = 330;
                    }
                    if (test1 == 7)
                    {
                        collectOpt.duration = 240;
                    }
                    if (test1 == 8)
                    {
                        collectOpt.duration = 1440;
                    }
                    if (test1 == 9)
                    {
                        collectOpt.duration = 720;
                    }
                    if (test1 == 10)
                    {
                        collectOpt.duration = 540;
                    }
                    if (test1 == 11)
                    {
                        collectOpt.duration = 180;
                    }
                    if (test1 == 12)
                    {
                        collectOpt.duration = 660;
                    }
                    if (test1 == 13)
                    {
                        collectOpt.duration = 180;
                    }
                    if (test1 == 15)
                    {
                        collectOpt.duration = 385;
                    }
                }
    
                // Every step array has exactly segmentsTotal entries; unfilled entries stay 0 or
                // null.
                testProcedure.Frequency = new int[segmentsTotal];
                testProcedure.Segment = new int[segmentsTotal];
                testProcedure.SegmentMode = new int[segmentsTotal];
                testProcedure.TestType = new int[segmentsTotal];
                testProcedure.SegmentAmplification = new int[segmentsTotal];
                testProcedure.Voltage = new int[segmentsTotal];
                testProcedure.Current = new int[segmentsTotal];
                testProcedure.Msg = new string[segmentsTotal];
                testProcedure.Sound = new string[segmentsTotal];
                // Segment2 defaults to 22 so that unfilled second-channel steps point to a defined
                // segment.
                if (c == 2)
                {
                    testProcedure.Frequency2 = new int[segmentsTotal];
                    testProcedure.Segment2 = new int[segmentsTotal];
                    for (int i = 0; i < segmentsTotal; i++)
                    {
                        testProcedure.Segment2[i] = 22;
                    }
                    testProcedure.SegmentMode2 = new int[segmentsTotal];
                    testProcedure.TestType2 = new int[segmentsTotal];
                    testProcedure.SegmentAmplification2 = new int[segmentsTotal];
                    testProcedure.Voltage2 = new int[segmentsTotal];
                    testProcedure.Current2 = new int[segmentsTotal];
                }

                // Section A: 45 steps per segment at frequency 0 and test type 2, on segments 16
                // to 19 (or the pairs 31/32 and 33/34 for test 15), starting at index 0.
                if (test1 == 2 || test1 == 5 || test1 == 14 || test1 == 10 || test1 == 11 || test1 == 12 || test1 == 15)
                {
                    int baseSegment = 0;
                    int typeCount = 1;
                    int segmentNb = 4;
                    if (test1 == 2) { typeCount = 2; }
                    if (test1 == 5 || test1 == 14) { baseSegment = 0; typeCount = 1; }
                    if (test1 == 10 || test1 == 12) { baseSegment = 0; typeCount = 1; }
                    if (test1 == 11) { baseSegment = 0; typeCount = 1; }
                    if (test1 == 15) { baseSegment = 0; typeCount = 1; segmentNb = 2; }
                    for (int typeRunner = 0; typeRunner < typeCount; typeRunner++)
                    {
                        for (int segmentRunner = 0; segmentRunner < segmentNb; segmentRunner++)
                        {
                            for (int lineRunner = 0; lineRunner < 45; lineRunner++)
                            {
                                int j = baseSegment + typeRunner * 45 * segmentNb + segmentRunner * 45 + lineRunner;
                                testProcedure.Frequency[j] = 0;
                                // Segment numbers here are 16 to 19 (segmentRunner + 16).
                                testProcedure.Segment[j] = segmentRunner + 1 + 15;
                                testProcedure.SegmentMode[j] = 8 + typeRunner + 1;
                                testProcedure.TestType[j] = 2;
                                testProcedure.SegmentAmplification[j] = 1;
                                testProcedure.Voltage[j] = InvalidVal;
                                if (DTUtilsStatic.IsCertificationMode() > 0)
                                {
                                    if (lineRunner >= 0 && lineRunner < 25)
                                    {
                                        testProcedure.Current[j] = 45;
                                    }
                                    else
                                    {
                                        testProcedure.Current[j] = (lineRunner + 1 - 25) * 10;
                                    }
                                    if (testProcedure.Current[j] >= 50)
                                    {
                                        testProcedure.Current[j] = 45;
                                    }
                                }
                                else
                                {
                                    if (lineRunner >= 0 && lineRunner < 25)
                                    {
                                        testProcedure.Current[j] = 65;
                                    }
                                    else
                                    {
                                        testProcedure.Current[j] = (lineRunner + 1 - 25) * 10;
                                    }
                                }
                                // Test 15 uses segments 31 and 33 on the first connection and 32
                                // and 34 on the second, copying all other settings across.
                                if (test1 == 15)
                                {
                                    if (segmentRunner == 0)
                                    {
                                        testProcedure.Segment[j] = 31;
                                        testProcedure.Segment2[j] = 32;
                                    }
                                    else if (segmentRunner == 1)
                                    {
                                        testProcedure.Segment[j] = 33;
                                        testProcedure.Segment2[j] = 34;
                                    }
                                    testProcedure.Frequency2[j] = testProcedure.Frequency[j];
                                    testProcedure.SegmentMode2[j] = testProcedure.SegmentMode[j];
                                    testProcedure.TestType2[j] = testProcedure.TestType[j];
                                    testProcedure.SegmentAmplification2[j] = testProcedure.SegmentAmplification[j];
                                    testProcedure.Voltage2[j] = testProcedure.Voltage[j];
                                    testProcedure.Current2[j] = testProcedure.Current[j];
                                }
                                testProcedure.Msg[j] = "";
                                testProcedure.Sound[j] = "";
                            }
                        }
                    }
                }
                // Section B: 5 frequencies × segmentNbEyes modes × 11 distances at test type 3,
                // placed at an offset depending on the test (290 or 400 for tests 5 and 14, 220
                // for test 6, 90 for test 15).
                if (test1 == 3 || test1 == 5 || test1 == 14 || test1 == 6 || test1 == 15)
                {
                    int baseSegment = 0;
                    int segmentNbEyes = 2;
                    if (test1 == 5 || test1 == 14)
                    {
                        baseSegment = 290;
                        segmentNbEyes = 1;
                        if (useQuick5_8min)
                        {
                            baseSegment = 400;
                            segmentNbEyes = 2;
                        }
                    }
                    if (test1 == 6)
                    {
                        baseSegment = 220;
                    }
                    if (test1 == 15)
                    {
                        baseSegment = 90;
                        segmentNbEyes = 1;
                    }
                    // The BIA_Test15_Dual setting decides whether test 15's second connection
                    // measures here or is parked.
                    bool dual15 = MivoNexContext.Global.GetPropBool("REGKEY", "", "BIA_Test15_Dual", "0");
                    for (int iFreq = 0; iFreq < 5; iFreq++)
                    {
                        for (int iSegmentEyes = 0; iSegmentEyes < segmentNbEyes; iSegmentEyes++)
                        {
                            for (int iDistance = 0; iDistance < 11; iDistance++)
                            {
                                // Index example for test 3 (base 0, two modes): frequency 2, mode
                                // 1, distance 4 gives 44 + 11 + 4 = 59.
                                int j = baseSegment + iFreq * segmentNbEyes * 11 + iSegmentEyes * 11 + iDistance;
                                if (iFreq == 0) { testProcedure.Frequency[j] = 1000; }
                                if (iFreq == 1) { testProcedure.Frequency[j] = 5000; }
                                if (iFreq == 2) { testProcedure.Frequency[j] = 10000; }
                                if (iFreq == 3) { testProcedure.Frequency[j] = 50000; }
                                if (iFreq == 4) { testProcedure.Frequency[j] = 100000; }
                                int segmentNb = iDistance;
                                // Distance 0 becomes segment 3, and distances 5 and 6 swap, so the
                                // order is 3, 1, 2, 3, 4, 6, 5, 7, 8, 9, 10.
                                if (iDistance == 0)
                                {
                                    segmentNb = 3;
                                }
                                if (iDistance == 5)
                                {
                                    segmentNb = 6;
                                }
                                else if (iDistance == 6)
                                {
                                    segmentNb = 5;
                                }
                                testProcedure.Segment[j] = segmentNb;

                                // Without the forehead option, segments 1 to 4 move to 41 to 44
                                // for test 15 and to 16 to 19 otherwise; when collectOpt is null
                                // they stay as they are.
                                if (collectOpt != null && !collectOpt.cbForehead)
                                {
                                    if (segmentNb == 1 || segmentNb == 2 || segmentNb == 3 || segmentNb == 4)
                                    {
                                        if (test1 == 15)
                                        {
                                            testProcedure.Segment[j] += 40;
                                        }
                                        else
                                        {
                                            testProcedure.Segment[j] += 15;
                                        }
                                    }
                                }

                                testProcedure.SegmentMode[j] = iSegmentEyes + 1;
                                testProcedure.TestType[j] = 3;
                                testProcedure.SegmentAmplification[j] = 2;
                                testProcedure.Voltage[j] = InvalidVal;
                                testProcedure.Current[j] = 60;
                                if (DTUtilsStatic.IsCertificationMode() > 0)
                                {
                                    testProcedure.Current[j] = 30;
                                }
                                // In dual mode the second connection runs two segments ahead,
                                // wrapping at 11, e.g. segment 10 gives 1; the same forehead shift
                                // applies to it.
                                if (test1 == 15 && dual15)
                                {
                                    int s2 = segmentNb + 2;
                                    if (s2 >= 11) { s2 -= 11; }
                                    testProcedure.Segment2[j] = s2;
                                    if (collectOpt != null && !collectOpt.cbForehead)
                                    {
                                        if (s2 == 1 || s2 == 2 || s2 == 3 || s2 == 4)
                                        {
                                            if (test1 == 15)
                                            {
                                                testProcedure.Segment2[j] += 40;
                                            }
                                            else
                                            {
                                                testProcedure.Segment2[j] += 15;
                                            }
                                        }
                                    }
                                    testProcedure.SegmentMode2[j] = iSegmentEyes + 1 + 1;
                                    testProcedure.Frequency2[j] = testProcedure.Frequency[j];
                                    testProcedure.TestType2[j] = testProcedure.TestType[j];
                                    testProcedure.SegmentAmplification2[j] = testProcedure.SegmentAmplification[j];
                                    testProcedure.Voltage2[j] = testProcedure.Voltage[j];
                                    testProcedure.Current2[j] = testProcedure.Current[j];
                                }
                                else if (test1 == 15)
                                {
                                    // Otherwise the second connection is parked on segment 22 at
                                    // zero current and frequency with test type 105.
                                    testProcedure.Segment2[j] = 22;
                                    testProcedure.SegmentMode2[j] = 14;
                                    testProcedure.Frequency2[j] = 0;
                                    testProcedure.SegmentAmplification2[j] = 1;
                                    testProcedure.Voltage2[j] = testProcedure.Voltage[j];
                                    testProcedure.Current2[j] = 0;
                                    testProcedure.TestType2[j] = 105;
                                }
                                testProcedure.Msg[j] = null;
                                testProcedure.Sound[j] = null;
                            }
                        }
                    }
                }
                // Section C: two frequencies × lineNb modes × 11 segments × 5 repeats at test type
                // 4; here segmentNbEyes is the repeat count, not a mode count.
                if (test1 == 4 || test1 == 5 || test1 == 14 || test1 == 6)
                {
                    int baseSegment = 0;
                    int lineNb = 2;
                    int segmentNbEyes = 5;
                    if (test1 == 5 || test1 == 14)
                    {
                        baseSegment = 180;
                        lineNb = 1;
                        if (useQuick5_8min)
                        {
                            lineNb = 2;
                        }
                    }
                    for (int iFrequency = 0; iFrequency < 2; iFrequency++)
                    {
                        for (int iLine = 0; iLine < lineNb; iLine++)
                        {
                            for (int iSegment = 0; iSegment < 11; iSegment++)
                            {
                                for (int iSegmentEyes = 0; iSegmentEyes < segmentNbEyes; iSegmentEyes++)
                                {
                                    int j = baseSegment + iFrequency * lineNb * 11 * segmentNbEyes + iLine * 11 * segmentNbEyes + iSegment * segmentNbEyes + iSegmentEyes;
                                    // Frequency 1 steps use amplification 1 and modes 3 or 4;
                                    // frequency 2000 steps use amplification 2 and modes 1 or 2.
                                    // Frequency 1 goes out as 0 on the wire.
                                    if (iFrequency == 0)
                                    {
                                        testProcedure.Frequency[j] = 1;
                                        testProcedure.SegmentAmplification[j] = 1;
                                        testProcedure.SegmentMode[j] = 2 + iLine + 1;
                                    }
                                    if (iFrequency == 1)
                                    {
                                        testProcedure.Frequency[j] = 2000;
                                        testProcedure.SegmentAmplification[j] = 2;
                                        testProcedure.SegmentMode[j] = iLine + 1;
                                    }
                                    int segmentNb = iSegment;
                                    if (iSegment == 0)
                                    {
                                        segmentNb = 3;
                                    }
                                    testProcedure.Segment[j] = segmentNb;
                                    if (collectOpt != null && !collectOpt.cbForehead)
                                    {
                                        if (segmentNb == 1 || segmentNb == 2 || segmentNb == 3 || segmentNb == 4)
                                        {
                                            testProcedure.Segment[j] = segmentNb + 15;
                                        }
                                    }
                                    testProcedure.TestType[j] = 4;
                                    testProcedure.Voltage[j] = InvalidVal;
                                    testProcedure.Current[j] = 60;
                                    if (DTUtilsStatic.IsCertificationMode() > 0)
                                    {
                                        testProcedure.Current[j] = 40;

                                    }
                                    testProcedure.Msg[j] = null;
                                    testProcedure.Sound[j] = null;
                                }
                            }
                        }
                    }
                }
                // Test 7: segments 16 to 19, each with three phases of 20 steps; phase 0 runs at
                // current 30, phases 1 and 2 at 60 (40 in certification mode).
                if (test1 == 7)
                {
                    int baseSegment = 0;
                    int lineNb = 4;
                    for (int iLine = 0; iLine < 1; iLine++)
                    {
                        for (int iSegment = 0; iSegment < lineNb; iSegment++)
                        {
                            for (int iCurrentSegment = 0; iCurrentSegment < 3; iCurrentSegment++)
                            {
                                for (int iCounter = 0; iCounter < 20; iCounter++)
                                {
                                    int j = baseSegment + iLine * lineNb * 3 * 20 + iSegment * 3 * 20 + iCurrentSegment * 20 + iCounter;

                                    testProcedure.Frequency[j] = 0;
                                    testProcedure.Segment[j] = iSegment + 1 + 15;
                                    testProcedure.SegmentMode[j] = 2 + iLine + 1;
                                    testProcedure.SegmentAmplification[j] = 1;
                                    testProcedure.TestType[j] = 7;

                                    testProcedure.Voltage[j] = InvalidVal;
                                    testProcedure.Msg[j] = null;
                                    testProcedure.Sound[j] = null;

                                    if (iCurrentSegment == 0)
                                    {
                                        testProcedure.Current[j] = 30;
                                    }
                                    else if (iCurrentSegment == 1 || iCurrentSegment == 2)
                                    {
                                        testProcedure.Current[j] = 60;
                                        if (DTUtilsStatic.IsCertificationMode() > 0)
                                        {
                                            testProcedure.Current[j] = 40;
                                        }
                                        // The first seven steps of phases 1 and 2 alternate in
                                        // pairs, steps 0, 1, 4, 5 inhale and 2, 3, 6 exhale, with
                                        // the same pattern in Sound.
                                        if (iCounter <= 6)
                                        {
                                            testProcedure.Msg[j] = MivoNexContext.Global.GetText("Deep Breathing") ?? "";
                                            if (iCounter % 4 == 0 || iCounter % 4 == 1)
                                            {
                                                testProcedure.Msg[j] += "    " + MivoNexContext.Global.GetText("INHALE 3 sec");
                                            }
                                            else
                                            {
                                                testProcedure.Msg[j] += "    " + MivoNexContext.Global.GetText("EXHALE 3 sec");
                                            }
                                            if (iCounter % 4 == 0 || iCounter % 4 == 1)
                                            {
                                                testProcedure.Sound[j] = "INHALE";
                                            }
                                            else
                                            {
                                                testProcedure.Sound[j] = "EXHALE";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Section D: segments 11 upward at test type 8, each with a rest window, a
                // stimulation window at frequency 10 and a second rest window; tests 10, 12 and 15
                // start after the steps already placed before it.
                if (test1 == 8 || test1 == 9 || test1 == 10 || test1 == 12 || test1 == 15)
                {
                    int baseSegment = 0;
                    bool dual = true;
                    if (test1 == 10 || test1 == 12)
                    {
                        baseSegment = 180;
                    }
                    if (test1 == 15)
                    {
                        baseSegment = 145;
                    }
                    int lineNb = 2;
                    if (test1 == 9 || test1 == 10 || test1 == 12 || test1 == 15)
                    {
                        lineNb = 1;
                    }
                    int segmentNb = 4;
                    if (test1 == 10 || test1 == 15)
                    {
                        segmentNb = 2;
                    }
                    // Tests 12 and 15 use 120 steps per segment with 20-step windows; the others
                    // use 180 steps with 30-step windows.
                    int countAmplitudes = 180;
                    if (test1 == 12 || test1 == 15)
                        countAmplitudes = 120;
                    int countAmplitudes0 = 30;
                    if (test1 == 12 || test1 == 15)
                        countAmplitudes0 = 20;
                    // The QSART_Test15_NonDual setting turns off the parallel second-connection
                    // pattern for test 15.
                    if (MivoNexContext.Global.GetPropBool("REGKEY", "", "QSART_Test15_NonDual", "0") && test1 == 15)
                        dual = false;
                    for (int iType = 0; iType < 1; iType++)
                    {
                        for (int iSegment = 0; iSegment < segmentNb; iSegment++)
                        {
                            for (int iLine = 0; iLine < lineNb; iLine++)
                            {
                                for (int iCounter = 0; iCounter < countAmplitudes; iCounter++)
                                {
                                    int j = baseSegment + iType * segmentNb * lineNb * countAmplitudes + iSegment * lineNb * countAmplitudes + iLine * countAmplitudes + iCounter;
                                    testProcedure.TestType[j] = 8;
                                    testProcedure.Voltage[j] = InvalidVal;
                                    testProcedure.Segment[j] = 10 + iSegment + 1;
                                    testProcedure.SegmentMode[j] = 14 + iType + 1;
                                    testProcedure.Sound[j] = null;
                                    // With two connections in dual mode, the second connection
                                    // takes the mirrored segment (11↔14, 12↔13) with test type
                                    // 100.
                                    if (c == 2 && dual)
                                    {
                                        testProcedure.TestType2[j] = 100;
                                        testProcedure.Voltage2[j] = InvalidVal;
                                        testProcedure.SegmentMode2[j] = testProcedure.SegmentMode[j];
                                        if ((10 + iSegment + 1) == 11)
                                        {
                                            testProcedure.Segment2[j] = 14;
                                        }
                                        if ((10 + iSegment + 1) == 12)
                                        {
                                            testProcedure.Segment2[j] = 13;
                                        }
                                        if ((10 + iSegment + 1) == 13)
                                        {
                                            testProcedure.Segment2[j] = 12;
                                        }
                                        if ((10 + iSegment + 1) == 14)
                                        {
                                            testProcedure.Segment2[j] = 11;
                                        }
                                    }
                                    // First rest window: frequency 2, current 40.
                                    if (iCounter < (countAmplitudes0))
                                    {
                                        testProcedure.Frequency[j] = 2;
                                        testProcedure.Current[j] = 40;
                                        testProcedure.Msg[j] = null;
                                        testProcedure.SegmentAmplification[j] = 1;
                                        if (c == 2 && dual)
                                        {
                                            testProcedure.SegmentMode[j] = 14 + iType + 1;
                                            testProcedure.SegmentMode2[j] = testProcedure.SegmentMode[j];
                                            testProcedure.Frequency2[j] = testProcedure.Frequency[j];
                                            testProcedure.Current2[j] = testProcedure.Current[j];
                                            testProcedure.SegmentAmplification2[j] = testProcedure.SegmentAmplification[j];
                                        }
                                        else
                                        {
                                            // Single-connection rest steps alternate in pairs
                                            // between the mirrored segment with type 100 and the
                                            // own segment with type 8, e.g. counters 0 and 1
                                            // mirrored, 2 and 3 own.
                                            if ((iCounter / 2) % 2 == 0)
                                            {
                                                testProcedure.TestType[j] = 100;
                                                if ((10 + iSegment + 1) == 11)
                                                {
                                                    testProcedure.Segment[j] = 14;
                                                }
                                                if ((10 + iSegment + 1) == 12)
                                                {
                                                    testProcedure.Segment[j] = 13;
                                                }
                                                if ((10 + iSegment + 1) == 13)
                                                {
                                                    testProcedure.Segment[j] = 12;
                                                }
                                                if ((10 + iSegment + 1) == 14)
                                                {
                                                    testProcedure.Segment[j] = 11;
                                                }
                                                testProcedure.SegmentMode[j] = 14 + iType + 1;
                                            }
                                            else
                                            {
                                                testProcedure.TestType[j] = 8;
                                                testProcedure.Segment[j] = 10 + iSegment + 1;
                                                testProcedure.SegmentMode[j] = 14 + iType + 1;
                                            }
                                        }
                                    }
                                    else if (iCounter >= countAmplitudes0 && iCounter < countAmplitudes0 * 2)
                                    {
                                        testProcedure.Frequency[j] = 10;
                                        // Current ramps by 100 per step from counter 30 and is
                                        // capped at 3000, e.g. counter 40 gives 2500; the offset
                                        // is fixed at 30, so with 20-step windows counter 21 gives
                                        // 600.
                                        testProcedure.Current[j] = 1500 + ((iCounter - 30) * 100);
                                        if (testProcedure.Current[j] > 3000)
                                        {
                                            testProcedure.Current[j] = 3000;
                                        }
                                        if (collectOpt != null && collectOpt.cbLowCurrent)
                                        {
                                            testProcedure.Current[j] = 1500;
                                        }
                                        if (DTUtilsStatic.IsCertificationMode() > 0)
                                        {
                                            testProcedure.Current[j] = 300;
                                        }
                                        // The first and last step of the stimulation window drop
                                        // back to 40, after the low-current and certification
                                        // overrides.
                                        if (iCounter == countAmplitudes0 || iCounter == countAmplitudes0 * 2 - 1)
                                        {
                                            testProcedure.Current[j] = 40;   
                                        }
                                        testProcedure.Msg[j] = MivoNexContext.Global.GetText("Stimulation");
                                        testProcedure.SegmentAmplification[j] = 1;
                                        // During stimulation in dual mode the second connection
                                        // runs type 110 at frequency 4 and current 40, keeping its
                                        // segment and mode from earlier.
                                        if (c == 2 && dual)
                                        {
                                            testProcedure.TestType2[j] = 110;
                                            testProcedure.Frequency2[j] = 4;
                                            testProcedure.Current2[j] = 40;
                                            testProcedure.SegmentAmplification2[j] = 1;
                                        }
                                    }
                                    else if (iCounter >= countAmplitudes0 * 2)
                                    {
                                        testProcedure.Frequency[j] = 2;
                                        testProcedure.Current[j] = 40;
                                        testProcedure.Msg[j] = null;
                                        testProcedure.SegmentAmplification[j] = 1;
                                        if (c == 2 && dual)
                                        {
                                            testProcedure.SegmentMode[j] = 14 + iType + 1;
                                            testProcedure.SegmentMode2[j] = testProcedure.SegmentMode[j];
                                            testProcedure.Frequency2[j] = testProcedure.Frequency[j];
                                            testProcedure.Current2[j] = testProcedure.Current[j];
                                            testProcedure.SegmentAmplification2[j] = testProcedure.SegmentAmplification[j];
                                        }
                                        else
                                        {
                                            if ((iCounter / 2) % 2 == 0)
                                            {
                                                testProcedure.TestType[j] = 100;
                                                if ((10 + iSegment + 1) == 11)
                                                {
                                                    testProcedure.Segment[j] = 14;
                                                }
                                                if ((10 + iSegment + 1) == 12)
                                                {
                                                    testProcedure.Segment[j] = 13;
                                                }
                                                if ((10 + iSegment + 1) == 13)
                                                {
                                                    testProcedure.Segment[j] = 12;
                                                }
                                                if ((10 + iSegment + 1) == 14)
                                                {
                                                    testProcedure.Segment[j] = 11;
                                                }
                                                testProcedure.SegmentMode[j] = 14 + iType + 1;
                                            }
                                            else
                                            {
                                                testProcedure.TestType[j] = 8;
                                                testProcedure.Segment[j] = 10 + iSegment + 1;
                                                testProcedure.SegmentMode[j] = 14 + iType + 1;
                                            }
                                        }
                                    }
                                    // Non-dual test 15 still drives the second connection, on the
                                    // neighbouring segment (11↔12, 13↔14) with all other settings
                                    // copied.
                                    if (c == 2 && !dual && test1 == 15)
                                    {
                                        if (testProcedure.Segment[j] == 11) { testProcedure.Segment2[j] = 12; }
                                        if (testProcedure.Segment[j] == 12) { testProcedure.Segment2[j] = 11; }
                                        if (testProcedure.Segment[j] == 13) { testProcedure.Segment2[j] = 14; }
                                        if (testProcedure.Segment[j] == 14) { testProcedure.Segment2[j] = 13; }
                                        testProcedure.SegmentMode2[j] = testProcedure.SegmentMode[j];
                                        testProcedure.Frequency2[j] = testProcedure.Frequency[j];
                                        testProcedure.TestType2[j] = testProcedure.TestType[j];
                                        testProcedure.SegmentAmplification2[j] = testProcedure.SegmentAmplification[j];
                                        testProcedure.Voltage2[j] = testProcedure.Voltage[j];
                                        testProcedure.Current2[j] = testProcedure.Current[j];
                                    }
                                    // The last two steps of the second segment are marked type 105
                                    // on both connections.
                                    if (c == 2 && dual && iCounter >= (countAmplitudes - 2) && iSegment == 1)
                                    {
                                        testProcedure.TestType[j] = 105;
                                        testProcedure.TestType2[j] = 105;
                                    }
                                }
                            }
                        }
                    }
                }
                // Test 13: two modes × three frequencies × 30 steps, all on segment 7 with test
                // type 13.
                if (test1 == 13)
                {
                    int baseSegment = 0;
                    for (int iType = 0; iType < 2; iType++)
                    {
                        for (int iLine = 0; iLine < 3; iLine++)
                        {
                            for (int iSegment = 0; iSegment < 1; iSegment++)
                            {
                                for (int iCounter = 0; iCounter < 30; iCounter++)
                                {
                                    int j = baseSegment + iType * 3 * 30 + iLine * 30 + iSegment * 30 + iCounter;

                                    if (iLine == 0) { testProcedure.Frequency[j] = 10000; }
                                    if (iLine == 1) { testProcedure.Frequency[j] = 50000; }
                                    if (iLine == 2) { testProcedure.Frequency[j] = 100000; }

                                    testProcedure.Segment[j] = 7;
                                    testProcedure.SegmentMode[j] = 2 + iType;
                                    testProcedure.SegmentAmplification[j] = 2;
                                    testProcedure.TestType[j] = 13;
                                    testProcedure.Voltage[j] = InvalidVal;
                                    testProcedure.Current[j] = 60;
                                    // Msg holds "type:line:segment", e.g. "1:2:0", instead of a
                                    // display text.
                                    testProcedure.Msg[j] = iType + ":" + iLine + ":" + iSegment;
                                    testProcedure.Sound[j] = null;
                                }
                            }
                        }
                    }
                }
            }
            else if (test == DTTestType.M1)
            {
                // Test type M1: the total is repeats × amplifications × distances × frequencies ×
                // points, 60 × 2 × 11 × 1 × 2 = 2640 by default; it sets neither duration nor
                // second-connection arrays.
                testProcedure = new DTCollectQHW4TestProcedure();
                int segment = 60;
                int amp = 2;
                int distances = 11;
                int frequency = 1;
                int puntual = 2;

                // These tests shrink M1 to one amplification and five distances, 600 steps.
                if (test1 == 2 || test1 == 7 || test1 == 10 || test1 == 11 || test1 == 12 || test1 == 15)
                {
                    amp = 1;
                    distances = 5;
                }
                if (test1 == 8 || test1 == 9)
                {
                    amp = 2;
                    distances = 5;
                }
                // The HW4_SERVICE_MODE setting 1, 2 or 3 overrides the shape to 11 distances with
                // 10 points per step, 13200 steps, or 79200 steps with six currents in mode 2.
                string serviceMode = MivoNexContext.Global.GetPropString("REGKEY", "", "HW4_SERVICE_MODE", "0");
                if (serviceMode == "1" || serviceMode == "2" || serviceMode == "3")
                {
                    segment = 60;
                    amp = 2;
                    distances = 11;
                    frequency = 1;
                    puntual = 10;
                    if (serviceMode == "2")
                    {
                        amp = 2;
                        frequency = 6;
                    }
                }
                segmentsTotal = segment * amp * distances * frequency * puntual;
                testProcedure.Frequency = new int[segmentsTotal];
                testProcedure.Segment = new int[segmentsTotal];
                testProcedure.SegmentMode = new int[segmentsTotal];
                testProcedure.TestType = new int[segmentsTotal];
                testProcedure.SegmentAmplification = new int[segmentsTotal];
                testProcedure.Voltage = new int[segmentsTotal];
                testProcedure.Current = new int[segmentsTotal];
                testProcedure.Msg = new string[segmentsTotal];
                testProcedure.Sound = new string[segmentsTotal];
                int baseSegment = 0;
                // Service mode 2 sweeps the current 5, 10, 20, 40, 100, 200 over the f loop at
                // each segment, amplification 2 at 50000 and amplification 1 at 0.
                if (serviceMode == "2")
                {
                    for (int s = 0; s < segment; s++)
                    {
                        for (int a = 0; a < amp; a++)
                        {
                            for (int d = 0; d < distances; d++)
                            {
                                for (int f = 0; f < frequency; f++)
                                {
                                    for (int p = 0; p < puntual; p++)
                                    {
                                        int j = baseSegment + s * amp * distances * frequency * puntual +
                                        a * distances * frequency * puntual +
                                        d * frequency * puntual +
                                        f * puntual +
                                        p;
                                        int segmentNb = d;
                                        testProcedure.Segment[j] = segmentNb;
                                        if (collectOpt != null && !collectOpt.cbForehead)
                                        {
                                            if (segmentNb == 1 || segmentNb == 2 || segmentNb == 3 || segmentNb == 4)
                                            {
                                                testProcedure.Segment[j] = segmentNb + 15;
                                            }
                                        }
                                        if (a == 1)
                                        {
                                            testProcedure.SegmentMode[j] = 1;
                                            testProcedure.SegmentAmplification[j] = 2;
                                            testProcedure.Frequency[j] = 50000;
                                        }
                                        else
                                        {
                                            testProcedure.SegmentMode[j] = 4;
                                            testProcedure.SegmentAmplification[j] = 1;
                                            testProcedure.Frequency[j] = 0;
                                        }
                                        testProcedure.TestType[j] = 1001;
                                        testProcedure.Voltage[j] = InvalidVal;
                                        testProcedure.Current[j] = 40;
                                        if (f == 0)
                                        {
                                            testProcedure.Current[j] = 5;
                                        }
                                        if (f == 1)
                                        {
                                            testProcedure.Current[j] = 10;
                                        }
                                        if (f == 2)
                                        {
                                            testProcedure.Current[j] = 20;
                                        }
                                        if (f == 3)
                                        {
                                            testProcedure.Current[j] = 40;
                                        }
                                        if (f == 4)
                                        {
                                            testProcedure.Current[j] = 100;
                                        }
                                        if (f == 5)
                                        {
                                            testProcedure.Current[j] = 200;
                                        }
                                        testProcedure.Msg[j] = null;
                                        testProcedure.Sound[j] = null;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Other modes loop over points in place of frequencies; the index is s × amp ×
                    // distances × puntual + a × distances × puntual + d × puntual + f.
                    for (int s = 0; s < segment; s++)
                    {
                        for (int a = 0; a < amp; a++)
                        {
                            for (int d = 0; d < distances; d++)
                            {
                                for (int f = 0; f < puntual; f++)
                                {
                                    int j = baseSegment + s * amp * distances * puntual +
                                    a * distances * puntual +
                                    d * puntual +
                                    f;
                                    testProcedure.Segment[j] = d;
                                    if (collectOpt != null && !collectOpt.cbForehead)
                                    {
                                        if (d == 1 || d == 2 || d == 3 || d == 4)
                                        {
                                            testProcedure.Segment[j] = d + 15;
                                        }
                                    }
                                    if (a == 1)
                                    {
                                        // For M1 tests 8 and 9 the second amplification uses mode
                                        // 15 at frequency 0, with distances 1 to 4 on segments 11
                                        // to 14.
                                        if (test1 == 8 || test1 == 9)
                                        {
                                            testProcedure.SegmentMode[j] = 15;
                                            testProcedure.SegmentAmplification[j] = 1;
                                            testProcedure.Frequency[j] = 0;
                                            if (d == 1 || d == 2 || d == 3 || d == 4) { testProcedure.Segment[j] = d + 10; }
                                            else if (d == 16 || d == 17 || d == 18 || d == 19) { testProcedure.Segment[j] = d - 5; }
                                        }
                                        else
                                        {
                                            testProcedure.SegmentMode[j] = 1;
                                            testProcedure.SegmentAmplification[j] = 2;
                                            testProcedure.Frequency[j] = 50000;
                                            // Service mode 1 rotates the mode every repetition in
                                            // a cycle of three: 1 (or 4), 14, 20.
                                            if (serviceMode == "1")
                                            {
                                                if (s % 3 == 1)
                                                {
                                                    testProcedure.SegmentMode[j] = 14;
                                                }
                                                else if (s % 3 == 2)
                                                {
                                                    testProcedure.SegmentMode[j] = 20;
                                                }
                                            }
                                            else if (serviceMode == "3")
                                            {
                                                testProcedure.SegmentMode[j] = 4;
                                                testProcedure.SegmentAmplification[j] = 2;
                                                testProcedure.Frequency[j] = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        testProcedure.SegmentMode[j] = 4;
                                        testProcedure.SegmentAmplification[j] = 1;
                                        testProcedure.Frequency[j] = 0;
                                        if (serviceMode == "1")
                                        {
                                            if (s % 3 == 1)
                                            {
                                                testProcedure.SegmentMode[j] = 14;
                                            }
                                            else if (s % 3 == 2)
                                            {
                                                testProcedure.SegmentMode[j] = 20;
                                            }
                                        }
                                    }

                                    // All M1 steps use type 1001 and current 60 (40 in
                                    // certification mode).
                                    testProcedure.TestType[j] = 1001;
                                    testProcedure.Voltage[j] = InvalidVal;
                                    testProcedure.Current[j] = 60;
                                    if (DTUtilsStatic.IsCertificationMode() > 0)
                                    {
                                        testProcedure.Current[j] = 40;
                                    }
                                    testProcedure.Msg[j] = null;
                                    testProcedure.Sound[j] = null;
                                }
                            }
                        }
                    }
                }
            }
            else if (test == DTTestType.M2)
            {
                // Test type M2: 8 frequencies × 6 modes × 3 segments = 144 steps on segments 21 to
                // 23, the reference segments GetCalibrateData looks for.
                testProcedure = new DTCollectQHW4TestProcedure();
                segmentsTotal = 144;
                testProcedure.Frequency = new int[segmentsTotal];
                testProcedure.Segment = new int[segmentsTotal];
                testProcedure.SegmentMode = new int[segmentsTotal];
                testProcedure.TestType = new int[segmentsTotal];
                testProcedure.SegmentAmplification = new int[segmentsTotal];
                testProcedure.Voltage = new int[segmentsTotal];
                testProcedure.Current = new int[segmentsTotal];
                testProcedure.Msg = new string[segmentsTotal];
                testProcedure.Sound = new string[segmentsTotal];
                int baseSegment = 0;
                for (int fs = 0; fs < 8; fs++)
                {
                    for (int m = 0; m < 6; m++)
                    {
                        for (int sto = 0; sto < 3; sto++)
                        {
                            for (int p = 0; p < 1; p++)
                            {
                                // Index is fs × 18 + m × 3 + sto, e.g. fs 2, m 4, sto 1 gives 49:
                                // frequency 2000, mode 9, segment 22.
                                int j = baseSegment +
                                fs * 6 * 3 +
                                m * 3 +
                                sto +
                                p;

                                if (fs == 0) { testProcedure.Frequency[j] = 0; }
                                if (fs == 1) { testProcedure.Frequency[j] = 1000; }
                                if (fs == 2) { testProcedure.Frequency[j] = 2000; }
                                if (fs == 3) { testProcedure.Frequency[j] = 5000; }
                                if (fs == 4) { testProcedure.Frequency[j] = 10000; }
                                if (fs == 5) { testProcedure.Frequency[j] = 50000; }
                                if (fs == 6) { testProcedure.Frequency[j] = 100000; }
                                if (fs == 7) { testProcedure.Frequency[j] = 10; }

                                testProcedure.TestType[j] = 1002;
                                if (fs >= 1) { testProcedure.SegmentAmplification[j] = 2; }
                                else { testProcedure.SegmentAmplification[j] = 2; }
                                // sto only runs to 2, so segments 21, 22 and 23 are used.
                                if (sto == 0) { testProcedure.Segment[j] = 21; }
                                if (sto == 1) { testProcedure.Segment[j] = 22; }
                                if (sto == 2) { testProcedure.Segment[j] = 23; }
                                if (sto == 3) { testProcedure.Segment[j] = 24; }
                                if (m == 0) { testProcedure.SegmentMode[j] = 1; }
                                if (m == 1) { testProcedure.SegmentMode[j] = 2; }
                                if (m == 2) { testProcedure.SegmentMode[j] = 3; }
                                if (m == 3) { testProcedure.SegmentMode[j] = 4; }
                                if (m == 4) { testProcedure.SegmentMode[j] = 9; }
                                if (m == 5) { testProcedure.SegmentMode[j] = 10; }

                                testProcedure.Voltage[j] = InvalidVal;
                                if (fs == 7)
                                {
                                    testProcedure.Current[j] = 1500;
                                }
                                else
                                {
                                    testProcedure.Current[j] = 60;
                                }
                                testProcedure.Msg[j] = null;
                                testProcedure.Sound[j] = null;
                            }
                        }
                    }
                }
            }
            else if (test == DTTestType.M3)
            {
                // Test type M3: 7 frequencies × 6 modes × 14 positions = 588 steps, with index fs
                // × 84 + m × 14 + sto.
                testProcedure = new DTCollectQHW4TestProcedure();
                segmentsTotal = 588;
                testProcedure.Frequency = new int[segmentsTotal];
                testProcedure.Segment = new int[segmentsTotal];
                testProcedure.SegmentMode = new int[segmentsTotal];
                testProcedure.SegmentAmplification = new int[segmentsTotal];
                testProcedure.TestType = new int[segmentsTotal];
                testProcedure.Voltage = new int[segmentsTotal];
                testProcedure.Current = new int[segmentsTotal];
                testProcedure.Msg = new string[segmentsTotal];
                testProcedure.Sound = new string[segmentsTotal];
                int baseSegment = 0;
                for (int fs = 0; fs < 7; fs++)
                {
                    for (int m = 0; m < 6; m++)
                    {
                        for (int sto = 0; sto < 14; sto++)
                        {
                            for (int p = 0; p < 1; p++)
                            {
                                int j = baseSegment +
                                fs * 6 * 14 +
                                m * 14 +
                                sto +
                                p;

                                if (fs == 0) { testProcedure.Frequency[j] = 0; }
                                if (fs == 1) { testProcedure.Frequency[j] = 1000; }
                                if (fs == 2) { testProcedure.Frequency[j] = 5000; }
                                if (fs == 3) { testProcedure.Frequency[j] = 10000; }
                                if (fs == 4) { testProcedure.Frequency[j] = 50000; }
                                if (fs == 5) { testProcedure.Frequency[j] = 100000; }
                                if (fs == 6) { testProcedure.Frequency[j] = 10; }

                                testProcedure.TestType[j] = 1003;
                                if (fs >= 1) { testProcedure.SegmentAmplification[j] = 2; }
                                else { testProcedure.SegmentAmplification[j] = 2; }
                                // Positions 0 to 10 use their own number as segment, 11 to 13 map
                                // to reference segments 21 to 23.
                                if (sto == 11) { testProcedure.Segment[j] = 21; }
                                else if (sto == 12) { testProcedure.Segment[j] = 22; }
                                else if (sto == 13) { testProcedure.Segment[j] = 23; }
                                else if (sto == 14) { testProcedure.Segment[j] = 24; }
                                else { testProcedure.Segment[j] = sto; }
                                
                                if (m == 0) { testProcedure.SegmentMode[j] = 1; }
                                if (m == 1) { testProcedure.SegmentMode[j] = 2; }
                                if (m == 2) { testProcedure.SegmentMode[j] = 3; }
                                if (m == 3) { testProcedure.SegmentMode[j] = 4; }
                                if (m == 4) { testProcedure.SegmentMode[j] = 9; }
                                if (m == 5) { testProcedure.SegmentMode[j] = 10; }

                                testProcedure.Voltage[j] = InvalidVal;
                                if (fs == 6)
                                {
                                    testProcedure.Current[j] = 1500;
                                }
                                else
                                {
                                    testProcedure.Current[j] = 60;
                                }
                                testProcedure.Msg[j] = null;
                                testProcedure.Sound[j] = null;
                            }
                        }
                    }
                }
            }
            else if (test == DTTestType.M4)
            {
                // Test type M4: 4 frequencies × 5 modes × 14 positions = 280 steps, with modes 1,
                // 3, 4, 14 and 20 and index fs × 70 + m × 14 + sto.
                testProcedure = new DTCollectQHW4TestProcedure();
                segmentsTotal = 280;
                testProcedure.Frequency = new int[segmentsTotal];
                testProcedure.Segment = new int[segmentsTotal];
                testProcedure.SegmentMode = new int[segmentsTotal];
                testProcedure.SegmentAmplification = new int[segmentsTotal];
                testProcedure.TestType = new int[segmentsTotal];
                testProcedure.Voltage = new int[segmentsTotal];
                testProcedure.Current = new int[segmentsTotal];
                testProcedure.Msg = new string[segmentsTotal];
                testProcedure.Sound = new string[segmentsTotal];
                int baseSegment = 0;
                for (int fs = 0; fs < 4; fs++)
                {
                    for (int m = 0; m < 5; m++)
                    {
                        for (int sto = 0; sto < 14; sto++)
                        {
                            for (int p = 0; p < 1; p++)
                            {
                                int j = baseSegment +
                                fs * 5 * 14 +
                                m * 14 +
                                sto +
                                p;

                                if (fs == 0) { testProcedure.Frequency[j] = 0; }
                                if (fs == 1) { testProcedure.Frequency[j] = 2000; }
                                if (fs == 2)            { testProcedure.Frequency[j] = 50000; }
                                if (fs == 3)            { testProcedure.Frequency[j] = 10; }

                                testProcedure.TestType[j] = 1003;
                                if (fs >= 1) { testProcedure.SegmentAmplification[j] = 2; }
                                else { testProcedure.SegmentAmplification[j] = 2; }
                                if (sto == 11) { testProcedure.Segment[j] = 21; }
                                else if (sto == 12) { testProcedure.Segment[j] = 22; }
                                else if (sto == 13) { testProcedure.Segment[j] = 23; }
                                else if (sto == 14) { testProcedure.Segment[j] = 14; }
                                else { testProcedure.Segment[j] = sto; }

                                if (m == 0) { testProcedure.SegmentMode[j] = 1; }
                                if (m == 1) { testProcedure.SegmentMode[j] = 3; }
                                if (m == 2) { testProcedure.SegmentMode[j] = 4; }
                                if (m == 3) { testProcedure.SegmentMode[j] = 14; }
                                if (m == 4) { testProcedure.SegmentMode[j] = 20; }

                                testProcedure.Voltage[j] = InvalidVal;
                                if (fs == 3)
                                {
                                    testProcedure.Current[j] = 1500;
                                }
                                else
                                {
                                    testProcedure.Current[j] = 60;
                                }
                                testProcedure.Msg[j] = null;
                                testProcedure.Sound[j] = null;
                            }
                        }
                    }
                }
            }

            // Null when the test type matched no branch; callers such as DoCollectCycle then send
            // no settings.
            return testProcedure;
        }
    }
}
