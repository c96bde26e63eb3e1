/*
 * Turns measurement result objects into flat XML fragments made of <item> elements, and reads such
 * fragments back into a table of code to value. Each ToXML* method takes a DSStringBuilder,
 * appends one item per reported parameter through AddItem, and returns the builder, so callers
 * chain the calls by reassigning data from each return. The bio-impedance writers fetch a
 * processing object from the application context and use it to derive per-segment and per-pathway
 * results before formatting them. Most numeric parameters are written only when nonzero or above a
 * threshold, rounded to a fixed number of decimals, and array series are written only when
 * output_mode is 0. GetResultData reverses the process: it takes the code attribute and inner text
 * of each item in the XML that a result produces.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc.ResultProcess;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO.Results
{
    /// <summary>
    /// Holder of static formatting helpers. The constructor does nothing, and every method is
    /// static and works only on its arguments, so calls share no instance state.
    /// </summary>
    public class DTDOResultXML
    {
        public DTDOResultXML()
        {
        }

        /// <summary>
        /// Serializes res through its own ToXML, with an empty first argument and 0, then scans the
        /// text for successive item nodes and maps each item's code attribute to its inner text. It
        /// returns null when res is null, and also when the XML holds no item, because the table is
        /// created only on the first match. The patient and measurement interfaces are converted
        /// with AsPatientInfo and AsMeasurementInfo before the call, and both default to null.
        /// </summary>
        public static GALRALIX.Lib.Utils.IDSHashtable GetResultData(DTDOBaseResult res, IDTPatient patientinfo = null, IDTMeasurement measurementinfo = null)
        {
            if (res == null)
            {
                return null;
            }

            string xml = res.ToXML("", 0, DTPatientInfo.AsPatientInfo(patientinfo), DTMeasurementInfo.AsMeasurementInfo(measurementinfo));

            // Every node search runs against xml1, which is passed by reference. nStart is the
            // offset at which the next search begins, and n is the position reported for the last
            // node found.
            string xml1 = xml;
            int n;
            int nStart = 0;
            GALRALIX.Lib.Utils.DSHashtable results = null;

            // The first search starts at offset 0. resn receives the position of the found node,
            // which sets the starting point of the next search.
            string itemxml = GALRALIX.Lib.Utils.DSXML.GetXMLNode("item", ref xml1, nStart, 1, out var resn);
            n = resn;
            // The loop ends when a search returns null or an empty string, or when the computed
            // offset is not positive.
            while (itemxml != null && itemxml.Length > 0)
            {
                // The lookups for type, name, size and step discard their return values. Only the
                // code attribute is kept, and it becomes the table key.
                GALRALIX.Lib.Utils.DSXML.GetXMLParam("type", ref itemxml);
                GALRALIX.Lib.Utils.DSXML.GetXMLParam("name", ref itemxml);
                string sCode = GALRALIX.Lib.Utils.DSXML.GetXMLParam("code", ref itemxml);
                GALRALIX.Lib.Utils.DSXML.GetXMLParam("size", ref itemxml);
                GALRALIX.Lib.Utils.DSXML.GetXMLParam("step", ref itemxml);
                // The item text is padded with three spaces on each side before GetXMLNodeContent
                // reads its inner content. That content becomes the table value for sCode.
                string itemdata = "   " + itemxml + "   ";
                string sValue = GALRALIX.Lib.Utils.DSXML.GetXMLNodeContent("item", ref itemdata);
                // The table is created lazily, so a fragment with no items returns null rather
                // than an empty table.
                if (results == null)
                {
                    results = new GALRALIX.Lib.Utils.DSHashtable();
                }
                results[sCode] = sValue;
                // The next search starts just past the current item, at its reported position plus
                // its length. For example, an item found at offset 120 that is 45 characters long
                // moves the search to offset 165.
                nStart = n + itemxml.Length;
                // A zero or negative offset ends the scan here rather than letting the next search
                // start again from the beginning.
                if (nStart <= 0)
                {
                    break;
                }
                itemxml = GALRALIX.Lib.Utils.DSXML.GetXMLNode("item", ref xml1, nStart, 1, out resn);
                n = resn;
            }
            return results;
        }

        /// <summary>
        /// Writes the age and then each bio-impedance section into data, in a fixed order:
        /// sudomotor, BIA totals, BIA segments, BIA frequencies, BMI and BMR, EIS per pathway, EIS
        /// segments, SSR and QSART. It returns data unchanged when res is null. patientinfo is read
        /// for Age before any section, so it must be non-null whenever res is non-null.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLBioImpedanceResult(string testCode, int output_mode, DTDOBioImpedanceResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            if (res == null)
            {
                return data;
            }

            // modeP is fixed at 0, so every section whose condition lists 0 runs. The BMI/BMR
            // section also runs, because 0 >= 0. None of the other mode values listed in the
            // conditions is matched here.
            int modeP = 0;
            // Age is written twice: once with an empty test code, which gives the bare code Age,
            // and once under testCode, which gives T-Age for a testCode of T. Both items are
            // written as type 2.
            data = AddItem(output_mode, data, "", "Age", 2, "Real Age", step, patientinfo.Age.ToString(), "");
            data = AddItem(output_mode, data, testCode, "Age", 2, "Real Age", step, patientinfo.Age.ToString(), "");

            // These locals are shared by all sections and are reassigned before each parameter.
            // Each block must therefore set its own title, value and units before it calls
            // AddItem, or it would reuse the values of the block before.
            string typeTitle = "";
            string typeTitle0 = "";
            string typeCode = "";
            string paramTitle = "";
            string paramValue = "";
            string paramName = "";
            string paramUnits = "";
            double value;

            ////Sudomotor////
            if (modeP == 0 || modeP == 2 || modeP == 5 || modeP == 10 || modeP == 12 || modeP == 14 || modeP == 15)
            {
                // typeTitle0 supplies the section part of every item code in this block. typeCode
                // then supplies the side, which gives codes such as T-Sudomotor-Hands-BEC for a
                // testCode of T.
                typeCode = "Sudomotor";
                typeTitle0 = "Sudomotor";

                typeTitle = GetText("Hands");
                // The hands values are loaded into these locals. The feet block below reloads the
                // same locals with the feet values.
                double scaHandsBEC = res.SCAHandsBEC;
                double scaHandsdBEC = res.SCAHandsdBEC;
                double scaHandsAsymmetry = res.SCAHandsAsymmetry;
                typeCode = "Hands";
                // The whole hands sub-block is skipped when all three values are zero. Otherwise
                // each parameter still passes its own check below.
                if (scaHandsBEC != 0 || scaHandsdBEC != 0 || scaHandsAsymmetry != 0)
                {
                    paramTitle = GetText("Asymmetry");
                    paramValue = "";
                    paramUnits = "%";

                    // Asymmetry is written for any nonzero value, including a negative one,
                    // rounded to three decimals with the unit %. For example, 12.34567 is written
                    // as 12.346.
                    if (scaHandsAsymmetry != 0)
                    {
                        double n;
                        paramValue = "";
                        n = Math.Round(scaHandsAsymmetry, 3);
                        paramValue = n.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "Asymmetry", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Bioelectrical Conductivity") + " (BEC)";
                    paramValue = "";
                    paramUnits = "uS";
                    // BEC must be greater than 1, not merely nonzero, so a reading of 0.8 is
                    // dropped. Kept values are rounded to two decimals with the unit uS; for
                    // example, 23.456 becomes 23.46.
                    if (scaHandsBEC > 1)
                    {
                        double n;
                        paramValue = "";
                        n = Math.Round(scaHandsBEC, 2);
                        paramValue = n.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "BEC", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Bioelectrical Conductivity Response") + " (dBEC)";
                    paramValue = "";
                    paramUnits = "";
                    // dBEC uses the same threshold of greater than 1 as BEC, but it is written
                    // without a unit.
                    if (scaHandsdBEC > 1)
                    {
                        double n;
                        paramValue = "";
                        n = Math.Round(scaHandsdBEC, 2);
                        paramValue = n.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "dBEC", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // The feet repeat the hands steps with the same parameter codes under the Feet
                // type code, giving for example T-Sudomotor-Feet-Asymmetry.
                typeTitle = GetText("Feet");
                scaHandsBEC = res.SCAFeetBEC;
                scaHandsdBEC = res.SCAFeetdBEC;
                scaHandsAsymmetry = res.SCAFeetAsymmetry;
                typeCode = "Feet";
                if (scaHandsBEC != 0 || scaHandsdBEC != 0 || scaHandsAsymmetry != 0)
                {
                    paramTitle = GetText("Asymmetry");
                    paramValue = "";
                    paramUnits = "%";
                    if (scaHandsAsymmetry != 0)
                    {
                        double n;
                        paramValue = "";
                        n = Math.Round(scaHandsAsymmetry, 3);
                        paramValue = n.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "Asymmetry", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Bioelectrical Conductivity") + " (BEC)";
                    paramValue = "";
                    paramUnits = "uS";
                    if (scaHandsBEC > 1)
                    {
                        double n;
                        paramValue = "";
                        n = Math.Round(scaHandsBEC, 2);
                        paramValue = n.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "BEC", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Bioelectrical Conductivity Response") + " (dBEC)";
                    paramValue = "";
                    paramUnits = "";
                    double n11;
                    if (scaHandsdBEC > 1)
                    {
                        paramValue = "";
                        n11 = Math.Round(scaHandsdBEC, 2);
                        paramValue = n11.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "dBEC", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // typeCode and typeTitle are cleared so that the overall risk item is coded under
                // the section alone, as T-Sudomotor-AutonomicNeuropathy, with no side in its
                // title.
                typeCode = "";
                typeTitle = "";
                value = res.SCA_ANS;
                paramTitle = GetText("Risk for sudomotor autonomic neuropathy");
                paramValue = "";
                paramUnits = "";
                // Only values strictly between 1 and 99 are written, so 1, 99 and anything outside
                // that range are dropped. A value of 42.456 is written as 42.46.
                if (value > 1 && value < 99)
                {
                    value = Math.Round(value, 2);
                    paramValue = value.ToString();
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode + "-" + typeTitle0, "AutonomicNeuropathy", 1, paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            ////BIA////
            if (modeP == 0 || modeP == 3 || modeP == 5 || modeP == 6 || modeP == 14 || modeP == 15)
            {
                // The BIA totals use codes of the form testCode-BIA-Name, for example
                // T-BIA-Weight, with value1 carrying the display title.
                typeTitle = "BIA";
                typeCode = "BIA";

                double n = 0;
                GALRALIX.Lib.Utils.DSStringBuilder value1 = GetText("Weight");
                paramValue = "";
                n = res.weight;
                paramUnits = "kg";
                paramName = "";

                // Weight is rounded to whole kilograms, so 72.6 is written as 73. A weight of zero
                // writes nothing, because paramValue stays empty.
                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();
                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "Weight", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Fat-Free Mass");
                paramValue = "";
                // Each composition mass is expressed as a percentage of body weight before
                // rounding: FFM 60 with weight 80 gives 75. When weight is 0, the double division
                // gives infinity or NaN. That result is not equal to 0, so it is formatted and
                // written.
                n = res.FFM * 100 / res.weight;
                paramUnits = "%";

                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "FatFreeMass", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Body Fat Mass");
                paramValue = "";
                // Fat mass follows the same pattern: FM 20 out of a weight of 80 gives 25 (%).
                n = res.FM * 100 / res.weight;
                paramUnits = "%";

                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "FatMass", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Intracellular Water");
                paramValue = "";
                // Intracellular water is expressed as a percentage of weight: ICW 24 out of 80
                // gives 30.
                n = res.ICW * 100 / res.weight;
                paramUnits = "%";

                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "IntracellularWater", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Extracellular Water");
                paramValue = "";
                // Extracellular water is expressed as a percentage of weight: ECW 16 out of 80
                // gives 20.
                n = res.ECW * 100 / res.weight;
                paramUnits = "%";

                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "ExtracellularWater", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Total Body Water");
                paramValue = "";
                // Total body water is expressed as a percentage of weight: TBW 40 out of 80 gives
                // 50, written under the code BodyWater.
                n = res.TBW * 100 / res.weight;
                paramUnits = "%";

                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "BodyWater", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Body Fat-Free Mass Index");
                paramValue = "";
                // The FFMI and FMI indexes are taken as they are, not divided by weight, and
                // rounded to whole units, so 18.4 is written as 18.
                n = res.FFMI;
                paramUnits = "kg/m2";

                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "FFMI", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Body Fat Mass Index");
                paramValue = "";
                n = res.FMI;
                paramUnits = "kg/m2";

                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "FMI", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Hydration");
                paramValue = "";
                n = 0;
                // Hydration is ECW per 100 units of ICW. It is computed only when ICW is positive,
                // so the ratio never divides by zero. ECW 16 and ICW 24 give 66.67 after rounding
                // to two decimals. When ICW is not positive, n stays 0 and nothing is written.
                if (res.ICW > 0) n = res.ECW * 100 / res.ICW;
                paramUnits = "";

                if (n != 0)
                {
                    value = Math.Round(n, 2);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "Hydration", 1, value1, step, paramValue, paramUnits, paramName);
                }

                // The 50 KHz phase angle is written with two decimals, so 6.789 becomes 6.79. A
                // value of zero is skipped.
                value1 = GetText("Phase Angle") + " (50KHz)";
                paramValue = "";
                n = res.PA50;
                paramUnits = "";
                paramName = "";

                if (n != 0)
                {
                    value = Math.Round(n, 2);
                    paramValue = value.ToString();
                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "PA-50KHz", 1, value1, step, paramValue, paramUnits, paramName);
                }

                if(res != null)
                {
                    // Segment 31 is written under its own Body code, so the body totals and the
                    // left arm keep separate item codes.
                    data = ToXMLBIASegment(testCode + "-BIA-Body", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Body"), 31, 2);
                    // The arms and legs use body parts 32 to 35. Each segment call appends its own
                    // items and returns the builder, so these calls are chained through data in
                    // order.
                    data = ToXMLBIASegment(testCode + "-BIA-Arm-Left", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Arms") + ": " + GetText("Left"), 32, 2);
                    data = ToXMLBIASegment(testCode + "-BIA-Arm-Right", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Arms") + ": " + GetText("Right"), 33, 2);
                    data = ToXMLBIASegment(testCode + "-BIA-Legs-Left", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Legs") + ": " + GetText("Left"), 34, 2);
                    data = ToXMLBIASegment(testCode + "-BIA-Legs-Right", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Legs") + ": " + GetText("Right"), 35, 2);
                }

                // Each frequency block runs only when the pathway table has an entry for its key.
                // The key format 5&1&<Hz>&3 must match the key that ToXMLBIAFrequency builds, for
                // example 5&1&1000&3 for 1 KHz.
                if (res != null && res.PathwayFrequencies != null && res.PathwayFrequencies["5&1&1000&3"] != null)
                {
                    // Item codes carry the frequency label, for example T-BIA-Frequency-1KHz-R and
                    // T-BIA-Frequency-1KHz-PA.
                    data = ToXMLBIAFrequency(testCode + "-BIA-Frequency-1KHz", output_mode, res, step, data, 1000, GetText("Frequency") + ": 1KHz", 1);
                }
                if (res != null && res.PathwayFrequencies != null && res.PathwayFrequencies["5&1&5000&3"] != null)
                {
                    data = ToXMLBIAFrequency(testCode + "-BIA-Frequency-5KHz", output_mode, res, step, data, 5000, GetText("Frequency") + ": 5KHz", 1);
                }
                if (res != null && res.PathwayFrequencies != null && res.PathwayFrequencies["5&1&10000&3"] != null)
                {
                    data = ToXMLBIAFrequency(testCode + "-BIA-Frequency-10KHz", output_mode, res, step, data, 10000, GetText("Frequency") + ": 10KHz", 1);
                }
                if (res != null && res.PathwayFrequencies != null && res.PathwayFrequencies["5&1&50000&3"] != null)
                {
                    data = ToXMLBIAFrequency(testCode + "-BIA-Frequency-50KHz", output_mode, res, step, data, 50000, GetText("Frequency") + ": 50KHz", 1);
                }
                if (res != null && res.PathwayFrequencies != null && res.PathwayFrequencies["5&1&100000&3"] != null)
                {
                    data = ToXMLBIAFrequency(testCode + "-BIA-Frequency-100KHz", output_mode, res, step, data, 100000, GetText("Frequency") + ": 100KHz", 1);
                }
            }

            ////BIA////
            if (modeP >= 0)
            {
                // This section writes BMI and BMR under the same BIA type code as the totals
                // above, so its codes read T-BIA-BMI and T-BIA-BMR.
                typeTitle = "BIA";
                typeCode = "BIA";

                typeCode = "BIA";


                double n = 0;
                GALRALIX.Lib.Utils.DSStringBuilder value1 = GetText("Body Mass Index");
                paramValue = "";
                n = res.BMI;
                paramUnits = "kg/m2";
                paramName = "";

                // BMI is rounded to a whole number, so 24.6 becomes 25. A BMI of zero writes
                // nothing.
                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();
                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "BMI", 1, value1, step, paramValue, paramUnits, paramName);
                }

                value1 = GetText("Basal Metabolic Rate");
                paramValue = "";
                n = res.BMR;
                paramUnits = "kcal";
                paramName = "";

                // BMR is rounded to whole kcal, so 1623.7 becomes 1624. A BMR of zero is skipped.
                if (n != 0)
                {
                    value = Math.Round(n, 0);
                    paramValue = value.ToString();

                }

                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-" + typeCode, "BMR", 1, value1, step, paramValue, paramUnits, paramName);
                }
            }
            /////EIS/////////
            if (modeP == 0 || modeP == 4 || modeP == 5 || modeP == 6 || modeP == 14)
            {
                // The EIS section writes results for ten single pathways, then a whole-body
                // segment and six organ or region segments.
                typeTitle = "EIS";
                typeCode = "EIS";

                // Every EIS value is rounded to four decimals. nDecimal is set again before each
                // use, always to the same value.
                int nDecimal = 4;

                // Loop index i maps to pathway number i + 1, from 1 to 10. Each pass processes
                // only that pathway, which is passed both as the body-part argument and as a
                // one-element pathway array.
                for (int i = 0; i < 10; i++)
                {
                    string pathCode = "";
                    DTDOBioImpedanceResult res1 = null;
                    // The processing object is looked up from the application context on every
                    // pass. When the lookup gives null, nothing is written for that pathway.
                    GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase rpprocess = (GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase)GetAppContext().GetMivoNexObject("DTRpBioImpedance");
                    if (rpprocess != null)
                    {
                        // ProcessEIS1_s derives a result for the single pathway from the full
                        // measurement. A null result skips all items for the pathway.
                        res1 = rpprocess.ProcessEIS1_s(res, patientinfo, measurementinfo, i + 1, new int[] { i + 1 });

                        pathCode = "";


                        // Pathway numbers map to four-letter codes that appear in item codes and
                        // titles. For example, pathway 1 writes codes under T-EIS-RWRH, and
                        // pathway 10 writes them under T-EIS-LHLF.
                        if (i + 1 == 1) pathCode = "RWRH";
                        if (i + 1 == 2) pathCode = "RWRF";
                        if (i + 1 == 3) pathCode = "LWLF";
                        if (i + 1 == 4) pathCode = "LWLH";
                        if (i + 1 == 5) pathCode = "RHRF";
                        if (i + 1 == 6) pathCode = "RHLF";
                        if (i + 1 == 7) pathCode = "LHRH";
                        if (i + 1 == 8) pathCode = "LFRF";
                        if (i + 1 == 9) pathCode = "LHRF";
                        if (i + 1 == 10) pathCode = "LHLF";

                        if (res1 != null)
                        {
                            // Items for a pathway go under testCode-EIS-<pathCode>, and each title
                            // is prefixed with the pathway code, as in RWRH - Anode.
                            paramTitle = pathCode + " - " + GetText("Anode");
                            paramValue = "";
                            value = res1.EISAConductivity;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            // Zero values are not written. Any other value, positive or negative,
                            // is rounded to four decimals, so 0.123456 becomes 0.1235.
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "AConductivity", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }

                            paramTitle = pathCode + " - " + GetText("Cathode");
                            paramValue = "";
                            value = res1.EISCConductivity;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "CConductivity", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }


                            paramTitle = pathCode + " - " + GetText("Diffusion");
                            paramValue = "";
                            value = res1.EISADiffusion;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "ADiffusion", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }

                            // Anode diffusion and cathode diffusion use the same title text. Only
                            // the item codes ADiffusion and CDiffusion tell them apart.
                            paramTitle = pathCode + " - " + GetText("Diffusion");
                            paramValue = "";
                            value = res1.EISCDiffusion;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "CDiffusion", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }

                            paramTitle = pathCode + " - " + GetText("Dispersion");
                            paramValue = "";
                            value = res1.EISDispersion;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "Dispersion", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }

                            paramTitle = pathCode + " - " + GetText("Polarization");
                            paramValue = "";
                            value = res1.EISPolarization;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "Polarization", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }

                            // The 50 KHz resistance and reactance titles are fixed strings and are
                            // not passed through GetText.
                            paramTitle = pathCode + " - R 50KHz";
                            paramValue = "";
                            value = res1.EIS50KResistance;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "R50KHz", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }

                            paramTitle = pathCode + " - Xc 50KHz";
                            paramValue = "";
                            value = res1.EIS50KReactance;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "Xc50KHz", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }

                            // The phase angle title adds 50KHz after the text from GetText, and
                            // the item code is PA50KHz, without the hyphen used by the BIA total.
                            paramTitle = pathCode + " - " + GetText("Phase Angle") + " 50KHz";
                            paramValue = "";
                            value = res1.EIS50KPhaseAngle;
                            nDecimal = 4;
                            paramUnits = "";
                            paramName = "";
                            if (value != 0)
                            {
                                value = Math.Round(value, nDecimal);
                                paramValue = value.ToString();
                            }
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode + "-" + typeCode + "-" + pathCode, "PA50KHz", 1, paramTitle, step, paramValue, paramUnits, paramName);
                            }
                        }
                    }
                }

                if(res != null)
                {
                    // The segments are body part 0 and parts 41 to 46. Their codes are built
                    // directly from testCode without the EIS type code, for example T-All-Score or
                    // T-Brain-Hydration.
                    data = ToXMLEISSegment(testCode + "-All", output_mode, res, step, data, patientinfo, measurementinfo, "EIS " + GetText("Body"), 0, 2);
                    data = ToXMLEISSegment(testCode + "-Digestive", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Digestive"), 41, 2);
                    data = ToXMLEISSegment(testCode + "-Brain", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Brain"), 42, 2);
                    data = ToXMLEISSegment(testCode + "-Cardiovascular", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Cardiovascular"), 43, 2);
                    data = ToXMLEISSegment(testCode + "-Hormonal", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Hormonal/Thyroid"), 44, 2);
                    data = ToXMLEISSegment(testCode + "-UrogenitalRenal", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Urogenital / Renal"), 45, 2);
                    data = ToXMLEISSegment(testCode + "-Respiratory", output_mode, res, step, data, patientinfo, measurementinfo, GetText("Respiratory"), 46, 2);
                }
            }

            ////SSR////
            if (modeP == 0 || modeP == 7)
            {
                // In the SSR section, typeTitle0 gives codes such as T-SSR-Hands-GSR and
                // T-SSR-Feet-Asymmetry.
                typeTitle = "SSR";
                typeCode = "SSR";
                typeTitle0 = "SSR";
                
                typeTitle = GetText("Hands");
                double n;
                double sValue;
                // sValue holds the response and n holds the asymmetry for the current side. The
                // side block runs when either of them is nonzero.
                sValue = res.SSRHands;
                n = res.SSRHandsAsymmetry;
                typeCode = "Hands";
                if (sValue != 0 || n != 0)
                {
                    paramTitle = GetText("Asymmetry");
                    paramValue = "";
                    paramUnits = "%";
                    if (n != 0)
                    {
                        value = Math.Round(n, 3);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "Asymmetry", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Galvanic Skin Response") + " (GSR)";
                    paramValue = "";
                    value = sValue;
                    paramUnits = "";
                    // GSR must be greater than 1 to be written, and it is rounded to two decimals,
                    // so 3.456 becomes 3.46.
                    if (value > 1)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "GSR", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // The feet reload sValue and n from the feet fields and repeat the hands steps
                // under the Feet code.
                typeTitle = GetText("Feet");
                sValue = res.SSRFeet;
                n = res.SSRFeetAsymmetry;
                typeCode = "Feet";
                if (sValue != 0 || n != 0)
                {
                    paramTitle = GetText("Asymmetry");
                    paramValue = "";
                    paramUnits = "%";
                    if (n != 0)
                    {
                        value = Math.Round(n, 3);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "Asymmetry", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Galvanic Skin Response") + " (GSR)";
                    paramValue = "";
                    value = sValue;
                    paramUnits = "";
                    if (value > 1)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "GSR", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // Because typeCode is cleared, the overall response is coded T-SSR-SSR for a
                // testCode of T. It is written only when it is greater than 1.
                typeCode = "";
                double value3;
                value3 = res.SSR;
                paramTitle = GetText("Sympathetic Skin Response");
                paramValue = "";
                paramUnits = "";
                if (value3 > 1)
                {
                    value3 = Math.Round(value3, 2);
                    paramValue = value3.ToString();
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode + "-" + typeTitle0, "SSR", 1, paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            ////QSART////
            if (modeP == 0 || modeP == 8 || modeP == 9 || modeP == 10 || modeP == 12 || modeP == 15)
            {
                // In the QSART section, codes take the form testCode-QSART-<side>-<param>, for
                // example T-QSART-Hands-Left-SweatTop.
                typeTitle = "QSART";
                typeCode = "QSART";
                typeTitle0 = "QSART";

                typeTitle = GetText("Hands");
                value = res.QSARTHands;
                double n;
                n = res.QSARTHandsAsymmetry;
                typeCode = "Hands";
                if (value != 0 || n != 0)
                {
                    paramTitle = GetText("Asymmetry");
                    paramValue = "";
                    paramUnits = "%";
                    if (n != 0)
                    {
                        // value is overwritten here with the rounded asymmetry. That is why it is
                        // reloaded from QSARTHands before the threshold test below; without the
                        // reload, the asymmetry would be tested instead.
                        value = Math.Round(n, 3);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "Asymmetry", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                    paramTitle = GetText("Sweat Activity Reflex");
                    paramValue = "";
                    value = res.QSARTHands;
                    paramUnits = "";
                    // Sweat activity values must be greater than 5, a higher threshold than the
                    // BEC, GSR and SSR values use. A value of 4.9 is dropped.
                    if (value > 5)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "QSART", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // Each per-side block is gated on that side's own QSART value being nonzero. The
                // Baseline, Start, End and Avarage fields are then each written only when they are
                // nonzero.
                typeTitle = GetText("Hands") + " - " + GetText("Left");
                value = res.QSARTHandsLeft;
                typeCode = "Hands-Left";
                if (value != 0)
                {
                    paramTitle = GetText("Sweat") + " - " + GetText("Baseline");
                    paramValue = "";
                    value = res.QSARTHandsLeft_Baseline;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        // The baseline, top and ending rates are divided by 1000 and rounded to
                        // two decimals for the nL/min label. For example, 12340 becomes 12.34.
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatBaseline", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Top");
                    paramValue = "";
                    value = res.QSARTHandsLeft_Start;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTop", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Ending");
                    paramValue = "";
                    value = res.QSARTHandsLeft_End;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatEnding", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Total");
                    paramValue = "";
                    value = res.QSARTHandsLeft_Avarage;
                    paramUnits = "uL";
                    if (value != 0)
                    {
                        // The total is the Avarage field times 3, divided by 1,000,000, rounded to
                        // two decimals and labelled uL. For example, 2,000,000 gives 6, and
                        // 1,500,000 gives 4.5.
                        value = Math.Round(value * 3 / 1000000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTotal", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat Activity Reflex");
                    paramValue = "";
                    value = res.QSARTHandsLeft;
                    paramUnits = "";
                    if (value > 5)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "QSART", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // The right hand repeats the left-hand steps with the Right fields and the code
                // Hands-Right.
                typeTitle = GetText("Hands") + " - " + GetText("Right");
                value = res.QSARTHandsRight;
                typeCode = "Hands-Right";
                if (value != 0)
                {
                    paramTitle = GetText("Sweat") + " - " + GetText("Baseline");
                    paramValue = "";
                    value = res.QSARTHandsRight_Baseline;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatBaseline", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Top");
                    paramValue = "";
                    value = res.QSARTHandsRight_Start;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTop", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Ending");
                    paramValue = "";
                    value = res.QSARTHandsRight_End;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatEnding", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Total");
                    paramValue = "";
                    value = res.QSARTHandsRight_Avarage;
                    paramUnits = "uL";
                    if (value != 0)
                    {
                        value = Math.Round(value * 3 / 1000000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTotal", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat Activity Reflex");
                    paramValue = "";
                    value = res.QSARTHandsRight;
                    paramUnits = "";
                    if (value > 5)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "QSART", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // The feet mirror the hands. A combined block is gated on the QSART value or the
                // asymmetry, and it is followed by separate left and right blocks.
                typeTitle = GetText("Feet");
                value = res.QSARTFeet;
                n = res.QSARTFeetAsymmetry;
                typeCode = "Feet";
                if (value != 0 || n != 0)
                {
                    paramTitle = GetText("Asymmetry");
                    paramValue = "";
                    paramUnits = "%";
                    if (n != 0)
                    {
                        value = Math.Round(n, 3);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "Asymmetry", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                    paramTitle = GetText("Sweat Activity Reflex");
                    paramValue = "";
                    value = res.QSARTFeet;
                    paramUnits = "";
                    if (value > 5)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "QSART", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // The left foot uses the Left fields under the code Feet-Left. The rate and total
                // conversions are the same as for the hands.
                typeTitle = GetText("Feet") + " - " + GetText("Left");
                value = res.QSARTFeetLeft;
                typeCode = "Feet-Left";
                if (value != 0)
                {
                    paramTitle = GetText("Sweat") + " - " + GetText("Baseline");
                    paramValue = "";
                    value = res.QSARTFeetLeft_Baseline;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatBaseline", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Top");
                    paramValue = "";
                    value = res.QSARTFeetLeft_Start;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTop", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Ending");
                    paramValue = "";
                    value = res.QSARTFeetLeft_End;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatEnding", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Total");
                    paramValue = "";
                    value = res.QSARTFeetLeft_Avarage;
                    paramUnits = "uL";
                    if (value != 0)
                    {
                        value = Math.Round(value * 3 / 1000000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTotal", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat Activity Reflex");
                    paramValue = "";
                    value = res.QSARTFeetLeft;
                    paramUnits = "";
                    if (value > 5)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "QSART", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // The right foot uses the Right fields under the code Feet-Right. The conversions
                // and thresholds are the same as above.
                typeTitle = GetText("Feet") + " - " + GetText("Right");
                value = res.QSARTFeetRight;
                typeCode = "Feet-Right";
                if (value != 0)
                {
                    paramTitle = GetText("Sweat") + " - " + GetText("Baseline");
                    paramValue = "";
                    value = res.QSARTFeetRight_Baseline;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatBaseline", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Top");
                    paramValue = "";
                    value = res.QSARTFeetRight_Start;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTop", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Ending");
                    paramValue = "";
                    value = res.QSARTFeetRight_End;
                    paramUnits = "nL/min";
                    if (value != 0)
                    {
                        value = Math.Round(value / 1000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatEnding", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat") + " - " + GetText("Total");
                    paramValue = "";
                    value = res.QSARTFeetRight_Avarage;
                    paramUnits = "uL";
                    if (value != 0)
                    {
                        value = Math.Round(value * 3 / 1000000, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "SweatTotal", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }

                    paramTitle = GetText("Sweat Activity Reflex");
                    paramValue = "";
                    value = res.QSARTFeetRight;
                    paramUnits = "";
                    if (value > 5)
                    {
                        value = Math.Round(value, 2);
                        paramValue = value.ToString();
                        if ((paramValue ?? "") != "")
                        {
                            data = AddItem(output_mode, data, testCode + "-" + typeTitle0 + "-" + typeCode, "QSART", 1, typeTitle + " - " + paramTitle, step, paramValue, paramUnits);
                        }
                    }
                }

                // The overall QSART item is coded testCode-QSART-QSART and is kept only when it is
                // greater than 5. For example, 7.456 is written as 7.46.
                typeCode = "";
                double QSART;
                QSART = res.QSART;
                paramTitle = GetText("Sudomotor Axon Reflex") + " (QSART)";
                paramValue = "";
                paramUnits = "";
                if (QSART > 5)
                {
                    QSART = Math.Round(QSART, 2);
                    paramValue = QSART.ToString();
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode + "-" + typeTitle0, "QSART", 1, paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            // The returned builder holds every item appended above. A section whose values were
            // all filtered out adds nothing.
            return data;
        }


        /// <summary>
        /// Writes weight, composition and phase angle for one body part, computed by the BIA
        /// processor over the pathways for that part. It returns data unchanged when the processor
        /// cannot be obtained or returns no result. Each mass is shown as a percentage of total
        /// weight, followed by a kilogram figure scaled to the part's share of weight.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLBIASegment(string testCode, int output_mode, DTDOBioImpedanceResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, string sTitle, int body_part, int modeP)
        {
            double weight;
            // GetBodyPartPathways supplies the pathway numbers that ProcessBIA1_s combines for
            // this body part.
            int[] pathways = GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartPathways(body_part, out weight);

            DTDOBioImpedanceResult resBIA_BODY = null;
            GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase rpprocess = (GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase)GetAppContext().GetMivoNexObject("DTRpBioImpedance");
            if (rpprocess == null)
            {
                return data;
            }

            resBIA_BODY = rpprocess.ProcessBIA1_s(res, patientinfo, measurementinfo, body_part, pathways);
            if (resBIA_BODY == null)
            {
                return data;
            }

            // weight0 is total body weight. weight1 starts equal to it and keeps that value for
            // the whole-body part 31 and for any part number not listed below.
            double weight0 = res.weight;
            double weight1 = res.weight;
            switch (body_part)
            {
                case 31:
                    break;
                
                // Both arms, 32 and 33, get the same weight share: body weight times the sum of
                // GetBodyPartWeight for parts 6, 7 and 9, divided by 100. With a weight of 80 and
                // parts that sum to 5, weight1 is 80 × 5 / 100 = 4 kg.
                case 32:
                case 33:
                    weight1 = res.weight * (GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartWeight(6, res.weight, res.height, res.sex) + GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartWeight(7, res.weight, res.height, res.sex) + GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartWeight(9, res.weight, res.height, res.sex));
                    weight1 = weight1 / 100;
                    break;

                // The legs, 34 and 35, follow the same formula using parts 3, 5 and 8.
                case 34:
                case 35:
                    weight1 = res.weight * (GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartWeight(3, res.weight, res.height, res.sex) + GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartWeight(5, res.weight, res.height, res.sex) + GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartWeight(8, res.weight, res.height, res.sex));
                    weight1 = weight1 / 100;
                    break;
            }

            string paramTitle;
            string paramValue;
            string paramUnits;

            paramTitle = GetText("Weight");
            // The weight is written as a share and a mass: weight1 of 4 with weight0 of 80 gives
            // "5% (4kg)", and part 31 gives "100% (80kg)". These strings are never empty, so every
            // item in this method is always written.
            paramValue = Math.Round(weight1 * 100 / weight0, 1).ToString() + "% (" + Math.Round(weight1, 1).ToString() + "kg)";
            paramUnits = "kg";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "Weight", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            paramTitle = GetText("Fat-Free Mass");
            // The segment's FFM is shown as a percentage of total weight, then as a mass scaled by
            // the part's share. FFM 60, weight0 80 and weight1 4 give "75% (3kg)".
            paramValue = Math.Round(resBIA_BODY.FFM * 100 / weight0, 1).ToString() + "% (" + Math.Round(resBIA_BODY.FFM * weight1 / weight0, 1).ToString() + "kg)";
            paramUnits = "%";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "FatFreeMass", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            paramTitle = GetText("Fat Mass");
            paramValue = Math.Round(resBIA_BODY.FM * 100 / weight0, 1).ToString() + "% (" + Math.Round(resBIA_BODY.FM * weight1 / weight0, 1).ToString() + "kg)";
            paramUnits = "%";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "FatMass", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            paramTitle = GetText("Phase Angle") + " (50KHz)";
            // The phase angle is written even when it is 0, unlike in the totals section, because
            // the rounded number always converts to a non-empty string.
            paramValue = Math.Round(resBIA_BODY.PA50, 2).ToString() ?? "";
            paramUnits = "";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "PA-50KHz", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            paramTitle = GetText("Intracellular Water");
            paramValue = Math.Round(resBIA_BODY.ICW * 100 / weight0, 1).ToString() + "% (" + Math.Round(resBIA_BODY.ICW * weight1 / weight0, 1).ToString() + "kg)";
            paramUnits = "%";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "IntracellularWater", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            paramTitle = GetText("Extracellular Water");
            paramValue = Math.Round(resBIA_BODY.ECW * 100 / weight0, 1).ToString() + "% (" + Math.Round(resBIA_BODY.ECW * weight1 / weight0, 1).ToString() + "kg)";
            paramUnits = "%";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "ExtracellularWater", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            // Body water uses TBW with the same percentage-and-kilogram format as the other
            // masses.
            paramTitle = GetText("Body Water");
            paramValue = Math.Round(resBIA_BODY.TBW * 100 / weight0, 1).ToString() + "% (" + Math.Round(resBIA_BODY.TBW * weight1 / weight0, 1).ToString() + "kg)";
            paramUnits = "%";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "BodyWater", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            return data;
        }

        /// <summary>
        /// Writes R, Xc, Z and the phase angle for one measurement frequency, read from
        /// res.PathwayFrequencies under the key built from that frequency. res and its table must
        /// be non-null, and the caller checks both before calling.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLBIAFrequency(string testCode, int output_mode, DTDOBioImpedanceResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, int frequency, string sTitle, int modeP)
        {

            // The key for frequency 5000 is 5&1&5000&3. A missing entry leaves resBIA_BODY null,
            // and every item below is then skipped.
            DTDOBioImpedanceResult resBIA_BODY = res.PathwayFrequencies["5&1&" + frequency.ToString() + "&3"];

            string paramTitle;
            string paramValue;
            string paramUnits;

            paramTitle = GetText("Resistance") + " (R)";
            paramValue = "";
            if (resBIA_BODY != null)
            {
                // Resistance, reactance and impedance are written whenever the entry exists,
                // including a value of zero. They are rounded to one decimal with the unit ohm.
                paramValue = Math.Round(resBIA_BODY.Resistance, 1).ToString();
            }

            paramUnits = "ohm";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "R", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            paramTitle = GetText("Reactance") + " (Xc)";
            paramValue = "";
            if (resBIA_BODY != null)
            {
                paramValue = Math.Round(resBIA_BODY.Reactance, 1).ToString();
            }

            paramUnits = "ohm";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "Xc", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            paramTitle = GetText("Bio Impedance") + " (Z)";
            paramValue = "";
            if (resBIA_BODY != null)
            {
                paramValue = Math.Round(resBIA_BODY.Impedance, 1).ToString();
            }

            paramUnits = "ohm";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "Z", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            double paramValue2;
            paramValue2 = 0;
            // The phase angle is arctan(Xc/R), converted from radians to degrees by 57.2957795
            // (180/π). It is computed only for a positive R. R 500 and Xc 50 give atan(0.1) ≈
            // 0.0997 rad ≈ 5.71°, written as 5.7.
            if (resBIA_BODY != null && resBIA_BODY.Resistance > 0)
            {
                paramValue2 = Math.Atan(resBIA_BODY.Reactance / resBIA_BODY.Resistance) * 57.2957795;
            }

            paramTitle = GetText("Phase Angle") + " (PA)";
            paramValue = "";
            if (resBIA_BODY != null && resBIA_BODY.Resistance > 0)
            {
                paramValue = Math.Round(paramValue2, 1).ToString();
            }

            paramUnits = "";
            if ((paramValue ?? "") != "")
            {
                data = AddItem(output_mode, data, testCode, "PA", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
            }

            return data;
        }

        /// <summary>
        /// Builds the EIS measures for a body part or region from four processor calls, and their
        /// order matters. First come the EIS values, then BIA composition copied over them, then
        /// coefficient correction of the merged result, then scoring of the corrected result. Raw
        /// EIS values, corrected water and lean mass, and score-based measures are written in three
        /// groups. It returns data unchanged when res is null, the processor is missing, or EIS
        /// processing returns null.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLEISSegment(string testCode, int output_mode, DTDOBioImpedanceResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, string sTitle, int body_part, int modeP)
        {
            if (res == null)
                return data;

            double weight;
            // The weight here is the value that GetBodyPartPathways outputs for body_part. It is
            // passed on to EISCoeffCorrection_s.
            int[] pathways = GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase.GetBodyPartPathways(body_part, out weight);

            int nDecimal = 4;
            double value;
            string paramTitle;
            string paramValue;
            string paramUnits;


            GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase rpprocess = (GALRALIX.DT.Proc.ResultProcess.DTRpBioImpedanceBase)GetAppContext().GetMivoNexObject("DTRpBioImpedance");
            if (rpprocess == null)
            {
                return data;
            }

            double weight0 = res.weight; // Weight in kilogram
            // The EIS result for the combined pathways is required; without it, this method writes
            // nothing at all.
            DTDOBioImpedanceResult resBIA_BODY = rpprocess.ProcessEIS1_s(res, patientinfo, measurementinfo, body_part, pathways);
            if (resBIA_BODY == null)
            {
                return data;
            }
            // BIA composition for the same pathways overwrites the water, mass and cell-mass
            // fields of the EIS result in place. The correction step below therefore sees
            // BIA-derived composition alongside the EIS values. If BIA processing returns null,
            // the EIS result keeps its own fields.
            DTDOBioImpedanceResult resBIA_BODY1 = rpprocess.ProcessBIA1_s(res, patientinfo, measurementinfo, body_part, pathways);
            if (resBIA_BODY1 != null)
            {
                resBIA_BODY.ECW = resBIA_BODY1.ECW;
                resBIA_BODY.TBW = resBIA_BODY1.TBW;
                resBIA_BODY.FFM = resBIA_BODY1.FFM;
                resBIA_BODY.FM = resBIA_BODY1.FM;
                resBIA_BODY.ICW = resBIA_BODY1.ICW;
                resBIA_BODY.BCM = resBIA_BODY1.BCM;
            }

            DTDOBioImpedanceResult resBIA_BODY_EISCoeff = null;
            // The correction runs on the merged result, so it must come after the copy above. Its
            // output feeds both the water section and the scoring call.
            resBIA_BODY_EISCoeff = rpprocess.EISCoeffCorrection_s(res, resBIA_BODY, patientinfo, measurementinfo, body_part, weight);


            DTDOBioImpedanceResult resEIS_BODY2 = null;
            // Scoring takes the corrected result. Its phase angle, polarization, dispersion and
            // total score fields are reported below under the pH, ATPase, oxygen and score titles.
            resEIS_BODY2 = rpprocess.EISTotalScore_s(res, resBIA_BODY_EISCoeff, patientinfo, measurementinfo, body_part);

            if (resBIA_BODY != null)
            {
                // The raw EIS values are written as in the per-pathway loop: skipped when zero and
                // rounded to four decimals, but under the segment's test code and title.
                paramTitle = GetText("Anode"); ;
                paramValue = "";
                value = resBIA_BODY.EISAConductivity;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "AConductivity", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = GetText("Cathode");
                paramValue = "";
                value = resBIA_BODY.EISCConductivity;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "CConductivity", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }


                paramTitle = GetText("Diffusion");
                paramValue = "";
                value = resBIA_BODY.EISADiffusion;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "ADiffusion", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = GetText("Diffusion");
                paramValue = "";
                value = resBIA_BODY.EISCDiffusion;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "CDiffusion", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = GetText("Dispersion");
                paramValue = "";
                value = resBIA_BODY.EISDispersion;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "Dispersion", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = GetText("Polarization");
                paramValue = "";
                value = resBIA_BODY.EISPolarization;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "Polarization", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = "R 50KHz";
                paramValue = "";
                value = resBIA_BODY.EIS50KResistance;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "R50KHz", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = "Xc 50KHz";
                paramValue = "";
                value = resBIA_BODY.EIS50KReactance;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "Xc50KHz", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = GetText("Phase Angle") + " 50KHz";
                paramValue = "";
                value = resBIA_BODY.EIS50KPhaseAngle;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "PA50KHz", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }
            }

            // The corrected result may be null. Its water and lean-mass items are written only
            // when the inputs they need are positive.
            if (resBIA_BODY_EISCoeff != null)
            {
                if (resBIA_BODY_EISCoeff.ICW > 0)
                {
                    paramTitle = GetText("Intracellular Water") + "";
                    paramValue = "";
                    // The value is rounded to one decimal first and then to four, which leaves one
                    // decimal. ICW 24 with weight0 80 gives 30.
                    value = Math.Round(resBIA_BODY_EISCoeff.ICW * 100 / weight0, 1);
                    nDecimal = 4;
                    paramUnits = "";
                    if (value != 0)
                    {
                        value = Math.Round(value, nDecimal);
                        paramValue = value.ToString();
                    }
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "IntracellularWater", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }

                if (resBIA_BODY_EISCoeff.ECW > 0)
                {
                    paramTitle = GetText("Extracellular Water") + "";
                    paramValue = "";
                    value = Math.Round(resBIA_BODY_EISCoeff.ECW * 100 / weight0, 1);
                    nDecimal = 4;
                    paramUnits = "";
                    if (value != 0)
                    {
                        value = Math.Round(value, nDecimal);
                        paramValue = value.ToString();
                    }
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "ExtracellularWater", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }

                if (resBIA_BODY_EISCoeff.ICW > 0 && resBIA_BODY_EISCoeff.ECW > 0)
                {
                    paramTitle = GetText("Hydration") + "";
                    paramValue = "";
                    // Hydration is ECW per 100 units of ICW, so ECW 16 and ICW 24 give 66.7.
                    value = Math.Round(resBIA_BODY_EISCoeff.ECW * 100 / resBIA_BODY_EISCoeff.ICW, 1);
                    nDecimal = 4;
                    paramUnits = "";
                    if (value != 0)
                    {
                        value = Math.Round(value, nDecimal);
                        paramValue = value.ToString();
                    }
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "Hydration", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }

                if (resBIA_BODY_EISCoeff.ICW > 0 && resBIA_BODY_EISCoeff.ECW > 0 && resBIA_BODY_EISCoeff.FFM > 0)
                {
                    paramTitle = GetText("Dry Lean Mass") + "";
                    paramValue = "";
                    // Dry lean mass is FFM minus the two water compartments, as a percentage of
                    // total weight. FFM 56, ICW 24, ECW 16 and a weight of 80 give (56 − 40) × 100
                    // / 80 = 20. A negative result is written; only an exact 0 is skipped.
                    value = Math.Round((resBIA_BODY_EISCoeff.FFM - (resBIA_BODY_EISCoeff.ICW + resBIA_BODY_EISCoeff.ECW)) * 100 / weight0, 1);
                    nDecimal = 4;
                    paramUnits = "";
                    if (value != 0)
                    {
                        value = Math.Round(value, nDecimal);
                        paramValue = value.ToString();
                    }
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "DryLeanMass", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            if (resEIS_BODY2 != null)
            {
                // Interstitial pH is read from the EIS50KPhaseAngle field of the scored result,
                // not from the raw result.
                paramTitle = GetText("Interstitial") + " pH";
                paramValue = "";
                value = resEIS_BODY2.EIS50KPhaseAngle;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "InterstitialPH", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                // Na+/K+ATPase activity is read from the EISPolarization field of the scored
                // result.
                paramTitle = "Na+/K+ATPase " + GetText("Activity");
                paramValue = "";
                value = resEIS_BODY2.EISPolarization;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "NaKATPase", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                // Oxygen delivery is read from the EISDispersion field of the scored result.
                paramTitle = GetText("Oxygen Delivery");
                paramValue = "";
                value = resEIS_BODY2.EISDispersion;
                nDecimal = 4;
                paramUnits = "";
                if (value != 0)
                {
                    value = Math.Round(value, nDecimal);
                    paramValue = value.ToString();
                }
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode, "OxygenDelivery", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }

                paramTitle = GetText("Score");
                paramValue = "";
                value = resEIS_BODY2.EISTotalScore;
                nDecimal = 4;
                paramUnits = "";
                // The score is written only when it is positive, whereas the other fields in this
                // method also accept negative values.
                if (value > 0.0)
                {
                    if (value != 0)
                    {
                        value = Math.Round(value, nDecimal);
                        paramValue = value.ToString();
                    }
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "Score", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Writes the age, then one segment for each recorded phase, then the PAT and CRR summary
        /// values. The phases are resting right, resting left, standing, deep breathing, post
        /// exercise and exercise, each with its own sectionMode. Phases whose result is null are
        /// skipped. patientinfo must be non-null, because Age is read before anything else.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLArterialVascularResult(string testCode, int output_mode, DTDOArterialVascularResult result, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            if (result == null)
            {
                return data;
            }

            string paramTitle;
            string paramValue;
            string paramUnits;

            // Age is written under the bare code Age and again under testCode, as in the
            // bio-impedance writer.
            data = AddItem(output_mode, data, "", "Age", 2, "Real Age", step, patientinfo.Age.ToString(), "");
            data = AddItem(output_mode, data, testCode, "Age", 2, "Real Age", step, patientinfo.Age.ToString(), "");

            GALRALIX.Lib.Utils.DSStringBuilder v1;
            GALRALIX.Lib.Utils.DSStringBuilder v2;
            v1 = GetText("Arm");
            v2 = GetText("Ankle");
            // Hardware types HW10A, HW10C and HW7T label the upper and lower sites Arm and Ankle.
            // Any other type, or missing measurement info, gives Finger and Toe. These labels
            // become the title suffixes of each segment's upper and lower items.
            if (measurementinfo != null
                && (measurementinfo.hw == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10A 
                || measurementinfo.hw == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10C
                || measurementinfo.hw == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW7T))
            {
                v1 = GetText("Arm");
                v2 = GetText("Ankle");
            }
            else
            {
                v1 = GetText("Finger");
                v2 = GetText("Toe");
            }

            if (result.RestingRight != null)
            {
                GALRALIX.Lib.Utils.DSStringBuilder v;
                v = "";

                // The plain Resting label is used only when the collect options contain
                // ab_resting=1 and no blood_pressure= entry. If collectoptions is null, the lifted
                // comparison null >= 0 is false, so the side-specific label is used instead.
                if (measurementinfo != null 
                    && measurementinfo.collectoptions?.IndexOf("ab_resting=1") >= 0
                    && measurementinfo != null 
                    && measurementinfo.collectoptions?.IndexOf("blood_pressure=") < 0)
                {
                    v = GetText("Resting");
                }
                else
                {
                    v = GetText("Resting") + " - " + GetText("Right");
                }

                // sectionMode 1 marks resting right. Both the ABI offset and the second index in
                // the segment writer depend on this value.
                data = ToXMLArterialVascularSegment(testCode + "-RestingRight", output_mode, result.RestingRight, step, data, patientinfo, measurementinfo, 1, v, v1, v2);
            }
            if (result.RestingLeft != null)
            {
                var v = GetText("Resting") + " - " + GetText("Left");
                // Resting left uses sectionMode 10, which the segment writer and ABICorrection
                // treat the same way as 1.
                data = ToXMLArterialVascularSegment(testCode + "-RestingLeft", output_mode, result.RestingLeft, step, data, patientinfo, measurementinfo, 10, v, v1, v2);
            }
            if (result.Standing != null)
            {
                string v;
                // The standing phase is titled Tilt Test when the options contain ab_tilt_table=1.
                // sectionMode is 2 in either case.
                if (measurementinfo != null
                    && measurementinfo.collectoptions?.IndexOf("ab_tilt_table=1") >= 0)
                {
                    v = GetText("Tilt Test");
                }
                else
                {
                    v = GetText("Standing");
                }
                data = ToXMLArterialVascularSegment(testCode + "-Standing", output_mode, result.Standing, step, data, patientinfo, measurementinfo, 2, v, v1, v2);
            }
            if (result.Respiratory != null)
            {
                var v = GetText("Deep Breathing");
                // Deep breathing is sectionMode 6, post exercise is 8 and exercise is 9. Of these,
                // only 8 changes what the segment writer does.
                data = ToXMLArterialVascularSegment(testCode + "-Respiratory", output_mode, result.Respiratory, step, data, patientinfo, measurementinfo, 6, v, v1, v2);
            }
            if (result.Exercise_Reaction != null)
            {
                var v = GetText("Post Exercise");
                data = ToXMLArterialVascularSegment(testCode + "-ExerciseReaction", output_mode, result.Exercise_Reaction, step, data, patientinfo, measurementinfo, 8, v, v1, v2);
            }
            if (result.Exercise != null)
            {
                var v = GetText("Exercise Test");
                data = ToXMLArterialVascularSegment(testCode + "-Exercise", output_mode, result.Exercise, step, data, patientinfo, measurementinfo, 9, v, v1, v2);
            }

            // PAT is written only when both PAT phase results are present and the value is
            // positive. It is not rounded, and because sTitle is empty, its title begins with " -
            // ".
            if (result != null
                && result.PAT_Baseline != null
                && result.PAT_Reaction != null
                && result.PAT > 0)
            {
                string sTitle = "";
                paramTitle = GetText("Peripheral Arterial Tone") + " (PAT)";
                paramValue = result.PAT.ToString();
                paramUnits = "";
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-PAT", "PAT", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }
            }

            // CRR requires the resting right and deep breathing results and a positive value. It
            // is coded testCode-CRR-CRR and is not rounded.
            if (result != null
                && result.RestingRight != null
                && result.Respiratory != null
                && result.CRR > 0)
            {
                string sTitle = "";
                paramTitle = GetText("Coronary Respiratory Response") + " (CRR)";
                paramValue = result.CRR.ToString();
                paramUnits = "";
                if ((paramValue ?? "") != "")
                {
                    data = AddItem(output_mode, data, testCode + "-CRR", "CRR", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                }
            }
            return data;
        }

        /// <summary>
        /// Writes one phase: the upper and lower pulse-wave blocks, transit times and velocities,
        /// ABI, a second index when the phase and test allow it, and TBI. The local AddDataItem
        /// captures data and the title locals and updates data in place, so its calls need no
        /// reassignment.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLArterialVascularSegment(string testCode, int output_mode, DTDOBeatToBeatResultBase result, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, int sectionMode, string sTitle, string sTitleUpper, string sTitleLower)
        {
            if (result == null)
            {
                return data;
            }

            string paramTitle, paramValue, paramUnits;

            // 处理 PPGResult 和 PPG2Result
            DTDOPWVResult res = result.PPGResult;
            // The upper block is written only when a PPG result exists. Its codes end in -Arm
            // whether the label is Arm or Finger, for example T-RestingRight-Arm-EEI.
            if (res != null)
            {
                data = ToXMLArterialVascularPPGSegment(testCode + "-Arm", output_mode, result, res, step, data, patientinfo, measurementinfo, sectionMode, 1, sTitle + " - " + sTitleUpper);
            }

            DTDOPWVResult res2 = result.PPG2Result;
            // The lower block is called even when PPG2Result is null, so its blood-pressure items
            // can still be written. Its codes end in -Leg.
            data = ToXMLArterialVascularPPGSegment(testCode + "-Leg", output_mode, result, res2, step, data, patientinfo, measurementinfo, sectionMode, 2, sTitle + " - " + sTitleLower);

            // 辅助函数：添加数据项
            void AddDataItem(string code, string title, double value, string units)
            {
                // Only positive values are written. ftPWV and baPWV keep four decimals and every
                // other code keeps two, so an ABI of 0.8049 is written as 0.8 and a negative index
                // is dropped.
                if (value > 0)
                {
                    paramTitle = title;
                    paramValue = Math.Round(value, (code == "ftPWV" || code == "baPWV") ? 4 : 2).ToString();
                    paramUnits = units;

                    if (!string.IsNullOrEmpty(paramValue))
                    {
                        data = AddItem(output_mode, data, testCode, code, 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            // 处理 PTT 和 PWV
            AddDataItem("ftPTT", "ftPTT", result.ftPulseTransitTime, "ms");
            // The ft and ba pairs come from the phase result itself, not from the PPG blocks, and
            // their codes have no -Arm or -Leg part, for example T-RestingRight-ftPWV.
            AddDataItem("ftPWV", "ftPWV", result.ftPWV, "m/s");
            AddDataItem("baPTT", "baPTT", result.baPulseTransitTime, "ms");
            AddDataItem("baPWV", "baPWV", result.baPWV, "m/s");

            // 处理 ABI 和 TBI
            double ABI = 0;
            // ABI is the lower systolic (vPL2) over the upper systolic (vPL). Measured pairs are
            // preferred and use correction mode 1; then corrected pairs, then mixed pairs, all
            // with mode 2. An upper of 120 and a lower of 126, both measured, give 1.05. In a
            // resting section without the supine option, that becomes 0.80.
            if (result.vPLBPSysMeasure > 0 && result.vPL2BPSysMeasure > 0)
            {
                ABI = ABICorrection(patientinfo, measurementinfo, sectionMode, 1, result.vPL2BPSysMeasure / result.vPLBPSysMeasure);
            }
            else if (result.vPLBPSysCorrecred > 0 && result.vPL2BPSysCorrecred > 0)
            {
                ABI = ABICorrection(patientinfo, measurementinfo, sectionMode, 2, result.vPL2BPSysCorrecred / result.vPLBPSysCorrecred);
            }
            else if (result.vPLBPSysMeasure > 0 && result.vPL2BPSysCorrecred > 0)
            {
                ABI = ABICorrection(patientinfo, measurementinfo, sectionMode, 2, result.vPL2BPSysCorrecred / result.vPLBPSysMeasure);
            }
            else if (result.vPLBPSysCorrecred > 0 && result.vPL2BPSysMeasure > 0)
            {
                ABI = ABICorrection(patientinfo, measurementinfo, sectionMode, 2, result.vPL2BPSysMeasure / result.vPLBPSysCorrecred);
            }
            // When the correction brings ABI to 0 or below, no ABI item is written, even though
            // both pressures were present.
            if (ABI > 0)
            {
                AddDataItem("ABI", GetText("Ankle/Brachial Index") + " (ABI)", ABI, "");
            }

            double ABI2 = 0;
            // A second index is computed in two cases. After exercise (sectionMode 8) with Test1
            // 7, it is vPL3 over vPL4, vPL or vPL2, in that order of preference. At rest (1 or 10)
            // with Test1 8, it is vPL3 over vPL or vPL2 with modes 3 and 4, which ABICorrection
            // leaves unchanged.
            if (sectionMode == 8 && measurementinfo?.Test1 == 7)
            {
                if (result.vPL3BPSysMeasure > 0 && result.vPL4BPSysMeasure > 0)
                {
                    ABI2 = ABICorrection(patientinfo, measurementinfo, sectionMode, 1, result.vPL3BPSysMeasure / result.vPL4BPSysMeasure);
                }
                else if (result.vPL3BPSysMeasure > 0 && result.vPLBPSysMeasure > 0)
                {
                    ABI2 = ABICorrection(patientinfo, measurementinfo, sectionMode, 1, result.vPL3BPSysMeasure / result.vPLBPSysMeasure);
                }
                else if (result.vPL3BPSysMeasure > 0 && result.vPL2BPSysCorrecred > 0)
                {
                    ABI2 = ABICorrection(patientinfo, measurementinfo, sectionMode, 2, result.vPL3BPSysMeasure / result.vPL2BPSysCorrecred);
                }
            }
            else if (sectionMode == 1 || sectionMode == 10)
            {
                if (measurementinfo?.Test1 == 8)
                {
                    if (result.vPL3BPSysMeasure > 0 && result.vPLBPSysMeasure > 0)
                    {
                        ABI2 = ABICorrection(patientinfo, measurementinfo, sectionMode, 3, result.vPL3BPSysMeasure / result.vPLBPSysMeasure);
                    }
                    else if (result.vPL3BPSysMeasure > 0 && result.vPL2BPSysCorrecred > 0)
                    {
                        ABI2 = ABICorrection(patientinfo, measurementinfo, sectionMode, 4, result.vPL3BPSysMeasure / result.vPL2BPSysCorrecred);
                    }
                }
            }

            if (ABI2 > 0)
            {
                // The title follows the branch that produced ABI2: ABI Left after exercise with
                // Test1 7, and KBI at rest with Test1 8.
                string title = (sectionMode == 8 && measurementinfo?.Test1 == 7)
                    ? GetText("Ankle/Brachial Index") + " (ABI) " + GetText("Left")
                    : ((sectionMode == 1 || sectionMode == 10) && measurementinfo?.Test1 == 8)
                        ? GetText("Knee/Brachial Index") + " (KBI)"
                        : GetText("Ankle/Brachial Index") + " (ABI)";
                AddDataItem("ABI2", title, ABI2, "");
            }

            // TBI uses the calculated systolic pair, lower over upper, with mode 5, so no offset
            // is applied. For example, 84 over 120 gives 0.7.
            if (result.vPLBPSysCalculate > 0 && result.vPL2BPSysCalculate > 0)
            {
                double TBI = ABICorrection(patientinfo, measurementinfo, sectionMode, 5, result.vPL2BPSysCalculate / result.vPLBPSysCalculate);
                AddDataItem("TBI", GetText("Toe/Brachial Index") + " (TBI)", TBI, "");
            }

            return data;
        }

        /// <summary>
        /// Writes pulse-wave indexes from re when it is present, then blood pressure and SpO2 for
        /// the upper site when modeS is 1, or for the lower site when modeS is 2. It returns data
        /// unchanged only when result is null. A null re skips the index block but not the pressure
        /// items.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLArterialVascularPPGSegment(string testCode, int output_mode, DTDOBeatToBeatResultBase result, DTDOPWVResult re, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, int sectionMode, int modeS, string sTitle)
        {
            if (result == null)
            {
                return data;
            }

            string paramTitle;
            string paramValue;
            string paramUnits;

            if (re != null)
            {
                // Each index is written only when it is nonzero, rounded to four decimals. Pulse
                // transit time is the exception and keeps two.
                if (re.EEI != 0)
                {
                    paramTitle = GetText("Ejection Elasticity Index") + " (EEI)";
                    paramValue = (Math.Round(re.EEI, 4)).ToString();
                    paramUnits = "";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "EEI", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                if (re.DDI != 0)
                {
                    paramTitle = GetText("Dicrotic Dilation Index") + " (DDI)";
                    paramValue = (Math.Round(re.DDI, 4)).ToString();
                    paramUnits = "";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "DDI", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                if (re.DEI != 0)
                {
                    paramTitle = GetText("Dicrotic Elasticity Index") + " (DEI)";
                    paramValue = (Math.Round(re.DEI, 4)).ToString();
                    paramUnits = "";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "DEI", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                if (re.AI != 0)
                {
                    paramTitle = GetText("Augmentation Index") + " (AI)";
                    paramValue = (Math.Round(re.AI, 4)).ToString();
                    paramUnits = "";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "AI", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                if (re.RI != 0)
                {
                    paramTitle = GetText("Reflection Index") + " (RI)";
                    paramValue = (Math.Round(re.RI, 4)).ToString();
                    paramUnits = "%";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "RI", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                if (re.SI != 0)
                {
                    paramTitle = GetText("Stiffness Index") + " (SI)";
                    paramValue = (Math.Round(re.SI, 4)).ToString();
                    paramUnits = "";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "SI", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                if (re.PulseTransitTime != 0)
                {
                    paramTitle = GetText("Pulse Transit Time") + " (PTT)";
                    paramValue = (Math.Round(re.PulseTransitTime, 2)).ToString();
                    paramUnits = "ms";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "PulseTransitTime", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                if (re.PWV != 0)
                {
                    paramTitle = "PWV";
                    paramValue = (Math.Round(re.PWV, 4)).ToString();
                    paramUnits = "m/s";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "PWV", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                // The DPTI/SPTI ratio needs both values nonzero so that the division is defined.
                // For example, 0.6 / 0.4 gives 1.5.
                if (re.DPTI != 0 && re.SPTI != 0)
                {
                    paramTitle = "DPTI/SPTI";
                    paramValue = (Math.Round(re.DPTI / re.SPTI, 4)).ToString();
                    paramUnits = "";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "DPTI/SPTI", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            // For the upper site, the measured systolic is preferred over the corrected one, and 0
            // or a negative value counts as absent.
            if (modeS == 1)
            {
                double v = 0;
                if (result != null && result.vPLBPSysMeasure > 0)
                {
                    v = result.vPLBPSysMeasure;
                }
                else if (result != null && result.vPLBPSysCorrecred > 0)
                {
                    v = result.vPLBPSysCorrecred;
                }
                if (v > 0)
                {
                    paramTitle = GetText("Systolic");
                    // Math.Round with no digits rounds to the nearest integer, with midpoints
                    // going to the even number, so 120.5 gives 120 and 121.5 gives 122.
                    paramValue = (Math.Round(v)).ToString();
                    paramUnits = "mmHg";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "BPSYS", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                // v is reset so that diastolic is chosen on its own, again preferring the measured
                // value over the corrected one.
                v = 0;
                if (result != null && result.vPLBPDiaMeasure > 0)
                {
                    v = result.vPLBPDiaMeasure;
                }
                else if (result != null && result.vPLBPDiaCorrecred > 0)
                {
                    v = result.vPLBPDiaCorrecred;
                }
                if (v > 0)
                {
                    paramTitle = GetText("Diastolic");
                    paramValue = (Math.Round(v)).ToString();
                    paramUnits = "mmHg";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "BPDIA", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }

                v = 0;
                if (result != null && result.vPLBPSysMeasure > 0)
                {
                    v = result.vPLBPSysMeasure;
                }
                else if (result != null && result.vPLBPSysCorrecred > 0)
                {
                    v = result.vPLBPSysCorrecred;
                }
                if (v > 0)
                {
                    // The central systolic value is derived by GetBpCASP from the same systolic
                    // value chosen above.
                    v = DTRpBeatToBeatBase.GetBpCASP(v);

                    paramTitle = GetText("Central Systolic");
                    paramValue = (Math.Round(v)).ToString();
                    paramUnits = "mmHg";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "BpCASP", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }

                // Upper-site SpO2 keeps two decimals and is written only when it is positive.
                if (result != null && result.vPLSpO2 > 0)
                {
                    paramTitle = GetText("SpO2");
                    paramValue = Math.Round(result.vPLSpO2, 2).ToString();
                    paramUnits = "%";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "SpO2", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
            }
            else if (modeS == 2)
            {
                // For the lower site, the vPL2 fields are used with the same
                // measured-before-corrected order of preference.
                double v = 0;
                if (result != null && result.vPL2BPSysMeasure > 0)
                {
                    v = result.vPL2BPSysMeasure;
                }
                else if (result != null && result.vPL2BPSysCorrecred > 0)
                {
                    v = result.vPL2BPSysCorrecred;
                }
                if (v > 0)
                {
                    paramTitle = GetText("Systolic");
                    paramValue = (Math.Round(v)).ToString();
                    paramUnits = "mmHg";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "BPSYS", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
                v = 0;
                if (result != null && result.vPL2BPDiaMeasure > 0)
                {
                    v = result.vPL2BPDiaMeasure;
                }
                else if (result != null && result.vPL2BPDiaCorrecred > 0)
                {
                    v = result.vPL2BPDiaCorrecred;
                }
                if (v > 0)
                {
                    paramTitle = GetText("Diastolic");
                    paramValue = (Math.Round(v)).ToString();
                    paramUnits = "mmHg";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "BPDIA", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }

                // A third pressure pair is written for the lower site when Test1 is 8 or the
                // section is post exercise, but only if the third systolic is positive. The third
                // diastolic then needs its own positive value.
                if (measurementinfo?.Test1 == 8 || sectionMode == 8)
                {
                    if (result != null && result.vPL3BPSysMeasure > 0)
                    {
                        if (result != null && result.vPL3BPSysMeasure > 0)
                        {
                            paramTitle = GetText("Systolic") + " 3";
                            paramValue = (Math.Round(result.vPL3BPSysMeasure)).ToString();
                            paramUnits = "mmHg";
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode, "BPSYS3", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                            }
                        }
                        if (result != null && result.vPL3BPDiaMeasure > 0)
                        {
                            paramTitle = GetText("Diastolic") + " 3";
                            paramValue = (Math.Round(result.vPL3BPDiaMeasure)).ToString();
                            paramUnits = "mmHg";
                            if ((paramValue ?? "") != "")
                            {
                                data = AddItem(output_mode, data, testCode, "BPDIA3", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                            }
                        }
                    }
                }

                // Lower-site SpO2 comes from vPL2SpO2 under the same code SpO2, separated from the
                // upper value by the -Leg part of the code.
                if (result != null && result.vPL2SpO2 > 0)
                {
                    paramTitle = GetText("SpO2");
                    paramValue = Math.Round(result.vPL2SpO2, 2).ToString();
                    paramUnits = "%";
                    if ((paramValue ?? "") != "")
                    {
                        data = AddItem(output_mode, data, testCode, "SpO2", 1, sTitle + " - " + paramTitle, step, paramValue, paramUnits);
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Returns true only when collectoptions contains supine_position=1. Null measurement info
        /// or null options give false.
        /// </summary>
        public static bool IsSupinePosition(DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            if (measurementinfo != null && measurementinfo.collectoptions != null && measurementinfo != null && measurementinfo.collectoptions?.IndexOf("supine_position=1") >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Subtracts 0.25 for modes 1 and 2 in resting sections (1 or 10) when the supine option is
        /// absent. Every other combination returns abi unchanged. With abi 1.05, sectionMode 1,
        /// mode 1 and no supine option, the result is 0.80; with mode 3, or in sectionMode 8, it
        /// stays 1.05.
        /// </summary>
        public static double ABICorrection(DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo, int sectionMode, int mode, double abi)
        {
            if (mode < 3)
            {
                if (!IsSupinePosition(patientinfo, measurementinfo))
                {
                    if (sectionMode == 1 || sectionMode == 10)
                    {
                        return (abi - 0.25);
                    }
                }
            }
            return abi;
        }

        /// <summary>
        /// Writes a pulse-wave result as a long list of items under testCode. With output_mode 0,
        /// it also writes the raw wave point values and timings and the PPG series. Other modes
        /// keep only the derived ratios, indexes, pressures and haemodynamic values. Nothing is
        /// written when res is null.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLPWVResult(string testCode, int output_mode, DTDOPWVResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data)
        {
            if (res != null)
            {
                // The raw point values and timings (P, T, C, D, a to e, S, S1 and T1) appear only
                // when output_mode is 0.
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "PV", 1, "P", step, res.PV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "PT", 1, "P-S", step, res.PT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "TV", 1, "T", step, res.TV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "TT", 1, "T-S", step, res.TT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "CV", 1, "C", step, res.CV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "CT", 1, "C-S", step, res.CT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "DV", 1, "D", step, res.DV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "DT", 1, "D-S", step, res.DT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "aV", 1, "a", step, res.aV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "aT", 1, "a-a", step, res.aT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "bV", 1, "b", step, res.bV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "bT", 1, "b-a", step, res.bT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "cV", 1, "c", step, res.cV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "cT", 1, "c-a", step, res.cT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "dV", 1, "d", step, res.dV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "dT", 1, "d-a", step, res.dT.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "eV", 1, "e", step, res.eV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "eT", 1, "e-a", step, res.eT.ToString(), "");
                // Ratios and indexes are rounded to four decimals. Values passed without
                // Math.Round use their default ToString formatting.
                data = AddItem(output_mode, data, testCode, "AI", 1, "AI", step, System.Math.Round(res.AI, 4).ToString(), "");
                // The duration written is res.time divided by 1000.
                data = AddItem(output_mode, data, testCode, "TIME", 1, "Duration", step, (res.time / 1000).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SV", 1, "S", step, res.SV.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "ST", 1, "S-S", step, res.ST.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SV1", 1, "S1", step, res.SV1.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "ST1", 1, "S1-S", step, res.ST1.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "TV1", 1, "T1", step, res.TV1.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "TT1", 1, "T1-S", step, res.TT1.ToString(), "");
                data = AddItem(output_mode, data, testCode, "b/a", 1, "b/a", step, System.Math.Round(res.b_a, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "c/a", 1, "c/a", step, System.Math.Round(res.c_a, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "d/a", 1, "d/a", step, System.Math.Round(res.d_a, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "e/a", 1, "e/a", step, System.Math.Round(res.e_a, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "PULSE", 1, "Pulse", step, res.pu.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PULSEMIN", 1, "Pulse Min", step, res.puMin.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PULSEMAX", 1, "Pulse Max", step, res.puMax.ToString(), "");
                data = AddItem(output_mode, data, testCode, "X", 1, "X", step, res.X.ToString(), "");
                data = AddItem(output_mode, data, testCode, "NRR", 1, "Number RR", step, res.rrnb.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PH", 1, "Pulse Height", step, res.PH.ToString(), "");
                data = AddItem(output_mode, data, testCode, "RI", 1, "RI", step, System.Math.Round(res.RI, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "SI", 1, "SI", step, System.Math.Round(res.SI, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "SPTI", 1, "SPTI", step, System.Math.Round(res.SPTI, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "DPTI", 1, "DPTI", step, System.Math.Round(res.DPTI, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "C1", 1, "C1", step, System.Math.Round(res.C1, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "C2", 1, "C2", step, System.Math.Round(res.C2, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "bcde/a", 1, "(b-c-d-e)/a", step, System.Math.Round(res.bcde_a, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "EEI", 1, "EEI", step, System.Math.Round(res.EEI, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "DEI", 1, "DEI", step, System.Math.Round(res.DEI, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "DDI", 1, "DDI", step, System.Math.Round(res.DDI, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "APGType", 1, "APG Type", step, res.APGType.ToString(), "");
                data = AddItem(output_mode, data, testCode, "DPTI/SPTI", 1, "DPTI/SPTI", step, System.Math.Round(res.DPTI / res.SPTI, 4).ToString(), "");
                // Pressures keep one decimal, so 121.46 becomes 121.5.
                data = AddItem(output_mode, data, testCode, "BPSYS", 1, "Systolic Blood Pressure", step, System.Math.Round(res.bpSys, 1).ToString(), "");
                data = AddItem(output_mode, data, testCode, "BPDIA", 1, "Diastolic Blood Pressure", step, System.Math.Round(res.bpDia, 1).ToString(), "");
                data = AddItem(output_mode, data, testCode, "BpCASP", 1, "Central Systolic Blood Pressure", step, System.Math.Round(res.bpCASP, 1).ToString(), "");
                data = AddItem(output_mode, data, testCode, "SpO2", 1, "SpO2", step, res.SpO2.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PulseTransitTime", 1, "Pulse Transit Time", step, System.Math.Round(res.PulseTransitTime, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "PWV", 1, "PWV", step, System.Math.Round(res.PWV, 4).ToString(), "");
                data = AddItem(output_mode, data, testCode, "EF", 1, "Ejection Fraction", step, res.EF.ToString(), "");
                data = AddItem(output_mode, data, testCode, "Etc", 1, "Estimated Cardiac Ejection Time", step, res.Etc.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SDPWV", 1, "SDPWV", step, res.SDPWV.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SVolume", 1, "Stroke Volume", step, res.SVolume.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PP", 1, "Pulse Pressure", step, res.PP.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SVI", 1, "Stroke Volume Index", step, res.SVI.ToString(), "");
                data = AddItem(output_mode, data, testCode, "Q", 1, "Cardiac Output", step, res.Q.ToString(), "");
                data = AddItem(output_mode, data, testCode, "CI", 1, "Cardiac Index", step, res.CI.ToString(), "");
                data = AddItem(output_mode, data, testCode, "BSA", 1, "Body Surface Area", step, res.BSA.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PPV", 1, "Pulse Pressure Variation", step, res.PPV.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SPV", 1, "Systolic Pressure Variation", step, res.SPV.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SVR", 1, "Systemic Vascular Resistance", step, res.SVR.ToString(), "");
                data = AddItem(output_mode, data, testCode, "MAP", 1, "Mean Arterial Pressure", step, res.MAP.ToString(), "");
                data = AddItem(output_mode, data, testCode, "BV", 1, "Blood Volume", step, res.BV.ToString(), "");
                if (output_mode == 0 && res.PPG != null)
                {
                    // softvalue is ppgSize clamped to the array length. A ppgSize of 5000 with
                    // 4096 points gives 4096.
                    int softvalue = res.ppgSize;
                    if (res.ppgSize > res.PPG.Length)
                    {
                        softvalue = res.PPG.Length;
                    }
                    // The PPG series goes through an array overload of AddItem with three rounding
                    // digits. The size attribute that overload writes is the series' element
                    // count.
                    data = AddItem(output_mode, data, testCode, "PPG", 4, "PPG", step, res.PPG, "", "", softvalue, 3);
                }

                // Both PPGSTEP and PPGYSTEP carry the VStep value.
                data = AddItem(output_mode, data, testCode, "PPGSTEP", 1, "PPGStep", step, res.VStep.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PPGYSTEP", 1, "PPGYStep", step, res.VStep.ToString(), "");

            }
            return data;
        }

        /// <summary>
        /// Writes a sleep recording in this order: durations and counts, whole-period heart-rate
        /// values, one category block per event or stage type, quality levels, SpO2 band durations
        /// and change counts, and finally per-epoch series when output_mode is 0.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLSleepResult(string testCode, int output_mode, DTDOSleepResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data)
        {
            if (res != null)
            {
                // Some items use an empty test code and so carry bare codes such as TIME and
                // PULSE. The duration appears both as bare TIME and as testCode-Time.
                data = AddItem(output_mode, data, "", "TIME", 1, "Duration", step, res.Duration.ToString(), "s");

                data = AddItem(output_mode, data, "", "Duration_BadData", 1, "Bad Data Duration", step, res.Duration_BadData.ToString(), "s");

                // The RR count is written as type 2 with the unit nb and a bare code.
                data = AddItem(output_mode, data, "", "NRR", 2, "Number RR", step, res.RRCount.ToString(), "nb");

                data = AddItem(output_mode, data, testCode, "StartTime", 1, "StartTime", step, res.StartTime.ToString(), "s");

                data = AddItem(output_mode, data, testCode, "Time", 1, "Duration", step, res.Duration.ToString(), "s");

                data = AddItem(output_mode, data, testCode, "Duration_Sleep", 1, "Sleep Duration", step, res.Duration_Sleep.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "Duration_InTheBed", 1, "In the Bed Duration", step, res.Duration_InTheBed.ToString(), "s");

                // When AllPeriod is null, the value is null and the item is written with empty
                // content.
                data = AddItem(output_mode, data, "", "PULSE", 1, "Pulse", step, res.AllPeriod?.HR_Average.ToString(), "bpm");
                data = AddItem(output_mode, data, "", "PULSEMAX", 1, "HR Max", step, res.AllPeriod?.HR_Max.ToString(), "bpm");
                data = AddItem(output_mode, data, "", "PULSEMIN", 1, "HR Min", step, res.AllPeriod?.HR_Min.ToString(), "bpm");

                // Each category call resolves to the event overload or the segment overload by the
                // static type of the property passed. Nothing is written for a null category or
                // for one with no events. The prefixes keep codes unique, for example
                // T-ApneaObstructive_EventCount.
                data = ToXMLSleepResult(testCode, output_mode, res.ApneaObstructive, step, data, "ApneaObstructive_", "Obstructive Apnea: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ApneaCentral, step, data, "ApneaCentral_", "Central Apnea: ");
                data = ToXMLSleepResult(testCode, output_mode, res.Apnea, step, data, "Apnea_", "Apnea: ");

                data = ToXMLSleepResult(testCode, output_mode, res.HypopneaObstructive, step, data, "HypopneaObstructive_", "Obstructive Hypopnea: ");
                data = ToXMLSleepResult(testCode, output_mode, res.HypopneaCentral, step, data, "HypopneaCentral_", "Central Hypopnea: ");
                data = ToXMLSleepResult(testCode, output_mode, res.Hypopnea, step, data, "Hypopnea_", "Hypopnea: ");

                data = ToXMLSleepResult(testCode, output_mode, res.Snoring, step, data, "Snoring_", "Snore: ");
                data = ToXMLSleepResult(testCode, output_mode, res.KComplex, step, data, "KComplex_", "K-Complex: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepSpindle, step, data, "SleepSpindle_", "Sleep Spindle: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ThetaRhythm, step, data, "ThetaRhythm_", "Theta Rhythm: ");

                // The stage categories NotSleeping to Sleep and the activity categories below use
                // the same prefix scheme, such as SleepREM_ and ActivityStress_.
                data = ToXMLSleepResult(testCode, output_mode, res.NotSleeping, step, data, "NotSleeping_", "ActiveStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepAwakening, step, data, "SleepAwakening_", "Awakening: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepREM, step, data, "SleepREM_", "REM Sleep: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepNREM1, step, data, "SleepNREM1_", "NREM Stage1: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepNREM2, step, data, "SleepNREM2_", "NREM Stage2: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepNREM3, step, data, "SleepNREM3_", "NREM Stage3: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepNREM4, step, data, "SleepNREM4_", "NREM Stage4: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepNREM, step, data, "SleepNREM_", "NREM Sleep: ");
                data = ToXMLSleepResult(testCode, output_mode, res.SleepOther, step, data, "SleepOther_", "Other Sleep: ");
                data = ToXMLSleepResult(testCode, output_mode, res.Sleep, step, data, "Sleep_", "Sleep: ");

                data = ToXMLSleepResult(testCode, output_mode, res.ActivityRelax, step, data, "ActivityRelax_", "RelaxStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivityStress, step, data, "ActivityStress_", "StressStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivityDaily, step, data, "ActivityDaily_", "DailyActiveStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivityPhysicalRecovery, step, data, "ActivityPhysicalRecovery_", "PhysicalRecoveryStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivityPhysical, step, data, "ActivityPhysical_", "PhysicalActiveStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivitySlow, step, data, "ActivitySlow_", "SlowActiveStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivityFast, step, data, "ActivityFast_", "FastActiveStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivityVeryFast, step, data, "ActivityVeryFast_", "VeryFastActiveStage: ");
                data = ToXMLSleepResult(testCode, output_mode, res.ActivityOther, step, data, "ActivityOther_", "OtherActiveStage: ");

                // The whole-period summary is written with empty prefixes, which gives codes such
                // as T-EventCount and T-HR.
                data = ToXMLSleepResult(testCode, output_mode, res.AllPeriod, step, data, "", "");
                data = AddItem(output_mode, data, testCode, "SleepQualityLevel_Total", 1, "Sleep Quality Level (Cumulative)", step, res.SleepQualityLevel_Total.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SleepQualityLevel_Max", 1, "Highest Sleep Quality Level", step, res.SleepQualityLevel_Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SleepQualityLevel_Average", 1, "Average Sleep Quality Level", step, res.SleepQualityLevel_Average.ToString(), "");

                // The SpO2 band durations are written in seconds, one item for each five-percent
                // band from 95-100 down to 70-75.
                data = AddItem(output_mode, data, testCode, "SpO2_95_100_Duration", 1, "SpO2 95%-100% Duration", step, res.SpO2_95_100_Duration.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "SpO2_90_95_Duration", 1, "SpO2 90%-95% Duration", step, res.SpO2_90_95_Duration.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "SpO2_85_90_Duration", 1, "SpO2 85%-90% Duration", step, res.SpO2_85_90_Duration.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "SpO2_80_85_Duration", 1, "SpO2 80%-85% Duration", step, res.SpO2_80_85_Duration.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "SpO2_75_80_Duration", 1, "SpO2 75%-80% Duration", step, res.SpO2_75_80_Duration.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "SpO2_70_75_Duration", 1, "SpO2 70%-75% Duration", step, res.SpO2_70_75_Duration.ToString(), "s");

                data = AddItem(output_mode, data, testCode, "SpO2_5_Change_Events", 1, "SpO2 5% Change Events", step, res.SpO2_5_Change_Events.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SpO2_10_Change_Events", 1, "SpO2 10% Change Events", step, res.SpO2_10_Change_Events.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SpO2_15_Change_Events", 1, "SpO2 15% Change Events", step, res.SpO2_15_Change_Events.ToString(), "");

                data = AddItem(output_mode, data, testCode, "Data_Step", 1, "Data Step", step, res.DataArray_Step.ToString(), "s");

                // Series are written only when output_mode is 0. Each one reaches an array
                // overload of AddItem with three rounding digits, and that overload writes the
                // element count as its size.
                if (output_mode == 0 && res.Data_Sleep_Quality != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_Sleep_Quality", 4, "Sleep Quality", step, res.Data_Sleep_Quality, "", "", res.Data_Sleep_Quality.Count, 3);
                }

                if (output_mode == 0 && res.Data_Sleep_Stage != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_Sleep_Stage", 4, "Sleep Stage", step, res.Data_Sleep_Stage, "", "", res.Data_Sleep_Stage.Count, 3);
                }

                if (output_mode == 0 && res.Data_Sleep_Events != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_Sleep_Events", 4, "Sleep Events", step, res.Data_Sleep_Events, "", "", res.Data_Sleep_Events.Count, 3);
                }

                if (output_mode == 0 && res.Data_HR != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_HR", 4, "Heart Rate", step, res.Data_HR, "bpm", "", res.Data_HR.Count, 3);
                }

                if (output_mode == 0 && res.Data_SpO2 != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_SpO2", 4, "SpO2", step, res.Data_SpO2, "%", "", res.Data_SpO2.Count, 3);
                }

                if (output_mode == 0 && res.Data_RespRate != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_RespRate", 4, "Respiration Rate", step, res.Data_RespRate, "r/min", "", res.Data_RespRate.Count, 3);
                }

                if (output_mode == 0 && res.Data_BodyPosition != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_BodyPosition", 4, "Body Position", step, res.Data_BodyPosition, "", "", res.Data_BodyPosition.Count, 3);
                }

                if (output_mode == 0 && res.Data_BPSys != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_BPSys", 4, "Blood Pressure", step, res.Data_BPSys, "mmHg", "", res.Data_BPSys.Count, 3);
                }
                if (output_mode == 0 && res.Data_Relaxation != null)
                {
                    data = AddItem(output_mode, data, testCode, "Data_Relaxation", 4, "Relaxation", step, res.Data_Relaxation, "", "", res.Data_Relaxation.Count, 3);
                }
            }
            return data;
        }
        /// <summary>
        /// Writes the count, duration statistics and level statistics for one sleep event category,
        /// but only when EventCount is positive. Codes and titles take catCode and catTitle as
        /// prefixes.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLSleepResult(string testCode, int output_mode, DTDOSleepSummaryEvent res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, string catCode, string catTitle)
        {
            if (res != null)
            {
                if (res.EventCount > 0)
                {
                    data = AddItem(output_mode, data, testCode, catCode + "EventCount", 1, catTitle + "EventCount", step, res.EventCount.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Total", 1, catTitle + "Duration", step, res.Duration_Total.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Longest", 1, catTitle + "Duration Longest", step, res.Duration_Longest.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Longest_Time", 1, catTitle + "Duration Longest Time", step, res.Duration_Longest_Time.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Shortest", 1, catTitle + "Duration Shortest", step, res.Duration_Shortest.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Shortest_Time", 1, catTitle + "Duration Shortest Time", step, res.Duration_Shortest_Time.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Average", 1, catTitle + "Duration Average", step, res.Duration_Average.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Max", 1, catTitle + "Max Level", step, res.Param_Max.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Min", 1, catTitle + "Min Level", step, res.Param_Min.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Average", 1, catTitle + "Average Level", step, res.Param_Average.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Total", 1, catTitle + "Total Level", step, res.Param_Total.ToString(), "");
                }
            }
            return data;
        }
        /// <summary>
        /// Uses the same gating as the event overload, but writes duration, blood pressure, heart
        /// rate, SpO2, respiration rate and latency statistics for a segment category.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLSleepResult(string testCode, int output_mode, DTDOSleepSummarySegment res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, string catCode, string catTitle)
        {
            if (res != null)
            {
                if (res.EventCount > 0)
                {
                    data = AddItem(output_mode, data, testCode, catCode + "EventCount", 1, catTitle + "EventCount", step, res.EventCount.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Total", 1, catTitle + "Duration", step, res.Duration_Total.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Longest", 1, catTitle + "Duration Longest", step, res.Duration_Longest.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Average", 1, catTitle + "Duration Average", step, res.Duration_Average.ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "BPSys", 1, catTitle + "Blood Pressure", step, res.BPSys_Average.ToString(), "mmHg");
                    data = AddItem(output_mode, data, testCode, catCode + "BPSys_Min", 1, catTitle + "Blood Pressure Min", step, res.BPSys_Min.ToString(), "mmHg");
                    data = AddItem(output_mode, data, testCode, catCode + "BPSys_Max", 1, catTitle + "Blood Pressure Max", step, res.BPSys_Max.ToString(), "mmHg");
                    data = AddItem(output_mode, data, testCode, catCode + "HR", 1, catTitle + "Heart Rate", step, res.HR_Average.ToString(), "bpm");
                    data = AddItem(output_mode, data, testCode, catCode + "HR_Min", 1, catTitle + "Heart Rate Min", step, res.HR_Min.ToString(), "bpm");
                    data = AddItem(output_mode, data, testCode, catCode + "HR_Max", 1, catTitle + "Heart Rate Max", step, res.HR_Max.ToString(), "bpm");
                    data = AddItem(output_mode, data, testCode, catCode + "SpO2", 1, catTitle + "SpO2", step, res.SpO2_Average.ToString(), "%");
                    data = AddItem(output_mode, data, testCode, catCode + "SpO2_Min", 1, catTitle + "SpO2 Min", step, res.SpO2_Min.ToString(), "%");
                    data = AddItem(output_mode, data, testCode, catCode + "SpO2_Max", 1, catTitle + "SpO2 Max", step, res.SpO2_Max.ToString(), "%");
                    data = AddItem(output_mode, data, testCode, catCode + "RespRate", 1, catTitle + "Respiration Rate", step, res.RespRate_Average.ToString(), "r/min");
                    data = AddItem(output_mode, data, testCode, catCode + "RespRate_Min", 1, catTitle + "Respiration Rate Min", step, res.RespRate_Min.ToString(), "r/min");
                    data = AddItem(output_mode, data, testCode, catCode + "RespRate_Max", 1, catTitle + "Respiration Rate Max", step, res.RespRate_Max.ToString(), "r/min");
                    data = AddItem(output_mode, data, testCode, catCode + "Latency", 1, catTitle + "Latency", step, res.Latency.ToString(), "s");
                }
            }
            return data;
        }

        /// <summary>
        /// Writes activity totals, EPOC, training times, energy, VO2max bands, heart-rate reserve
        /// values, speed and altitude, then per-epoch series when output_mode is 0. Nothing is
        /// written when res is null.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLPhysicalActivityResult(string testCode, int output_mode, DTDOPhysicalActivityResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data)
        {
            if (res != null)
            {
                // Dividing by 1000.0 makes the division floating point. A time of 95432 gives
                // 95.432, written as 95.43.
                data = AddItem(output_mode, data, "", "TIME", 1, "Duration", step, Math.Round(res.time / 1000.0, 2).ToString(), "s");
                data = AddItem(output_mode, data, "", "PULSE", 1, "Pulse", step, Math.Round(res.pu, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "PULSEMIN", 1, "Pulse Min", step, Math.Round(res.puMin, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "PULSEMAX", 1, "Pulse Max", step, Math.Round(res.puMax, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "X", 1, "X", step, Math.Round(res.X, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "NRR", 2, "Number RR", step, res.rrnb.ToString(), "");
                data = AddItem(output_mode, data, "", "ARTIFACTS", 2, "Artifacts", step, res.Artifacts.ToString(), "");
                // The extrasystole count uses the fixed test code ST, which gives ST-EX whatever
                // testCode is.
                data = AddItem(output_mode, data, "ST", "EX", 2, "Extrasystoles", step, res.extrasis.ToString(), "");
                data = AddItem(output_mode, data, testCode, "EPOC_MAX", 1, "EPOC peak", step, res.EPOC_Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "EPOC_LAST", 1, "EPOC last", step, res.EPOC_Last.ToString(), "");
                data = AddItem(output_mode, data, testCode, "EPOC_LEVEL", 1, "Training effect level", step, res.EPOC_Level.ToString(), "");
                data = AddItem(output_mode, data, testCode, "EPOC_LEVEL_COEFF", 1, "Training effect level coeff.", step, res.EPOC_Level_Coeff.ToString(), "");
                data = AddItem(output_mode, data, testCode, "TRAINING_SLOW", 1, "Slow Distance Training Time", step, res.Training_Slow.ToString(), "");
                data = AddItem(output_mode, data, testCode, "TRAINING_FAST", 1, "Fast Distance Training Time", step, res.Training_Fast.ToString(), "");
                data = AddItem(output_mode, data, testCode, "TRAINING_VO2MAX", 1, "VO2max Training Time", step, res.Training_VO2Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "TRAINING_RECOVERY", 1, "Training Recovery Time", step, res.Training_Recovery.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_TOTAL", 1, "Energy Expenditure", step, res.Energy_Total.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_LEVEL", 1, "Energy Expenditure Level", step, res.Energy_Level.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_LEVEL_COEFF", 1, "Energy Expenditure Level Coeff.", step, res.Energy_Level_Coeff.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_MIN", 1, "Energy Expenditure Min", step, res.Energy_Min.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_MAX", 1, "Energy Expenditure Max", step, res.Energy_Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_AVERAGE", 1, "Energy Expenditure Average", step, res.Energy_Average.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_FATS", 1, "Consumed Fats", step, res.Energy_Fats.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_CARBOHYDRATES", 1, "Consumed Carbohydrates", step, res.Energy_Carbohydrates.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_INTAKE", 1, "Energy intake", step, res.Energy_Intake.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_EXERCISE", 1, "Physical activities energy", step, res.Energy_Exercise.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ENERGY_DAILYACTIVITY", 1, "Daily physical exercise energy", step, (res.Energy_DailyActivity).ToString(), "");
                data = AddItem(output_mode, data, testCode, "ACTIVITY_STRESS", 1, "Stress reactions activity time", step, (res.Activity_Stress).ToString(), "");
                data = AddItem(output_mode, data, testCode, "ACTIVITY_RECOVERY", 1, "Recovery time", step, (res.Activity_Recovery).ToString(), "");
                data = AddItem(output_mode, data, testCode, "ACTIVITY_PHYSICAL", 1, "Physical activity time", step, (res.Activity_Physical).ToString(), "");
                data = AddItem(output_mode, data, testCode, "ACTIVITY_PHYSICALLIGHT", 1, "Light physical activity time", step, (res.Activity_PhysicalLight).ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX", 1, "VO2max", step, res.VO2Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_0_30", 1, "0-35% VO2max Time", step, res.VO2Max_0_30.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_30_50", 1, "36-50% VO2max Time", step, res.VO2Max_30_50.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_50_75", 1, "51-75% VO2max Time", step, res.VO2Max_50_75.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_75_100", 1, "76-100% VO2max Time", step, res.VO2Max_75_100.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_40_50", 1, "40-50% VO2max Time", step, res.VO2Max_40_50.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_50_62", 1, "50-62% VO2max Time", step, res.VO2Max_50_62.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_63_75", 1, "63-75% VO2max Time", step, res.VO2Max_63_75.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_75_87", 1, "76-87% VO2max Time", step, res.VO2Max_75_87.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_88_100", 1, "88-100% VO2max Time", step, res.VO2Max_88_100.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_MIN", 1, "%VO2max Min", step, res.VO2Max_Min.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_MAX", 1, "%VO2max Max", step, res.VO2Max_Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_AVERAGE", 1, "%VO2max Average", step, res.VO2Max_Average.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_MAX_15MIN", 1, "15 minute period with highest %VO2max average", step, res.VO2Max_Max_15min.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_MAX_60MIN", 1, "60 minute period with highest %VO2max average", step, res.VO2Max_Max_60min.ToString(), "");
                data = AddItem(output_mode, data, testCode, "MET_MAX", 1, "MET Max", step, res.MET_Max.ToString(), "");
                // HRmax, HRR and HRrest are written as type 2, while the surrounding items are
                // type 1.
                data = AddItem(output_mode, data, testCode, "HRMAX", 2, "HRmax", step, (res.HRmax).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRR", 2, "HRR", step, (res.HRR).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRREST", 2, "HRrest", step, (res.HRrest).ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_MAX_15MIN_TIME", 1, "15 minute period with highest %VO2max average time", step, (res.VO2Max_Max_15min_time).ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2MAX_MAX_60MIN_TIME", 1, "60 minute period with highest %VO2max average time", step, (res.VO2Max_Max_60min_time).ToString(), "");
                data = AddItem(output_mode, data, testCode, "Distance", 1, "Distance", step, res.Distance.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SpeedMin", 1, "Min. Speed", step, res.SpeedMin.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SpeedAvg", 1, "Avg. Speed", step, res.SpeedAvg.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SpeedMax", 1, "Max. Speed", step, res.SpeedMax.ToString(), "");
                data = AddItem(output_mode, data, testCode, "AltitudeMin", 1, "Min. Altitude", step, res.AltitudeMin.ToString(), "");
                data = AddItem(output_mode, data, testCode, "AltitudeMax", 1, "Max. Altitude", step, res.AltitudeMax.ToString(), "");
                // The first six series pass no rounding argument. The later ones pass 3, 2 or 4 as
                // their last argument, which the array overloads that accept it use as the number
                // of decimals.
                if (output_mode == 0 && res.data_hr != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_HR", 4, "Heart Rate", step, res.data_hr, "", "", res.data_hr.Length);
                }
                if (output_mode == 0 && res.data_energy != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_ENERGY", 4, "Energy Expenditure", step, res.data_energy, "", "", res.data_energy.Length);
                }
                if (output_mode == 0 && res.data_weight != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_WEIGHT", 4, "Distribution of Consumed Fats", step, res.data_weight, "", "", res.data_weight.Length);
                }
                if (output_mode == 0 && res.data_epoc != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_EPOC", 4, "EPOC", step, res.data_epoc, "", "", res.data_epoc.Length);
                }
                if (output_mode == 0 && res.data_training != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_TRAINING", 4, "Endurance Training Classification", step, res.data_training, "", "", res.data_training.Length);
                }
                if (output_mode == 0 && res.data_activity != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_ACTIVITY", 4, "Stress and Recovery Activity", step, res.data_activity, "", "", res.data_activity.Length);
                }
                if (output_mode == 0 && res.data_vo2max != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_VO2MAX", 4, "%VO2max", step, res.data_vo2max, "", "", res.data_vo2max.Length, 3);
                }

                if (output_mode == 0 && res.data_sdnn != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_SDNN", 4, "SDNN", step, res.data_sdnn, "", "", res.data_sdnn.Length, 2);
                }
                if (output_mode == 0 && res.data_vlf != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_VLF", 4, "VLF Power", step, res.data_vlf, "", "", res.data_vlf.Length, 4);
                }
                if (output_mode == 0 && res.data_lf != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_LF", 4, "LF Power", step, res.data_lf, "", "", res.data_lf.Length, 4);
                }
                if (output_mode == 0 && res.data_hf != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_HF", 4, "HF Power", step, res.data_hf, "", "", res.data_hf.Length, 4);
                }
                if (output_mode == 0 && res.data_tp != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_TP", 4, "Total Power", step, res.data_tp, "", "", res.data_tp.Length, 4);
                }
            }
            return data;
        }
        /// <summary>
        /// Writes ECG summary counts, event counts for each annotation type, the longest and
        /// fastest episodes of four arrhythmias, per-category summaries, and QRS timing and
        /// amplitude. Many event counts and amplitudes are written only when output_mode is 0.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLECGResult(string testCode, int output_mode, DTDOECGResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data)
        {
            if (res != null)
            {
                // The RR count goes under the bare code NRR as type 2.
                data = AddItem(output_mode, data, "", "NRR", 2, "Number R-R intervals", step, res.RRCount.ToString(), "nb");

                data = AddItem(output_mode, data, testCode, "StartTime", 1, "StartTime", step, res.StartTime.ToString(), "s");

                data = AddItem(output_mode, data, testCode, "TIME", 1, "Duration", step, res.Duration.ToString(), "s");

                data = AddItem(output_mode, data, testCode, "Duration_BadData", 1, "Bad Data Duration", step, res.Duration_BadData.ToString(), "s");

                // Pulse comes from res.HR_Average, but the maximum and minimum come from AllPeriod
                // and are empty when AllPeriod is null.
                data = AddItem(output_mode, data, "", "PULSE", 1, "Pulse", step, res.HR_Average.ToString(), "bpm");
                data = AddItem(output_mode, data, "", "PULSEMAX", 1, "HR Max", step, res.AllPeriod?.HR_Max.ToString(), "bpm");
                data = AddItem(output_mode, data, "", "PULSEMIN", 1, "HR Min", step, res.AllPeriod?.HR_Min.ToString(), "bpm");
                data = AddItem(output_mode, data, testCode, "Filters_High_Pass", 2, "High Pass Filters", step, res.Filters_High_Pass.ToString(), "");

                // Artifacts are written twice, once as bare ARTIFACTS and once under testCode,
                // with different titles.
                data = AddItem(output_mode, data, "", "ARTIFACTS", 2, "Artifacts", step, res.Artifacts.ToString(), "");
                data = AddItem(output_mode, data, testCode, "ARTIFACTS", 2, "Irregular / Artifact beats", step, res.Artifacts.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VentricularExtrasystole", 2, "Ventricular Extrasystoles", step, res.VentricularExtrasystole.ToString(), "");
                data = AddItem(output_mode, data, testCode, "AtrialExtrasystole", 2, "Supra-Ventricular Extrasystoles", step, res.AtrialExtrasystole.ToString(), "");
                // GetEventsCount returns the count for one annotation type, and these counts are
                // written as type 2 items.
                data = AddItem(output_mode, data, testCode, "VentricularExtrasystoleType1", 2, "PVC - Ventricular Extrasystole", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularExtrasystoleType1).ToString(), "");
                data = AddItem(output_mode, data, testCode, "VentricularExtrasystoleType2", 2, "PVC* - Ventricular Extrasystole", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularExtrasystoleType2).ToString(), "");
                data = AddItem(output_mode, data, testCode, "AtrialExtrasystoleType1", 2, "PAC - Atrial Extrasystole", step, res.GetEventsCount(DTAnnotationType.ECG_AtrialExtrasystoleType1).ToString(), "");
                data = AddItem(output_mode, data, testCode, "AtrialExtrasystoleType2", 2, "PAC* - Atrial Extrasystole", step, res.GetEventsCount(DTAnnotationType.ECG_AtrialExtrasystoleType2).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "V_peak", 2, "PVC - Ventricular beat", step, res.GetEventsCount(DTAnnotationType.ECG_V_peak).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "Bradycardia", 2, "Bradycardia", step, res.GetEventsCount(DTAnnotationType.Bradycardia).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "Tachycardia", 2, "Tachycardia", step, res.GetEventsCount(DTAnnotationType.Tachycardia).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "Manual", 2, "Manual Event", step, res.GetEventsCount(DTAnnotationType.Manual).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AVBlock1Degree", 2, "AV block, First degree", step, res.GetEventsCount(DTAnnotationType.ECG_AVBlock1Degree).ToString(), "");
                // AV block second degree and sinus pause are written in every output mode. Most of
                // the other event counts here need output_mode 0.
                data = AddItem(output_mode, data, testCode, "AVBlock2Degree", 2, "AV block, Second degree", step, res.GetEventsCount(DTAnnotationType.ECG_AVBlock2Degree).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AVBlock3Degree", 2, "AV block, Third degree", step, res.GetEventsCount(DTAnnotationType.ECG_AVBlock3Degree).ToString(), "");
                data = AddItem(output_mode, data, testCode, "SinusPause", 2, "Sinus Pause", step, res.GetEventsCount(DTAnnotationType.ECG_SinusPause).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SinusArrhythmia", 2, "Sinus arrhythmia", step, res.GetEventsCount(DTAnnotationType.ECG_SinusArrhythmia).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "LongQT", 2, "Long QT", step, res.GetEventsCount(DTAnnotationType.ECG_LongQT).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "LongQwave", 2, "Long Q-wave", step, res.GetEventsCount(DTAnnotationType.ECG_LongQwave).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "Pacemaker", 2, "Pacemaker", step, res.GetEventsCount(DTAnnotationType.ECG_Pacemaker).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AVNRT", 2, "AV Junctional Rhythms - AVNRT", step, res.GetEventsCount(DTAnnotationType.ECG_AVNRT).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "LBBB", 2, "LBBB - Intraventricular Conduction", step, res.GetEventsCount(DTAnnotationType.ECG_LBBB).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "RBBB", 2, "RBBB - Intraventricular Conduction", step, res.GetEventsCount(DTAnnotationType.ECG_RBBB).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SupraventricularTachycardia", 2, "SVT - Supraventricular tachycardia", step, res.GetEventsCount(DTAnnotationType.ECG_SupraventricularTachycardia).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AtrialFibrillation", 2, "Atrial fibrillation", step, res.GetEventsCount(DTAnnotationType.ECG_AtrialFibrillation).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularEscape", 2, "Ventricular escape", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularEscape).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularAIVR", 2, "AIVR - Accelerated idioventricular rhythm", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularAIVR).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularTachycardia", 2, "VT - Ventricular tachycardia", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularTachycardia).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularFibrillation", 2, "Ventricular fibrillation", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularFibrillation).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SupraventricularCouplet", 2, "Supraventricular Couplet", step, res.GetEventsCount(DTAnnotationType.ECG_SupraventricularCouplet).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SupraventricularTriplet", 2, "Supraventricular Triplet", step, res.GetEventsCount(DTAnnotationType.ECG_SupraventricularTriplet).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SupraventricularBigeminy", 2, "Supraventricular Bigeminy", step, res.GetEventsCount(DTAnnotationType.ECG_SupraventricularBigeminy).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SupraventricularTrigeminy", 2, "Supraventricular Trigeminy", step, res.GetEventsCount(DTAnnotationType.ECG_SupraventricularTrigeminy).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularCouplet", 2, "Ventricular Couplet", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularCouplet).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularTriplet", 2, "Ventricular Triplet", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularTriplet).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularBigeminy", 2, "Ventricular Bigeminy", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularBigeminy).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularTrigeminy", 2, "Ventricular Trigeminy", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularTrigeminy).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularHypertrophyLeft", 2, "Left Ventricular Hypertrophy", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularHypertrophyLeft).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularHypertrophyRight", 2, "Right Ventricular Hypertrophy", step, res.GetEventsCount(DTAnnotationType.ECG_VentricularHypertrophyRight).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AtrialHypertrophyLeft", 2, "Left Atrial Hypertrophy", step, res.GetEventsCount(DTAnnotationType.ECG_AtrialHypertrophyLeft).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AtrialHypertrophyRight", 2, "Right Atrial Hypertrophy", step, res.GetEventsCount(DTAnnotationType.ECG_AtrialHypertrophyRight).ToString(), "");
                // GetECGEventSummary can return null. The value is then null and the item content
                // is empty.
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AtrialFibrillation-HRMax", 2, "Atrial fibrillation - Max Heart Rate", step, res.GetECGEventSummary(DTAnnotationType.ECG_AtrialFibrillation)?.HR_Max.ToString(), "bpm");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "AtrialFibrillation-Longest", 2, "Atrial fibrillation - Longest", step, res.GetECGEventSummary(DTAnnotationType.ECG_AtrialFibrillation)?.Duration_Longest.ToString(), "s");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularTachycardia-HRMax", 2, "VT - Ventricular tachycardia - Max Heart Rate", step, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularTachycardia)?.HR_Max.ToString(), "bpm");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularTachycardia-Longest", 2, "VT - Ventricular tachycardia - Longest", step, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularTachycardia)?.Duration_Longest.ToString(), "s");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SupraventricularTachycardia-HRMax", 2, "SVT - Supraventricular tachycardia - Max Heart Rate", step, res.GetECGEventSummary(DTAnnotationType.ECG_SupraventricularTachycardia)?.HR_Max.ToString(), "bpm");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SupraventricularTachycardia-Longest", 2, "SVT - Supraventricular tachycardia - Longest", step, res.GetECGEventSummary(DTAnnotationType.ECG_SupraventricularTachycardia)?.Duration_Longest.ToString(), "s");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularFibrillation-HRMax", 2, "Ventricular fibrillation - Max Heart Rate", step, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularFibrillation)?.HR_Max.ToString(), "bpm");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VentricularFibrillation-Longest", 2, "Ventricular fibrillation - Longest", step, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularFibrillation)?.Duration_Longest.ToString(), "s");

                // The AllPeriod summary uses empty prefixes. The per-arrhythmia summaries below
                // use prefixes such as AtrialFibrillation_.
                data = ToXMLECGResult(testCode, output_mode, res.AllPeriod, step, data, "", "");

                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_SupraventricularTachycardia), step, data, "SupraventricularTachycardia_", "SVT - Supraventricular tachycardia: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_AtrialFibrillation), step, data, "AtrialFibrillation_", "Atrial fibrillation: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularTachycardia), step, data, "VentricularTachycardia_", "VT - Ventricular tachycardia: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularFibrillation), step, data, "VentricularFibrillation_", "Ventricular fibrillation: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_SupraventricularCouplet), step, data, "SupraventricularCouplet_", "Supraventricular Couplet: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_SupraventricularTriplet), step, data, "SupraventricularTriplet_", "Supraventricular Triplet: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_SupraventricularBigeminy), step, data, "SupraventricularBigeminy_", "Supraventricular Bigeminy: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_SupraventricularTrigeminy), step, data, "SupraventricularTrigeminy_", "Supraventricular Trigeminy: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularCouplet), step, data, "VentricularCouplet_", "Ventricular Couplet: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularTriplet), step, data, "VentricularTriplet_", "Ventricular Triplet: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularBigeminy), step, data, "VentricularBigeminy_", "Ventricular Bigeminy: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_VentricularTrigeminy), step, data, "VentricularTrigeminy_", "Ventricular Trigeminy: ");
                data = ToXMLECGResult(testCode, output_mode, res.GetECGEventSummary(DTAnnotationType.ECG_SinusArrhythmia), step, data, "SinusArrhythmia_", "Sinus arrhythmia: ");

                // Wave widths are truncated to whole milliseconds by the int cast, so 85.9 becomes
                // 85.
                data = AddItem(output_mode, data, testCode, "P", 1, "P wave", step, ((int)res.QRS.wP).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "Q", 1, "Q wave", step, ((int)res.QRS.wQ).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "R", 1, "R wave", step, ((int)res.QRS.wR).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "S", 1, "S wave", step, ((int)res.QRS.wS).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "T", 1, "T wave", step, ((int)res.QRS.wT).ToString(), "ms");
                // Peak amplitudes, with the unit mv, are written only when output_mode is 0, while
                // the ST elevation and ST delta below are always written.
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "PV", 1, "P max value", step, res.QRS.vP.ToString(), "mv");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "QV", 1, "Q max value", step, res.QRS.vQ.ToString(), "mv");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "RV", 1, "R max value", step, res.QRS.vR.ToString(), "mv");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "SV", 1, "S max value", step, res.QRS.vS.ToString(), "mv");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "TV", 1, "T max value", step, res.QRS.vT.ToString(), "mv");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "JV", 1, "J max value", step, res.QRS.vSe.ToString(), "mv");
                data = AddItem(output_mode, data, testCode, "STV", 1, "ST elevation", step, res.QRS.vST.ToString(), "mv");
                data = AddItem(output_mode, data, testCode, "STVx", 1, "ST delta", step, res.QRS.vSTx.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "BV", 1, "Baseline value", step, res.QRS.vBaseLine.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PR", 1, "PR interval", step, ((int)res.QRS.PRint).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "PRseg", 1, "PR segment", step, ((int)res.QRS.PRseg).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "STint", 1, "ST interval", step, ((int)res.QRS.STint).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "STseg", 1, "ST segment", step, ((int)res.QRS.STseg).ToString(), "ms");
                // QRS, QT and QTc are written with their default formatting, without the int cast
                // that the wave widths use.
                data = AddItem(output_mode, data, testCode, "QRS", 1, "QRS", step, res.QRS.QRS.ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "QT", 1, "QT", step, res.QRS.QT.ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "QTc", 1, "QTc", step, res.QRS.QTc.ToString(), "ms");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "Qx", 1, "Qx", step, res.QRS.Qx.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "Sx", 1, "Sx", step, res.QRS.Sx.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "QRSx", 1, "QRSx", step, res.QRS.QRSx.ToString(), "");
                data = AddItem(output_mode, data, testCode, "Vx", 1, "Vx", step, res.QRS.Vx.ToString(), "");
            }
            return data;
        }
        /// <summary>
        /// Writes the count, duration statistics and level statistics for one ECG event summary
        /// when it has events. Durations are rounded to three decimals, so 12.34567 s becomes
        /// 12.346.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLECGResult(string testCode, int output_mode, DTDOECGSummaryEvent res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, string catCode, string catTitle)
        {
            if (res != null)
            {
                if (res.EventCount > 0)
                {
                    data = AddItem(output_mode, data, testCode, catCode + "EventCount", 2, catTitle + "EventCount", step, res.EventCount.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Total", 1, catTitle + "Duration", step, System.Math.Round(res.Duration_Total, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Longest", 1, catTitle + "Duration Longest", step, System.Math.Round(res.Duration_Longest, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Longest_Time", 1, catTitle + "Duration Longest Time", step, System.Math.Round(res.Duration_Longest_Time, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Shortest", 1, catTitle + "Duration Shortest", step, System.Math.Round(res.Duration_Shortest, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Shortest_Time", 1, catTitle + "Duration Shortest Time", step, System.Math.Round(res.Duration_Shortest_Time, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Average", 1, catTitle + "Duration Average", step, System.Math.Round(res.Duration_Average, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Max", 1, catTitle + "Max Level", step, res.Param_Max.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Min", 1, catTitle + "Min Level", step, res.Param_Min.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Average", 1, catTitle + "Average Level", step, res.Param_Average.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Level_Total", 1, catTitle + "Total Level", step, res.Param_Total.ToString(), "");
                }
            }
            return data;
        }
        /// <summary>
        /// Writes time-domain, nonlinear and spectral HRV values under testCode. The duration is
        /// milliseconds divided by 1000.0 and rounded to two decimals, and heart-rate values keep
        /// two decimals.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLBaseHRVResult(string testCode, int output_mode, DTDOHRVResultBase res, int step, GALRALIX.Lib.Utils.DSStringBuilder data)
        {
            if (res != null)
            {
                data = AddItem(output_mode, data, testCode, "TIME", 1, "Duration", step, Math.Round(res.time / 1000.0, 2).ToString(), "s");
                data = AddItem(output_mode, data, testCode, "PULSE", 1, "HeartRate", step, Math.Round(res.pu, 2).ToString(), "bpm");
                data = AddItem(output_mode, data, testCode, "PULSEMIN", 1, "HR Min", step, Math.Round(res.puMin, 2).ToString(), "bpm");
                data = AddItem(output_mode, data, testCode, "PULSEMAX", 1, "HR Max", step, Math.Round(res.puMax, 2).ToString(), "bpm");
                data = AddItem(output_mode, data, testCode, "ARTIFACTS", 2, "Artifacts", step, res.Artifacts.ToString(), "");
                data = AddItem(output_mode, data, testCode, "X", 1, "X", step, Math.Round(res.X, 2).ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "NRR", 2, "HeartBeats", step, res.rrnb.ToString(), "");
                // For a testCode of ST, the age is also written under the bare code Age.
                if (testCode == "ST")
                {
                    data = AddItem(output_mode, data, "", "Age", 2, "Real Age", step, res.age.ToString(), "");
                }
                data = AddItem(output_mode, data, testCode, "Age", 2, "Real Age", step, res.age.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SDNN", 1, "SD", step, res.SDNN.ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "SDNN5", 1, "SDNN (long)", step, res.SDNN5.ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "SDSD", 1, "SDSD", step, res.SDSD.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SD1", 1, "SD1", step, res.SD1.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SD2", 1, "SD2", step, res.SD2.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SD1/SD2", 1, "SD1/SD2", step, res.SD1SD2.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VLF", 1, "VLF Power", step, res.VLF.ToString(), "");
                data = AddItem(output_mode, data, testCode, "LF", 1, "LF Power", step, res.LF.ToString(), "");
                data = AddItem(output_mode, data, testCode, "HF", 1, "HF Power", step, res.HF.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VLFs", 1, "VLFs Power", step, res.VLFs.ToString(), "");
                data = AddItem(output_mode, data, testCode, "LFs", 1, "LFs Power", step, res.LFs.ToString(), "");
                data = AddItem(output_mode, data, testCode, "HFs", 1, "HFs Power", step, res.HFs.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VLFM", 1, "VLF Max Power", step, res.MaxVLF.ToString(), "");
                // Each peak frequency is a field such as MaxVLFHz multiplied by spectarStep. For
                // example, 20 × 0.005 gives 0.1.
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "VLFMHZ", 1, "VLF Max Power Hz", step, (res.MaxVLFHz * res.spectarStep).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "LFM", 1, "LF Max Power", step, res.MaxLF.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "LFMHZ", 1, "LF Max Power Hz", step, (res.MaxLFHz * res.spectarStep).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "HFM", 1, "HF Max Power", step, res.MaxHF.ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "HFMHZ", 1, "HF Max Power Hz", step, (res.MaxHFHz * res.spectarStep).ToString(), "");
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "PM", 1, "Max Power", step, res.MaxTP.ToString(), "");
                data = AddItem(output_mode, data, testCode, "PMHZ", 1, "Max Power Hz", step, (res.MaxTPHz * res.spectarStep).ToString(), "");
                data = AddItem(output_mode, data, testCode, "TP", 1, "Total Power", step, res.TP.ToString(), "");
                data = AddItem(output_mode, data, testCode, "TPs", 1, "TPs", step, res.TPs.ToString(), "");
                // The short-term rmsSD is written only when output_mode is 0, while the long-term
                // rmsSD5 is always written.
                if (output_mode == 0) data = AddItem(output_mode, data, testCode, "rmsSD", 2, "rmsSD", step, res.rmsSD.ToString(), "ms");
                data = AddItem(output_mode, data, testCode, "rmsSD5", 2, "rmsSD (long)", step, res.rmsSD5.ToString(), "ms");
                // pNN50 and NN50 are truncated by the int cast, so 23.8 becomes 23.
                data = AddItem(output_mode, data, testCode, "PNN50", 2, "pNN50", step, ((int)res.pNN50).ToString(), "%");
                data = AddItem(output_mode, data, testCode, "NN50", 2, "NN50", step, ((int)res.NN50).ToString(), "");
                data = AddItem(output_mode, data, testCode, "LF/HF", 2, "LF/HF", step, (res.LF / res.HF).ToString(), "");
            }
            return data;
        }
        /// <summary>
        /// Writes summary values under bare codes, then step and size under testCode, then
        /// per-window series when output_mode is 0. The HR and SDNN series use two decimals, and
        /// the power series use four.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLHRVTrendResult(string testCode, int output_mode, DTDOHRVActivityResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data)
        {
            if (res != null)
            {
                data = AddItem(output_mode, data, "", "TIME", 1, "Duration", step, Math.Round(res.time / 1000.0, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "PULSE", 1, "Pulse", step, Math.Round(res.pu, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "PULSEMIN", 1, "Pulse Min", step, Math.Round(res.puMin, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "PULSEMAX", 1, "Pulse Max", step, Math.Round(res.puMax, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "X", 1, "X", step, Math.Round(res.X, 2).ToString(), "");
                data = AddItem(output_mode, data, "", "NRR", 2, "Number RR", step, res.rrnb.ToString(), "");
                data = AddItem(output_mode, data, "", "ARTIFACTS", 2, "Artifacts", step, res.Artifacts.ToString(), "");
                data = AddItem(output_mode, data, "ST", "EX", 2, "Extrasystoles", step, res.extrasis.ToString(), "");
                data = AddItem(output_mode, data, testCode, "STEP", 1, "Step", step, res.step.ToString(), "");
                data = AddItem(output_mode, data, testCode, "SIZE", 2, "Size", step, res.size.ToString(), "");
                if (output_mode == 0 && res.data_hr != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_HR", 4, "Heart Rate", step, res.data_hr, "", "", res.data_hr.Length, 2);
                }
                if (output_mode == 0 && res.data_sdnn != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_SDNN", 4, "SDNN", step, res.data_sdnn, "", "", res.data_sdnn.Length, 2);
                }
                if (output_mode == 0 && res.data_vlf != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_VLF", 4, "VLF Power", step, res.data_vlf, "", "", res.data_vlf.Length, 4);
                }
                if (output_mode == 0 && res.data_lf != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_LF", 4, "LF Power", step, res.data_lf, "", "", res.data_lf.Length, 4);
                }
                if (output_mode == 0 && res.data_hf != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_HF", 4, "HF Power", step, res.data_hf, "", "", res.data_hf.Length, 4);
                }
                if (output_mode == 0 && res.data_tp != null)
                {
                    data = AddItem(output_mode, data, testCode, "DATA_TP", 4, "Total Power", step, res.data_tp, "", "", res.data_tp.Length, 4);
                }
            }
            return data;
        }

        /// <summary>
        /// Writes the training level, thresholds and indexes under testCode, each with default
        /// formatting and no threshold check. A null res writes nothing.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLTrainingAssessmentResult(string testCode, int output_mode, DTDOTrainingAssessmentResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data)
        {
            if (res != null)
            {
                data = AddItem(output_mode, data, testCode, "TrainingLevel", 1, "Training Level", step, res.TrainingLevel.ToString(), "");
                data = AddItem(output_mode, data, testCode, "VO2Max", 1, "VO2 Max", step, res.VO2Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "METMax", 1, "MET Max", step, res.MET_Max.ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRmax", 1, "HRmax", step, (res.HRmax).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRrest", 1, "HRrest", step, (res.HRrest).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRR", 1, "HRR", step, (res.HRR).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRAnaerobicThreshold", 1, "Anaerobic Threshold", step, (res.HRAnaerobicThreshold).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRAerobicThreshold", 1, "Aerobic Threshold", step, (res.HRAerobicThreshold).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRAnaerobicDevelopment", 1, "Anaerobic Development", step, (res.HRAnaerobicDevelopment).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRAerobicDevelopment", 1, "Aerobic Development", step, (res.HRAerobicDevelopment).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRAnaerobicMaintenance", 1, "Anaerobic Maintenance", step, (res.HRAnaerobicMaintenance).ToString(), "");
                data = AddItem(output_mode, data, testCode, "HRAerobicMaintenance", 1, "Aerobic Maintenance", step, (res.HRAerobicMaintenance).ToString(), "");
                data = AddItem(output_mode, data, testCode, "TrainingIndex", 1, "Training Index", step, (res.TrainingIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "AdaptationIndex", 1, "Adaptation Index", step, (res.AdaptationIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "AerobicIndex", 1, "Aerobic Index", step, (res.AerobicIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "AnaerobicLacticIndex", 1, "Anaerobic Lactic Index", step, (res.AnaerobicLacticIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "AnaerobicAlacticIndex", 1, "Anaerobic Alactic Index", step, (res.AnaerobicAlacticIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "OverTrainingIndex", 1, "Over Training Index", step, (res.OverTrainingIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "RecuperationIndex", 1, "Recuperation Index", step, (res.RecuperationIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "TrainingPowerIndex", 1, "Training Power Index", step, (res.TrainingPowerIndex).ToString(), "");
                data = AddItem(output_mode, data, testCode, "TrainingCapacityIndex", 1, "Training Capacity Index", step, (res.TrainingCapacityIndex).ToString(), "");

                DTDOHRVPlusResultBase v;

                v = res.RestingResult;
                v = res.Squat15Result;
                v = res.Squat40Result;
                v = res.ValsalvaResult;
                v = res.StandingResult;
            }
            return data;
        }
        /// <summary>
        /// Writes no items and returns data as received.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLNeuroReactionResult(string testCode, int output_mode, DTDONeuroReactionResult NeuroReactionResult, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
        {
            return data;
        }
        /// <summary>
        /// Writes the start time, duration and bad-data duration, then the per-channel counts and
        /// summaries for each of fifteen EEG annotation types, then the whole-period summary with
        /// empty prefixes.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLEEGResult(string testCode, int output_mode, DTDOEEGResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTPatientInfo patientinfo = null, DTMeasurementInfo measurementinfo = null)
        {
            if (res != null)
            {
                data = AddItem(output_mode, data, testCode, "StartTime", 1, "StartTime", step, res.StartTime.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "TIME", 1, "Duration", step, res.Duration.ToString(), "s");
                data = AddItem(output_mode, data, testCode, "Duration_BadData", 1, "Bad Data Duration", step, res.Duration_BadData.ToString(), "s");

                DTAnnotationType annotation_type;
                string annotation_code;
                // annotation_type and annotation_code are reassigned before each call. The code
                // string becomes the code part of each item, such as Spike in T-O2_Spike.
                annotation_type = DTAnnotationType.EEG_Spike;
                annotation_code = "Spike";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_SharpWave;
                annotation_code = "SharpWave";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_SpikeAndSharpWave;
                annotation_code = "SpikeAndSharpWave";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Triphasics;
                annotation_code = "Triphasics";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Discharge;
                annotation_code = "Discharge";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Suppression;
                annotation_code = "Suppression";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Burst;
                annotation_code = "Burst";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_PolySpikes;
                annotation_code = "PolySpikes";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_SpikeWaveComplex;
                annotation_code = "SpikeWaveComplex";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Periodic_PolySpikes;
                annotation_code = "Periodic_PolySpikes";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Periodic_SpikeWaveComplex;
                annotation_code = "Periodic_SpikeWaveComplex";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Periodic_Discharge;
                annotation_code = "Periodic_Discharge";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_Periodic_Burst;
                annotation_code = "Periodic_Burst";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_BurstSuppression;
                annotation_code = "BurstSuppression";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);
                annotation_type = DTAnnotationType.EEG_JuvenileMyoclonicEpilepsy;
                annotation_code = "JuvenileMyoclonicEpilepsy";
                data = ToXMLEEGResult(testCode, output_mode, res, step, data, annotation_type, annotation_code);

                // This call resolves to a summary overload by the static type of AllPeriod. Its
                // empty prefixes give codes such as T-EventCount.
                data = ToXMLEEGResult(testCode, output_mode, res.AllPeriod, step, data, "", "");
            }
            return data;
        }

        /// <summary>
        /// Writes counts and summaries for one annotation type on the O2, Cz and FP1 channels and
        /// on channel id 0 for all channels. res must be non-null; the calling overload checks it.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLEEGResult(string testCode, int output_mode, DTDOEEGResult res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, DTAnnotationType annotation_type, string annotation_code)
        {
            // The display name for the annotation type comes from the global definitions and is
            // reused in the title for each channel.
            string annotation_name = DTDefinitions.G(MivoNexContext.Global).GetAnnotationName(annotation_type);
            int channelId;
            string channelCode;
            int nCount;

            // Each channel gets a count item, such as T-O2_Spike, and summary items, such as
            // T-O2_Spike_EventCount, but only when its count is positive.
            channelId = 0x4BC; // O2
            channelCode = "O2";
            nCount = res.GetEventsCount(annotation_type, channelId);
            if (nCount > 0)
            {
                data = AddItem(output_mode, data, testCode, channelCode + "_" + annotation_code, 2, channelCode + ": " + annotation_name, step, nCount.ToString(), "");
                // The summary uses the same type and channel. Its prefixes end in _ and ": ", so
                // summary codes and titles read, for example, O2_Spike_Duration_Total and O2:
                // <name>: Duration.
                data = ToXMLEEGResult(testCode, output_mode, res.GetEEGEventSummary(annotation_type, channelId), step, data, channelCode + "_" + annotation_code + "_", channelCode + ": " + annotation_name + ": ");
            }
            channelId = 0x4C0; // Cz
            channelCode = "Cz";
            nCount = res.GetEventsCount(annotation_type, channelId);
            if (nCount > 0)
            {
                data = AddItem(output_mode, data, testCode, channelCode + "_" + annotation_code, 2, channelCode + ": " + annotation_name, step, nCount.ToString(), "");
                data = ToXMLEEGResult(testCode, output_mode, res.GetEEGEventSummary(annotation_type, channelId), step, data, channelCode + "_" + annotation_code + "_", channelCode + ": " + annotation_name + ": ");
            }
            channelId = 0x4A9; // Fp1
            channelCode = "FP1";
            nCount = res.GetEventsCount(annotation_type, channelId);
            if (nCount > 0)
            {
                data = AddItem(output_mode, data, testCode, channelCode + "_" + annotation_code, 2, channelCode + ": " + annotation_name, step, nCount.ToString(), "");
                data = ToXMLEEGResult(testCode, output_mode, res.GetEEGEventSummary(annotation_type, channelId), step, data, channelCode + "_" + annotation_code + "_", channelCode + ": " + annotation_name + ": ");
            }
            channelId = 0; // All
            channelCode = "All";
            nCount = res.GetEventsCount(annotation_type, channelId);
            if (nCount > 0)
            {
                data = AddItem(output_mode, data, testCode, channelCode + "_" + annotation_code, 2, channelCode + ": " + annotation_name, step, nCount.ToString(), "");
                data = ToXMLEEGResult(testCode, output_mode, res.GetEEGEventSummary(annotation_type, channelId), step, data, channelCode + "_" + annotation_code + "_", channelCode + ": " + annotation_name + ": ");
            }
            return data;
        }

        /// <summary>
        /// Writes the count and duration statistics for one EEG event summary, rounded to three
        /// decimals, only when it has events.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder ToXMLEEGResult(string testCode, int output_mode, DTDOEEGSummaryEvent res, int step, GALRALIX.Lib.Utils.DSStringBuilder data, string catCode, string catTitle)
        {
            if (res != null)
            {
                if (res.EventCount > 0)
                {
                    data = AddItem(output_mode, data, testCode, catCode + "EventCount", 2, catTitle + "EventCount", step, res.EventCount.ToString(), "");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Total", 1, catTitle + "Duration", step, System.Math.Round(res.Duration_Total, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Longest", 1, catTitle + "Duration Longest", step, System.Math.Round(res.Duration_Longest, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Longest_Time", 1, catTitle + "Duration Longest Time", step, System.Math.Round(res.Duration_Longest_Time, 3).ToString(), "s");
                    data = AddItem(output_mode, data, testCode, catCode + "Duration_Average", 1, catTitle + "Duration Average", step, System.Math.Round(res.Duration_Average, 3).ToString(), "s");
                }
            }
            return data;
        }


        /// <summary>
        /// Returns the key converted to a DSStringBuilder with no lookup, so titles contain the key
        /// text as it is written in the calls.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder GetText(string key)
        {
            return (GALRALIX.Lib.Utils.DSStringBuilder)key;
        }

        /// <summary>
        /// Returns the context from MivoNexContext.G(). The bio-impedance writers fetch their
        /// processing object from it.
        /// </summary>
        public static GALRALIX.DT.Lib2.Base.MivoNexContext GetAppContext()
        {
            return GALRALIX.DT.Lib2.Base.MivoNexContext.G();
        }

        /// <summary>
        /// Appends one item element. Code, type and name are always written; units, step, size and
        /// norms only when they are set; then the value as inner text followed by a newline.
        /// Example: testCode T, paramCode BEC, type 1, name Hands, step 0, value 12.3 and units uS
        /// give &lt;item code="T-BEC" type="1" name="Hands" units="uS"&gt;12.3&lt;/item&gt;.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder AddItem(int output_mode, GALRALIX.Lib.Utils.DSStringBuilder data, string testCode, string paramCode, int type, string name, int step, string paramValue, string paramUnits = "", string paramComment = null, long paramSize = 0, string paramNorms = null)
        {
            string xpCode = testCode + "-" + paramCode;
            // A null or empty testCode gives the bare paramCode. This is how the Age, PULSE and
            // TIME items written with "" keep codes without a prefix.
            if ((testCode ?? "") == "")
            {
                xpCode = paramCode;
            }

            data = (data + ("<item code=\"" + xpCode + "\" type=\"" + type.ToString() + "\" name=\"" + name + "\""));
            if ((paramUnits ?? "") != "")
            {
                data += (" units=\"" + paramUnits + "\"");
            }
            // step is written only when it is positive, so a step of 0 leaves out the attribute.
            if (step > 0)
            {
                data += (" step=\"" + step.ToString() + "\"");
            }  
            // size is written only when it is positive. The array overloads set it to the element
            // count.
            if (paramSize > 0)
            {
                data += (" size=\"" + paramSize.ToString() + "\"");
            }
            if ((paramNorms ?? "") != "")
            {
                data += (" norms=\"" + paramNorms + "\"");
            }
            // A null paramValue becomes empty text in the concatenation, so the item is still
            // written, with no content.
            data += (">" + paramValue + "</item>\n");

            return data;
        }

        /// <summary>
        /// Writes a numeric series as one type 4 item of comma-separated values, only when
        /// output_mode is 0 and the list is non-null. Each value is rounded to roundDigit decimals
        /// unless roundDigit is negative, and is formatted with the invariant culture, so decimals
        /// use a point: [1.23456, 2.5] with 3 digits gives 1.235,2.5. The type written is 4 and the
        /// size is the element count, whatever type and paramSize the caller passes.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder AddItem(int output_mode, GALRALIX.Lib.Utils.DSStringBuilder data, string testCode, string paramCode, int type, string name, int step, IList<double> paramValue, string paramUnits, string paramComment = null, long paramSize = 0, int roundDigit = 3)
        {
            if (output_mode == 0)
            {
                if (paramValue != null)
                {
                    DSStringBuilder v = new DSStringBuilder();
                    for (int i = 0; i < paramValue.Count; i++)
                    {
                        double tmp = paramValue[i];
                        if (roundDigit >= 0)
                        {
                            tmp = System.Math.Round(tmp, roundDigit);
                        }
                        // The comma goes before every value except the first, so n values produce
                        // n − 1 separators. An empty list writes empty content and no size
                        // attribute.
                        if (i == 0)
                        {
                            v.Append(tmp.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            v.Append("," + tmp.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }

                    data = AddItem(output_mode, data, testCode, paramCode, 4, name, step, v.ToString(), paramUnits, paramComment, paramValue.Count);
                }
            }

            return data;
        }
        /// <summary>
        /// Works like the list overload but for float arrays. Each float is rounded as a double and
        /// cast back to float before it is formatted with the invariant culture.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder AddItem(int output_mode, GALRALIX.Lib.Utils.DSStringBuilder data, string testCode, string paramCode, int type, string name, int step, float[] paramValue, string paramUnits, string paramComment = null, long paramSize = 0, int roundDigit = 3)
        {
            if (output_mode == 0)
            {
                if (paramValue != null)
                {
                    DSStringBuilder v = new DSStringBuilder();
                    for (int i = 0; i < paramValue.Length; i++)
                    {
                        float tmp = paramValue[i];
                        if (roundDigit >= 0)
                        {
                            tmp = (float)System.Math.Round((double)tmp, roundDigit);
                        }
                        if (i == 0)
                        {
                            v.Append(tmp.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            v.Append("," + tmp.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }

                    data = AddItem(output_mode, data, testCode, paramCode, 4, name, step, v.ToString(), paramUnits, paramComment, paramValue.Length);
                }
            }

            return data;
        }

        /// <summary>
        /// Integer series are joined with commas using default ToString and no rounding. They are
        /// written only when output_mode is 0 and the array is non-null, with the element count as
        /// size.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder AddItem(int output_mode, GALRALIX.Lib.Utils.DSStringBuilder data, string testCode, string paramCode, int type, string name, int step, int[] paramValue, string paramUnits, string paramComment = null, long paramSize = 0)
        {
            if (output_mode == 0)
            {
                if (paramValue != null)
                {
                    DSStringBuilder v = new DSStringBuilder();
                    for (int i = 0; i < paramValue.Length; i++)
                    {
                        if (i == 0)
                        {
                            v += (paramValue[i].ToString() ?? "");
                        }
                        else
                        {
                            v += ("," + paramValue[i].ToString());
                        }
                    }
                    data = AddItem(output_mode, data, testCode, paramCode, 4, name, step, "" + v, paramUnits, paramComment, paramValue.Length);
                }
            }

            return data;
        }
        /// <summary>
        /// Writes float series without rounding. A float-array call that passes paramComment and
        /// paramSize but no rounding digit binds to this overload, because C# prefers the overload
        /// that needs no default argument filled in.
        /// </summary>
        public static GALRALIX.Lib.Utils.DSStringBuilder AddItem(int output_mode, GALRALIX.Lib.Utils.DSStringBuilder data, string testCode, string paramCode, int type, string name, int step, float[] paramValue, string paramUnits, string paramComment = null, long paramSize = 0)
        {
            if (output_mode == 0)
            {
                if (paramValue != null)
                {
                    DSStringBuilder v = new DSStringBuilder();
                    for (int i = 0; i < paramValue.Length; i++)
                    {
                        if (i == 0)
                        {
                            v.Append(paramValue[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            v.Append("," + paramValue[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                    data = AddItem(output_mode, data, testCode, paramCode, 4, name, step, v.ToString(), paramUnits, paramComment, paramValue.Length);
                }
            }

            return data;
        }
    }
}
