using System;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Proc.ResultProcess;
using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Lib1.DO.Results
{
	// Результат нейроперегонки ----------------------------------------------
    /// <summary>
    /// Результат нейроперегонки
    /// </summary>
	// ----------------------------------------------
	public class DTDONeuroFeedbackResult : DTDOBaseResult
	{
        /// <summary>
        /// Дельта-ритм ЭЭГ
        /// </summary>
        public double delta;

        /// <summary>
        /// Тета-ритм ЭЭГ
        /// </summary>
        public double theta;

        /// <summary>
        /// Альфа-ритм ЭЭГ
        /// </summary>
        public double alpha;

        /// <summary>
        /// Лоу-бета-ритм ЭЭГ
        /// </summary>
        public double lobeta;

        /// <summary>
        /// Бета-ритм ЭЭГ
        /// </summary>
        public double beta;

        /// <summary>
        /// Хай-бета-ритм ЭЭГ
        /// </summary>
        public double hibeta;

        /// <summary>
        /// Гамма-ритм ЭЭГ
        /// </summary>
        public double gamna;

        /// <summary>
        /// Полный диапазон волн ЭЭГ
        /// </summary>
        public double total;

        /// <summary>
        /// Нижняя граница доверительного интервала дельта-ритма ЭЭГ
        /// </summary>
        public double deltaL;

        /// <summary>
        /// Нижняя граница доверительного интервала тета-ритма ЭЭГ
        /// </summary>
        public double thetaL;

        /// <summary>
        /// Нижняя граница доверительного интервала альфа-ритма ЭЭГ
        /// </summary>
        public double alphaL;

        /// <summary>
        /// Нижняя граница доверительного интервала лоу-бета-ритма ЭЭГ
        /// </summary>
        public double lobetaL;

        /// <summary>
        /// Нижняя граница доверительного интервала бета-ритма ЭЭГ
        /// </summary>
        public double betaL;

        /// <summary>
        /// Нижняя граница доверительного интервала хай-бета-ритма ЭЭГ
        /// </summary>
        public double hibetaL;

        /// <summary>
        /// Нижняя граница доверительного интервала гамма-ритма ЭЭГ
        /// </summary>
        public double gamnaL;

        /// <summary>
        /// Нижняя граница доверительного интервала для полного диапазона волн ЭЭГ
        /// </summary>
        public double totalL;

        /// <summary>
        /// Верхняя граница доверительного интервала дельта-ритма ЭЭГ
        /// </summary>
        public double deltaH;

        /// <summary>
        /// Верхняя граница доверительного интервала тета-ритма ЭЭГ
        /// </summary>
        public double thetaH;

        /// <summary>
        /// Верхняя граница доверительного интервала альфа-ритма ЭЭГ
        /// </summary>
        public double alphaH;

        /// <summary>
        /// Верхняя граница доверительного интервала лоу-бета-ритма ЭЭГ
        /// </summary>
        public double lobetaH;

        /// <summary>
        /// Верхняя граница доверительного интервала бета-ритма ЭЭГ
        /// </summary>
        public double betaH;

        /// <summary>
        /// Верхняя граница доверительного интервала хай-бета-ритма ЭЭГ
        /// </summary>
        public double hibetaH;

        /// <summary>
        /// Верхняя граница доверительного интервала гамма-ритма ЭЭГ
        /// </summary>
        public double gamnaH;

        /// <summary>
        /// Верхняя граница доверительного интервала для полного диапазона волн ЭЭГ
        /// </summary>
        public double totalH;

        /// <summary>
        /// Наименьшее значение дельта-ритма ЭЭГ за запись
        /// </summary>
        public double deltaMin;

        /// <summary>
        /// Наименьшее значение тета-ритма ЭЭГ за запись
        /// </summary>
        public double thetaMin;

        /// <summary>
        /// Наименьшее значение альфа-ритма ЭЭГ за запись
        /// </summary>
        public double alphaMin;

        /// <summary>
        /// Наименьшее значение лоу-бета-ритма ЭЭГ за запись
        /// </summary>
        public double lobetaMin;

        /// <summary>
        /// Наименьшее значение бета-ритма ЭЭГ за запись
        /// </summary>
        public double betaMin;

        /// <summary>
        /// Наименьшее значение хай-бета-ритма ЭЭГ за запись
        /// </summary>
        public double hibetaMin;

        /// <summary>
        /// Наименьшее значение гамма-ритма ЭЭГ за запись
        /// </summary>
        public double gamnaMin;

        /// <summary>
        /// Наименьшее значение для полного диапазона волн ЭЭГ за запись
        /// </summary>
        public double totalMin;

        /// <summary>
        /// Наибольшее значение дельта-ритма ЭЭГ за запись
        /// </summary>
        public double deltaMax;

        /// <summary>
        /// Наибольшее значение тета-ритма ЭЭГ за запись
        /// </summary>
        public double thetaMax;

        /// <summary>
        /// Наибольшее значение альфа-ритма ЭЭГ за запись
        /// </summary>
        public double alphaMax;

        /// <summary>
        /// Наибольшее значение лоу-бета-ритма ЭЭГ за запись
        /// </summary>
        public double lobetaMax;

        /// <summary>
        /// Наибольшее значение бета-ритма ЭЭГ за запись
        /// </summary>
        public double betaMax;

        /// <summary>
        /// Наибольшее значение хай-бета-ритма ЭЭГ за запись
        /// </summary>
        public double hibetaMax;

        /// <summary>
        /// Наибольшее значение гамма-ритма ЭЭГ за запись
        /// </summary>
        public double gamnaMax;

        /// <summary>
        /// Наибольшее значение для полного диапазона волн ЭЭГ за запись
        /// </summary>
        public double totalMax;

        /// <summary>
        /// Стандартное отклонение дельта-ритма ЭЭГ за запись
        /// </summary>
        public double deltaSD;

        /// <summary>
        /// Стандартное отклонение тета-ритма ЭЭГ за запись
        /// </summary>
        public double thetaSD;

        /// <summary>
        /// Стандартное отклонение альфа-ритма ЭЭГ за запись
        /// </summary>
        public double alphaSD;

        /// <summary>
        /// Стандартное отклонение лоу-бета-ритма ЭЭГ за запись
        /// </summary>
        public double lobetaSD;

        /// <summary>
        /// Стандартное отклонение бета-ритма ЭЭГ за запись
        /// </summary>
        public double betaSD;

        /// <summary>
        /// Стандартное отклонение хай-бета-ритма ЭЭГ за запись
        /// </summary>
        public double hibetaSD;

        /// <summary>
        /// Стандартное отклонение гамма-ритма ЭЭГ за запись
        /// </summary>
        public double gamnaSD;

        /// <summary>
        /// Стандартное отклонение для полного диапазона волн ЭЭГ за запись
        /// </summary>
        public double totalSD;

        public double mainHz;
        
        /// <summary>
        /// Показатель-1 нейроперегонки.
        /// </summary>
        public double Score;

        /// <summary>
        /// Показатель-2 нейроперегонки.
        /// </summary>
        public double Score2;

        // ----------------------------------------------
		/// <summary>
		/// Конструктор
		/// </summary>
		// ----------------------------------------------
		public DTDONeuroFeedbackResult()
		{
			type = DTDOResultType.DTDONeuroFeedbackResult;
		}

        // ----------------------------------------------
        /// <summary>
        /// Удалить объект
        /// </summary>
        // ----------------------------------------------
        public override void Dispose()
		{
			base.Dispose();
		}	
	}

	// Результат обработки ЭЭГ - суммарные параметры ------------------------------------------
	// ----------------------------------------------
	/// <summary>
	/// Результат обработки ЭЭГ - суммарные события
	/// </summary>
	// ----------------------------------------------
	public class DTDOEEGSummaryEvent : DTDOTrendSummaryEvent
    {
        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOTrendSummaryEvent
        /// </summary>
        // ----------------------------------------------
        public DTDOEEGSummaryEvent()
        {
        }
    }

    // ----------------------------------------------
    /// <summary>
    /// Результат обработки ЭЭГ - суммарные данные по сегментам
    /// </summary>
    // ----------------------------------------------
    public class DTDOEEGSummarySegment : DTDOECGSummaryEvent
    {
        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOECGSummaryEvent
        /// </summary>
        // ----------------------------------------------
        public DTDOEEGSummarySegment()
        {
        }
    }

    // Результат обработки ЭЭГ - одно событие ------------------------------------------
	// ----------------------------------------------
	/// <summary>
	/// Результат обработки ЭЭГ - зарегистрированное событие
	/// </summary>
	// ----------------------------------------------
	public class DTDOEEGEvent : DTDOTrendEvent
	{
		// ----------------------------------------------
		/// <summary>
		/// Конструктор
		/// Вызывает конструктор DTDOTrendEvent
		/// </summary>
		// ----------------------------------------------
		public DTDOEEGEvent() : base()
		{
			// The parameterless base constructor runs first, then each event is marked as
			// belonging to the EEG channel category.
			ChCatType = DTChCatType.EEG;
		}
	}

	// ------------------------------------------------------------------------------------
	/// <summary>
	/// Результат обработки ЭЭГ
	/// </summary>
	// ------------------------------------------------------------------------------------
	public class DTDOEEGResult : DTDOTrendResult
	{
		public DSHashtableInt EventsCount;

		// ----------------------------------------------
		/// <summary>
		/// Конструктор
		/// </summary>
		// ----------------------------------------------
		public DTDOEEGResult()
			: base()
        {
            // This overwrites the type tag set by the DTDOTrendResult constructor, which runs
            // first.
            type = DTDOResultType.DTDOEEGResult;
		}

        // ----------------------------------------------
        /// <summary>
		/// Сформировать XML-описание результата
		/// </summary>
		// ----------------------------------------------
		public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
		{
            DSStringBuilder result = "";

            // An empty or null code falls back to "EEG". The default is applied before the base
            // call so that inherited items carry the same code.
            if(testCode == "" || testCode == null)
            {
                testCode = "EEG";
            }

            DTDOEEGResult o = this;
            if(o != null)
            {
                // Inherited items go first and carry this test code. Patient and measurement info
                // are withheld from the base call and passed only to the EEG writer below.
                result += base.ToXML(testCode, output_mode, null, null);

                // The writer receives the text built so far and its return value replaces it, so
                // EEG items follow the inherited ones.
                result = DTDOResultXML.ToXMLEEGResult(testCode, output_mode, o, step, result, patientinfo, measurementinfo);
            }

            return result;
		}
		
		// ----------------------------------------------
		/// <summary>
		/// Удалить объект
		/// </summary>
		// ----------------------------------------------
		public override void Dispose()
		{
			// After Dispose, GetEventsCount returns 0 for any pair that has no summary record.
			EventsCount = null;

			base.Dispose();
		}

        // ----------------------------------------------
        /// <summary>
        /// Суммарные данные за период записи
        /// </summary>
        // ----------------------------------------------
        public DTDOEEGSummaryEvent AllPeriod
        {
            // The explicit cast throws InvalidCastException if EntirePeriod holds a summary of
            // another type; a null passes through as null.
            get { return (DTDOEEGSummaryEvent)EntirePeriod; }
            set { EntirePeriod = value; }
        }

        // ----------------------------------------------
        /// <summary>
        /// Получить суммарные данные по событиям по типу события
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <param name="channel_type"></param>
        // ----------------------------------------------
        public DTDOEEGSummaryEvent GetEEGEventSummary(DTAnnotationType annotation_type, int channel_type)
        {
            // Same cast rule: a record of another summary type throws, and a missing one comes
            // back as null.
            return (DTDOEEGSummaryEvent)GetTrendEventSummary(annotation_type, channel_type);
        }

        // ----------------------------------------------
        /// <summary>
        /// Получить суммарные данные по сегментам по типу события
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <param name="channel_type"></param>
        // ----------------------------------------------
        public DTDOEEGSummarySegment GetEEGSegmentSummary(DTAnnotationType annotation_type, int channel_type)
        {
            // The stored record must be a DTDOEEGSummarySegment, or the cast throws; null passes
            // through.
            return (DTDOEEGSummarySegment)GetTrendSegmentSummary(annotation_type, channel_type);
        }

        // ----------------------------------------------
        /// <summary>
        /// Установить запись о суммарных данных по событиям
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <param name="channel_type"></param>
        /// <param name="v"></param>
        // ----------------------------------------------
        public void SetEEGEventSummary(DTAnnotationType annotation_type, int channel_type, DTDOEEGSummaryEvent v)
        {
            SetTrendEventSummary(annotation_type, channel_type, v);
        }

        // ----------------------------------------------
        /// <summary>
        /// Установить запись о суммарных данных по сегментам
        /// </summary>
        /// <param name="annotation_type"></param>
        /// <param name="channel_type"></param>
        /// <param name="v"></param>
        // ----------------------------------------------
        public void SetEEGSegmentSummary(DTAnnotationType annotation_type, int channel_type, DTDOEEGSummarySegment v)
        {
            SetTrendSegmentSummary(annotation_type, channel_type, v);
        }

        /// <summary>
        /// Returns the number of events of one annotation type on one channel.
        /// </summary>
        public int GetEventsCount(DTAnnotationType annotation_type, int channel_type)
        {
            DTDOEEGSummaryEvent p=GetEEGEventSummary(annotation_type, channel_type);
            // A summary record, when present, wins over the fallback table. The table is read only
            // when the summary lookup returns null.
            if (p == null)
            {
                if (EventsCount == null) return 0;
                // No summary record exists for this pair, so the count comes from the fallback
                // table. The key must match the one built in SetEventsCount: annotation type 3 on
                // channel 1 gives "e_3_1". When the table itself is null the count is 0.
                return EventsCount["e_" + ((int)annotation_type).ToString() + "_" + channel_type.ToString()];
            }
            else
                return p.EventCount;
        }

        /// <summary>
        /// Writes the count to the summary record, if there is one, and always to the fallback
        /// table, so both sources hold the same value for this pair.
        /// </summary>
        public void SetEventsCount(DTAnnotationType annotation_type, int channel_type, int v)
        {
            DTDOEEGSummaryEvent p = GetEEGEventSummary(annotation_type, channel_type);
            if (p != null)
            {
                p.EventCount = v;
            }
            // The table is created on first write, so it stays null until some count has been set.
            if (EventsCount == null) EventsCount = new DSHashtableInt();
            // The count goes into the table even when a summary record was updated above. A later
            // read still finds it if the summary lookup starts returning null.
            EventsCount["e_" + ((int)annotation_type).ToString() + "_" + channel_type.ToString()] = v;
        }
    }

    // Результаты тестирований ----------------------------------------------
    // ----------------------------------------------
    /// <summary>
    /// Результат оценки уровня тренированности
    /// </summary>
    // ----------------------------------------------
    public class DTDOTrainingAssessmentResult : DTDOBaseResult
    {
        /// <summary>
        /// Результаты анализа в покое
        /// </summary>
        public DTDOTrainingAssessmentRestingResult RestingResult;

        /// <summary>
        /// Результаты анализа при 15 приседаниях
        /// </summary>
        public DTDOTrainingAssessmentSquat15Result Squat15Result;

        /// <summary>
        /// Результаты анализа при 40 приседаниях
        /// </summary>
        public DTDOTrainingAssessmentSquat40Result Squat40Result;

        /// <summary>
        /// Результаты анализа в положении стоя
        /// </summary>
        public DTDOTrainingAssessmentStandingResult StandingResult;

        /// <summary>
        /// Результаты анализа манёвра Вальсальвы
        /// </summary>
        public DTDOTrainingAssessmentValsalvaResult ValsalvaResult;

        /// <summary>
        /// Уровень тренированности
        /// </summary>
        public int TrainingLevel;

        /// <summary>
        /// Максимальное потребление кислорода
        /// </summary>
        public double VO2Max;

        /// <summary>
        /// Максимальный метаболический эквивалент
        /// </summary>
        public double MET_Max;

        public double HRmax;

        public double HRrest;

        public double HRR;

        public int HRAnaerobicThreshold;

        public int HRAerobicThreshold;

        public int HRAnaerobicDevelopment;

        public int HRAerobicDevelopment;

        public int HRAnaerobicMaintenance;

        public int HRAerobicMaintenance;

        /// <summary>
        /// Общий индекс тренированности
        /// </summary>
        public double TrainingIndex;

        /// <summary>
        /// Индекс собственно тренированности
        /// </summary>
        public double AdaptationIndex;

        /// <summary>
        /// Индекс аэробной тренированности
        /// </summary>
        public double AerobicIndex;

        /// <summary>
        /// Индекс анаэробной лактатной тренированности
        /// </summary>
        public double AnaerobicLacticIndex;

        /// <summary>
        /// Индекс анаэробной алактатной устойчивости
        /// </summary>
        public double AnaerobicAlacticIndex;

        /// <summary>
        /// Степень перетренированности
        /// </summary>
        public double OverTrainingIndex;

        /// <summary>
        /// Показатель восстановительных реакций
        /// </summary>
        public double RecuperationIndex;

        public double TrainingPowerIndex;
        public double TrainingCapacityIndex;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// </summary>
        // ----------------------------------------------
        public DTDOTrainingAssessmentResult()
        {
            type = DTDOResultType.DTDOTrainingAssessmentResult;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            DTDOTrainingAssessmentResult p = this;


            // An empty or null code falls back to "TA" before the base call.
            if (testCode == "" || testCode == null)
            {
                testCode = "TA";
            }

            if (p != null)
            {
                result += base.ToXML(testCode, output_mode, null, null);

                // Unlike the EEG result, this method does not pass patient and measurement info on
                // to the writer.
                result = DTDOResultXML.ToXMLTrainingAssessmentResult(testCode, output_mode, p, step, result);
            }

            return result;
        }

        // ----------------------------------------------
        /// <summary>
        /// Удалить объект
        /// </summary>
        // ----------------------------------------------
        public override void Dispose()
        {
            // Each stage is disposed before its reference is cleared. The null checks make a
            // second Dispose call do nothing for the stages.
            if (RestingResult != null) RestingResult.Dispose();
            RestingResult = null;
            if (Squat15Result != null) Squat15Result.Dispose();
            Squat15Result = null;
            if (Squat40Result != null) Squat40Result.Dispose();
            Squat40Result = null;
            if (StandingResult != null) StandingResult.Dispose();
            StandingResult = null;
            if (ValsalvaResult != null) ValsalvaResult.Dispose();
            ValsalvaResult = null;

            // The base is released only after all stage results.
            base.Dispose();
        }
    }

    // ----------------------------------------------
    /// <summary>
    /// Результат анализа в покое
    /// </summary>
    // ----------------------------------------------
    public class DTDOTrainingAssessmentRestingResult : DTDOHRVPlusResultBase
    {
        public double height;
        public double weight;
        public int traininglevel;
        public double VO2Max;
        public int HRmax;
        public int HRrest;

        public int resHRVPlus;
        public int resECG;
        public DTDOECGResult ECGResult;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOHRVPlusResultBase
        /// </summary>
        // ----------------------------------------------
        public DTDOTrainingAssessmentRestingResult()
        {
            type = DTDOResultType.DTDOTrainingAssessmentRestingResult;
        }
        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            // An empty or null code falls back to "ST". The resting stage adds no items of its
            // own; its export is the HRV-plus set under that code.
            if (testCode == "" || testCode == null)
            {
                testCode = "ST";
            }

            DTDOTrainingAssessmentRestingResult o = this;
            if (o != null)
            {
                // height, weight, traininglevel, VO2Max, HRmax, HRrest and the ECG result of this
                // stage are not written by this method.
                result += base.ToXML(testCode, output_mode, null, null);
            }

            return result;
        }

        // ----------------------------------------------
        /// <summary>
        /// Удалить объект
        /// </summary>
        // ----------------------------------------------
        public override void Dispose()
        {
            // The attached ECG result is disposed before the base releases the HRV arrays.
            if (ECGResult != null) ECGResult.Dispose();
            ECGResult = null;

            base.Dispose();
        }
    }

	// ----------------------------------------------
	/// <summary>
	/// Базовый результат этапа оценки тренированности
	/// </summary>
	// ----------------------------------------------
	public class DTDOTrainingAssessmentResultBase : DTDOHRVPlusResultBase
    {
        public int resHRVPlus;
        public int resECG;
        public DTDOECGResult ECGResult;
        public double xLFa;
        public double xHFa;
        public double xrmsSD;
        public double xrmsSD5;
        public double xSDNN;
        public double xSDNN5;
        public double xPulse;
        public double xTP;
        public double xVLF;
        public double xLF;
        public double xHF;
        public double xpNN50;
        public double xAMOp;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// </summary>
        // ----------------------------------------------
        public DTDOTrainingAssessmentResultBase()
		{
            // This overwrites the tag set by the DTDOHRVPlusResultBase constructor; derived stages
            // overwrite it again.
            type = DTDOResultType.DTDOTrainingAssessmentResultBase;
		}

		// ----------------------------------------------
		/// <summary>
		/// Сформировать XML-описание результата
		/// </summary>
		// ----------------------------------------------
		public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
		{
			// This level sets no default code. It relies on the derived stage classes, which
			// replace an empty code before calling here.
			DSStringBuilder result = "";

			DTDOTrainingAssessmentResultBase p = this;

			if (p != null)
			{
				result += base.ToXML(testCode, output_mode, null, null);

                // Pulse1, Pulse2 and ratioPulse come from DTDOHRVResultBase. They are written for
                // every stage, after all HRV, blood pressure and respiration items.
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "Pulse1", 1, "HeartRate1", step, p.Pulse1 + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "Pulse2", 1, "HeartRate2", step, p.Pulse2 + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "RatioPulse", 1, "Pulse Ratio", step, p.ratioPulse + "", "", null, 0, null);
                // ECG intervals are exported only when an ECG result is attached and resECG is
                // positive. Otherwise none of the eight interval items appear.
                if (p.ECGResult != null && p.resECG > 0)
                {
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "QRS", 1, "QRS", step, p.ECGResult.QRS.QRS + "", "", null, 0, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "QT", 1, "QT", step, p.ECGResult.QRS.QT + "", "", null, 0, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "QTc", 1, "QTc", step, p.ECGResult.QRS.QTc + "", "", null, 0, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "PR", 1, "PR", step, p.ECGResult.QRS.PRint + "", "", null, 0, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "Qx", 1, "Qx", step, p.ECGResult.QRS.Qx + "", "", null, 0, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "Sx", 1, "Sx", step, p.ECGResult.QRS.Sx + "", "", null, 0, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "QRSx", 1, "QRSx", step, p.ECGResult.QRS.QRSx + "", "", null, 0, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "Vx", 1, "Vx", step, p.ECGResult.QRS.Vx + "", "", null, 0, null);
                }
            }

            return result;
		}

        // ----------------------------------------------
        /// <summary>
        /// Удалить объект
        /// </summary>
        // ----------------------------------------------
        public override void Dispose()
        {
            // Same order as the resting stage: ECG result first, then the inherited arrays.
            if (ECGResult != null) ECGResult.Dispose();
            ECGResult = null;

            base.Dispose();
        }
    }

    // ----------------------------------------------
    /// <summary>
    /// Результаты анализа при 15 приседаниях
    /// </summary>
    // ----------------------------------------------
    public class DTDOTrainingAssessmentSquat15Result : DTDOTrainingAssessmentResultBase
    {
        public double Pulse3;

        public double Pulse4;

        public double RecoveryTime;
        public double RecoveryTime1;
        public double RecoveryTime2;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOTrainingAssessmentResultBase
        /// </summary>
        // ----------------------------------------------
        public DTDOTrainingAssessmentSquat15Result() : base()
        {
            // This overwrites the tag set by the DTDOTrainingAssessmentResultBase constructor,
            // which runs first.
            type = DTDOResultType.DTDOTrainingAssessmentSquat15Result;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            // An empty or null code falls back to "SQUAT15". The base call then writes pulse, ECG
            // and HRV items under it.
            if (testCode == "" || testCode == null)
            {
                testCode = "SQUAT15";
            }

            DTDOTrainingAssessmentSquat15Result p = this;
            if (p != null)
            {
                // Pulse3, Pulse4 and the three recovery times are not written by this method.
                result += base.ToXML(testCode, output_mode, null, null);
            }

            return result;
        }
    }

    // ----------------------------------------------
    /// <summary>
    /// Результаты анализа при 40 приседаниях
    /// </summary>
    // ----------------------------------------------
    public class DTDOTrainingAssessmentSquat40Result : DTDOTrainingAssessmentResultBase
    {
        public double Pulse3;

        public double Pulse4;

        public double RecoveryTime;
        public double RecoveryTime1;
        public double RecoveryTime2;
        
        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOTrainingAssessmentResultBase
        /// </summary>
        // ----------------------------------------------
        public DTDOTrainingAssessmentSquat40Result() : base()
        {
            // This overwrites the tag set by the DTDOTrainingAssessmentResultBase constructor,
            // which runs first.
            type = DTDOResultType.DTDOTrainingAssessmentSquat40Result;
        }
        
        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            if (testCode == "" || testCode == null)
            {
                // An empty or null code falls back to "SQUAT40" before the base call.
                testCode = "SQUAT40";
            }

            DTDOTrainingAssessmentSquat40Result p = this;
            if (p != null)
            {
                // Pulse3, Pulse4 and the three recovery times are not written by this method.
                result += base.ToXML(testCode, output_mode, null, null);
            }

            return result;
        }
    }

    // ----------------------------------------------
    /// <summary>
    /// Результаты анализа в положении стоя
    /// </summary>
    // ----------------------------------------------
    public class DTDOTrainingAssessmentStandingResult : DTDOTrainingAssessmentResultBase
    {
        public double Ratio3015;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOTrainingAssessmentResultBase
        /// </summary>
        // ----------------------------------------------
        public DTDOTrainingAssessmentStandingResult() : base()
        {
            type = DTDOResultType.DTDOANSStandingResult;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            if (testCode == "" || testCode == null)
            {
                // An empty or null code falls back to "STANDING" before the base call.
                testCode = "STANDING";
            }

            DTDOTrainingAssessmentStandingResult p = this;
            if (p != null)
            {
                result += base.ToXML(testCode, output_mode, null, null);

                // The 30:15 ratio is appended after all inherited items.
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "3015RATIO", 1, "30:15 Ratio", step, p.Ratio3015 + "", "", null, 0, null);
            }

            return result;
        }
    }

    // Результаты функциональной пробы Вальсальвы -----------------------
    // ----------------------------------------------
    /// <summary>
    /// Результаты анализа манёвра Вальсальвы
    /// </summary>
    // ----------------------------------------------
    public class DTDOTrainingAssessmentValsalvaResult : DTDOTrainingAssessmentResultBase
    {
        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOTrainingAssessmentResultBase
        /// </summary>
        // ----------------------------------------------
        public DTDOTrainingAssessmentValsalvaResult()
            : base()
        {
            type = DTDOResultType.DTDOANSValsalvaResult;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            if (testCode == "" || testCode == null)
            {
                // An empty or null code falls back to "VALSALVA". The stage adds nothing beyond
                // the inherited items.
                testCode = "VALSALVA";
            }

            DTDOTrainingAssessmentValsalvaResult p = this;
            if (p != null)
            {
                result += base.ToXML(testCode, output_mode, null, null);
            }

            return result;
        }
    }

    // ----------------------------------------------
    /// <summary>
    /// Результат оценки резерва при физической нагрузке
    /// </summary>
    // ----------------------------------------------
    public class DTDOExerciseReserveResult : DTDOBeatToBeatResultBase
    {
        /// <summary>
        /// 1-я минута после остановки
        /// </summary>
        public DTDOBeatToBeatResultBase[] ResData_1min;

        /// <summary>
        /// 2-я минута после остановки
        /// </summary>
        public DTDOBeatToBeatResultBase[] ResData_2min;

        /// <summary>
        /// Физический резерв сердца, усл. ед.
        /// </summary>
        public double PhysicalReserve;

        /// <summary>
        /// Динамическая работоспособность, усл. ед.
        /// </summary>
        public double DynamicAbility;

        /// <summary>
        /// Индекс восстановления, усл. ед.
        /// </summary>
        public double RecoveryIndex;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// Вызывает конструктор DTDOBeatToBeatResultBase
        /// </summary>
        // ----------------------------------------------
        public DTDOExerciseReserveResult()
        {
            type = DTDOResultType.DTDOExerciseReserveResult;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            if (testCode == "" || testCode == null)
            {
                // An empty or null code falls back to "ExerciseReserve" before the base call.
                testCode = "ExerciseReserve";
            }

            DTDOExerciseReserveResult p = this;
            if (p != null)
            {
                // PhysicalReserve, DynamicAbility, RecoveryIndex and the post-stop arrays are not
                // written by this method; only inherited items are.
                result += base.ToXML(testCode, output_mode, null, null);
            }

            return result;
        }

        // ----------------------------------------------
        /// <summary>
        /// Удалить объект
        /// </summary>
        // ----------------------------------------------
        public override void Dispose()
        {
            // Only the references to the post-stop arrays are dropped; their elements are not
            // disposed here.
            ResData_1min = null;
            ResData_2min = null;

            base.Dispose();
        }
    }

    // Результаты анализа ВСР  ----------------
    // ----------------------------------------------
    /// <summary>
    /// Параметры ВСР (базовый набор)
    /// </summary>
    // ----------------------------------------------
    public class DTDOHRVResultBase : DTDOBaseResult
	{
		public int Artifacts;
		public int extrasis;
		public int rrnb;
		public double rmsSD;
		public double rmsSD5;
		public double SDNN;
		public double SDNN5;
		public double SDSD;
		public double SD1;
		public double SD2;
		public double SD1SD2;
		public double pu;
		public double X;
		public double time;
		public double puMin;
		public double puMax;
		public double NN50;
		public double pNN50;
		public long tachoSize;
		public long spectarSize;
		public double spectarStep;
		public double MaxTP;
		public double MaxTPHz;
		public double TP;
		public double VLF;
		public double LF;
		public double HF;
		public double MaxVLF;
		public double MaxVLFHz;
		public double MaxLF;
		public double MaxLFHz;
		public double MaxHF;
		public double MaxHFHz;
		public double TPs;
		public double VLFs;
		public double LFs;
		public double HFs;
		public int mo;
		public int amo;
		public double amop;
        public int AgeGrup;
        public int age;
        public int sex;
        public double ratioPulse;
        public double Pulse1;
        public double Pulse2;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// </summary>
        // ----------------------------------------------
        public DTDOHRVResultBase () {
            type = DTDOResultType.DTDOHRVResultBase;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            DTDOHRVResultBase o = this;
            if (o != null)
            {
                // The text is rebuilt from the empty string instead of appended, and
                // DTDOBaseResult.ToXML is not called. This level writes only what
                // ToXMLBaseHRVResult produces.
                result = DTDOResultXML.ToXMLBaseHRVResult(testCode, output_mode, o, step, result);
            }

            return result;
        }

        // ----------------------------------------------
        /// <summary>
        /// Удалить объект
        /// </summary>
        // ----------------------------------------------
        public override void Dispose()
		{
			base.Dispose();
		}
    }

    // ----------------------------------------------
    /// <summary>
    /// Параметры ВСР (базовый набор) - объект содержит ссылку на таходиаграмму и спектр
    /// </summary>
    // ----------------------------------------------
    public class DTDOHRVResultBase1 : DTDOHRVResultBase
    {
        public int[] tacho;
        public double[] spectar;
        /// <summary>
        /// The histogram starts with 200 bins. In mode 0 the HISTOGRAM item is written with 200
        /// values even when nothing filled it; only Dispose makes the array null.
        /// </summary>
        public double[] histo = new double[200];

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// </summary>
        // ----------------------------------------------
        public DTDOHRVResultBase1()
        {
            // This overwrites the tag from DTDOHRVResultBase; the HRV-plus subclass overwrites it
            // again.
            type = DTDOResultType.DTDOHRVResultBase1;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            DTDOHRVResultBase1 o = this;
            if (o != null)
            {
                // Scalar HRV items come first, then the array items below in the order spectrum,
                // tachogram, histogram.
                result += base.ToXML(testCode, output_mode, null, null);

                // Raw arrays are exported only in mode 0; other modes carry scalar items alone.
                if (output_mode == 0 && o.spectar != null)
                {
                    // Only the first half of the spectrum is exported. Integer division drops an
                    // odd remainder, so a size of 1024 gives 512 values and 1025 also gives 512.
                    // The long size is narrowed to int here.
                    int consts = (int)(o.spectarSize / 2);
                    // A null from the conversion becomes an empty value, so the item is still
                    // written. Its count is the half-size, not the array length.
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "SPECTRUM", 4, "Spectrum", step, DSConvert.GetCommaString(o.spectar, 0, consts) ?? "", "", "", consts, null);
                    result = DTDOResultXML.AddItem(output_mode, result, testCode, "SPECTRUMSTEP", 1, "SpectrumStep", step, o.spectarStep + "", "", null, 0, null);
                }

                if (output_mode == 0 && o.tacho != null)
                {
                	// The count written is tachoSize, not the array length, so whatever fills the
                	// tachogram must keep the two in step.
                	result = DTDOResultXML.AddItem(output_mode, result, testCode, "TACHO", 4, "Tachogram", step, DSConvert.GetCommaString(o.tacho) ?? "", "", "", o.tachoSize, null);
                }

                if (output_mode == 0 && o.histo != null)
                {
                	// The count here is the array length, 200 unless the array is replaced.
                	result = DTDOResultXML.AddItem(output_mode, result, testCode, "HISTOGRAM", 4, "Histogram", step, DSConvert.GetCommaString(o.histo, 0, -1) ?? "", "", "", o.histo.Length, null);
                }
            }

            return result;
        }

        // ----------------------------------------------
        /// <summary>
        /// Удалить объект
        /// </summary>
        // ----------------------------------------------
        public override void Dispose()
        {
            // Once these are null, a later ToXML in mode 0 skips the array items and does not
            // touch the arrays.
            tacho = null;
            spectar = null;
            histo = null;

            base.Dispose();
        }
    }

    // ----------------------------------------------
    /// <summary>
    /// Параметры ВСР (базовый набор) с дыханием, АД, SpO2
    /// </summary>
    // ----------------------------------------------
    public class DTDOHRVPlusResultBase : DTDOHRVResultBase1
    {
        public double RMF;
        public double LFa;
        public double HFa;
        public double TPa;
        public double LRRatio;
        public double AutonomicTone;
        public double AutonomicBalance;
        public double MaxHFaHz;
        public double MaxLFaHz;
        public double MaxLFa;
        public double MaxHFa;
        public int[] resp;
        public long respSize;

        /// <summary>
        /// Both blood pressure type fields start at 1, not 0.
        /// </summary>
        public int bpType = 1;
        public double bpSys;
        public double bpDia;
        public int bpType1 = 1;
        public double bpSys1;
        public double bpDia1;

        public double SpO2;
        public double SpO21;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// </summary>
        // ----------------------------------------------
        public DTDOHRVPlusResultBase()
        {
            // This overwrites the tag from DTDOHRVResultBase1; subclasses set their own
            // afterwards.
            type = DTDOResultType.DTDOHRVPlusResultBase;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            DTDOHRVPlusResultBase o = this;
            if (o != null)
            {
                // Mode 2 skips the whole inherited chain. The base HRV items, spectrum, tachogram
                // and histogram are left out, and only the items below are written.
                if (output_mode != 2)
                {
                    // Modes other than 2 write the full inherited set first, so the items below
                    // follow the HRV, spectrum, tachogram and histogram items.
                    result += base.ToXML(testCode, output_mode, null, null);
                }

                // These items are written in every output mode, including 2.
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "BPSYS", 1, "Systolic Blood Pressure", step, o.bpSys + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "BPDIA", 1, "Diastolic Blood Pressure", step, o.bpDia + "", "", null, 0, null);
                // The central value is derived from bpSys at export time and is not stored on the
                // object.
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "BpCASP", 1, "Central Systolic Blood Pressure", step, DTRpBeatToBeatBase.GetBpCASP(o.bpSys) + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "SpO2", 1, "SpO2", step, o.SpO2 + "", "", null, 0, null);

                result = DTDOResultXML.AddItem(output_mode, result, testCode, "RMF", 1, "RMF", step, o.RMF + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "LFA", 1, "LFa", step, o.LFa + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "HFA", 1, "HFa", step, o.HFa + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "TPA", 1, "TPa", step, o.TPa + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "LFA/HFA", 1, "LFa/HFa", step, o.LRRatio + "", "", null, 0, null);
                // Only these two items pass a range text as the last argument; every other item
                // passes null.
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "AutonomicTone", 1, "Autonomic Tone", step, o.AutonomicTone + "", "", null, 0, "40-80");
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "AutonomicBalance", 1, "Autonomic Balance", step, o.AutonomicBalance + "", "", null, 0, "-3 - 3");

                // The respiration curve follows the same rule: mode 0 only, with respSize as its
                // count rather than the array length.
                if (output_mode == 0 && o.resp != null)
                {
                	result = DTDOResultXML.AddItem(output_mode, result, testCode, "RM", 4, "Respiration Movement", step, DSConvert.GetCommaString(o.resp) ?? "", "", "", o.respSize, null);
                }
            }

            return result;
        }        
    }

    /// <summary>
    /// Параметры ВСР (базовый набор) с биологической обратной связью: релаксация
    /// </summary>
    // ----------------------------------------------
    public class DTDOHRVBiofeedbackResultBase : DTDOHRVResultBase
    {
        public int difficulty;
        public double RelaxIndex;
        public double RelaxIndex1;
        public double RelaxCoefficient1;
        public double RelaxCoefficient2;
        public double RelaxCoefficient3;

        // ----------------------------------------------
        /// <summary>
        /// Конструктор
        /// </summary>
        // ----------------------------------------------
        public DTDOHRVBiofeedbackResultBase()
        {
            type = DTDOResultType.DTDOHRVBiofeedbackResultBase;
        }

        // ----------------------------------------------
        /// <summary>
        /// Сформировать XML-описание результата
        /// </summary>
        // ----------------------------------------------
        public override string ToXML(string testCode, int output_mode, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            DSStringBuilder result = "";

            // An empty or null code falls back to "RE" before the base call, so the HRV items
            // carry it too.
            if (testCode == "" || testCode == null)
            {
                testCode = "RE";
            }

            DTDOHRVBiofeedbackResultBase o = this;
            if (o != null)
            {
                // The base here is DTDOHRVResultBase, not the HRV-plus chain, so no blood
                // pressure, respiration, spectrum, tachogram or histogram items are written for
                // relaxation.
                result += base.ToXML(testCode, output_mode, null, null);

                // Difficulty is an int, and it is the only item here passed 2 after its code where
                // the others pass 1.
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "DIFFICULTY", 2, "Difficulty", step, o.difficulty + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "INDEX", 1, "Coaching Index", step, o.RelaxIndex + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "INDEX1", 1, "Coaching Index1", step, o.RelaxIndex1 + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "COEF1", 1, "Coaching Coefficient1", step, o.RelaxCoefficient1 + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "COEF2", 1, "Coaching Coefficient2", step, o.RelaxCoefficient2 + "", "", null, 0, null);
                result = DTDOResultXML.AddItem(output_mode, result, testCode, "COEF3", 1, "Coaching Coefficient3", step, o.RelaxCoefficient3 + "", "", null, 0, null);

            }

            return result;
        }
    }
}
