/*
 * Averages bioimpedance results at three nested levels, and holds static lookup tables used to
 * size body segments. GetAverages averages the PathwayFrequencies entries of a result. When asked,
 * it first collapses each entry's CurrentVoltages through GetAveragesCurrentVoltages, which can in
 * turn collapse each item's ResultCurve through GetAveragesResultCurve. Each level overwrites the
 * ten measurement fields of the object it was given and returns that same object, so the lower
 * levels are recomputed before the level above reads them. The lookups map a segment, body part or
 * organ, together with height and sex, to fixed coefficients, and map body-part codes to pathway
 * numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


using GALRALIX.Lib;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Processes;
using GALRALIX.DT.Lib1.DO.Resources;
using GALRALIX.DT.Lib2.Science.Algorithms;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.DB;
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Utils;

using Accord.Math;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Proc.ResultProcess
{
    /// <summary>
    /// Only the static members do work here; the virtual processing members return null until a
    /// subclass overrides them.
    /// </summary>
    public class DTRpBioImpedanceBase : DTRpProcessBase
    {
        public DTRpBioImpedanceBase(IDSContext c) : base(c) { }


        /// <summary>
        /// Both overloads return null in this class, whichever mode or time range is passed.
        /// </summary>
        public virtual async Task<DTDOBioImpedanceResult> GetBioImpedanceResultsProcess(DTBioImpedanceSignalContext cx, int mode)
        {
            return null;
        }
        public virtual async Task<DTDOBioImpedanceResult> GetBioImpedanceResultsProcess(DTSignal signal, int mode, double startTime, double brTime)
        {
            return null;
        }

        /// <summary>
        /// Sums the ten fields over every pathway entry that passes the resistance filter, then
        /// divides by the count. For example, two valid entries with Resistance 500 and 520 give
        /// 510. The results are written into re itself.
        /// </summary>
        public static DTDOBioImpedanceResult GetAverages(DTDOBioImpedanceResult re, bool doCurrentVoltages, bool doResultCurve)
        {
            // A null result returns null straight away, before any list is read.
            if (re == null) { return null; }
            int d = 0;
            double rt = 0;
            double rc = 0;
            double im = 0;
            double pa = 0;
            double cn = 0;
            double vl = 0;
            double ct = 0;
            double cs = 0;
            double el = 0;
            double df = 0;

            // If PathwayFrequencies is null, l is null and i < l?.Count is false. The loop is then
            // skipped, and every field is set to 0 below.
            IList l = re?.PathwayFrequencies?.GetValueList();
            for (int i = 0; i < l?.Count; i++)
            {
                // Each entry must be a DTDOBioImpedanceResult, or this cast throws
                // InvalidCastException.
                DTDOBioImpedanceResult rePF = (DTDOBioImpedanceResult)l[i];
                if (rePF != null)
                {
                    if (doCurrentVoltages)
                    {
                        // The inner call updates rePF in place and returns it, so the filter below
                        // tests the freshly averaged Resistance rather than the stored one.
                        rePF = GetAveragesCurrentVoltages(rePF, doResultCurve);
                    }
                    if (rePF != null)
                    {
                        // An entry whose Resistance is 0, or Int32.MaxValue or higher, is left out
                        // of both the sums and the count.
                        if (rePF.Resistance != 0 && rePF.Resistance < Int32.MaxValue)
                        {
                            rt += rePF.Resistance;
                            rc += rePF.Reactance;
                            im += rePF.Impedance;
                            pa += rePF.PhaseAngle;
                            cn += rePF.Conductance;
                            vl += rePF.Voltage;
                            ct += rePF.Current;
                            cs += rePF.Conductivity;
                            el += rePF.ElectrodeDistance;
                            df += rePF.Diffusion;
                            d++;
                        }
                    }
                }
            }
            // When no entry is counted, the divisor becomes 1, so every field is set to 0 instead
            // of NaN from 0/0.
            if (d == 0) { d++; }
            re.Resistance = rt / d;
            re.Reactance = rc / d;
            re.Impedance = im / d;
            re.PhaseAngle = pa / d;
            re.Conductance = cn / d;
            re.Voltage = vl / d;
            re.Current = ct / d;
            re.Conductivity = cs / d;
            re.ElectrodeDistance = el / d;
            re.Diffusion = df / d;
            return re;
        }
        /// <summary>
        /// Works like GetAverages one level down, over CurrentVoltages. rePF must not be null,
        /// because it is read before any check. When CurrentVoltages is null, rePF is returned with
        /// its fields untouched.
        /// </summary>
        public static DTDOBioImpedanceResult GetAveragesCurrentVoltages(DTDOBioImpedanceResult rePF, bool doResultCurve)
        {
            if (rePF.CurrentVoltages != null)
            {
                int d = 0;
                double rt = 0;
                double rc = 0;
                double im = 0;
                double pa = 0;
                double cn = 0;
                double vl = 0;
                double ct = 0;
                double cs = 0;
                double el = 0;
                double df = 0;

                IList l = rePF.CurrentVoltages?.GetValueList();
                for (int i = 0; i < l.Count; i++)
                {
                    DTDOBioImpedanceResultBase reCV = (DTDOBioImpedanceResultBase)l[i];
                    if (reCV != null)
                    {
                        if (doResultCurve)
                        {
                            // The curve average overwrites reCV's own fields before the resistance
                            // filter looks at them, just as the level above does.
                            reCV = GetAveragesResultCurve(reCV);
                        }
                        if (reCV.Resistance != 0 && reCV.Resistance < Int32.MaxValue)
                        {
                            rt += reCV.Resistance;
                            rc += reCV.Reactance;
                            im += reCV.Impedance;
                            pa += reCV.PhaseAngle;
                            cn += reCV.Conductance;
                            vl += reCV.Voltage;
                            ct += reCV.Current;
                            cs += reCV.Conductivity;
                            el += reCV.ElectrodeDistance;
                            df += reCV.Diffusion;
                            d++;
                        }
                    }
                }
                // With no counted items, all ten fields of rePF become 0.
                if (d == 0) { d++; }
                rePF.Resistance = rt / d;
                rePF.Reactance = rc / d;
                rePF.Impedance = im / d;
                rePF.PhaseAngle = pa / d;
                rePF.Conductance = cn / d;
                rePF.Voltage = vl / d;
                rePF.Current = ct / d;
                rePF.Conductivity = cs / d;
                rePF.ElectrodeDistance = el / d;
                rePF.Diffusion = df / d;
            }
            return rePF;
        }
        /// <summary>
        /// Averages the samples of ResultCurve inside a window that drops a leading and a trailing
        /// span of samples, then replaces Diffusion with a resistance slope over that window. A
        /// null ResultCurve leaves reCV unchanged.
        /// </summary>
        public static DTDOBioImpedanceResultBase GetAveragesResultCurve(DTDOBioImpedanceResultBase reCV)
        {
            if (reCV.ResultCurve != null)
            {
                int d = 0;
                double rt = 0;
                double rc = 0;
                double im = 0;
                double pa = 0;
                double cn = 0;
                double vl = 0;
                double ct = 0;
                double cs = 0;
                double el = 0;
                double df = 0;

                DSArrayList l = reCV.ResultCurve;
                // Both spans are given in milliseconds and scaled by SamplingFrequency / 1000. At
                // a sampling frequency of 500, the defaults are avst = 150 and avend = 100
                // samples.
                int avst = (int)(300 * reCV.SamplingFrequency / 1000);
                int avend = (int)(200 * reCV.SamplingFrequency / 1000);
                // Count * 50 / SamplingFrequency > 40 holds when the curve is longer than about
                // 0.8 × SamplingFrequency samples. At a sampling frequency of 1000, 850 samples
                // give 42.5, which moves the start to 400.
                if ((l.Count * 50 / reCV.SamplingFrequency) > 40)
                {
                    avst = (int)(400 * reCV.SamplingFrequency / 1000);
                }
                // The test is the same with 45, about 0.9 × SamplingFrequency samples. At a
                // sampling frequency of 1000, 950 samples give 47.5, which moves the start to 500.
                if ((l.Count * 50 / reCV.SamplingFrequency) > 45)
                {
                    avst = (int)(500 * reCV.SamplingFrequency / 1000);
                }
                // This test comes after the length tests, so it overrides both spans. That happens
                // at Frequency exactly 1000, or at any Frequency from 1000 up for the Arms and
                // Legs segments.
                if (reCV.Frequency == 1000 || (reCV.Frequency >= 1000 && (reCV.Segment == (int)DTEBIASegment.Arms || reCV.Segment == (int)DTEBIASegment.Legs)))
                {
                    avst = (int)(670 * reCV.SamplingFrequency / 1000);
                    avend = (int)(120 * reCV.SamplingFrequency / 1000);
                }
                // The window runs from avst to Count - avend - 1. At a sampling frequency of 1000
                // with 600 samples, that is indices 300 to 399. When Count ≤ avst + avend, nothing
                // is summed, and every field becomes 0.
                for (int i = avst; i < l.Count - avend; i++)
                {
                    DTDOBioImpedanceResultBase rePF = (DTDOBioImpedanceResultBase)l[i];
                    if (rePF != null)
                    {
                        if (rePF.Resistance != 0 && rePF.Resistance < Int32.MaxValue)
                        {
                            rt += rePF.Resistance;
                            rc += rePF.Reactance;
                            im += rePF.Impedance;
                            pa += rePF.PhaseAngle;
                            cn += rePF.Conductance;
                            vl += rePF.Voltage;
                            ct += rePF.Current;
                            cs += rePF.Conductivity;
                            el += rePF.ElectrodeDistance;
                            df += rePF.Diffusion;
                            d++;
                        }
                    }
                }
                // An empty window or an all-filtered window ends with the divisor 1 and zero
                // averages.
                if (d == 0) { d++; }
                reCV.Resistance = rt / d;
                reCV.Reactance = rc / d;
                reCV.Impedance = im / d;
                reCV.PhaseAngle = pa / d;
                reCV.Conductance = cn / d;
                reCV.Voltage = vl / d;
                reCV.Current = ct / d;
                reCV.Conductivity = cs / d;
                reCV.ElectrodeDistance = el / d;
                reCV.Diffusion = df / d;
                // When this test passes, the Diffusion average computed by the loop is discarded
                // and replaced. It is kept only when the window is empty or an end sample is null.
                if (l.Count - avend > avst && l[l.Count - avend - 1] != null && l[avst] != null)
                {
                    // Both indices lie inside the curve, the end index is not before avst, and
                    // both samples are present.
                    reCV.Diffusion = ((DTDOBioImpedanceResultBase)l[(l.Count - avend - 1)]).Resistance - ((DTDOBioImpedanceResultBase)l[avst]).Resistance;
                    // The difference is divided by the length of the whole curve, not by the
                    // window length. For example, end Resistance 505, start 500 and 1000 samples
                    // give 0.005.
                    reCV.Diffusion = reCV.Diffusion / l.Count;
                }
            }
            return reCV;
        }

        /// <summary>
        /// Wraps the given table in a new result and averages it without the two lower levels. The
        /// table is held by reference, not copied.
        /// </summary>
        public static DTDOBioImpedanceResult GetAverages(DSHashtable<DTDOBioImpedanceResult> pathwayFrequencies)
        {
            return GetAverages(new DTDOBioImpedanceResult { PathwayFrequencies = pathwayFrequencies }, false, false);
        }

        /// <summary>
        /// The four BIA and EIS processing hooks below all return null in this class.
        /// </summary>
        public virtual DTDOBioImpedanceResult ProcessBIA1_s(DTDOBioImpedanceResult re, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, int body_part = 0, int[] pathways = null) => null;

        public virtual DTDOBioImpedanceResult ProcessEIS1_s(DTDOBioImpedanceResult re, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, int body_part = 0, int[] pathways = null) => null;

        public virtual DTDOBioImpedanceResult EISCoeffCorrection_s(DTDOBioImpedanceResult re, DTDOBioImpedanceResult re1, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, int body_part, double coeff) => null;

        public virtual DTDOBioImpedanceResult EISTotalScore_s(DTDOBioImpedanceResult re, DTDOBioImpedanceResult re1, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, int body_part) => null;

        /// <summary>
        /// Each matching if assigns ls, and later matches overwrite earlier ones. Every formula
        /// scales with height / 180, so at height 180 the value is just the coefficient. The final
        /// value is multiplied by 1.2. For example, Chest1 at height 180 gives 0.95 × 1.5 × 1.2 =
        /// 1.71.
        /// </summary>
        public static double GetElectrodeDistance(int segment, double weight, double height, int sex)
        {
            double ls = 0;
            if (segment == (int)DTEBIASegment.Chest1)
            {
                ls = 0.95 * height * 1.5 / 180.0;
            }
            // Any sex value other than Female takes the else branch. Female Abdomen1 at height 160
            // gives 1.8 × 160 × 0.8 / 180 = 1.28 before the 1.2 factor.
            if (sex == (int)DTEGender.Female)
            {
                if (segment == (int)DTEBIASegment.Chest2)
                {
                    ls = 0.95 * height * 1.0 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Abdomen1)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Abdomen2)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Chest3)
                {
                    ls = 0.95 * height * 1.0 / 180.0;
                }
            }
            else
            {
                if (segment == (int)DTEBIASegment.Chest2)
                {
                    ls = 0.95 * height * 1.5 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Abdomen1)
                {
                    ls = 1.8 * height * 0.6 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Abdomen2)
                {
                    ls = 1.8 * height * 0.6 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Chest3)
                {
                    ls = 0.95 * height * 1.5 / 180.0;
                }
            }
            if (segment == (int)DTEBIASegment.Legs1)
            {
                ls = 2.1 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Legs2)
            {
                ls = 2.2 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Semgents1)
            {
                ls = 1.6 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Semgents2)
            {
                ls = 1.6 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Semgents3)
            {
                ls = 2.2 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Semgents4)
            {
                ls = 2.1 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Hand1)
            {
                ls = 0.15 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Hand2)
            {
                ls = 0.15 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Foot1)
            {
                ls = 0.15 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Foot2)
            {
                ls = 0.15 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Blood)
            {
                ls = 0.15 * height / 180.0;
            }
            // The same Female test splits the forearm, thigh and limb segments.
            if (sex == (int)DTEGender.Female)
            {
                if (segment == (int)DTEBIASegment.ForeArm1 || segment == (int)DTEBIASegment.ForeArm4)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.ForeArm2 || segment == (int)DTEBIASegment.ForeArm3)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Thigh1 || segment == (int)DTEBIASegment.Thigh4)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Thigh2 || segment == (int)DTEBIASegment.Thigh3)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb1)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb2)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb3)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb4)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
            }
            else
            {
                if (segment == (int)DTEBIASegment.ForeArm1 || segment == (int)DTEBIASegment.ForeArm4)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.ForeArm2 || segment == (int)DTEBIASegment.ForeArm3)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Thigh1 || segment == (int)DTEBIASegment.Thigh4)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Thigh2 || segment == (int)DTEBIASegment.Thigh3)
                {
                    ls = 1.1 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb1)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb2)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb3)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
                if (segment == (int)DTEBIASegment.Limb4)
                {
                    ls = 1.8 * height * 0.8 / 180.0;
                }
            }
            if (segment == (int)DTEBIASegment.All)
            {
                ls = 1.6 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.All1)
            {
                ls = 1.6 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.All2)
            {
                ls = 1.6 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.All3)
            {
                ls = 1.6 * height / 180.0;
            }
            if (segment == (int)DTEBIASegment.Cuff)
            {
                ls = 0.95 * height / 180.0;
            }
            // A segment that matches no branch leaves ls at 0, so the method returns 0.
            return ls * 1.2;
        }

        /// <summary>
        /// Returns a fixed table value chosen by body part and sex, without scaling by weight or
        /// height. A body part not listed returns 100, the same as WholeBody.
        /// </summary>
        public static double GetBodyPartWeight(int body_part, double weight, double height, int sex)
        {
            double bwl = 100;

            // Only the Female value selects the first table; every other sex value uses the
            // second.
            if (sex == (int)DTEGender.Female)
            {
                if (body_part == (int)DTEBodyPart.WholeBody) { bwl = 100; }
                else if (body_part == (int)DTEBodyPart.Torso) { bwl = 50.8; }
                else if (body_part == (int)DTEBodyPart.UpperLimbRight) { bwl = 8.3; }
                else if (body_part == (int)DTEBodyPart.UpperLimbLeft) { bwl = 9.4; }
                else if (body_part == (int)DTEBodyPart.LowerLimbRight) { bwl = 5.5; }
                else if (body_part == (int)DTEBodyPart.LowerLimbLeft) { bwl = 2.7; }
                else if (body_part == (int)DTEBodyPart.HandRight) { bwl = 1.6; }
                else if (body_part == (int)DTEBodyPart.HandLeft) { bwl = 1.2; }
                else if (body_part == (int)DTEBodyPart.FootRight) { bwl = 0.5; }
            }
            else
            {
                if (body_part == (int)DTEBodyPart.WholeBody) { bwl = 100; }
                else if (body_part == (int)DTEBodyPart.Torso) { bwl = 48.3; }
                else if (body_part == (int)DTEBodyPart.UpperLimbRight) { bwl = 10.5; }
                else if (body_part == (int)DTEBodyPart.UpperLimbLeft) { bwl = 7.1; }
                else if (body_part == (int)DTEBodyPart.LowerLimbRight) { bwl = 4.5; }
                else if (body_part == (int)DTEBodyPart.LowerLimbLeft) { bwl = 3.3; }
                else if (body_part == (int)DTEBodyPart.HandRight) { bwl = 1.9; }
                else if (body_part == (int)DTEBodyPart.HandLeft) { bwl = 1.5; }
                else if (body_part == (int)DTEBodyPart.FootRight) { bwl = 0.6; }
            }
            return bwl;
        }

        /// <summary>
        /// Returns a fixed value per body part and sex, in the same way as GetBodyPartWeight. A
        /// body part not listed returns 100.
        /// </summary>
        public static double GetBodyPartLength(int body_part, double weight, double height, int sex)
        {
            double bll = 100.0;
            if (sex == (int)DTEGender.Female)
            {
                if (body_part == (int)DTEBodyPart.WholeBody) { bll = 100; }
                else if (body_part == (int)DTEBodyPart.Torso) { bll = 30.0; }
                else if (body_part == (int)DTEBodyPart.UpperLimbRight) { bll = 24.7; }
                else if (body_part == (int)DTEBodyPart.UpperLimbLeft) { bll = 13.8; }
                else if (body_part == (int)DTEBodyPart.LowerLimbRight) { bll = 25.6; }
                else if (body_part == (int)DTEBodyPart.LowerLimbLeft) { bll = 19.3; }
                else if (body_part == (int)DTEBodyPart.HandRight) { bll = 16.6; }
                else if (body_part == (int)DTEBodyPart.HandLeft) { bll = 4.2; }
                else if (body_part == (int)DTEBodyPart.FootRight) { bll = 10.4; }
            }
            else
            {
                if (body_part == (int)DTEBodyPart.WholeBody) { bll = 100; }
                else if (body_part == (int)DTEBodyPart.Torso) { bll = 30.0; }
                else if (body_part == (int)DTEBodyPart.UpperLimbRight) { bll = 23.2; }
                else if (body_part == (int)DTEBodyPart.UpperLimbLeft) { bll = 13.8; }
                else if (body_part == (int)DTEBodyPart.LowerLimbRight) { bll = 24.7; }
                else if (body_part == (int)DTEBodyPart.LowerLimbLeft) { bll = 17.2; }
                else if (body_part == (int)DTEBodyPart.HandRight) { bll = 15.7; }
                else if (body_part == (int)DTEBodyPart.HandLeft) { bll = 4.2; }
                else if (body_part == (int)DTEBodyPart.FootRight) { bll = 10.4; }
            }
            return bll;
        }

        /// <summary>
        /// Body returns the weight argument itself. Every other listed organ returns a fixed
        /// constant that does not depend on weight, height or sex. An organ not listed returns 100.
        /// </summary>
        public static double GetBodyOrgansWeight(int body_organ, double weight, double height, int sex)
        {
            double bwl = 100;
            if (body_organ == (int)DTEBodyOrgan.Body)
            {
                bwl = weight;
            }
            else if (body_organ == (int)DTEBodyOrgan.Muscle)
            {
                bwl = 24.0;
            }
            else if (body_organ == (int)DTEBodyOrgan.Brain)
            {
                bwl = 3.4;
            }
            else if (body_organ == (int)DTEBodyOrgan.Liver)
            {
                bwl = 2.8;
            }
            else if (body_organ == (int)DTEBodyOrgan.Heart)
            {
                bwl = 2.4;
            }
            else if (body_organ == (int)DTEBodyOrgan.LungL)
            {
                bwl = 0.6875;
            }
            else if (body_organ == (int)DTEBodyOrgan.LungR)
            {
                bwl = 0.6250;
            }
            else if (body_organ == (int)DTEBodyOrgan.KidneyR)
            {
                bwl = 0.3750;
            }
            else if (body_organ == (int)DTEBodyOrgan.SpleenR)
            {
                bwl = 0.21875;
            }
            else if (body_organ == (int)DTEBodyOrgan.ThyroidG)
            {
                bwl = 0.0750;
            }
            else if (body_organ == (int)DTEBodyOrgan.PancreasG)
            {
                bwl = 0.04375;
            }

            return bwl;
        }

        /// <summary>
        /// Compares raw integer codes to build a new pathway array on each call, so callers may
        /// change the array they get. For example, 0 gives pathways 1 to 10, 43 gives {3, 7}, and
        /// 33 gives {1}.
        /// </summary>
        public static int[] GetBodyPartPathways(int body_part, out double body_part_coeff)
        {
            // The out coefficient is 100 on every path.
            body_part_coeff = 100;
            int[] pathways = null;
            if (body_part == 0)
            {
                pathways = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            }
            else if (body_part == 1)
            {
                pathways = new int[] { 1 };
            }
            else if (body_part == 2)
            {
                pathways = new int[] { 2 };
            }
            else if (body_part == 3)
            {
                pathways = new int[] { 3 };
            }
            else if (body_part == 4)
            {
                pathways = new int[] { 4 };
            }
            else if (body_part == 5)
            {
                pathways = new int[] { 5 };
            }
            else if (body_part == 6)
            {
                pathways = new int[] { 6 };
            }
            else if (body_part == 7)
            {
                pathways = new int[] { 7 };
            }
            else if (body_part == 8)
            {
                pathways = new int[] { 8 };
            }
            else if (body_part == 9)
            {
                pathways = new int[] { 9 };
            }
            else if (body_part == 10)
            {
                pathways = new int[] { 10 };
            }
            else if (body_part == 41)
            {
                pathways = new int[] { 5, 9, 6, 10 };
            }
            else if (body_part == 42)
            {
                pathways = new int[] { 1, 2, 3, 4 };
            }
            else if (body_part == 43)
            {
                pathways = new int[] { 3, 7 };
            }
            else if (body_part == 44)
            {
                pathways = new int[] { 7 };
            }
            else if (body_part == 45)
            {
                pathways = new int[] { 8 };
            }
            else if (body_part == 46)
            {
                pathways = new int[] { 2, 3, 7 };
            }
            else if (body_part == 47)
            {
                pathways = new int[] { 1, 4 };
            }
            else if (body_part == 31)
            {
                pathways = new int[] { 5 };
            }
            else if (body_part == 32)
            {
                pathways = new int[] { 4 };
            }
            else if (body_part == 33)
            {
                pathways = new int[] { 1 };
            }
            else if (body_part == 34)
            {
                pathways = new int[] { 3 };
            }
            else if (body_part == 35)
            {
                pathways = new int[] { 2 };
            }
            // A code outside 0–10, 31–35 and 41–47 returns null, so callers must check the result
            // before using it.
            return pathways;
        }
    }
}
