/*
 * Base for every node in a test procedure tree. It carries the identity (Code, Name, GraphColor),
 * the node Type, planned and actual timing and an annotation kind, and it converts itself to and
 * from a DSHashtable. Subclasses override ToHashtable and FromHashtable, calling the base first
 * and then adding their own keys. The static FromObject is the entry point for reading: it accepts
 * an existing step, a JSON string or a hashtable, chooses the concrete class from the "CT" tag,
 * and then lets that instance fill itself through FromHashtable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1.DO;


namespace GALRALIX.DT.Proc.Neuro
{
    public class DTnTestStepBase : IDSHashtableSerializable, IDTTestProcedure
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public DSColor GraphColor { get; set; }

        /// <summary>
        /// Leaf steps have no children; DTnTestProcedure overrides this to expose its Items.
        /// </summary>
        public virtual IList<IDTTestProcedure> GetItems()
        {
            return null;
        }

        #region IDTTestProcedure

        /// <summary>
        /// The getters here and for Status return constants, so neither value can be changed or
        /// stored.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 0- uninitialized
        /// 1- added in Dash test
        /// 2- changed when run
        /// </summary>
        public int Status
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// 1= test prcedure
        /// 2= before the test
        /// 3= test step
        /// 4= trigered test step
        /// 5= after the test
        /// </summary>
        public int Type { get; set; } = 1;

        /// <summary>
        /// -1 marks an unset time, and both -1 and 0 are left out when writing.
        /// </summary>
        public double StartTime = -1;

        public virtual double ADuration
        {
            get
            {
                return ActualDuration;
            }
        }

        public double ActualStartTime = -1;

        public double ActualStartTime1 = -1;

        public virtual double AStartTime
        {
            get
            {
                return ActualStartTime;
            }
        }

        public double Duration = 0.0;

        public double ActualDuration = 0.0;

        public double ActualDuration1 = 0.0;

        /// <summary>
        /// Returns Name when it is neither null nor empty, otherwise Code, which may itself be
        /// null.
        /// </summary>
        public string Title
        {
            get
            {
                if ((Name ?? "") != "") return Name;
                return Code;
            }
        }

        /// <summary>
        /// 0- not defined
        /// 1- no stimulation
        /// 2- stimulus begin
        /// 3- stimulus 2 end
        /// 4- stimulus end
        /// </summary>
        public int AnnotationType = 0;

        #endregion



        #region Serialization

        /// <summary>
        /// Only values that differ from the defaults are written, and times are rounded to three
        /// decimals, so a StartTime of 1.23456 is stored as 1.235.
        /// </summary>
        public virtual DSHashtable ToHashtable()
        {
            DSHashtable ht = new DSHashtable();
            ht["CT"] = this.GetType().ToString();
            if (Code != null)
            {
                ht["Code"] = Code;
            }
            if (Name != null)
            {
                ht["Name"] = Name;
            }
            if (GraphColor!= null)
            {
                ht["GraphColor"] = GraphColor.ToSerialObject();
            }
            // Type 1 is the default and is not written; on reading, a missing key leaves the 1 set
            // by the initializer.
            if (Type > 1)
            {
                ht["Type"] = Type;
            }
            if (StartTime != 0 && StartTime != -1)
            {
                ht["StartTime"] = Math.Round(StartTime, 3);
            }
            if (Duration != 0)
            {
                ht["Duration"] = Math.Round(Duration, 3);
            }
            if (AnnotationType > 0)
            {
                ht["AnnotationType"] = AnnotationType;
            }
            if (ActualStartTime != 0 && ActualStartTime != -1)
            {
                ht["AStartTime"] = Math.Round(ActualStartTime, 3);
            }
            if (ActualDuration != 0 && ActualDuration != -1)
            {
                ht["ADuration"] = Math.Round(ActualDuration, 3);
            }
            if (ActualStartTime1 != 0 && ActualStartTime1 != -1)
            {
                ht["AStartTime1"] = Math.Round(ActualStartTime1, 3);
            }
            if (ActualDuration1 != 0 && ActualDuration1 != -1)
            {
                ht["ADuration1"] = Math.Round(ActualDuration1, 3);
            }
            return ht;
        }

        public virtual void FromHashtable(IDSHashtable ht)
        {
            if (ht == null) return;
            if (ht.ContainsKey("Code"))
            {
                Code = DSConvert.GetString(ht["Code"]);
            }
            if (ht.ContainsKey("Name"))
            {
                Name = DSConvert.GetString(ht["Name"]);
            }
            if (ht.ContainsKey("GraphColor"))
            {
                if (ht["GraphColor"] != null)
                {
                    GraphColor = DSColor.FromObject(ht["GraphColor"]);
                }
                else
                {
                    GraphColor = null;
                }
            }
            if (ht.ContainsKey("Type"))
            {
                Type = DSConvert.ToInt(ht["Type"], 0);
            }
            if (ht.ContainsKey("Duration"))
            {
                Duration = DSConvert.ToDouble(ht["Duration"], 0);
            }
            // Duration has to be read first. A start time of 0 is never written, so when the key
            // is absent but Duration is positive, the key is still read, with 0 as the fallback.
            if (ht.ContainsKey("StartTime") || Duration > 0)
            {
                StartTime = DSConvert.ToDouble(ht["StartTime"], 0);
            }
            // "StimulationType" is accepted as a second key name and is used only when
            // "AnnotationType" is absent.
            if (ht.ContainsKey("AnnotationType"))
            {
                AnnotationType = DSConvert.ToInt(ht["AnnotationType"], 0);
            }
            else if (ht.ContainsKey("StimulationType"))
            {
                AnnotationType = DSConvert.ToInt(ht["StimulationType"], 0);
            }
            // The stored keys "ADuration" and "AStartTime" feed the ActualDuration and
            // ActualStartTime fields, not the virtual properties with the same names. The
            // duration-first rule above applies to both pairs.
            if (ht.ContainsKey("ADuration"))
            {
                ActualDuration = DSConvert.ToDouble(ht["ADuration"], 0);
            }
            if (ht.ContainsKey("AStartTime") || ActualDuration > 0)
            {
                ActualStartTime = DSConvert.ToDouble(ht["AStartTime"], 0);
            }
            if (ht.ContainsKey("ADuration1"))
            {
                ActualDuration1 = DSConvert.ToDouble(ht["ADuration1"], 0);
            }
            if (ht.ContainsKey("AStartTime1") || ActualDuration1 > 0)
            {
                ActualStartTime1 = DSConvert.ToDouble(ht["AStartTime1"], 0);
            }
        }

        /// <summary>
        /// Returns null for null input, an empty string, or any object that is neither a step, a
        /// string nor an IDSHashtable. A step passed in is returned as the same instance, not
        /// copied.
        /// </summary>
        public static DTnTestStepBase FromObject(object o)
        {
            if (o == null) return null;
            if (o is DTnTestStepBase)
            {
                return (DTnTestStepBase)o;
            }
            DTnTestStepBase res = null;
            // A non-empty string is parsed as JSON and the result is then handled like any other
            // object.
            if (o is string && (string)o != "")
            {
                o = DSJson.FromJsonString((string)o);
            }
            if (o == null) return null;
            if (o is IDSHashtable)
            {
                IDSHashtable ht = (IDSHashtable)o;
                var ct = ht["CT"]?.ToString() ?? "";
                // class recognition
                if (ct == "GALRALIX.DT.Proc.Neuro.DTnTestProcedure" || ct == "DTnTestProcedure")
                {
                    res = new DTnTestProcedure();
                }
                else if (ct == "GALRALIX.DT.Proc.Neuro.DTnTestStep" || ct == "DTnTestStep" || ct == "TS")
                {
                    res = new DTnTestStep();
                }
                else if (ct == "GALRALIX.DT.Proc.Neuro.DTnTestTrigerStep" || ct == "DTnTestTrigerStep")
                {
                    res = new DTnTestTrigerStep();
                }
                else if (ct == "")
                {
                    res = new DTnTestStepBase();
                }
                else
                {
                    // Any other tag is resolved by reflection and accepted only for a concrete
                    // DTnTestProcedure or one of its subclasses, which lets procedure subclasses
                    // load again under their full names. Unknown names, and any exception during
                    // lookup or construction, fall back to a base step so the common fields still
                    // load.
                    try
                    {
                        var t = System.Type.GetType(ct);
                        if (t != null && !t.IsAbstract && typeof(DTnTestProcedure).IsAssignableFrom(t))
                        {
                            res = (DTnTestProcedure)Activator.CreateInstance(t);
                        }
                        else
                        {
                            res = new DTnTestStepBase();
                        }
                    }
                    catch
                    {
                        res = new DTnTestStepBase();
                    }
                }
                // The chosen instance fills itself through its own FromHashtable override.
                res.FromHashtable(ht);
            }
            return res;
        }

        #endregion
    }
}
