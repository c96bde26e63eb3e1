/*
 * Defines the sleep-study result model. DTDOSleepEvent adds heart-rate, systolic pressure, SpO2
 * and respiration summaries to a trend event. DTDOSleepResult adds sleep durations, SpO2 band
 * durations, change-event counts and quality levels, plus named access to per-annotation summaries
 * and raw trend arrays. Almost every named property is a thin wrapper over a keyed getter or
 * setter such as GetParam, GetDataArray or the summary lookups, so the values are held wherever
 * those keep them rather than in fields here. The scalar HR, BP, SpO2 and respiration setters
 * create their summary object on first write. XML export writes the base output first and then
 * hands the builder to DTDOResultXML for the sleep part.
 */
using System.Collections.Generic;
using System.Linq;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib1.DO.Results
{
    /// <summary>
    /// Общие параметры за "событие"
    /// </summary>
    public class DTDOSleepEvent : DTDOTrendEvent
    {
        /// <summary>
        /// Creates an event tagged with the sleep category.
        /// </summary>
        public DTDOSleepEvent()
        {
            // The base constructor has already run at this point, so this value replaces any
            // category it assigned.
            ChCatType = DTChCatType.Sleep;
        }

        #region HR

        /// <summary>
        /// Heart-rate summary, read and written through the parameter slot keyed by HR_HeartRate.
        /// The Average, Min and Max wrappers below all go through this property, so they share that
        /// one slot.
        /// </summary>
        public DTDOTrendSummaryParam HR
        {
            get { return GetParam(DTDOTrendParamType.HR_HeartRate); }
            set { SetParam(DTDOTrendParamType.HR_HeartRate, value); }
        }
        public double HR_Average
        {
            get { return DSConvert.ToDouble(HR?.Average); }
            set
            {
                // The first write to any of the three HR values creates the summary with its type
                // and bpm units. For example, setting HR_Min on an empty event yields a summary
                // whose Average and Max keep their defaults. The next line reads HR again, so it
                // relies on GetParam returning the object that SetParam just stored.
                if (HR == null) { HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" }; }
                HR.Average = value;
            }
        }
        public double HR_Min
        {
            get { return DSConvert.ToDouble(HR?.Min); }
            set
            {
                // Same lazy creation as in HR_Average; whichever of the three setters runs first
                // creates the summary.
                if (HR == null) { HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" }; }
                HR.Min = value;
            }
        }
        public double HR_Max
        {
            get { return DSConvert.ToDouble(HR?.Max); }
            set
            {
                // Same lazy creation; once the summary exists, only Max is overwritten here.
                if (HR == null) { HR = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.HR_HeartRate, Units = "bpm" }; }
                HR.Max = value;
            }
        }

        #endregion

        #region BP

        /// <summary>
        /// Systolic pressure summary in the slot keyed by BP_Sys, shared by the three BPSys
        /// wrappers below.
        /// </summary>
        public DTDOTrendSummaryParam BPSys
        {
            get { return GetParam(DTDOTrendParamType.BP_Sys); }
            set { SetParam(DTDOTrendParamType.BP_Sys, value); }
        }
        public double BPSys_Average
        {
            get { return DSConvert.ToDouble(BPSys?.Average); }
            set
            {
                // Unlike HR, SpO2 and respiration, the systolic summary is created with only its
                // ParamType, so its Units stay at whatever the type's default is.
                if (BPSys == null) { BPSys = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.BP_Sys }; }
                BPSys.Average = value;
            }
        }
        public double BPSys_Min
        {
            get { return DSConvert.ToDouble(BPSys?.Min); }
            set
            {
                // Lazy creation as in BPSys_Average, again without units.
                if (BPSys == null) { BPSys = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.BP_Sys }; }
                BPSys.Min = value;
            }
        }
        public double BPSys_Max
        {
            get { return DSConvert.ToDouble(BPSys?.Max); }
            set
            {
                // Lazy creation as in BPSys_Average; only Max is written.
                if (BPSys == null) { BPSys = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.BP_Sys }; }
                BPSys.Max = value;
            }
        }

        #endregion

        #region SpO2

        /// <summary>
        /// Oxygen saturation summary in the slot keyed by SpO2, shared by the three SpO2 wrappers
        /// below.
        /// </summary>
        public DTDOTrendSummaryParam SpO2
        {
            get { return GetParam(DTDOTrendParamType.SpO2); }
            set { SetParam(DTDOTrendParamType.SpO2, value); }
        }
        public double SpO2_Average
        {
            get { return DSConvert.ToDouble(SpO2?.Average); }
            set
            {
                // The first SpO2 write creates the summary in percent units; the re-read of SpO2
                // afterwards depends on GetParam returning the stored instance.
                if (SpO2 == null) { SpO2 = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.SpO2, Units = "%" }; }
                SpO2.Average = value;
            }
        }
        public double SpO2_Min
        {
            get { return DSConvert.ToDouble(SpO2?.Min); }
            set
            {
                // Same lazy creation as SpO2_Average.
                if (SpO2 == null) { SpO2 = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.SpO2, Units = "%" }; }
                SpO2.Min = value;
            }
        }
        public double SpO2_Max
        {
            get { return DSConvert.ToDouble(SpO2?.Max); }
            set
            {
                // Same lazy creation as SpO2_Average; only Max is written.
                if (SpO2 == null) { SpO2 = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.SpO2, Units = "%" }; }
                SpO2.Max = value;
            }
        }

        #endregion

        #region RespRate

        /// <summary>
        /// Respiration summary in the slot keyed by Resp_Rate, shared by the three wrappers below.
        /// </summary>
        public DTDOTrendSummaryParam RespRate
        {
            get { return GetParam(DTDOTrendParamType.Resp_Rate); }
            set { SetParam(DTDOTrendParamType.Resp_Rate, value); }
        }
        public double RespRate_Average
        {
            get { return DSConvert.ToDouble(RespRate?.Average); }
            set
            {
                // The first respiration write creates the summary with r/min units before Average
                // is stored.
                if (RespRate == null) { RespRate = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.Resp_Rate, Units = "r/min" }; }
                RespRate.Average = value;
            }
        }
        public double RespRate_Min
        {
            get { return DSConvert.ToDouble(RespRate?.Min); }
            set
            {
                // Same lazy creation as RespRate_Average.
                if (RespRate == null) { RespRate = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.Resp_Rate, Units = "r/min" }; }
                RespRate.Min = value;
            }
        }
        public double RespRate_Max
        {
            get { return DSConvert.ToDouble(RespRate?.Max); }
            set
            {
                // Same lazy creation as RespRate_Average; only Max is written.
                if (RespRate == null) { RespRate = new DTDOTrendSummaryParam() { ParamType = DTDOTrendParamType.Resp_Rate, Units = "r/min" }; }
                RespRate.Max = value;
            }
        }

        #endregion

    }

    /// <summary>
    /// Sleep study result. It holds sleep totals as public fields and exposes named wrappers over
    /// the keyed summary and data-array lookups.
    /// </summary>
    public class DTDOSleepResult : DTDOTrendResult
    {
        public double Duration_Sleep;

        /// <summary>
        /// Dispose does not reset Duration_Sleep or Duration_InTheBed, so both keep their values
        /// across a reset.
        /// </summary>
        public double Duration_InTheBed;

        /// <summary>
        /// Durations for each 5-point SpO2 band, from 95–100 down to 70–75, with the bounds given
        /// by the field names. Dispose resets all six to 0.
        /// </summary>
        public double SpO2_95_100_Duration;
        public double SpO2_90_95_Duration;
        public double SpO2_85_90_Duration;
        public double SpO2_80_85_Duration;
        public double SpO2_75_80_Duration;
        public double SpO2_70_75_Duration;

        /// <summary>
        /// Counts of SpO2 change events, one counter per threshold named in the field (5, 10, 15);
        /// Dispose resets all three.
        /// </summary>
        public int SpO2_5_Change_Events;
        public int SpO2_10_Change_Events;
        public int SpO2_15_Change_Events;

        /// <summary>
        /// Sleep quality aggregates (total, maximum, average); Dispose zeroes all three.
        /// </summary>
        public double SleepQualityLevel_Total;
        public double SleepQualityLevel_Max;
        public double SleepQualityLevel_Average;

        public DTDOSleepResult() : base()
        {
            // Runs after base(), so this type tag replaces any the base constructor set.
            this.type = DTDOResultType.DTDOSleepResult;

            // Starts with an empty whole-period sleep summary. It goes through the AllPeriod
            // setter into EntirePeriod, so the AllPeriod getter's cast has an object to return on
            // a freshly built result.
            AllPeriod = new DTDOSleepSummarySegment();
        }


        /// <summary>
        /// Вывод в XML
        /// </summary>
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            // Accumulates the output; DSStringBuilder is assigned from a string, appended to with
            // +=, and returned as the method's string.
            DSStringBuilder s = "";

            // A null or empty test code falls back to "SLEEP", and this substituted code is what
            // both the base output and the sleep section receive.
            if (testCode == "" || testCode == null) { testCode = "SLEEP"; }

            var p = this;
            if (p != null)
            {
                // Base output is written first, with only the test code and output mode passed on,
                // so the sleep-specific part follows it.
                s += base.ToXML(testCode, output_mode);


                // ToXMLSleepResult receives the builder that already holds the base output, along
                // with this result and the inherited step value. s is replaced by the builder it
                // returns, so whatever that call returns is the final text.
                s = DTDOResultXML.ToXMLSleepResult(testCode, output_mode, this, step, s);

            }

            return s;
        }

        /// <summary>
        /// Обнуляем набор параметров, готовим к обработке
        /// </summary>
        public override void Dispose()
        {
            // Inherited counters and timing are zeroed first, then this class's own totals; the
            // base reset runs only after all of them.
            RRCount = 0;
            StartTime = 0;
            Duration = 0;
            Duration_BadData = 0;

            // All six SpO2 band durations go back to 0.
            SpO2_95_100_Duration = 0;
            SpO2_90_95_Duration = 0;
            SpO2_85_90_Duration = 0;
            SpO2_80_85_Duration = 0;
            SpO2_75_80_Duration = 0;
            SpO2_70_75_Duration = 0;

            // Change-event counters restart from 0.
            SpO2_5_Change_Events = 0;
            SpO2_10_Change_Events = 0;
            SpO2_15_Change_Events = 0;


            // Quality aggregates restart from 0.
            SleepQualityLevel_Total = 0;
            SleepQualityLevel_Max = 0;
            SleepQualityLevel_Average = 0;

            // Hands over to the base reset once the sleep-specific fields are cleared.
            base.Dispose();
        }

        #region All

        /// <summary>
        /// Обобщённый параметр сна за период
        /// </summary>
        public DTDOSleepSummaryEvent AllPeriod
        {
            // Casts the stored whole-period object. If EntirePeriod holds any other type the cast
            // throws InvalidCastException, while null passes through as null.
            get { return (DTDOSleepSummaryEvent)EntirePeriod; }
            set { EntirePeriod = value; }
        }

        #endregion


        #region Episodes

        /// <summary>
        /// Функция доступа к обобщённому параметру
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <returns></returns>
        public DTDOSleepSummaryEvent GetSleepEventSummary(DTAnnotationType annotation_type)
        {
            // Event summaries are looked up by annotation type together with a fixed kind, so
            // every named event accessor below shares this lookup with DTDOSleepSummaryEvent as
            // that kind.
            var trend_event_type = DTDOTrendEventType.DTDOSleepSummaryEvent;

            // The cast turns a null lookup result into null but throws if the stored object is of
            // another type.
            return (DTDOSleepSummaryEvent)GetTrendEventSummary(annotation_type, trend_event_type);

        }
        /// <summary>
        /// Функция доступа к обобщённому параметру
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <returns></returns>
        public DTDOSleepSummarySegment GetSleepSegmentSummary(DTAnnotationType annotation_type)
        {
            // Segment summaries use the same pattern as events, with DTDOSleepSummarySegment as
            // the fixed kind.
            var trend_segment_type = DTDOTrendSegmentType.DTDOSleepSummarySegment;

            // The cast behaves as in GetSleepEventSummary: null stays null, and a mismatched type
            // throws.
            return (DTDOSleepSummarySegment)GetTrendSegmentSummary(annotation_type, trend_segment_type);

        }

        /// <summary>
        /// Задаём обобщённый параметр
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <param name="v"></param>
        public void SetSleepEventSummary(DTAnnotationType annotation_type, DTDOSleepSummaryEvent v)
        {
            // Writes use the same fixed kind as GetSleepEventSummary, so a value set here is found
            // again by that getter with the same annotation type.
            var trend_event_type = DTDOTrendEventType.DTDOSleepSummaryEvent;

            SetTrendEventSummary(annotation_type, trend_event_type, v);
        }
        /// <summary>
        /// Задаём обобщённый параметр
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <param name="v"></param>
        public void SetSleepSegmentSummary(DTAnnotationType annotation_type, DTDOSleepSummarySegment v)
        {
            // Pairs with GetSleepSegmentSummary through the same segment kind and annotation key.
            var trend_segment_type = DTDOTrendSegmentType.DTDOSleepSummarySegment;

            SetTrendSegmentSummary(annotation_type, trend_segment_type, v);
        }

        #endregion

        #region Episodes - function accesse

        #region Sleep event - apnea, hypopnea, K-complex 

        /// <summary>
        /// Апноэ
        /// </summary>
        public DTDOSleepSummaryEvent Apnea
        {
            // Each event accessor maps one annotation type to the event-summary lookup. Apnea, its
            // obstructive and central forms, and the three hypopnea forms are six separate keys,
            // and nothing here combines them.
            get { return GetSleepEventSummary(DTAnnotationType.Sleep_Apnea); }
            set { SetSleepEventSummary(DTAnnotationType.Sleep_Apnea, value); }
        }

        /// <summary>
        /// Гиппопноэ
        /// </summary>
        public DTDOSleepSummaryEvent Hypopnea
        {
            get { return GetSleepEventSummary(DTAnnotationType.Sleep_Hypopnea); }
            set { SetSleepEventSummary(DTAnnotationType.Sleep_Hypopnea, value); }
        }

        /// <summary>
        /// Обструктивное апноэ
        /// </summary>
        public DTDOSleepSummaryEvent ApneaObstructive
        {
            // Kept apart from Apnea and ApneaCentral by its own annotation key.
            get { return GetSleepEventSummary(DTAnnotationType.Sleep_ApneaObstructive); }
            set { SetSleepEventSummary(DTAnnotationType.Sleep_ApneaObstructive, value); }
        }

        /// <summary>
        /// ЦентрАпноэ 
        /// </summary>
        public DTDOSleepSummaryEvent ApneaCentral
        {
            get { return GetSleepEventSummary(DTAnnotationType.Sleep_ApneaCentral); }
            set { SetSleepEventSummary(DTAnnotationType.Sleep_ApneaCentral, value); }
        }

        /// <summary>
        /// Обструктивная гиппопноэ
        /// </summary>
        public DTDOSleepSummaryEvent HypopneaObstructive
        {
            // Kept apart from Hypopnea and HypopneaCentral by its own annotation key.
            get { return GetSleepEventSummary(DTAnnotationType.Sleep_HypopneaObstructive); }
            set { SetSleepEventSummary(DTAnnotationType.Sleep_HypopneaObstructive, value); }
        }

        /// <summary>
        /// Центральная гиппопноэ
        /// </summary>
        public DTDOSleepSummaryEvent HypopneaCentral
        {
            get { return GetSleepEventSummary(DTAnnotationType.Sleep_HypopneaCentral); }
            set { SetSleepEventSummary(DTAnnotationType.Sleep_HypopneaCentral, value); }
        }

        /// <summary>
        /// К-комплекс
        /// </summary>
        public DTDOSleepSummaryEvent KComplex
        {
            // EEG annotation types are stored as the same event-summary kind as the breathing
            // events.
            get { return GetSleepEventSummary(DTAnnotationType.EEG_KComplex); }
            set { SetSleepEventSummary(DTAnnotationType.EEG_KComplex, value); }
        }

        /// <summary>
        /// Сонное веретено
        /// </summary>
        public DTDOSleepSummaryEvent SleepSpindle
        {
            // Uses the EEG annotation key, like KComplex.
            get { return GetSleepEventSummary(DTAnnotationType.EEG_SleepSpindle); }
            set { SetSleepEventSummary(DTAnnotationType.EEG_SleepSpindle, value); }
        }

        /// <summary>
        /// ТетаРитм
        /// </summary>
        public DTDOSleepSummaryEvent ThetaRhythm
        {
            get { return GetSleepEventSummary(DTAnnotationType.EEG_ThetaRhythm); }
            set { SetSleepEventSummary(DTAnnotationType.EEG_ThetaRhythm, value); }
        }

        /// <summary>
        /// Храп
        /// </summary>
        public DTDOSleepSummaryEvent Snoring
        {
            // Snoring uses its own sleep annotation key.
            get { return GetSleepEventSummary(DTAnnotationType.Sleep_Snoring); }
            set { SetSleepEventSummary(DTAnnotationType.Sleep_Snoring, value); }
        }
        /// <summary>
        /// Глубокие десатурации кислорода
        /// </summary>
        public DTDOSleepSummaryEvent OxygenDesaturation
        {
            // Desaturation uses a key without the Sleep_ or EEG_ prefix but goes through the same
            // event lookup.
            get { return GetSleepEventSummary(DTAnnotationType.OxygenDesaturation); }
            set { SetSleepEventSummary(DTAnnotationType.OxygenDesaturation, value); }
        }
        #endregion

        #region Sleep segment

        /// <summary>
        /// Человек не спит
        /// </summary>
        public DTDOSleepSummarySegment NotSleeping
        {
            // Segment accessors use the segment lookup. Sleep, SleepOther, SleepNREM and the four
            // NREM phases are separate keys, and none is derived from the others here.
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_NotSleeping); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_NotSleeping, value); }
        }

        /// <summary>
        /// Пробуждение
        /// </summary>
        public DTDOSleepSummarySegment SleepAwakening
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_Awakening); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_Awakening, value); }
        }

        /// <summary>
        /// Быстрый сон - отдельный статус
        /// </summary>
        public DTDOSleepSummarySegment SleepREM
        {
            // REM is kept under its own key, apart from the NREM entries.
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_REM); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_REM, value); }
        }

        /// <summary>
        /// Сон
        /// </summary>
        public DTDOSleepSummarySegment Sleep
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_General); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_General, value); }
        }

        /// <summary>
        /// Сон, без указания фаз
        /// </summary>
        public DTDOSleepSummarySegment SleepOther
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_Other); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_Other, value); }
        }

        /// <summary>
        /// Обобщённый медленный сон - все фазы
        /// </summary>
        public DTDOSleepSummarySegment SleepNREM
        {
            // This general NREM entry is stored independently of the per-phase NREM1–NREM4 entries
            // below.
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_NREM); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_NREM, value); }
        }

        /// <summary>
        /// Медленный сон фаза 1
        /// </summary>
        public DTDOSleepSummarySegment SleepNREM1
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_NREM1); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_NREM1, value); }
        }

        /// <summary>
        /// Медленный сон фаза 2
        /// </summary>
        public DTDOSleepSummarySegment SleepNREM2
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_NREM2); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_NREM2, value); }
        }

        /// <summary>
        /// Медленный сон фаза 3
        /// </summary>
        public DTDOSleepSummarySegment SleepNREM3
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_NREM3); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_NREM3, value); }
        }


        /// <summary>
        /// Медленный сон фаза 4
        /// </summary>
        public DTDOSleepSummarySegment SleepNREM4
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Sleep_NREM4); }
            set { SetSleepSegmentSummary(DTAnnotationType.Sleep_NREM4, value); }
        }

        /// <summary>
        /// Деятельность - Расслабление
        /// </summary>
        public DTDOSleepSummarySegment ActivityRelax
        {
            // Activity annotation types are also stored as sleep summary segments, through the
            // same segment lookup as the sleep phases.
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_Relax); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_Relax, value); }
        }

        /// <summary>
        /// Деятельность - Стресс
        /// </summary>
        public DTDOSleepSummarySegment ActivityStress
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_Stress); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_Stress, value); }
        }

        /// <summary>
        /// Деятельность - Повседневная
        /// </summary>
        public DTDOSleepSummarySegment ActivityDaily
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_Daily); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_Daily, value); }
        }

        /// <summary>
        /// Деятельность - Физическое восстановление
        /// </summary>
        public DTDOSleepSummarySegment ActivityPhysicalRecovery
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_PhysicalRecovery); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_PhysicalRecovery, value); }
        }

        /// <summary>
        /// Деятельность - Физическая
        /// </summary>
        public DTDOSleepSummarySegment ActivityPhysical
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_Physical); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_Physical, value); }
        }

        /// <summary>
        /// Деятельность - Медленная
        /// </summary>
        public DTDOSleepSummarySegment ActivitySlow
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_Slow); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_Slow, value); }
        }
        /// <summary>
        /// Деятельность - Быстрая
        /// </summary>
        public DTDOSleepSummarySegment ActivityFast
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_Fast); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_Fast, value); }
        }

        /// <summary>
        /// Деятельность - Очень быстрая
        /// </summary>
        public DTDOSleepSummarySegment ActivityVeryFast
        {
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_VeryFast); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_VeryFast, value); }
        }

        /// <summary>
        /// Деятельность - Прочая
        /// </summary>
        public DTDOSleepSummarySegment ActivityOther
        {
            // Catch-all activity entry, under its own key like the others.
            get { return GetSleepSegmentSummary(DTAnnotationType.Activity_Other); }
            set { SetSleepSegmentSummary(DTAnnotationType.Activity_Other, value); }
        }




        #endregion

        #endregion


        #region Access

        /// <summary>
        /// Raw per-parameter data arrays, keyed by trend parameter type. Getters return whatever
        /// GetDataArray holds for the key, and setters pass the list to SetDataArray for that key.
        /// </summary>
        public IList<double> Data_Sleep_Quality
        {
            get { return GetDataArray(DTDOTrendParamType.Sleep_Quality); }
            set { SetDataArray(DTDOTrendParamType.Sleep_Quality, value); }
        }

        /// <summary>
        /// Uses the same HR_HeartRate key as DTDOSleepEvent.HR, but through the data-array
        /// accessors rather than the summary-parameter slot.
        /// </summary>
        public IList<double> Data_HR
        {
            get { return GetDataArray(DTDOTrendParamType.HR_HeartRate); }
            set { SetDataArray(DTDOTrendParamType.HR_HeartRate, value); }
        }

        /// <summary>
        /// Stage values come back as doubles, like every other array here.
        /// </summary>
        public IList<double> Data_Sleep_Stage
        {
            get { return GetDataArray(DTDOTrendParamType.Sleep_Stage); }
            set { SetDataArray(DTDOTrendParamType.Sleep_Stage, value); }
        }

        public IList<double> Data_Sleep_Events
        {
            get { return GetDataArray(DTDOTrendParamType.Sleep_Events); }
            set { SetDataArray(DTDOTrendParamType.Sleep_Events, value); }
        }

        /// <summary>
        /// Keyed by SpO2, the same key used for the event's SpO2 summary slot.
        /// </summary>
        public IList<double> Data_SpO2
        {
            get { return GetDataArray(DTDOTrendParamType.SpO2); }
            set { SetDataArray(DTDOTrendParamType.SpO2, value); }
        }

        public IList<double> Data_RespRate
        {
            get { return GetDataArray(DTDOTrendParamType.Resp_Rate); }
            set { SetDataArray(DTDOTrendParamType.Resp_Rate, value); }
        }

        public IList<double> Data_BodyPosition
        {
            get { return GetDataArray(DTDOTrendParamType.Sleep_BodyPosition); }
            set { SetDataArray(DTDOTrendParamType.Sleep_BodyPosition, value); }
        }

        /// <summary>
        /// Keyed by BP_Sys, the same key as the event's systolic summary.
        /// </summary>
        public IList<double> Data_BPSys
        {
            get { return GetDataArray(DTDOTrendParamType.BP_Sys); }
            set { SetDataArray(DTDOTrendParamType.BP_Sys, value); }
        }

        public IList<double> Data_Relaxation
        {
            // Exposed under the name Relaxation but keyed by HRV_RelaxationIndex, which is the key
            // any direct GetDataArray call must use for the same array.
            get { return GetDataArray(DTDOTrendParamType.HRV_RelaxationIndex); }
            set { SetDataArray(DTDOTrendParamType.HRV_RelaxationIndex, value); }
        }


        #endregion
    }

}
