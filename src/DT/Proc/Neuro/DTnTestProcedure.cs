/*
 * A test procedure is itself a step that holds an ordered list of child steps, plus optional steps
 * run before and after the test, and it serializes the whole tree into nested hashtables.
 * ToHashtable writes each child through that child's own override. FromHashtable rebuilds the
 * children through DTnTestStepBase.FromObject, which picks each entry's concrete class from its
 * "CT" tag. Lookups by code, the timing properties and GetItems all read the same Items list,
 * which may be null, so each of them checks for that first.
 */
using System.Collections.Generic;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1.DO;

namespace GALRALIX.DT.Proc.Neuro
{
    public class DTnTestProcedure : DTnTestStepBase
    {
        /// <summary>
        /// Builds a new list on every call, holding the same child objects seen as
        /// IDTTestProcedure, so adding to or removing from it leaves Items unchanged.
        /// </summary>
        public override IList<IDTTestProcedure> GetItems()
        {
            if (Items == null) return null;
            DSArrayList<IDTTestProcedure> l = new DSArrayList<IDTTestProcedure>();
            for (int i=0; i<Items.Count; i++)
            {
                l.Add(Items[i]);
            }
            return l;
        }


        /// <summary>
        /// Starts as an empty list, and FromHashtable replaces it only when the "Items" key is
        /// present.
        /// </summary>
        public IList<DTnTestStepBase> Items { get; set; } = new DSArrayList<DTnTestStepBase>();

        public DTnTestStep BeforeTheTest;
        public DTnTestStep AfterTheTest;

        /// <summary>
        /// Returns the index of the first child whose Code equals code, skipping null entries, or
        /// -1 when nothing matches or Items is null. When two children share a code, only the
        /// earlier one is found.
        /// </summary>
        public int IndexOf(string code)
        {
            if (Items == null) return -1;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i] != null && Items[i].Code == code)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// With exactly one non-null child, the procedure reports that child's actual duration;
        /// otherwise it reports its own. AStartTime below uses the same rule.
        /// </summary>
        public override double ADuration
        {
            get
            {
                if (Items != null && Items.Count == 1 && Items[0] != null)
                {
                    return Items[0].ActualDuration;
                }
                return ActualDuration;
            }
        }

        public override double AStartTime
        {
            get
            {
                if (Items != null && Items.Count == 1 && Items[0] != null)
                {
                    return Items[0].ActualStartTime;
                }
                return ActualStartTime;
            }
        }


        public override DSHashtable ToHashtable()
        {
            DSHashtable ht = base.ToHashtable();
            ht["CT"] = this.GetType().ToString();
            if (BeforeTheTest!= null)
            {
                ht["BeforeTheTest"] = BeforeTheTest.ToHashtable();
            }
            if (AfterTheTest != null)
            {
                ht["AfterTheTest"] = AfterTheTest.ToHashtable();
            }
            if (Items != null)
            {
                // Null children are kept as null entries, so positions in the stored array match
                // Items.
                DSArrayList ai = new DSArrayList();
                for (int i=0; i<Items.Count; i++)
                {
                    DSHashtable t = null;
                    if (Items[i] != null)
                    {
                        if (Items[i] != null)
                        {
                            t = Items[i].ToHashtable();
                        }
                    }
                    ai.Add(t);
                }
                ht["Items"] = ai;
            }
            else
            {
                ht["Items"] = null;
            }
            return ht;
        }

        public override void FromHashtable(IDSHashtable ht)
        {
            base.FromHashtable(ht);
            if (ht == null) return;
            if (ht.ContainsKey("BeforeTheTest"))
            {
                BeforeTheTest = (DTnTestStep) DTnTestStepBase.FromObject(ht["BeforeTheTest"]);
            }
            if (ht.ContainsKey("AfterTheTest"))
            {
                AfterTheTest = (DTnTestStep) DTnTestStepBase.FromObject(ht["AfterTheTest"]);
            }
            // Entries that FromObject turns into null are dropped, so positions can differ from
            // the stored array. A non-list value gives an empty list, and a missing key leaves
            // Items as it was.
            if (ht.ContainsKey("Items"))
            {
                if (ht["Items"] != null && ht["Items"] is DSArrayList)
                {
                    DSArrayList ai = (DSArrayList)ht["Items"];
                    DSArrayList<DTnTestStepBase> il = new DSArrayList<DTnTestStepBase>();
                    for (int i = 0; i < ai.Count; i++)
                    {
                        DTnTestStepBase step = DTnTestStepBase.FromObject(ai[i]);
                        if (step != null)
                        {
                            il.Add(step);
                        }
                    }
                    Items = il;
                }
                else
                {
                    Items = new DSArrayList<DTnTestStepBase>();
                }
            }
        }
    }
}
