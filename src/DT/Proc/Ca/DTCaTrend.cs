/*
 * Builds trend results from recorded channels. AddEvent places events on a DTDOTrendResult and
 * fills each one with heart-rate statistics over its time window through CalculateEventAverage.
 * AddEventToSummary and the two AddEventSummaryParam overloads fold those events into running
 * per-summary min, max, average and duration figures. Heart-rate series come from GetDataHR, which
 * either copies a rate channel or has GetDataHRFromRR rebuild the series from beat intervals;
 * GetChannelData resamples any channel into one value per step. GetDataHRV slides a window over
 * such a series and computes SDNN and RMSSD, plus band powers from the static ProcessFFT, then
 * stores them back on the result as data arrays.
 */
using System;
using System.Collections.Generic;

using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using Results = GALRALIX.DT.Lib1.DO.Results;

namespace GALRALIX.DT.Proc.Ca
{
    //Describes analysis instance for Trend option
    public class DTCaTrend : DTCaBase
    {
        #region --------- Public fields ----------

        /// <summary>
        /// Cached QRS detection settings. GetQRSSettings fills this on its first call and returns
        /// it from then on, so assigning it beforehand sets the limits GetDataHRFromRR uses.
        /// </summary>
        public DTQRSSettings QRSSettings;

        #endregion

        #region ------------ Constructor and initialization -------------
        //Defines analysis
        public DTCaTrend(GALRALIX.Lib.Ctrl.IDSContext c)
            : base(c)
        {
        }

        public DTCaTrend(GALRALIX.Lib.Ctrl.IDSContext c, Results.DTDOTrendResult r)
            : base(c, r)
        {
        }

        #endregion

        //QRS detection settings
        public virtual DTQRSSettings GetQRSSettings(int rr_mode_default = 0)
        {
            // Settings are built only once. Later calls return the cached object and ignore
            // rr_mode_default.
            if (QRSSettings == null)
            {
                // Zero means no preference and is replaced by mode 5 before the settings are
                // looked up.
                if (rr_mode_default == 0)
                {
                    rr_mode_default = 5;
                }
                QRSSettings = DTUtilsStatic.GetQRSSettings(rr_mode_default);
            }

            return QRSSettings;
        }

        //Adds event to summary object
        public virtual Results.DTDOTrendSummaryEvent AddEventToSummary(Results.DTDOTrendResult res, Results.DTDOTrendEvent ev, Results.DTDOTrendSummaryEvent p, int mode)
        {
            // With no event or no summary there is nothing to merge, so p is returned unchanged,
            // which is null when p is null.
            if (ev == null || p == null)
            {
                return p;
            }

            //param
            if (ev.ParamValue != 0)
            {
                // A zero ParamValue counts as no value, so such events never touch the parameter
                // statistics. The parameter object is created on the first nonzero value and takes
                // that event's ParamType.
                if (p.Param == null)
                {
                    p.Param = new Results.DTDOTrendSummaryParam() { ParamType = ev.ParamType };
                }

                // While Count is still zero, the first value sets both Max and Min whatever their
                // stored defaults are. Later values replace them only when strictly greater or
                // smaller, so a tie keeps the earlier time.
                Results.DTDOTrendSummaryParam v = p.Param;
                double val = ev.ParamValue;

                //minmax
                if (v.Count == 0 || val > v.Max)
                {
                    v.Max = val;
                    v.Max_Time = ev.Time;
                }

                if (v.Count == 0 || val < v.Min)
                {
                    v.Min = val;
                    v.Min_Time = ev.Time;
                }

                //count
                v.Total += val;
                // A running sum and count give the mean; for example, values 80 and 100 leave
                // Total 180, Count 2 and Average 90.
                v.Count += 1;
                v.Average = v.Total / v.Count;
            }

            //duration
            if (p.Duration_Longest < ev.Duration)
            {
                // Equal durations do not replace the longest one, so the first event that reaches
                // it keeps its time.
                p.Duration_Longest = ev.Duration;
                p.Duration_Longest_Time = ev.Time;
            }

            // The first event always sets the shortest duration, even when that duration is zero.
            // After that only positive, strictly shorter durations replace it, so a zero duration
            // seen later is ignored.
            if (p.EventCount == 0 || (ev.Duration > 0 && p.Duration_Shortest > ev.Duration))
            {
                p.Duration_Shortest = ev.Duration;
                p.Duration_Shortest_Time = ev.Time;
            }

            // The average duration is recomputed on every call; for example, durations 10 and 20
            // give Duration_Total 30 and Duration_Average 15.
            p.EventCount += 1;
            p.Duration_Total += ev.Duration;
            p.Duration_Average = p.Duration_Total / p.EventCount;
            
            //latency
            if (ev.Time > 0 && p.Latency <= 0)
            {
                // Latency is the time of the first event with a positive time. It is set once,
                // while Latency is still zero or negative, and events at time zero never set it.
                p.Latency = ev.Time;
            }

            //physiological parameters
            //HR
            AddEventSummaryParam(ev, p, Results.DTDOTrendParamType.HR_HeartRate);

            return p;
        }

        /// <summary>
        /// Merges the event's statistics for one parameter type into the summary, creating and
        /// attaching the summary's entry on first use. When the event has no entry for that type,
        /// the summary is left untouched and its existing entry, possibly null, is returned.
        /// </summary>
        public virtual Results.DTDOTrendSummaryParam AddEventSummaryParam(Results.DTDOTrendEvent ev, Results.DTDOTrendSummaryEvent p, Results.DTDOTrendParamType p_type)
        {
            Results.DTDOTrendSummaryParam evParam = ev.GetParam(p_type);
            Results.DTDOTrendSummaryParam pParam = p.GetParam(p_type);

            if (evParam != null)
            {
                if (pParam == null)
                {
                    pParam = new Results.DTDOTrendSummaryParam() { ParamType = p_type };
                    p.SetParam(p_type, pParam);
                }

                // Delegates to the two-object overload, which updates pParam in place.
                AddEventSummaryParam(evParam, pParam);
            }

            return pParam;
        }

        /// <summary>
        /// Folds one event's parameter statistics into a summary. The event's Average is the single
        /// value added to the running mean, while Min and Max can come from either that average or
        /// the event's own extremes.
        /// </summary>
        public virtual Results.DTDOTrendSummaryParam AddEventSummaryParam(Results.DTDOTrendSummaryParam evParam, Results.DTDOTrendSummaryParam pParam)
        {
            if (evParam == null)
            {
                return pParam;
            }

            // A summary entry created here is only returned and not attached to anything, so the
            // caller must keep the result.
            if (pParam == null)
            {
                pParam = new Results.DTDOTrendSummaryParam() { ParamType = evParam.ParamType };
            }

            // A zero average means the event had no valid samples. In that case it adds nothing to
            // the count and its average is not used for Min or Max.
            double val = evParam.Average;

            //minmax
            if (val != 0 && val > pParam.Max)
            {
                pParam.Max = val;
                // The event's time is copied only when it is positive, so Max can change while
                // Max_Time stays as it was.
                if (evParam.Max_Time > 0)
                {
                    pParam.Max_Time = evParam.Max_Time;
                }
            }

            // While the summary is still empty, this copies the event's Max and Max_Time
            // unconditionally, overriding the step above. Afterwards a nonzero event Max replaces
            // the stored one only when it is larger.
            if (pParam.Count == 0 || (evParam.Max != 0 && evParam.Max > pParam.Max))
            {
                pParam.Max = evParam.Max;
                pParam.Max_Time = evParam.Max_Time;
            }

            if (val != 0 && val < pParam.Min)
            {
                pParam.Min = val;
                if (evParam.Min_Time > 0)
                {
                    pParam.Min_Time = evParam.Min_Time;
                }
            }

            // The minimum follows the same rule: the first merge takes the event's own Min
            // outright, and later merges take only a nonzero, smaller Min.
            if (pParam.Count == 0 || (evParam.Min != 0 && evParam.Min < pParam.Min))
            {
                pParam.Min = evParam.Min;
                pParam.Min_Time = evParam.Min_Time;
            }

            //count
            if (val != 0)
            {
                // For example, averages 70 and 90 from two events give Total 160, Count 2 and
                // Average 80.
                pParam.Total += val;
                pParam.Count += 1;
                pParam.Average = pParam.Total / pParam.Count;
            }

            return pParam;
        }

        /// <summary>
        /// This version returns p unchanged. ProcessAllEventSummary calls it for each summary
        /// entry, so overriding it is what makes that pass do any work.
        /// </summary>
        public virtual Results.DTDOTrendSummaryEvent ProcessEventSummary(Results.DTDOTrendResult res, Results.DTDOTrendSummaryEvent p, int mode)
        {
            return p;
        }

        public virtual void ProcessAllEventSummary(Results.DTDOTrendResult res, int mode = 1)
        {
            // Keys are taken from EventsSummary when it exists; a null EventsSummary makes the
            // whole pass do nothing.
            System.Collections.IList evs = res.EventsSummary?.GetKeyList();
            if (evs != null)
            {
                for (int i = 0; i < evs.Count; i++)
                {
                    // Each entry is looked up by its key and passed on with the same result and
                    // mode. The return value is discarded, so any change must be made on the entry
                    // in place.
                    ProcessEventSummary(res, res.EventsSummary[evs[i]], mode);
                }
            }
        }

        /// <summary>
        /// Fills a new or passed-in event with its window and fixed default codes, appends it to
        /// res.Events and computes its heart-rate statistics. It returns null only when res is
        /// null.
        /// </summary>
        public virtual Results.DTDOTrendEvent AddEvent(Results.DTDOTrendResult res, Results.DTDOTrendEvent ev, double startTime, double durationTime,
            DSDateTime measurementDate, int datetime_mode)
        {
            if (res == null)
            {
                return null;
            }

            if (ev == null)
            {
                ev = new Results.DTDOTrendEvent();
            }

            ev.Duration = durationTime;
            ev.Time = startTime;
            ev.Offset = 0;
            // Offset is reset to zero, so the date is the measurement start plus the result's
            // StartTime plus the event time, in seconds. For example, StartTime 600 and Time 30
            // give measurementDate plus 630 seconds.
            if (measurementDate != null)
            {
                ev.Date = measurementDate.AddSeconds(res.StartTime + ev.Time + ev.Offset);
            }
            ev.DateTimeMode = datetime_mode;
            // Fixed status, severity, type and view codes are stamped on every event here. The
            // extended overload only adds channel and alert fields on top of them.
            ev.Status = 1;
            ev.SeverityLevel = 3;
            ev.Type = 1;
            ev.Type1 = 7;
            ev.Type2 = 1;
            ev.ViewType = 2;
            ev.Mode = 1;

            // The events list is created on the first added event.
            if (res.Events == null)
            {
                res.Events = new DSArrayList<Results.DTDOTrendEvent>();
            }

            // The event is added before its statistics are computed. If the result has no HR data
            // array, CalculateEventAverage returns null and the event keeps no HR entry.
            res.Events.Add(ev);

            //event details
            CalculateEventAverage(res, ev, startTime, durationTime, Results.DTDOTrendParamType.HR_HeartRate, 40, 220, 1);

            return ev;
        }

        /// <summary>
        /// Runs the basic AddEvent, then copies the channel, annotation, alert and parameter values
        /// onto the event. When res is null nothing is added and null is returned.
        /// </summary>
        public virtual Results.DTDOTrendEvent AddEvent(Results.DTDOTrendResult res, Results.DTDOTrendEvent ev, double startTime, double durationTime, 
            DSDateTime measurementDate, int datetime_mode,
            int ChannelType, int AnnotationType, double AlertValue, string AlertUnits, double ParamValue, Results.DTDOTrendParamType ParamType)
        {
            //basic
            ev = AddEvent(res, ev, startTime, durationTime, measurementDate, datetime_mode);

            //specific
            if (ev != null)
            {
                ev.ChannelType = ChannelType;
                ev.AnnotationType = AnnotationType;
                ev.AlertValue = AlertValue;
                ev.AlertUnits = AlertUnits;
                // AddEventToSummary later feeds the ParamValue set here into the summary's Param
                // statistics; zero means no value.
                ev.ParamValue = ParamValue;
                ev.ParamType = ParamType;
            }

            return ev;
        }

        //Calculates param average and adds it to ev, event object
        public virtual Results.DTDOTrendSummaryParam CalculateEventAverage(Results.DTDOTrendResult res, Results.DTDOTrendEvent ev, double startTime, double durationTime, 
            Results.DTDOTrendParamType p_type, double p_min, double p_max, double pd_step)
        {
            // Reads the result's stored series for p_type, where sample n covers time n * pd_step.
            // With no series the event gets no statistics and null is returned.
            IList<double> p_data = res.GetDataArray(p_type);
            if (p_data == null || p_data.Count <= 0)
            {
                return null;
            }

            //counting from startTime
            Results.DTDOTrendSummaryParam s = ev.GetParam(p_type);
            // Statistics are kept on the event under p_type. An existing entry is reused and its
            // values are overwritten below, not merged.
            if (s == null)
            {
                s = new Results.DTDOTrendSummaryParam() { ParamType = p_type };
                ev.SetParam(p_type, s);
            }

            double time_step = durationTime;
            // A duration of -1 means the rest of the series. The span becomes the whole series
            // length in time units, and the index check below stops the loop at the last sample.
            if (durationTime == -1)
            {
                time_step = p_data.Count * pd_step;
            }

            //calculate average
            double l_param;
            double avg = 0, min = 100000, max = -100000, min_time = 0, max_time = 0;
            int count = 0;

            // The index range covers the window in steps of pd_step; for example, startTime 10,
            // duration 5 and step 1 visit n = 10 to 14.
            for (int n = (int)(startTime / pd_step); n < (int)((startTime + time_step) / pd_step); n++)
            {
                if (n < 0) { continue; }
                if (n >= p_data.Count) { break; }

                l_param = p_data[n];
                // Samples outside [p_min, p_max] count as invalid and are left out of the average
                // and the extremes; AddEvent uses 40 to 220.
                if (l_param < p_min || l_param > p_max)
                {
                    continue;
                }

                avg += l_param;
                // Strict comparisons keep the earliest time of a repeated extreme. Times are n *
                // pd_step, so they are absolute rather than relative to startTime.
                if (l_param > max)
                {
                    max = l_param;
                    max_time = n * pd_step;
                }

                if (l_param < min)
                {
                    min = l_param;
                    min_time = n * pd_step;
                }

                count++;
            }

            // With no valid samples the entry keeps its previous values, so a newly created entry
            // stays at its defaults but remains attached to the event.
            if (count > 0)
            {
                s.Average = avg / count;
                s.Total = avg;
                s.Count = count;

                s.Min = min;
                s.Min_Time = min_time;
                s.Max = max;
                s.Max_Time = max_time;
            }

            return s;
        }

        //Extract channel data from passed min/max values and not passed values
        public virtual IList<double> GetChannelData(DTChannel ch, double startTime, double durationTime, int pd_step, int pd_size, double min = 0, double max = 0, double max_difference=0)
        {
            // Resamples a channel into one value per pd_step time units from startTime. Each slot
            // is either the raw sample at the slot start or, when pd_size exceeds 1, the mean of
            // pd_size time units of samples. Out-of-range values, jumps and invalid samples are
            // dropped, and a slot with nothing usable is reported as 0.
            int count = 0;
            int n = 0, idx, pd_size_frq;
            double value, avg, val_previous = 0;
            double[] data;

            // The output length is durationTime / pd_step; for example, 60 with step 5 gives 12
            // slots, and any slots past the end of the channel stay 0.
            data = new double[(int)(durationTime / pd_step)];
            int n1 = (int)(startTime / pd_step);
            int n2 = (int)((startTime + durationTime) / pd_step);
            // Number of raw samples averaged per slot; for example, pd_size 2 at frequency 250
            // gives 500.
            pd_size_frq = (int)(pd_size * ch.frequency);

            for (n = n1; n < n2; n++)
            {
                if (n < 0) { continue; }
                // Sample index of the slot start, converting time to samples through the channel
                // frequency; for example, n = 3, step 5 and frequency 250 give 3750.
                idx = (int)(n * pd_step * ch.frequency);
                if (idx >= ch.Size)
                {
                    break;
                }

                count = 0;
                avg = 0;
                if (n == n1)
                {
                    // The jump reference is seeded with the first slot's own sample, so the first
                    // comparison never counts as a jump.
                    val_previous = ch[idx];
                }

                if (pd_size <= 1)
                {
                    value = ch[idx]; 
                    // Range filtering applies only when both min and max are nonzero; leaving
                    // either one at 0 turns it off.
                    if (min != 0 && max != 0 && (value < min || value > max))
                    {
                        avg = ch.invalid_value;
                    }
                    else
                    {
                        avg = value;
                    }

                    // A jump larger than max_difference from the previous value marks this slot
                    // invalid. The jumped-to value still becomes the new reference, so the next
                    // sample is judged against it.
                    if (max_difference != 0 && !ch.IsInvalidValue(avg) && !ch.IsInvalidValue(val_previous) && Math.Abs(avg - val_previous) > max_difference)
                    {
                        val_previous = avg;
                        avg = ch.invalid_value;
                    }
                    else
                    {
                        val_previous = avg;
                    }
                }
                else
                {
                    // Averages the samples of this slot and stops early at the channel end. The
                    // window runs into the next slot's samples when pd_size exceeds pd_step.
                    for (int i = 0; i < pd_size_frq; i++)
                    {
                        if (n < 0) { continue; }

                        if (idx + i >= ch.Size)
                        {
                            break;
                        }

                        //data average
                        value = ch[idx + i];

                        // Out-of-range samples are skipped without becoming the jump reference.
                        if (min != 0 && max != 0)
                        {
                            if (value < min || value > max)
                            {
                                continue;
                            }
                        }

                        //skip abnormal jumps
                        if (max_difference != 0 && !ch.IsInvalidValue(value) && !ch.IsInvalidValue(val_previous) && Math.Abs(value - val_previous) > max_difference)
                        {
                            // Jumped samples are skipped but still become the reference, as in the
                            // single-sample branch.
                            val_previous = value;
                            continue;
                        }

                        //skip invalid values
                        val_previous = value;
                        // Invalid samples also become the reference. The jump test above is
                        // skipped whenever either side is invalid, so the next valid sample is
                        // accepted.
                        if (ch.IsInvalidValue(value))
                        {
                            continue;
                        }

                        avg += value;
                        count++;
                    }

                    //count the average
                    if (count > 0)
                    {
                        avg /= count;
                    }
                    else
                    {
                        // A slot with no accepted sample gets the invalid marker, which the step
                        // below turns into 0.
                        avg = ch.invalid_value;
                    }
                }

                if (ch.IsInvalidValue(avg))
                {
                    avg = 0;
                }

                // Values are stored at slot n - n1, rounded to three decimals.
                data[n - n1] = Math.Round(avg, 3);
            }

            return data;
        }

        //From heart rate
        public virtual IList<double> GetDataHR(DTChannel ch, double startTime, double durationTime, out int rrCount, double frequency = 1)
        {
            // Builds a heart-rate series for the window with `frequency` values per second.
            // rrCount is set only when the series is rebuilt from beat intervals and stays 0
            // otherwise.
            rrCount = 0;

            // A null channel gives null. So does an empty channel, and any channel that is neither
            // a rate channel nor an RR or RR1 interval channel.
            if (ch == null) { return null; }
            IList<double> dataHR = null;

            //if multichannel hr, calculate from this channel data
            if (ch != null && (ch.ch_cattype == DTChCatType.HeartRate ||
                    ((ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1) && ch.ch_type1 == 2)
            ))
            {
                if (!ch.IsEmpty())
                {
                    DTChannel chHR = ch;

                    // Channel samples are read once per second at index i * channel frequency; for
                    // example, a channel at frequency 4 is read at samples 0, 4, 8 for seconds 0,
                    // 1, 2.
                    dataHR = new double[(int)(durationTime * frequency)];
                    for (int i = (int)startTime; i < startTime + durationTime; i++)
                    {
                        if (i < 0) { continue; }
                        if (i * chHR.frequency >= chHR.Size) { break; }

                        double val = chHR[(int)(i * chHR.frequency)];

                        // At an output frequency of 2, the value is the mean of the sample at that
                        // index and the one after it.
                        if (frequency == 2)
                        {
                            val = (chHR[(int)(i * chHR.frequency)] + chHR[(int)(i * chHR.frequency) + 1]) / 2;
                        }

                        for (int j = 0; j < frequency; j++)
                        {
                            // RR and RR1 channels with ch_type1 2 hold intervals, which are turned
                            // into a per-minute rate as 60000 / value; a zero interval leaves the
                            // slot at 0. Each second fills `frequency` consecutive slots with the
                            // same value.
                            if (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1)
                            {
                                if (val != 0)
                                {
                                    dataHR[(int)((i - startTime) * frequency) + j] = 60000 / val;
                                }
                            }
                            else
                            {
                                dataHR[(int)((i - startTime) * frequency) + j] = val;
                            }
                        }
                    }
                }
            }
            else
            {
                //from rr channel
                if (ch != null && (ch.ch_cattype == DTChCatType.RR || ch.ch_cattype == DTChCatType.RR1))
                {
                    if (!ch.IsEmpty())
                    {
                        DTChannel chRR = ch;
                        // Other RR and RR1 channels are treated as a list of consecutive intervals
                        // and passed on whole to GetDataHRFromRR, which places them on the time
                        // axis itself.
                        dataHR = GetDataHRFromRR(chRR, startTime, durationTime, out rrCount, frequency);
                    }
                }
            }

            return dataHR;
        }

        //From rr
        public virtual IList<double> GetDataHRFromRR(IList<double> chRR, double startTime, double durationTime,
            out int rrCount, double frequency = 1)
        {
            // Turns a list of consecutive intervals into a rate series for the window. Each
            // interval is checked against the QRS limits, placed on the timeline by the running
            // sum of raw intervals, and written as 60000 / interval into every output slot it
            // spans. Gaps and implausible values are then filled with the last good rate.
            rrCount = 0;

            if (chRR == null)
            {
                return null;
            }

            rrCount = 0;

            // Control signal evaluation
            DTQRSSettings qrsSettings = GetQRSSettings();
            // temp0 and temp are the cumulative times before and after the current interval. They
            // sum the raw values, so replacing an outlier below does not shift later beats.
            long temp0 = 0;
            long temp = 0;

            int rrStart = 0;
            int rrEnd = 0;
            int rrVal;
            int rrPrev = 0;
            // Running baseline interval, starting at 900 before any beat has been seen.
            double baselineRR = 900;

            // Create a new array for interpolation
            IList<double> hrInterpolated = new double[(int)(durationTime * frequency)];

            // Apply control signal evaluation and interpolate missing values
            for (int n = 0; n < chRR.Count; n++)
            {
                rrVal = (int)chRR[n];
                temp += rrVal;

                // Apply QRS settings and remove outliers
                if (rrVal > qrsSettings.rr_max || rrVal < qrsSettings.rr_min)
                {
                    // Values outside rr_min to rr_max are replaced by the last accepted interval.
                    // Before any interval is accepted that value is 0, which marks the beat as
                    // unusable.
                    rrVal = rrPrev; // Replace outliers with the previous value
                }

                if (rrVal > 0 && (n > 0 && n < chRR.Count - 1))
                {
                    // On the raw values, a change larger than rr_maxdif from either the previous
                    // or the next interval rejects this one. The first and last intervals skip
                    // this test.
                    if (Math.Abs(chRR[n - 1] - chRR[n]) > qrsSettings.rr_maxdif || Math.Abs(chRR[n] - chRR[n + 1]) > qrsSettings.rr_maxdif)
                    {
                        rrVal = rrPrev;
                    }
                }

                // Calculate baseline RR and remove outliers based on baseline
                if (rrVal > 0)
                {
                    // Exponential average with weight 1/16; for example, baseline 900 and interval
                    // 1060 give (13500 + 1060) / 16 = 910.
                    baselineRR = (baselineRR * 15 + rrVal) / 16;
                }

                // This also rejects a beat whose raw interval is more than rr_min above the
                // updated baseline.
                if (rrVal > 0 && n > 0 && (chRR[n] - baselineRR) > qrsSettings.rr_min)
                {
                    rrVal = rrPrev;
                }

                // Interpolation
                if (temp0 >= startTime * 1000 && (temp0 - startTime * 1000 > 0) && temp0 < (startTime + durationTime) * 1000)
                {
                    // Only intervals that start strictly after startTime and before the window end
                    // are placed, and each one is counted in rrCount. An interval starting exactly
                    // at startTime is skipped.
                    rrCount++;
                    // temp0 / 1000 is integer division, so positions are truncated to whole
                    // seconds before scaling by frequency. For example, with startTime 0 and
                    // frequency 1, an interval from 2400 to 3200 gives rrStart 2 and rrEnd 3,
                    // filling slot 2 only.
                    rrStart = (int)((temp0 / 1000 - startTime) * frequency);
                    rrEnd = (int)((temp / 1000 - startTime) * frequency);

                    for (int i = rrStart; i < rrEnd; i++)
                    {
                        if (hrInterpolated.Count > i && rrVal > 0 && i < (int)(durationTime * frequency))
                        {
                            // A slot already filled by an earlier interval is averaged with the
                            // new rate rather than overwritten.
                            if (hrInterpolated[i] == 0)
                            {
                                hrInterpolated[i] = 60000.0 / rrVal;
                            }
                            else
                            {
                                hrInterpolated[i] = (hrInterpolated[i] + (60000.0 / rrVal)) / 2;
                            }
                        }
                    }

                    // An interval that begins and ends in the same slot fills nothing in the loop
                    // above, so its rate is written to that single slot here.
                    if ((rrVal > 0) && (rrStart == rrEnd) && (rrStart < (int)(durationTime * frequency)))
                    {
                        if (hrInterpolated[rrStart] == 0)
                        {
                            hrInterpolated[rrStart] = 60000.0 / rrVal;
                        }
                        else
                        {
                            hrInterpolated[rrStart] = (hrInterpolated[rrStart] + (60000.0 / rrVal)) / 2;
                        }
                    }
                }

                if (rrVal > 0)
                {
                    // Only positive intervals become the fallback, so a rejected beat never resets
                    // it to 0.
                    rrPrev = rrVal;
                }

                temp0 = temp;
            }

            double rrThrMed = 70;
            // rrThr_low is the rate of the shortest allowed interval and rrThr_high the rate of
            // the longest; for example, rr_min 300 and rr_max 2000 would give 200 and 30.
            double rrThr_low = 60000.0 / qrsSettings.rr_min;
            double rrThr_high = 60000.0 / qrsSettings.rr_max;

            for (int n = 0; n < hrInterpolated.Count; n++)
            {
                // Slots strictly inside the band are kept and become the fill value. Any other
                // slot, including unfilled zeros, takes the last kept rate, or 70 before the first
                // one.
                if (hrInterpolated[n] > rrThr_high && hrInterpolated[n] < rrThr_low)
                {
                    rrThrMed = hrInterpolated[n];
                }
                else
                {
                    hrInterpolated[n] = rrThrMed;
                }
            }

            return hrInterpolated;
        }

        /// <summary>
        /// Slides a pd_size-sample window by pd_step samples over dataHR and stores seven
        /// per-window series on res. These are SDNN, RMSSD, and the VLF, LF, HF, total and LF-share
        /// values from ProcessFFT. The method always returns 1.
        /// </summary>
        public virtual int GetDataHRV(Results.DTDOTrendResult res, 
            IList<double> dataHR, int pd_step = 5, int pd_size = 32)
        {
            //Sdnn
            int brN_sdnn = (dataHR.Count - pd_size) / pd_step + 1;
            // The window count is (Count - pd_size) / pd_step + 1, truncated toward zero. For
            // example, 300 samples with step 5 and size 32 give 54 windows, 30 samples give 1
            // window that runs past the end, and 20 samples give -1, which is clamped here to 0.
            if (brN_sdnn < 0)
            {
                brN_sdnn = 0;
            }

            long count;
            double average, val, key;
            double[] sdnn = new double[brN_sdnn];
            for (int i = 0; i < brN_sdnn; i++)
            {
                count = 0;

                //Average
                val = 0;
                for (int n = i * pd_step; n < i * pd_step + pd_size; n++)
                {
                    if (n >= dataHR.Count) { break; }
                    // Non-positive samples are treated as gaps and skipped in every statistic.
                    if (dataHR[n] <= 0)
                    {
                        continue;
                    }

                    val += dataHR[n];
                    count++;
                }

                // The fallback mean of 800 is used only when the window has no positive sample,
                // and then the deviation below stays 0 anyway.
                average = 800;
                if (count > 0)
                {
                    average = val / count;
                }

                //Sdnn (standard deviation of the NN interval)
                count = 0;
                val = 0;
                for (int n = i * pd_step; n < i * pd_step + pd_size; n++)
                {
                    if (n >= dataHR.Count) { break; }
                    if (dataHR[n] <= 0)
                    {
                        continue;
                    }

                    key = dataHR[n] - average;
                    val += key * key;
                    count++;
                }

                key = 0;
                if (count > 1)
                {
                    // Sample standard deviation with n - 1; fewer than two valid samples give 0.
                    key = Math.Sqrt(val / (count - 1));
                }

                // Each value is clamped to 0..500, with infinity mapped to 500 and NaN to 0.
                if (key > 500 || Double.IsInfinity(key))
                {
                    key = 500;
                }
                if (key < 0 || Double.IsNaN(key))
                {
                    key = 0;
                }

                sdnn[i] = key;
            }

            //Rmssd
            double[] rmssd = new double[brN_sdnn];
            for (int i = 0; i < brN_sdnn; i++)
            {
                count = 0;
                val = 0;
                // Takes differences between neighbours inside the window; a pair is used only when
                // both samples are positive.
                for (int n = i * pd_step; n < i * pd_step + pd_size - 1; n++)
                {
                    if (n + 1 >= dataHR.Count) { break; }
                    if (dataHR[n] <= 0 || dataHR[n + 1] <= 0)
                    {
                        continue;
                    }

                    // The difference is truncated to a whole number before squaring, so
                    // differences below 1 add nothing.
                    key = (int)(dataHR[n] - dataHR[n + 1]);
                    val += key * key;
                    count++;
                }

                key = 0;
                if (count > 1)
                {
                    // Root of the summed squares over count - 1 pairs, with the same 0..500
                    // clamping.
                    key = Math.Sqrt(val / (count - 1));
                }

                if (key > 500 || Double.IsInfinity(key))
                {
                    key = 500;
                }
                if (key < 0 || Double.IsNaN(key))
                {
                    key = 0;
                }

                rmssd[i] = key;
            }

            //FFT
            double[] fft_VLF = new double[brN_sdnn];
            double[] fft_LF = new double[brN_sdnn];
            double[] fft_HF = new double[brN_sdnn];
            double[] fft_TP = new double[brN_sdnn];
            double[] fft_RI = new double[brN_sdnn];

            int brN_fft = pd_size;
            // The FFT length is pd_size but never below 32, and each FFT window starts where the
            // SDNN window starts.
            if (brN_fft <= 32) { brN_fft = 32; }
            for (int i = 0; i < brN_sdnn; i++)
            {
                ProcessFFT_Result fft_r = ProcessFFT(dataHR, i * pd_step, brN_fft, 1);

                if (fft_r != null)
                {
                    fft_VLF[i] = fft_r.VLF;
                    fft_LF[i] = fft_r.LF;
                    fft_HF[i] = fft_r.HF;

                    fft_TP[i] = fft_r.TP;
                    double total = (fft_VLF[i] + fft_LF[i] + fft_HF[i]);
                    if (total != 0)
                    {
                        // LF as a percentage of VLF + LF + HF, staying 0 when that sum is 0; for
                        // example, VLF 10, LF 30 and HF 60 give 30.
                        fft_RI[i] = fft_LF[i] * 100 / total;
                    }
                }
            }

            if (sdnn != null)
            {
                // Each series is stored under its own parameter type on the result.
                res.SetDataArray(Results.DTDOTrendParamType.HRV_SDNN, sdnn);
            }

            if (rmssd != null)
            {
                res.SetDataArray(Results.DTDOTrendParamType.HRV_rmsSD, rmssd);
            }

            if (fft_VLF != null)
            {
                res.SetDataArray(Results.DTDOTrendParamType.HRV_VLF, fft_VLF);
            }

            if (fft_LF != null)
            {
                res.SetDataArray(Results.DTDOTrendParamType.HRV_LF, fft_LF);
            }

            if (fft_HF != null)
            {
                res.SetDataArray(Results.DTDOTrendParamType.HRV_HF, fft_HF);
            }

            if (fft_TP != null)
            {
                res.SetDataArray(Results.DTDOTrendParamType.HRV_TP, fft_TP);
            }

            if (fft_RI != null)
            {
                res.SetDataArray(Results.DTDOTrendParamType.HRV_RelaxationIndex, fft_RI);
            }

            return 1;
        }

        /// <summary>
        /// This class builds no channels here and returns null.
        /// </summary>
        public virtual DSHashtableChannel GetChannels(DTSignal signal, double startTime, double durationTime)
        {
            return null;
        }

        /// <summary>
        /// Also returns null in this class, whatever the arguments.
        /// </summary>
        public virtual DSHashtableChannel GetBeatToBeatChannels(DTSignal signal, DSHashtableChannel channel,
            double startTime = 0d, double durationTime = -1d)
        {
            return null;
        }

        #region ------------ FFT ---------------

        /// <summary>
        /// Band sums returned by the spectrum methods. TP, VLF, LF and HF are scaled sums of
        /// spectrum bins; the s-suffixed fields are scaled sums of their square roots; VLF1, LF1
        /// and HF1 are power sums over alternative band limits.
        /// </summary>
        public class ProcessFFT_Result
        {
            public double TPs, VLFs, LFs, HFs;
            public double TP, VLF, LF, HF, VLF1, LF1, HF1;
            /// <summary>
            /// Number of spectrum bins and the spectrum itself.
            /// </summary>
            public double SpectarSize;
            public Lib1.DO.Signal.DTChannelData SpectarData;
        }

        //Process FFT, single channel
        public static ProcessFFT_Result ProcessFFT(IList<double> data_hr, int startN, int brN, int data_type = 1)
        {
            // Computes band sums for brN samples of data_hr starting at startN. The segment has
            // its mean removed, is turned into a spectrum by DTMainMath.MakeSpectrum, and the bins
            // are summed over fixed frequency bands.
            int temp_size = startN;
            if (temp_size > data_hr.Count - 2)
            {
                temp_size = data_hr.Count - 2;
            }
            if (temp_size < 0)
            {
                temp_size = 0;
            }

            // The start is clamped to 0..Count - 2 and the length to what fits after it, with a
            // minimum of 1; for example, Count 100, startN 90 and brN 32 give 10 samples from
            // index 90.
            int temp_brN = brN;
            if (temp_brN > data_hr.Count)
            {
                temp_brN = data_hr.Count;
            }

            if (temp_size + temp_brN > data_hr.Count)
            {
                temp_brN = data_hr.Count - temp_size;
            }

            if (temp_brN <= 0)
            {
                temp_brN = 1;
            }

            double avg = 0;
            int avgN = 0;
            for (int i = temp_size; i < temp_brN + temp_size; i++)
            {
                // Indices 0 and 1 are replaced by index 2 when averaging, so data_hr must hold at
                // least three values whenever the segment starts at 0 or 1.
                if (i <= 1)
                {
                    avg += data_hr[2];
                }
                else
                {
                    avg += data_hr[i];
                }
                avgN++;
            }

            double avg1 = 0;
            if (avgN != 0)
            {
                avg1 = avg / avgN;
            }

            // The buffer holds at least 64 samples; only the first temp_brN are written from the
            // data.
            int len = temp_brN;
            if (len < 64)
            {
                len = 64;
            }

            //---- temp_ch ----
            Lib1.DO.Signal.DTChannel ffttemp_ch = new Lib1.DO.Signal.DTChannel();
            ffttemp_ch.DataType = DSDataType.Double64;
            ffttemp_ch.initData(len);

            for (int i = temp_size; i < temp_brN + temp_size; i++)
            {
                // As in the mean, the first two samples are replaced by the values two places
                // later.
                if (i <= 1)
                {
                    ffttemp_ch[i - temp_size] = data_hr[i + 2] - avg1;
                }
                else
                {
                    ffttemp_ch[i - temp_size] = data_hr[i] - avg1;
                }
            }

            //---- ffttemp_ctSpectarData ----
            Lib1.DO.Signal.DTChannelData ffttemp_ctSpectarData = new Lib1.DO.Signal.DTChannelData(DTMainMath.GetSpectrumLength((int)ffttemp_ch.GetSize(0)));

            // The spectrum length is set to the count MakeSpectrum returns, and all later scaling
            // uses that count.
            int brN_spec = DTMainMath.MakeSpectrum(ffttemp_ch, 0, (int)ffttemp_ch.GetSize(0),
                17, 0, 1, ffttemp_ctSpectarData);
            ffttemp_ctSpectarData.SetSize(brN_spec);

            // dt is the bin spacing as a fraction of the sample rate, so a band edge f maps to bin
            // f / dt; for example, with 64 bins, 0.2 to 0.4 covers bins 12 to 24.
            double dt = 1 / (double)brN_spec;
            double waveform_factor = Math.Sqrt(brN_spec);

            double power_factor = 2;
            // The power scale is 2 times the spectrum bins per data sample; for example, 64 bins
            // from 32 samples give 4.
            power_factor *= (double)brN_spec / (double)temp_brN;

            double intensity_normalization_factor = 100 / waveform_factor;
            if (data_type == 2)
            {
                intensity_normalization_factor = 6 / waveform_factor;
            }
            // Taken together, the intensity factor reduces to 100 / sqrt(temp_brN), or 6 /
            // sqrt(temp_brN) for data_type 2.
            intensity_normalization_factor *= Math.Sqrt(brN_spec) / Math.Sqrt(temp_brN);

            double total = 0, totals = 0,
                total1 = 0, total1s = 0, total1_old = 0,
                total2 = 0, total2s = 0, total2_old = 0,
                total3 = 0, total3s = 0, total3_old = 0;

            if (brN_spec > 0)
            {
                // The total sums bins from 1 up to half the spectrum, leaving out bin 0.
                for (int i = 1; i < brN_spec / 2; i++)
                {
                    total += ffttemp_ctSpectarData[i];
                    totals += Math.Sqrt(ffttemp_ctSpectarData[i]);
                }

                total *= power_factor;
                totals *= intensity_normalization_factor;

                //0.003 - 0.05(val1)
                int startT;
                int endT;
                double val1 = 0;
                double val1s = 0;

                // val1 spans 0.003 to 0.05 and serves only as an upper bound for the VLF figure
                // below; a start bin of 0 is moved to 1.
                startT = (int)(0.003 / dt);
                endT = (int)(0.05 / dt);
                if (startT == 0)
                {
                    startT = 1;
                }
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < brN_spec)
                    {
                        val1 += ffttemp_ctSpectarData[i];
                        val1s += Math.Sqrt(ffttemp_ctSpectarData[i]);
                    }
                }
                val1 *= power_factor;
                val1s *= intensity_normalization_factor;

                //0.02 - 0.05(total2)
                startT = (int)(0.02 / dt);
                endT = (int)(0.05 / dt);
                if (startT == 0)
                {
                    startT = 1;
                }
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < brN_spec)
                    {
                        total2 += ffttemp_ctSpectarData[i];
                        total2s += Math.Sqrt(ffttemp_ctSpectarData[i]);
                    }
                }
                total2 *= power_factor;
                total2s *= intensity_normalization_factor;

                // VLF is the 0.02 to 0.05 sum multiplied by 2.5, then capped by the wider 0.003 to
                // 0.05 sum.
                total2 *= 2.5;
                total2s *= 2.5;
                if (total2 > val1)
                {
                    total2 = val1;
                }

                if (total2s > val1s)
                {
                    total2s = val1s;
                }

                //0.025 - 0.05(total2_old)
                startT = (int)(0.025 / dt);
                // The alternative VLF1 band runs from 0.025 to 0.05; VLF1, LF1 and HF1 are power
                // sums with no square-root counterparts.
                endT = (int)(0.05 / dt);
                if (startT == 0)
                {
                    startT = 1;
                }
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < brN_spec)
                    {
                        total2_old += ffttemp_ctSpectarData[i];
                    }
                }
                total2_old *= power_factor;

                //0.051 - 0.15(total3)
                startT = (int)(0.051 / dt);
                // LF covers 0.051 to 0.15, LF1 0.01 to 0.15, HF 0.2 to 0.4 and HF1 0.3 to 0.4.
                // These loops lack the start-bin adjustment, but the i > 0 check still skips bin
                // 0.
                endT = (int)(0.15 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < brN_spec)
                    {
                        total3 += ffttemp_ctSpectarData[i];
                        total3s += Math.Sqrt(ffttemp_ctSpectarData[i]);
                    }
                }
                total3 *= power_factor;
                total3s *= intensity_normalization_factor;

                //0.01 - 0.15(total3_old)
                startT = (int)(0.01 / dt);
                endT = (int)(0.15 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < brN_spec)
                    {
                        total3_old += ffttemp_ctSpectarData[i];
                    }
                }
                total3_old *= power_factor;

                //0.2 - 0.4(total1)
                startT = (int)(0.2 / dt);
                endT = (int)(0.4 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < brN_spec)
                    {
                        total1 += ffttemp_ctSpectarData[i];
                        total1s += Math.Sqrt(ffttemp_ctSpectarData[i]);
                    }
                }
                total1 *= power_factor;
                total1s *= intensity_normalization_factor;

                //0.3 - 0.4(total1_old)
                startT = (int)(0.3 / dt);
                endT = (int)(0.4 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < brN_spec)
                    {
                        total1_old += ffttemp_ctSpectarData[i];
                    }
                }
                total1_old *= power_factor;
            }

            // When the spectrum is empty all sums stay 0, but a result is still returned.
            return new ProcessFFT_Result()
            {
                TPs = totals,
                VLFs = total2s,
                LFs = total3s,
                HFs = total1s,
                TP = total,
                VLF = total2,
                LF = total3,
                HF = total1,
                VLF1 = total2_old,
                LF1 = total3_old,
                HF1 = total1_old,
                SpectarSize = brN_spec,
                SpectarData = ffttemp_ctSpectarData
            };
        }

        //Process FFT from cwt, single channel
        //data_type=1,2
        // 1: estimate = sqrt
        public static ProcessFFT_Result ProcessFFTfromCWT(DTChannelData2D cwt_data, int index, double cwt_rt = 1, int data_type = 1)
        {
            // Computes the same band sums from one column of a 2-D transform. Column index *
            // cwt_rt is taken, scaled by 0.125, written into the first half of a buffer twice its
            // height, and summed with a fixed factor 8 instead of a data-dependent power factor.
            int cwt_index = (int)(index * cwt_rt);
            // Null data or a column beyond GetSizeY returns null; for example, index 10 with
            // cwt_rt 0.5 reads column 5.
            if (cwt_data == null || cwt_data.GetSizeY() <= cwt_index)
            {
                return null;
            }

            // The buffer length, and with it the bin spacing dt, is twice the number of rows, so
            // band edge f maps to bin f * 2 * rows; for example, 32 rows give 64 bins, and the
            // 0.05 edge stops before bin 3.
            int temp_brN = (int)cwt_data.GetSize(0) * 2;

            // constant to adjust the amplitude of the FFT to that of the original
            double cwt_fft_ratio = 0.125;

            //---- ffttemp_ct ----
            DTChannelData ffttemp_ct = new DTChannelData(temp_brN);
            for (int i = 0; i < cwt_data.GetSize(0); i++)
            {
                double cwt_val = cwt_data[i, (long)cwt_index] * cwt_fft_ratio;
                ffttemp_ct[i] = cwt_val;
            }

            double dt = 1 / (double)temp_brN;
            double waveform_factor = Math.Sqrt(temp_brN);

            // The intensity factor is 200, or 12 for data_type 2, divided by sqrt(temp_brN),
            // without the length correction that ProcessFFT applies.
            double intensity_normalization_factor = 200 / waveform_factor;
            if (data_type == 2)
            {
                intensity_normalization_factor = 12 / waveform_factor;
            }

            double total = 0, totals = 0,
                    total1 = 0, total1s = 0, total1_old = 0,
                    total2 = 0, total2s = 0, total2_old = 0,
                    total3 = 0, total3s = 0, total3_old = 0;

            if (temp_brN > 0)
            {
                // Bins from half the buffer onward are never written from the column, and the
                // total stops before them.
                for (int i = 1; i < temp_brN / 2; i++)
                {
                    total += ffttemp_ct[i];
                    totals += Math.Sqrt(ffttemp_ct[i]);
                }
                total *= 8;
                totals *= intensity_normalization_factor;

                //0.003 - 0.05(val1)
                int startT;
                int endT;
                double val1 = 0;
                double val1s = 0;

                startT = (int)(0.003 / dt);
                endT = (int)(0.05 / dt);
                if (startT == 0) { startT = 1; }
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < temp_brN)
                    {
                        val1 += ffttemp_ct[i];
                        val1s += Math.Sqrt(ffttemp_ct[i]);
                    }
                }
                val1 *= 8;
                val1s *= intensity_normalization_factor;

                //0.02 - 0.05(total2)
                startT = (int)(0.02 / dt);
                endT = (int)(0.05 / dt);
                if (startT == 0) { startT = 1; }
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < temp_brN)
                    {
                        total2 += ffttemp_ct[i];
                        total2s += Math.Sqrt(ffttemp_ct[i]);
                    }
                }
                total2 *= 8;
                total2s *= intensity_normalization_factor;

                total2 *= 2.5;
                total2s *= 2.5;
                if (total2 > val1) { total2 = val1; }
                if (total2s > val1s) { total2s = val1s; }

                //0.025 - 0.05(total2_old)
                startT = (int)(0.025 / dt);
                endT = (int)(0.05 / dt);
                if (startT == 0) { startT = 1; }
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < temp_brN)
                    {
                        total2_old += ffttemp_ct[i];
                    }
                }
                total2_old *= 8;

                //0.051 - 0.15(total3)
                startT = (int)(0.051 / dt);
                endT = (int)(0.15 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < temp_brN)
                    {
                        total3 += ffttemp_ct[i];
                        total3s += Math.Sqrt(ffttemp_ct[i]);
                    }
                }
                total3 *= 8;
                total3s *= intensity_normalization_factor;

                //0.01 - 0.15(total3_old)
                startT = (int)(0.01 / dt);
                endT = (int)(0.15 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < temp_brN)
                    {
                        total3_old += ffttemp_ct[i];
                    }
                }
                total3_old *= 8;

                //0.2 - 0.4(total1)
                startT = (int)(0.2 / dt);
                endT = (int)(0.4 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < temp_brN)
                    {
                        total1 += ffttemp_ct[i];
                        total1s += Math.Sqrt(ffttemp_ct[i]);
                    }
                }
                total1 *= 8;
                total1s *= intensity_normalization_factor;

                //0.3 - 0.4(total1_old)
                startT = (int)(0.3 / dt);
                endT = (int)(0.4 / dt);
                for (int i = startT; i < endT; i++)
                {
                    if (i > 0 && i < temp_brN)
                    {
                        total1_old += ffttemp_ct[i];
                    }
                }
                total1_old *= 8;
            }
            // Bin 0 of the returned data is overwritten with bin 1 after the sums are taken, so
            // this changes only SpectarData.
            ffttemp_ct[0] = ffttemp_ct[1];

            return new ProcessFFT_Result()
            {
                TPs = totals,
                VLFs = total2s,
                LFs = total3s,
                HFs = total1s,
                TP = total,
                VLF = total2,
                LF = total3,
                HF = total1,
                VLF1 = total2_old,
                LF1 = total3_old,
                HF1 = total1_old,
                SpectarSize = temp_brN,
                SpectarData = ffttemp_ct
            };
        }

        #endregion

    }
}
