/*
 * Asks when a training assessment is done relative to training and keeps the answer in the
 * options' param table under the key whenisdone. SetOptions reads an earlier answer into
 * whenisdoneIndex, ShowModalAsync lets the user change it, and GetOptions writes it back together
 * with test1.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Ctrl;

namespace GALRALIX.DT.Lib2.UI.Collect.Options
{
    public class DTFrCoTrainingAssessment : DTFrCoBase
    {
        public DTFrCoTrainingAssessment(IDSContext contx) : base(contx)
        {
        }

        public DTFrCoTrainingAssessment() : base()
        {
        }

        /// <summary>
        /// Position in the dialog list: 0 before, 1 after and 2 the day after training.
        /// </summary>
        private int whenisdoneIndex = 0;//idx:0,1,2
        private int test1 = 2;
        
        public override async Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
        {
            DSArrayListString aListS = new DSArrayListString();
            aListS.Add(GetText("Before Training"));
            aListS.Add(GetText("After Training"));
            aListS.Add(GetText("Day After Training"));

            int iSel = await DSDialogBox.ShowModalAsync(context, aListS, GetText("When?"));
            if (iSel < 0) { DialogResult = DSDialogBoxResult.Cancel; return DialogResult; }
            whenisdoneIndex = iSel;

            DialogResult = DSDialogBoxResult.OK;
            return DialogResult;
        }

        public override async Task SetOptions(DTDOCollectOptBase opt1)
        {
            opt = opt1;

            test1 = opt1.test1;
            test1 = 2;
            string whenisdoneV = "";
            // Wrapping the value in ampersands makes each IndexOf match a whole token. For
            // example, "&DayAfterTraining&" contains AfterTraining but not "&AfterTraining&", so
            // it yields 2, not 1. An unknown or missing value keeps the current index.
            if(opt1.param!=null)
                whenisdoneV = "&" + opt1.param["whenisdone"] + "&";
            if (whenisdoneV.IndexOf("&BeforeTraining&") >= 0) whenisdoneIndex = 0;
            if (whenisdoneV.IndexOf("&AfterTraining&") >= 0) whenisdoneIndex = 1;
            if (whenisdoneV.IndexOf("&DayAfterTraining&") >= 0) whenisdoneIndex = 2;
        }

        public override async Task<DTDOCollectOptBase> GetOptions()
        {
            opt.test1 = test1;

            string whenisdoneV = "";
            if (whenisdoneIndex == 0) whenisdoneV = "BeforeTraining";
            else if (whenisdoneIndex == 1) whenisdoneV = "AfterTraining";
            else if (whenisdoneIndex == 2) whenisdoneV = "DayAfterTraining";

            // Creates the table when absent so the write below has somewhere to go.
            if(opt.param== null)
                opt.param = new DSHashtable();
            opt.param["whenisdone"] = whenisdoneV;

            return opt;
        }
    }
}
