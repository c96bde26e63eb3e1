/*
 * Holds the step timing of a data collection test for several test types and turns it into a
 * DTnTestProcedure tree stored on the collect options. Init reads the device's test type and
 * index, registry flags and option values, switches steps on or off and adjusts prepare and
 * duration fields, and for the arterial-vascular type also pushes start times and durations
 * through DTCollectBroker.SetCollectParam. For the ANS, training-assessment and HRV health-risk
 * types, start and end times are not stored but derived by the getter chain: each step starts at
 * the end of the closest earlier enabled step plus its own prepare time. Arterial-vascular start
 * times are plain fields that Init computes. BuildTestProcedure, called at the end of Init and
 * again by Finalise, reads these fields and getters, so any change to them must happen before it
 * runs; Finalise stamps the rebuilt procedure with curentTime and saves it as JSON on the device's
 * measurement info.
 */
using System;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.UI.Collect
{
    public class DTCollectBrokerTestSetting
    {
        /// <summary>
        /// Set to 1 at the very start of Init, before the null-device check, so it changes even
        /// when Init returns early; nothing else in this class reads or writes it.
        /// </summary>
        public int Status;
        #region test settings
        /// <summary>
        /// On by default, but the arterial-vascular branch of Init clears it along with every other
        /// av_ step flag and turns it back on for indexes 1, 2, 3, 5, 6, 7 and 8, so index 4 runs
        /// without it.
        /// </summary>
        public bool av_RestingRight = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int av_RestingRight_prepare;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_RestingRight_duration = 120;
        /// <summary>
        /// The starting time in seconds.
        /// </summary>
        public int av_RestingRight_start = 0;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int av_RestingLeft_prepare = 3000;
        /// <summary>
        /// The start time of the next step in seconds.
        /// </summary>
        public int av_RestingLeft_start0 = 120;
        /// <summary>
        /// The starting time in seconds.
        /// </summary>
        public int av_RestingLeft_start = 3120;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_RestingLeft_duration = 120;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int av_Standing_prepare = 20;
        /// <summary>
        /// The starting time in seconds.
        /// </summary>
        public int av_Standing_start = 140;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_Standing_duration = 120;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int av_DeepBreathing_prepare = 20;
        /// <summary>
        /// The starting time in seconds.
        /// </summary>
        public int av_DeepBreathing_start = 140;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_DeepBreathing_duration = 120;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int av_Exercise_prepare = 20;
        /// <summary>
        /// The starting time in seconds.
        /// </summary>
        public int av_Exercise_start = 0;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_Exercise_duration = 180;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int av_PostExercise_prepare = 15;
        /// <summary>
        /// The starting time in seconds.
        /// </summary>
        public int av_PostExercise_start = 0;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_PostExercise_duration = 120;
        /// <summary>
        /// The starting time in seconds.
        /// </summary>
        public int av_PAT_start0 = 260;
        /// <summary>
        /// The prepare time(Ending PAT1) in seconds.
        /// </summary>
        public int av_PAT_prepare1 = 3000;
        /// <summary>
        /// The prepare time(Ending PAT2) in seconds.
        /// </summary>
        public int av_PAT_prepare2 = 3000;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_PAT_duration1 = 60;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_PAT_duration2 = 180;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int av_PAT_duration3 = 120;

        /// <summary>
        /// These av_ flags start off and are only switched on by Init's arterial-vascular branch
        /// according to CDevice.Test1; BuildTestProcedure adds one item per set flag, except
        /// av_PAT, which adds three.
        /// </summary>
        public bool av_RestingLeft = false;
        public bool av_Standing = false;
        public bool av_DeepBreathing = false;
        public bool av_Exercise = false;
        public bool av_PostExercise = false;
        public bool av_PAT = false;

        /// <summary>
        /// Init's arterial-vascular branch sets this back to 110 on each run, so a value changed
        /// between calls does not survive Init.
        /// </summary>
        public int av_BP_ex_time = 110;
        /// <summary>
        /// True only when Init sees test index 8 together with chBP above 0 and chBPType 3 or 4; it
        /// is recomputed on each arterial-vascular Init.
        /// </summary>
        public bool av_KneeCuff = false;

        /// <summary>
        /// Init never changes this flag, so the ANS resting step is built unless a caller clears
        /// it; it starts at 0 while ans_Resting_prepare keeps its default of 0, and
        /// ans_Resting_duration stays -1 until Init copies collectOptions.duration into it.
        /// </summary>
        public bool ans_Resting = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ans_Resting_prepare;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ans_Resting_duration = -1;
        /// <summary>
        /// Cleared by Init only for test index 4, where its prepare and duration are also zeroed;
        /// when off, the Valsalva, Standing and SitStand start chains skip over the deep-breathing
        /// window.
        /// </summary>
        public bool ans_DB = true;
        /// <summary>
        /// Set by Init from two registry flags, custom taking precedence: 2 for custom, 1 for
        /// short, otherwise it is left as it was, so Init never resets it to 0. Only the value 1
        /// changes behaviour, cutting prepares to 20 seconds and the default Valsalva and SitStand
        /// durations; 2 takes the same paths as 0 in Init.
        /// </summary>
        public int ans_prepare_time_type = 0;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ans_DB_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ans_DB_duration = 60;
        /// <summary>
        /// Cleared by Init only for test index 3, together with its prepare and duration, so
        /// Standing and SitStand then start after deep breathing.
        /// </summary>
        public bool ans_Valsalva = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ans_Valsalva_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ans_Valsalva_duration = 90;
        /// <summary>
        /// Init never clears this; its prepare becomes 60 seconds when the ab_tilt_table option is
        /// "1" and the prepare mode is not 1, and its procedure item is labelled Tilt when the
        /// collectoptions string contains ab_tilt_table=1.
        /// </summary>
        public bool ans_Standing = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ans_Standing_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ans_Standing_duration = 120;
        /// <summary>
        /// Off by default and switched on by Init only for ANS test index 2; Init never switches it
        /// back off. Its duration defaults to 240, and mode 1 cuts an unchanged 240 to 120.
        /// </summary>
        public bool ans_SitStand = false;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ans_SitStand_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ans_SitStand_duration = 240;

        /// <summary>
        /// The training-assessment resting step has no preparation by default, so it runs from 0
        /// for ta_Resting_duration seconds; that duration stays -1 until Init copies
        /// collectOptions.duration into it.
        /// </summary>
        public bool ta_Resting = true;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ta_Resting_duration = -1;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ta_Resting_prepare = 0;
        /// <summary>
        /// Init's training-assessment branch does not touch this flag, so the standing step stays
        /// on from this default; Init does reset its prepare to 15 and its duration to 120.
        /// </summary>
        public bool ta_Standing = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ta_Standing_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ta_Standing_duration = 120;
        /// <summary>
        /// Init overrides this default and turns it on only for training-assessment indexes 2, 3
        /// and 4; Init also replaces the prepare and duration below with 15 and 120.
        /// </summary>
        public bool ta_Squats15 = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ta_Squats15_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ta_Squats15_duration = 60;
        /// <summary>
        /// Enabled by Init only for indexes 3 and 4; Init then sets its duration to 150 and its
        /// prepare to 15, replacing the 60 and 30 below.
        /// </summary>
        public bool ta_Squats45 = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ta_Squats45_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ta_Squats45_duration = 60;
        /// <summary>
        /// Enabled by Init only for index 4, with a duration of 120 and a prepare of 15 replacing
        /// these defaults.
        /// </summary>
        public bool ta_Valsalva = true;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int ta_Valsalva_prepare = 30;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int ta_Valsalva_duration = 90;

        /// <summary>
        /// HRV health-risk resting starts at 0 with no preparation; its duration stays -1 until
        /// Init copies collectOptions.duration into it, using 300 when that value is not positive.
        /// </summary>
        public bool hr_Resting = true;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int hr_Resting_duration = -1;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int hr_Resting_prepare = 0;
        /// <summary>
        /// Off by default; Init's HRV health-risk branch always turns it on and resets its duration
        /// to 300 and its prepare to 0, so it starts exactly when resting ends.
        /// </summary>
        public bool hr_SitStand = false;
        /// <summary>
        /// The duration in seconds.
        /// </summary>
        public int hr_SitStand_duration = 300;
        /// <summary>
        /// The prepare time in seconds.
        /// </summary>
        public int hr_SitStand_prepare = 0;
        #endregion

        #region gets
        /// <summary>
        /// The ANS getters form a chain: each step's start0 is where the previous enabled step
        /// ends, start adds the step's own prepare, and end adds its duration. With Init's defaults
        /// and 240 seconds of resting, resting ends at 240, deep breathing runs 270 to 330,
        /// Valsalva 360 to 450 and Standing 480 to 600.
        /// </summary>
        public int ans_Resting_start0 { get { return 0; } }
        public int ans_Resting_start { get { return ans_Resting_start0 + ans_Resting_prepare; } }
        public int ans_Resting_end { get { return ans_Resting_start + ans_Resting_duration; } }

        /// <summary>
        /// Deep breathing follows the resting end without checking ans_Resting, so a disabled
        /// resting step still shifts it by ans_Resting_prepare plus ans_Resting_duration.
        /// </summary>
        public int ans_DB_start0 { get { return ans_Resting_end; } }
        public int ans_DB_start { get { return ans_DB_start0 + ans_DB_prepare; } }
        public int ans_DB_end { get { return ans_DB_start + ans_DB_duration; } }

        /// <summary>
        /// Falls back to the resting end when deep breathing is off; for ANS index 4 Init clears
        /// ans_DB, so with 240 seconds of resting Valsalva starts at 240 + 30 = 270.
        /// </summary>
        public int ans_Valsalva_start0 { get { return ans_DB ? ans_DB_end : ans_Resting_end; } }
        public int ans_Valsalva_start { get { return ans_Valsalva_start0 + ans_Valsalva_prepare; } }
        public int ans_Valsalva_end { get { return ans_Valsalva_start + ans_Valsalva_duration; } }

        /// <summary>
        /// Walks back through Valsalva, deep breathing and resting to the latest enabled step; for
        /// index 3 (Valsalva off) with 240 seconds of resting, Standing starts at 330 + 30 = 360
        /// and ends at 480.
        /// </summary>
        public int ans_Standing_start0 { get { return ans_Valsalva ? ans_Valsalva_end : (ans_DB ? ans_DB_end : ans_Resting_end); } }
        public int ans_Standing_start { get { return ans_Standing_start0 + ans_Standing_prepare; } }
        public int ans_Standing_end { get { return ans_Standing_start + ans_Standing_duration; } }

        /// <summary>
        /// Extends the same fallback one step further; for ANS index 2 with the defaults, SitStand
        /// starts at 600 + 30 = 630 and ends at 870 after 240 seconds.
        /// </summary>
        public int ans_SitStand_start0 { get { return ans_Standing ? ans_Standing_end : (ans_Valsalva ? ans_Valsalva_end : (ans_DB ? ans_DB_end : ans_Resting_end)); } }
        public int ans_SitStand_start { get { return ans_SitStand_start0 + ans_SitStand_prepare; } }
        public int ans_SitStand_end { get { return ans_SitStand_start + ans_SitStand_duration; } }

        /// <summary>
        /// Training-assessment timeline, built like the ANS chain. With the values Init sets and
        /// 240 seconds of resting: Standing runs 255 to 375, Squats15 390 to 510, Squats45 525 to
        /// 675 and Valsalva 690 to 810.
        /// </summary>
        public int ta_Resting_start0 { get { return 0; } }
        public int ta_Resting_start { get { return ta_Resting_start0 + ta_Resting_prepare; } }
        public int ta_Resting_end { get { return ta_Resting_start + ta_Resting_duration; } }

        /// <summary>
        /// Standing starts at the resting end without checking ta_Resting.
        /// </summary>
        public int ta_Standing_start0 { get { return ta_Resting_end; } }
        public int ta_Standing_start { get { return ta_Standing_start0 + ta_Standing_prepare; } }
        public int ta_Standing_end { get { return ta_Standing_start + ta_Standing_duration; } }

        /// <summary>
        /// Squats15 falls back to the resting end when standing is off.
        /// </summary>
        public int ta_Squats15_start0 { get { return ta_Standing ? ta_Standing_end : ta_Resting_end; } }
        public int ta_Squats15_start { get { return ta_Squats15_start0 + ta_Squats15_prepare; } }
        public int ta_Squats15_end { get { return ta_Squats15_start + ta_Squats15_duration; } }

        /// <summary>
        /// Each later step takes the end of the nearest earlier step whose flag is set, ending the
        /// search at resting.
        /// </summary>
        public int ta_Squats45_start0 { get { return ta_Squats15 ? ta_Squats15_end : (ta_Standing ? ta_Standing_end : ta_Resting_end); } }
        public int ta_Squats45_start { get { return ta_Squats45_start0 + ta_Squats45_prepare; } }
        public int ta_Squats45_end { get { return ta_Squats45_start + ta_Squats45_duration; } }

        /// <summary>
        /// Valsalva's fallback covers all three earlier optional steps; because Init enables steps
        /// cumulatively, index 4 resolves to the Squats45 end, 675 in the example above.
        /// </summary>
        public int ta_Valsalva_start0 { get { return ta_Squats45 ? ta_Squats45_end : (ta_Squats15 ? ta_Squats15_end : (ta_Standing ? ta_Standing_end : ta_Resting_end)); } }
        public int ta_Valsalva_start { get { return ta_Valsalva_start0 + ta_Valsalva_prepare; } }
        public int ta_Valsalva_end { get { return ta_Valsalva_start + ta_Valsalva_duration; } }

        /// <summary>
        /// HRV health-risk timeline with resting from 0 and sit-stand directly after it; with
        /// Init's 300-second default, resting ends at 300 and sit-stand runs 300 to 600.
        /// </summary>
        public int hr_Resting_start0 { get { return 0; } }
        public int hr_Resting_start { get { return hr_Resting_start0 + hr_Resting_prepare; } }
        public int hr_Resting_end { get { return hr_Resting_start + hr_Resting_duration; } }

        public int hr_SitStand_start0 { get { return hr_Resting_end; } }
        public int hr_SitStand_start { get { return hr_SitStand_start0 + hr_SitStand_prepare; } }
        public int hr_SitStand_end { get { return hr_SitStand_start + hr_SitStand_duration; } }
        #endregion

        /// <summary>
        /// Configures the step flags and timings from the device's test type and index and from the
        /// collect options, then rebuilds the procedure. It returns right after setting Status when
        /// CDevice is null. The ANS, training-assessment, HRV health-risk and arterial-vascular
        /// branches dereference collectOptions, so it must not be null there. Fields are adjusted
        /// in place and several flags are only ever set, so calling Init again on one instance
        /// keeps changes from earlier calls.
        /// </summary>
        public void Init(DTCDevice CDevice, DTDOCollectOptBase collectOptions, int curentTime = 0)
        {
            Status = 1;
            DTCollectBrokerTestSetting ts = this;
            if (CDevice == null) return;
            // CDevice.Test picks the branch, and CDevice.Test1 is the number that selects which
            // steps of that test run.
            DTTestType dttestType = CDevice.Test;
            int dtTestIndex = CDevice.Test1;
            if (dttestType == DTTestType.ANS)
            {
                // Custom is checked first, so when both registry flags are on, the mode is 2, not
                // 1.
                if (MivoNexContext.Global.GetPropBool("REGKEY", "", "COLLECT_AB_PREPARE_TIME_CUSTOM", "N"))
                {
                    ans_prepare_time_type = 2;
                }
                else if (MivoNexContext.Global.GetPropBool("REGKEY", "", "COLLECT_AB_PREPARE_TIME_SHORT", "Y"))
                {
                    ans_prepare_time_type = 1;
                }
                // Prepares are reset to 30 on every ANS Init before the mode and tilt rules apply,
                // so values from an earlier call do not carry over.
                ans_DB_prepare = 30;
                ans_Valsalva_prepare = 30;
                ans_Standing_prepare = 30;
                ans_SitStand_prepare = 30;
                // Mode 1 gives 20-second prepares and ignores the tilt option; otherwise an
                // ab_tilt_table value of "1" stretches only the standing prepare to 60.
                if(ans_prepare_time_type == 1)
                {
                    ans_DB_prepare = 20;
                    ans_Valsalva_prepare = 20;
                    ans_Standing_prepare = 20;
                    ans_SitStand_prepare = 20;
                }
                else if((collectOptions?.param?["ab_tilt_table"]?.ToString() ?? "") == "1") ans_Standing_prepare = 60;
                // Option values replace the default durations only when they reach a floor: 60
                // seconds for deep breathing and Valsalva, 120 for standing and sit-stand. For
                // example, an ab_valsalva_time of "45" keeps 90, while "75" sets 75; a value
                // converted to the 0 fallback of DSConvert.ToInt is also ignored.
                if(collectOptions?.param != null)
                {
                    if (DSConvert.ToInt(collectOptions.param["ab_deepbreathing_time"]?.ToString() ?? "", 0) >= 60)
                        ans_DB_duration = DSConvert.ToInt(collectOptions.param["ab_deepbreathing_time"]?.ToString() ?? "", 0);
                    if (DSConvert.ToInt(collectOptions.param["ab_valsalva_time"]?.ToString() ?? "", 0) >= 60)
                        ans_Valsalva_duration = DSConvert.ToInt(collectOptions.param["ab_valsalva_time"]?.ToString() ?? "", 0);
                    if (DSConvert.ToInt(collectOptions.param["ab_standing_time"]?.ToString() ?? "", 0) >= 120)
                        ans_Standing_duration = DSConvert.ToInt(collectOptions.param["ab_standing_time"]?.ToString() ?? "", 0);
                    if (DSConvert.ToInt(collectOptions.param["ab_sittingstanding_time"]?.ToString() ?? "", 0) >= 120)
                        ans_SitStand_duration = DSConvert.ToInt(collectOptions.param["ab_sittingstanding_time"]?.ToString() ?? "", 0);
                }
                // Index 2 adds the sit-stand step, index 3 drops Valsalva and index 4 drops deep
                // breathing, each removal zeroing that step's prepare and duration as well.
                if (dtTestIndex == 2)
                {
                    ans_SitStand = true;
                }
                if (dtTestIndex == 3 || dtTestIndex == 4)
                {
                    if (dtTestIndex == 3)
                    {
                        ans_Valsalva = false;
                        ans_Valsalva_duration = 0;
                        ans_Valsalva_prepare = 0;
                    }
                    if (dtTestIndex == 4)
                    {
                        ans_DB = false;
                        ans_DB_duration = 0;
                        ans_DB_prepare = 0;
                    }
                }
                // In mode 1 the Valsalva and sit-stand durations are shortened only when they
                // still equal 90 and 240, so any other value is left alone. An option value of
                // exactly 90 or 240 is cut too.
                if (ans_prepare_time_type == 1 && ans_Valsalva_duration == 90) ans_Valsalva_duration = 60;
                if (ans_prepare_time_type == 1 && ans_SitStand_duration == 240) ans_SitStand_duration = 120;
                // A non-positive collectOptions.duration is replaced by 180 in mode 1 or 240
                // otherwise and written back to the options; a positive value is kept. That value
                // becomes the resting duration, so it drives every later ANS start time.
                if (collectOptions.duration <= 0 && ans_prepare_time_type == 1)
                    collectOptions.duration = 180;
                else if (collectOptions.duration <= 0)
                    collectOptions.duration = 240;
                double duration = collectOptions.duration;
                // The cast truncates any fractional seconds.
                ans_Resting_duration = (int)duration;
            }
            else if (dttestType == DTTestType.TrainingAssessment)
            {
                // This branch sets ans_Standing, not ta_Standing; ta_Standing keeps its field
                // value, which defaults to true.
                ans_Standing = true;
                // Optional steps are cleared first and then enabled cumulatively by index: 2 adds
                // Squats15, 3 also adds Squats45, and 4 adds Valsalva as well; any other index
                // keeps only resting and standing.
                ta_Squats15 = false;
                ta_Squats45 = false;
                ta_Valsalva = false;
                if (dtTestIndex == 2)
                {
                    ta_Squats15 = true;
                }
                if (dtTestIndex == 3)
                {
                    ta_Squats15 = true;
                    ta_Squats45 = true;
                }
                if (dtTestIndex == 4)
                {
                    ta_Squats15 = true;
                    ta_Squats45 = true;
                    ta_Valsalva = true;
                }
                // A non-positive duration becomes 240 and is written back; the fixed prepares and
                // durations below replace the field defaults on every call.
                if (collectOptions.duration <= 0)
                    collectOptions.duration = 240;
                double duration = collectOptions.duration;
                ta_Resting_duration = (int)duration;
                ta_Standing_duration = 120;
                ta_Standing_prepare = 15;
                ta_Squats15_duration = 120;
                ta_Squats15_prepare = 15;
                ta_Squats45_duration = 150;
                ta_Squats45_prepare = 15;
                ta_Valsalva_duration = 120;
                ta_Valsalva_prepare = 15;
            }
            else if (DTTestType.ExerciseReserve == dttestType)
            {
                //nothing, since rules are too much
            }
            else if (dttestType == DTTestType.HRVHealthRisk)
            {
                // A non-positive duration becomes 300 and is written back to the options before it
                // becomes the resting duration.
                if (collectOptions.duration <= 0)
                    collectOptions.duration = 300;
                double duration = collectOptions.duration;
                hr_Resting_duration = (int)duration;
                hr_SitStand = true;
                hr_SitStand_duration = 300;
                hr_SitStand_prepare = 0;
            }
            else if (dttestType == DTTestType.ArterialVascular)
            {
                // All step flags are cleared first, so only the steps picked by the index below
                // run; start fields are not reset, so any start not recomputed here keeps its
                // field default.
                av_RestingRight = false;
                av_RestingLeft = false;
                av_Standing = false;
                av_PAT = false;
                av_DeepBreathing = false;
                av_Exercise = false;
                av_PostExercise = false;
                // An empty DSHashtable is created when param is null, so the collectoptions lookup
                // below has a table to read.
                if(collectOptions.param == null) collectOptions.param = new DSHashtable();
                // When the collectoptions string contains bp_measurement_mode=2, both resting
                // windows are set to 210 seconds; this runs before the index branches because
                // their start times are built from av_RestingRight_duration.
                if((collectOptions.param["collectoptions"]?.ToString() ?? "").IndexOf("bp_measurement_mode=2") >= 0)
                {
                    av_RestingRight_duration = 210;
                    av_RestingLeft_duration = 210;
                }
                // Index 1 runs right-side resting only, from 0 for av_RestingRight_duration
                // seconds.
                if (dtTestIndex == 1)
                {
                    av_RestingRight = true;
                }
                // Standing starts after right resting plus its prepare: 0 + 120 + 20 = 140, or 230
                // with bp_measurement_mode=2.
                if (dtTestIndex == 2)
                {
                    av_RestingRight = true;
                    av_Standing = true;
                    av_Standing_start = av_RestingRight_start + av_RestingRight_duration + av_Standing_prepare;
                }
                // PAT starts when standing ends, 140 + 120 = 260 with the defaults, and
                // BuildTestProcedure then places PAT1 at 260 + 3000 = 3260.
                if (dtTestIndex == 3)
                {
                    av_RestingRight = true;
                    av_Standing = true;
                    av_Standing_start = av_RestingRight_start + av_RestingRight_duration + av_Standing_prepare;
                    av_PAT = true;
                    av_PAT_start0 = av_Standing_start + av_Standing_duration;
                }
                // Deep breathing follows right resting: 0 + 120 + 20 = 140.
                if (dtTestIndex == 5)
                {
                    av_RestingRight = true;
                    av_DeepBreathing = true;
                    av_DeepBreathing_start = av_RestingRight_start + av_RestingRight_duration + av_DeepBreathing_prepare;
                }
                // Left resting begins one prepare after right resting ends: start0 = 120 and start
                // = 120 + 3000 = 3120, which match the field defaults; with 210-second resting
                // they become 210 and 3210.
                if (dtTestIndex == 8)
                {                    
                    av_RestingRight = true;
                    av_RestingLeft = true;
                    av_RestingLeft_start0 = av_RestingRight_start + av_RestingRight_duration;
                    av_RestingLeft_start = av_RestingLeft_start0 + av_RestingLeft_prepare;
                }
                // Standing and then deep breathing: standing at 140, deep breathing at 140 + 120 +
                // 20 = 280.
                if (dtTestIndex == 6)
                {
                    av_RestingRight = true;
                    av_Standing = true;
                    av_Standing_start = av_RestingRight_start + av_RestingRight_duration + av_Standing_prepare;
                    av_DeepBreathing = true;
                    av_DeepBreathing_start = av_Standing_start + av_Standing_duration + av_DeepBreathing_prepare;
                }
                // When chBP is above 0 and chBPType is 3 or 4, exercise follows right resting
                // directly at 0 + 120 + 20 = 140, and post-exercise starts at 140 + 180 + 15 =
                // 335. Otherwise left resting is inserted first: it starts at 3120, exercise at
                // 3120 + 120 + 20 = 3260 and post-exercise at 3260 + 180 + 15 = 3455.
                if (dtTestIndex == 7)
                {
                    av_RestingRight = true;
                    av_Exercise = true;
                    if (collectOptions.chBP > 0 && (collectOptions.chBPType == 3 || collectOptions.chBPType == 4))
                    {
                        av_RestingLeft = false;
                        av_Exercise_start = av_RestingRight_start + av_RestingRight_duration + av_Exercise_prepare;
                        av_PostExercise_start = av_Exercise_start + av_Exercise_duration + av_PostExercise_prepare;
                    }
                    else
                    {
                        av_RestingLeft = true;
                        av_RestingLeft_start0 = av_RestingRight_start + av_RestingRight_duration;
                        av_RestingLeft_start = av_RestingLeft_start0 + av_RestingLeft_prepare;
                        av_Exercise_start = av_RestingLeft_start + av_RestingLeft_duration + av_Exercise_prepare;
                        av_PostExercise_start = av_Exercise_start + av_Exercise_duration + av_PostExercise_prepare;
                    }
                }
                // Post-exercise always mirrors exercise, so it is on only for index 7.
                av_PostExercise = av_Exercise;
                // Index 4 runs PAT alone from time 0 with no first prepare, so PAT1 covers 0 to
                // 60, PAT2 starts at 0 + 60 + 3000 = 3060 and PAT3 at 3060 + 180 = 3240.
                if (dtTestIndex == 4)
                {
                    av_PAT = true;
                    av_PAT_start0 = 0;
                    av_PAT_prepare1 = 0;
                }

                // Each enabled step's start time and length are written through
                // DTCollectBroker.SetCollectParam under its own keys; the PTime keys receive
                // durations, while the PAT keys receive av_PAT_start0 and the two prepare values
                // rather than step starts.
                if (av_RestingRight)
                {
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "RestingRight_StartTime", av_RestingRight_start);
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "RestingRight_PTime", av_RestingRight_duration);
                }
                if (av_RestingLeft)
                {
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "RestingLeft_StartTime", av_RestingLeft_start);
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "RestingLeft_PTime", av_RestingLeft_duration);
                }
                if (av_Standing)
                {
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "Standing_StartTime", av_Standing_start);
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "Standing_PTime", av_Standing_duration);
                }
                if (av_DeepBreathing)
                {
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "DeepBreathing_StartTime", av_DeepBreathing_start);
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "DeepBreathing_PTime", av_DeepBreathing_duration);
                }
                if (av_PAT)
                {
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "PAT_StartTime", av_PAT_start0);
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "PAT_PTime1", av_PAT_prepare1);
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "PAT_PTime2", av_PAT_prepare2);
                }
                if (av_Exercise)
                {
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "Exercise_StartTime", av_Exercise_start);
                    DTCollectBroker.SetCollectParam(collectOptions, CDevice, "Exercise_PTime", av_Exercise_duration);
                    if (av_PostExercise)
                    {
                        DTCollectBroker.SetCollectParam(collectOptions, CDevice, "Exercise_Reaction_StartTime", av_PostExercise_start);
                        DTCollectBroker.SetCollectParam(collectOptions, CDevice, "Exercise_Reaction_PTime", av_PostExercise_duration);
                    }
                }
                // collectOptions.duration is raised to at least the right-resting length: 0
                // becomes 120, or 210 with bp_measurement_mode=2, and larger values are kept.
                if (collectOptions.duration < av_RestingRight_duration)
                {
                    collectOptions.duration = av_RestingRight_duration;
                }
                av_BP_ex_time = 110;
                av_KneeCuff = collectOptions.chBP > 0 && (collectOptions.chBPType == 3 || collectOptions.chBPType == 4) && dtTestIndex == 8;
            }
            // Every path past the null-device check ends here, so collectOptions.TestProcedure is
            // rebuilt from the fields just set; for ExerciseReserve and unrecognised types the
            // build returns null and leaves TestProcedure as it was.
            BuildTestProcedure(CDevice, collectOptions, curentTime);
        }

        /// <summary>
        /// Has an empty body, so calling it changes neither these settings nor the options.
        /// </summary>
        public void Update(DTCDevice CDevice, DTDOCollectOptBase collectOptions, int curentTime = 0)
        {
        }
        /// <summary>
        /// Rebuilds the procedure from the current fields, which also replaces
        /// collectOptions.TestProcedure, sets the root's ActualDuration to curentTime and stores it
        /// as a JSON string in CDevice.S.measurementinfo.testprocedure. Only HRV health-risk, ANS,
        /// training-assessment and arterial-vascular tests are saved; other types build null or are
        /// filtered out, and the stored value stays unchanged. CDevice.Test is read directly here,
        /// so CDevice must not be null.
        /// </summary>
        public void Finalise(DTCDevice CDevice, DTDOCollectOptBase collectOptions, int curentTime = 0)
        {
            IDTTestProcedure testProcedure = BuildTestProcedure(CDevice, collectOptions, curentTime);
            DTTestType dttestType = CDevice.Test;
            if(testProcedure != null && testProcedure is DTnTestProcedure && (
                dttestType == DTTestType.HRVHealthRisk || dttestType == DTTestType.ANS || dttestType == DTTestType.TrainingAssessment || dttestType == DTTestType.ArterialVascular
                ))
            {
                // Only the root's ActualDuration changes; the items keep the planned times copied
                // into their Actual fields at build time.
                DTnTestProcedure ntp = (DTnTestProcedure)testProcedure;
                ntp.ActualDuration = curentTime;
                CDevice.S.measurementinfo.testprocedure = ntp == null ? null : DSJson.ToJsonString(ntp.ToHashtable());
            }
        }
        
        /// <summary>
        /// Builds a fresh procedure tree for the device's test type, stores it in
        /// collectOptions.TestProcedure and returns it. The root gets Type 2 and the test code, and
        /// each enabled step becomes a child item whose actual start and duration begin equal to
        /// the planned ones. Returns null for a null device, for HRVStressTest after clearing
        /// TestProcedure, and for ExerciseReserve and unrecognised types. It only reads fields and
        /// getters, so Init must run first for its durations to appear.
        /// </summary>
        public IDTTestProcedure BuildTestProcedure(DTCDevice CDevice, DTDOCollectOptBase collectOptions, int curentTime = 0)
        {
            DTCollectBrokerTestSetting ts = this;
            if (CDevice == null) return null;
            DTTestType dttestType = CDevice.Test;
            int dtTestIndex = CDevice.Test1;
            if (dttestType == DTTestType.HRVStressTest)
            {
                collectOptions.TestProcedure = null;
                return null;
            }
            if (dttestType == DTTestType.ANS)
            {
                // compleTime adds each step's prepare plus its duration, with no prepare added for
                // resting; with the 240-second example it is 240 + 30 + 60 + 30 + 90 + 30 + 120 =
                // 600, the Standing end time.
                double compleTime = 0;
                DTnTestProcedure testProcedure = new DTnTestProcedure() { Type = 2, Code = "ANS" };

                if (ts.ans_Resting)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 2, Code = "Resting", Name = GetText("Resting"), StartTime = ts.ans_Resting_start, Duration = ts.ans_Resting_duration };
                    // A resting step longer than 120 seconds, with chBP above 0 and not 3 or 19,
                    // loses its first 30 seconds but keeps its end: 240 seconds from 0 becomes 210
                    // seconds from 30, and compleTime then adds 210.
                    if(np.Duration > 120 && collectOptions != null && collectOptions.chBP > 0 && collectOptions?.chBP != 3 && collectOptions?.chBP != 19)
                    {
                        np.StartTime += 30;
                        np.Duration -= 30;
                    }
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ans_DB)
                {
                    compleTime += ts.ans_DB_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "DeepBreathing", Name = GetText("Deep Breathing"), StartTime = ts.ans_DB_start, Duration = ts.ans_DB_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ans_Valsalva)
                {
                    compleTime += ts.ans_Valsalva_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Valsalva", Name = GetText("Valsalva"), StartTime = ts.ans_Valsalva_start, Duration = ts.ans_Valsalva_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ans_Standing)
                {
                    compleTime += ts.ans_Standing_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Standing", Name = GetText("Standing"), StartTime = ts.ans_Standing_start, Duration = ts.ans_Standing_duration };
                    // The label comes from the collectoptions string containing ab_tilt_table=1,
                    // while Init's 60-second prepare reads the separate ab_tilt_table entry; the
                    // item's code stays Standing either way.
                    if ((DSConvert.GetString(collectOptions?.param?["collectoptions"]))?.IndexOf("ab_tilt_table=1") >= 0)
                        np.Name = GetText("Tilt");
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ans_SitStand)
                {
                    compleTime += ts.ans_SitStand_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "VitalityTest", Name = GetText("Vitality Test"), StartTime = ts.ans_SitStand_start, Duration = ts.ans_SitStand_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                testProcedure.Duration = compleTime;
                collectOptions.TestProcedure = testProcedure;
                return testProcedure;
            }
            else if (dttestType == DTTestType.TrainingAssessment)
            {
                // Same pattern as ANS; with the getter example the total is 240 + 135 + 135 + 165
                // + 135 = 810, the Valsalva end time.
                double compleTime = 0;
                DTnTestProcedure testProcedure = new DTnTestProcedure() { Type = 2, Code = "TrainingAssessment" };

                if (ts.ta_Resting)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 2, Code = "Resting", Name = GetText("Resting"), StartTime = ts.ta_Resting_start, Duration = ts.ta_Resting_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ta_Standing)
                {
                    compleTime += ts.ta_Standing_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Standing", Name = GetText("Standing"), StartTime = ts.ta_Standing_start, Duration = ts.ta_Standing_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ta_Squats15)
                {
                    compleTime += ts.ta_Squats15_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Squats15", Name = GetText("Squats") + " 15", StartTime = ts.ta_Squats15_start, Duration = ts.ta_Squats15_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ta_Squats45)
                {
                    compleTime += ts.ta_Squats45_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Squats45", Name = GetText("Squats") + " 45", StartTime = ts.ta_Squats45_start, Duration = ts.ta_Squats45_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.ta_Valsalva)
                {
                    compleTime += ts.ta_Valsalva_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Valsalva", Name = GetText("Valsalva"), StartTime = ts.ta_Valsalva_start, Duration = ts.ta_Valsalva_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                testProcedure.Duration = compleTime;
                collectOptions.TestProcedure = testProcedure;
                return testProcedure;
            }
            else if(dttestType == DTTestType.ExerciseReserve)
            {
                return null;
            }
            else if (dttestType == DTTestType.HRVHealthRisk)
            {
                // Sums the durations plus the sit-stand prepare; with Init's defaults that is 300
                // + 0 + 300 = 600.
                double compleTime = 0;
                DTnTestProcedure testProcedure = new DTnTestProcedure() { Type = 2, Code = "HRVHealthRisk" };

                if (ts.hr_Resting)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 2, Code = "HRVResting", Name = GetText("Resting"), StartTime = ts.hr_Resting_start, Duration = ts.hr_Resting_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (ts.hr_SitStand)
                {
                    compleTime += ts.hr_SitStand_prepare;
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "VitalityTest", Name = GetText("Vitality Test"), StartTime = ts.hr_SitStand_start, Duration = ts.hr_SitStand_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                testProcedure.Duration = compleTime;
                collectOptions.TestProcedure = testProcedure;
                return testProcedure;
            }
            else if (dttestType == DTTestType.ArterialVascular)
            {
                // Unlike the other types, compleTime here sums durations only, without prepares or
                // the gaps between steps, and items are added in a fixed order that does not
                // follow their start times. For index 7 with left resting the total is 120 + 120 +
                // 180 + 120 = 540, although post-exercise ends at 3455 + 120 = 3575.
                double compleTime = 0;
                DTnTestProcedure testProcedure = new DTnTestProcedure() { Type = 2, Code = "ArterialVascular" };
                if (av_RestingRight)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 2, Code = "RestingRight", Name = GetText("Resting") + " " + GetText("Right"), StartTime = av_RestingRight_start, Duration = av_RestingRight_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (av_Standing)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Standing", Name = GetText("Standing"), StartTime = av_Standing_start, Duration = av_Standing_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (av_DeepBreathing)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "DeepBreathing", Name = GetText("Deep") + " " + GetText("Breathing"), StartTime = av_DeepBreathing_start, Duration = av_DeepBreathing_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (av_RestingLeft)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "RestingLeft", Name = GetText("Resting") + " " + GetText("Left"), StartTime = av_RestingLeft_start, Duration = av_RestingLeft_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (av_Exercise)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "Exercise", Name = GetText("Exercise"), StartTime = av_Exercise_start, Duration = av_Exercise_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                if (av_PostExercise)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 1, Code = "PostExercise", Name = GetText("Post") + " " + GetText("Exercise"), StartTime = av_PostExercise_start, Duration = av_PostExercise_duration };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                // PAT expands into three consecutive items laid out from av_PAT_start0: PAT1 after
                // prepare1, PAT2 after PAT1 plus prepare2, and PAT3 directly after PAT2. For index
                // 3 they start at 3260, 6320 and 6500.
                if (av_PAT)
                {
                    DTnTestProcedure np = new DTnTestProcedure() { Type = 2, Code = "PAT1", Name = GetText("PAT") + "1", StartTime = av_PAT_start0 + av_PAT_prepare1, Duration = av_PAT_duration1 };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                    np = new DTnTestProcedure() { Type = 1, Code = "PAT2", Name = GetText("PAT") + "2", StartTime = av_PAT_start0 + av_PAT_prepare1 + av_PAT_duration1 + av_PAT_prepare2, Duration = av_PAT_duration2 };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                    np = new DTnTestProcedure() { Type = 2, Code = "PAT3", Name = GetText("PAT") + "3", StartTime = av_PAT_start0 + av_PAT_prepare1 + av_PAT_duration1 + av_PAT_prepare2 + av_PAT_duration2, Duration = av_PAT_duration3 };
                    np.ActualStartTime = np.StartTime;
                    np.ActualDuration = np.Duration;
                    testProcedure.Items.Add(np);
                    compleTime += np.Duration;
                }
                testProcedure.Duration = compleTime;
                collectOptions.TestProcedure = testProcedure;
                return testProcedure;
            }
            // Reached by any test type without a branch above; collectOptions.TestProcedure is
            // left untouched.
            return null;
        }

        /// <summary>
        /// Get the text in current language
        /// </summary>
        /// <param name="s">the text</param>
        /// <returns>the text in current language</returns>
        public string GetText(string s) { return MivoNexContext.Global.GetText(s); }
    }
}
