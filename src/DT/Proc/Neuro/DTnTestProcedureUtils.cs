/*
 * Builds trees of timed test steps for neuro recording sessions from collection options, and maps
 * between segment codes and EEG activity annotation types. It can also rebuild a procedure for a
 * recorded signal, either from stored JSON or from the signal's annotated EEG events.
 * GetNeuroTestProcedure reads numeric options and appends one child DTnTestProcedure per enabled
 * section, in a fixed order. Each child holds screen, sound or trigger steps plus optional before
 * and after steps, and the counted child durations are summed into the root. The signal overload
 * of GetTestProcedure uses GetSegmentCode to label the steps it rebuilds. Localized text is read
 * from the shared MivoNexContext.Global, and the only outside state written is the Status of
 * matched signal events.
 */
using System;
using System.Drawing;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.Neuro
{
    /// <summary>
    /// Static helpers with no fields of their own. Each call builds its result from its arguments
    /// and the global text context, so the methods can be called in any order and any number of
    /// times.
    /// </summary>
    public static class DTnTestProcedureUtils
    {
        /// <summary>
        /// Returns a root procedure for three cases, otherwise null. For NeuroReaction the root's
        /// Items are child procedures, one per enabled section. For NeuroFeedback the root holds at
        /// most one child. For M1 the root holds three plain steps. NeuroReaction is handled only
        /// for test1 equal to 1 or 2, and NeuroFeedback only for test1 of 0, 1 or 2; M1 ignores
        /// test1. collectOpt is dereferenced in the first two branches, so it must be non-null for
        /// them.
        /// </summary>
        public static DTnTestProcedure GetNeuroTestProcedure(DTTestType test, int test1, int mode, DTDOCollectOptQHW collectOpt)
        {
            // Every on-screen Text, Text2 and Name below is passed through GetText on this shared
            // context. Sound and Sound2 are assigned literal English phrases or clip names without
            // that lookup.
            MivoNexContext _appContext = MivoNexContext.Global;

            if (test == DTTestType.NeuroReaction)
            {
                // Sections are appended in a fixed order: initializing, eyes open, eyes closed,
                // evoked response, auditory, visual, photic evoked, hyperventilation, then photic
                // stimulation. Every section after initializing is added only when its option is
                // above 0. The later "is anything still to come" checks rely on this order.
                if (test1 == 1 || test1 == 2)
                {
                    // Each option is converted with 0 as the fallback passed to DSConvert, and a
                    // section runs only when its value is above 0, so a zero or absent option
                    // leaves that section out. The values are multiplied by 60 to form section
                    // durations: EyesOpen = 2 gives 120, and EyesOpen = 0.5 gives 30.
                    double p_EyesOpen = DSConvert.ToDouble(collectOpt.GetCollectOption("EyesOpen"), 0);
                    double p_EyesClosed = DSConvert.ToDouble(collectOpt.GetCollectOption("EyesClosed"), 0);
                    double p_EvokedResponse = DSConvert.ToDouble(collectOpt.GetCollectOption("EvokedResponse"), 0);
                    double p_EvokedResponseAuditory = DSConvert.ToDouble(collectOpt.GetCollectOption("EvokedResponseAuditory"), 0);
                    double p_EvokedResponseVisual = DSConvert.ToDouble(collectOpt.GetCollectOption("EvokedResponseVisual"), 0);
                    double p_EvokedResponsePhotic = DSConvert.ToDouble(collectOpt.GetCollectOption("EvokedResponsePhotic"), 0);
                    double p_HyperVentilation = DSConvert.ToDouble(collectOpt.GetCollectOption("HyperVentilation"), 0);
                    double p_PhoticStimulation = DSConvert.ToDouble(collectOpt.GetCollectOption("PhoticStimulation"), 0);
                    // The sound output mode is copied unchanged onto each brown-noise, alert and
                    // pink-noise stimulus step in the evoked sections. It is read as an int with
                    // fallback 0.
                    int p_SoundOutMode = DSConvert.ToInt(collectOpt.GetCollectOption("SoundOutMode"), 0);

                    // retVal is the root whose Duration is set only at the end from dur_total. The
                    // total counts initializing, every main section and every practice block, but
                    // not the instruction blocks. Example: EyesOpen 2, EyesClosed 2,
                    // EvokedResponse 1 gives 4 + 120 + 120 + 30 + 60 = 334.
                    DTnTestProcedure retVal = new DTnTestProcedure();
                    double dur_total = 0;

                    // The testprocedure variable is reused for each section. Every section assigns
                    // a new instance before setting fields, so children already added to retVal
                    // keep their own values.
                    DTnTestProcedure testprocedure = new DTnTestProcedure();
                    // Initializing is added whatever the options, with a fixed Duration of 4 and a
                    // single step that copies it. It is the only section always present in the
                    // NeuroReaction result.
                    testprocedure.Duration = 4;
                    testprocedure.Code = "Initializing";
                    testprocedure.Type = 2;
                    testprocedure.Name = _appContext.GetText("Initializing");
                    testprocedure.BeforeTheTest = null;
                    testprocedure.AfterTheTest = null;
                    {
                        DTnTestStep ts = new DTnTestStep();
                        // Copies the parent's Duration, so it must come after the parent's
                        // Duration is set; moving it earlier would copy whatever value Duration
                        // held before.
                        ts.Duration = testprocedure.Duration;
                        ts.Type = 2;
                        ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts.Name = _appContext.GetText("Initializing");
                        ts.Text = _appContext.GetText("Initializing");
                        ts.Text2 = "";
                        ts.WinArrangement = 6;

                        testprocedure.Items.Add(ts);
                    }
                    retVal.Items.Add(testprocedure);
                    dur_total += testprocedure.Duration;

                    // Eyes-open section: a before-step with the instructions and the formatted
                    // test time, one main step spanning the whole section, and an after-step
                    // prompting to continue. The main step's EyesOpen annotation type is what
                    // GetSegmentCode turns back into "EyesOpen".
                    if (p_EyesOpen > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        // Section length is the option times 60; p_EyesOpen = 1.5 gives 90, and
                        // that value is shown through DurationToString in the before-step text.
                        testprocedure.Duration = p_EyesOpen * 60;
                        testprocedure.Code = "EyesOpen";
                        testprocedure.Name = _appContext.GetText("Eyes Open");
                        testprocedure.GraphColor = GALRALIX.Lib.Drawing.DSColor.Blue;

                        DTnTestStep ts_before = new DTnTestStep();
                        // Before-steps across all sections use Duration -1 and after-steps use -2.
                        // New sections should reuse these exact values to match the existing ones.
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        // ToUpper applies only to the title in parentheses; the instruction and
                        // duration lines are appended after it and keep their case. Each " " plus
                        // "\n" pair starts a new line of the prompt.
                        ts_before.Text = (_appContext.GetText("Eyes Open") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ")
                            + ("\n") + _appContext.GetText("Please relax and focus on the screen during the test. Keep your eyes open.")
                            + (" ")
                            + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        // Set from a literal, not through GetText as Text is, so the spoken phrase
                        // does not follow the language of the on-screen text.
                        ts_before.Sound = "Please relax and focus on the screen during the test. Avoid talking and body movements. Keep your eyes open. Avoid blinking.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 10000;
                        ts_before.Image = "no";
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            // The single main step takes the whole section Duration, so its time
                            // equals the section's and nothing else fills the section.
                            ts.Duration = testprocedure.Duration;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.AnnotationType = (int)DTAnnotationType.EEG_Activity_EyesOpen;
                            ts.Name = _appContext.GetText("Eyes Open");
                            ts.Text = _appContext.GetText("Please relax.");
                            ts.Text2 = "";
                            ts.WinArrangement = 6;
                            testprocedure.Items.Add(ts);
                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.Text = _appContext.GetText("Eyes Open") + " " + _appContext.GetText("Test Completed");
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        ts_after.Sound = "Press the button to continue.";
                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // Eyes-closed section, built like eyes open. It differs in graph color,
                    // wording, Sound2Delay and the EyesClosed annotation type on its main step,
                    // which GetSegmentCode maps back to "EyesClosed".
                    if (p_EyesClosed > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        // Same minutes-style scaling: p_EyesClosed = 3 gives 180.
                        testprocedure.Duration = p_EyesClosed * 60;
                        testprocedure.Code = "EyesClosed";
                        testprocedure.Name = _appContext.GetText("Eyes Closed");
                        testprocedure.GraphColor = GALRALIX.Lib.Drawing.DSColor.Green;

                        DTnTestStep ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Text = (_appContext.GetText("Eyes Closed") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("Please relax and close your eyes during the test.")
                            + (" ") + ("\n") + _appContext.GetText("Keep your eyes closed until you hear 'test completed'.")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        ts_before.Sound = "Please relax and close your eyes during the test. Keep your eyes closed until you hear test completed.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 7000;
                        ts_before.Image = "no";
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = testprocedure.Duration;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.AnnotationType = (int)DTAnnotationType.EEG_Activity_EyesClosed;
                            ts.Name = _appContext.GetText("Eyes Closed");
                            // The main step repeats the reminder to keep the eyes closed, while
                            // the before-step also shows the time.
                            ts.Text = _appContext.GetText("Keep your eyes closed until you hear 'test completed'.");
                            ts.Text2 = "";
                            ts.WinArrangement = 6;
                            testprocedure.Items.Add(ts);
                        }


                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.Text = _appContext.GetText("Eyes Closed") + " " + _appContext.GetText("Test Completed");
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        ts_after.Sound = "Press the button to continue.";
                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // The evoked section adds three children in order: an instruction block that
                    // is not counted, a practice block counted as 30, and the main test counted as
                    // p_EvokedResponse * 60. All three use the same four stimuli. The large circle
                    // is the one the participant must press for; the small circle, checkerboard
                    // and brown noise are to be ignored.
                    if (p_EvokedResponse > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        // Instruction blocks get Duration -1, no Name and no before/after steps.
                        // They are added to retVal but their Duration is never added to dur_total.
                        testprocedure.Duration = -1;
                        testprocedure.Code = "EvokedResponseInstruction";
                        testprocedure.Type = 2;
                        testprocedure.BeforeTheTest = null;
                        testprocedure.AfterTheTest = null;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            // Only the first instruction step carries this action code. The photic
                            // evoked section puts the same code on its before-step instead.
                            ts.ActionCode = "resp_imp_stop";
                            ts.Duration = 4;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you see LARGE circle.")
                                + (" ") + ("\n") + _appContext.GetText("Press the response BUTTON.");
                            ts.Sound = "When you see LARGE circle. Press the BUTTON.";
                            ts.Text2 = " ";
                            // The instruction images are the same image names that the practice
                            // and test loops use as stimuli.
                            ts.Image = "CircleBlueBig";
                            testprocedure.Items.Add(ts);
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 4;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you see SMALL circle.") + (" \n") + _appContext.GetText("Ignore it.");
                            ts.Sound = "When you see SMALL circle. Ignore it.";
                            ts.Text2 = " ";
                            ts.Image = "CircleBlueSmall";
                            testprocedure.Items.Add(ts);
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 4;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you see Checker Board.") + (" \n") + _appContext.GetText("Ignore it.");
                            ts.Sound = "When you see Checker Board. Ignore it.";
                            ts.Text2 = " ";
                            ts.Image = "CheckerBoard2";
                            testprocedure.Items.Add(ts);
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            // This step lasts 5 rather than 4. It pairs the spoken instruction
                            // (Sound) with the brown-noise clip as Sound2 after a delay, unlike
                            // the three image steps before it.
                            ts.Duration = 5;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you hear a SOUND play.") + (" \n") + _appContext.GetText("Ignore it.");
                            ts.Sound = "When you hear a SOUND play. Ignore it.";
                            ts.Sound2 = "Brown_Noise";
                            ts.Sound2Delay = 3500;
                            ts.Text2 = " ";
                            ts.Image = "no";
                            testprocedure.Items.Add(ts);
                        }

                        retVal.Items.Add(testprocedure);

                        testprocedure = new DTnTestProcedure();
                        // Practice length is fixed at 30, matching the loop below: 10 passes of
                        // four steps lasting 0.7 + 0.8 + 1 + 0.5 = 3 each. The 2-unit blank step
                        // added first is not part of that count.
                        testprocedure.Duration = 30;
                        testprocedure.Code = "EvokedResponsePractice";
                        testprocedure.Type = 2;

                        DTnTestStep ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Image = "no";
                        // The practice prompt names only the circle rules; checkerboards and noise
                        // still appear in the loop as non-targets.
                        ts_before.Text = (_appContext.GetText("Practice") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("When you see LARGE circle.")
                            + (" ") + _appContext.GetText("Press the response BUTTON.")
                            + (" ") + ("\n") + _appContext.GetText("When you see SMALL circle.")
                            + (" ") + _appContext.GetText("Ignore it.");
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the PRACTICE.");
                        ts_before.Sound = "Practice Test. Press the button to continue.";
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        {
                            // Blank lead-in with empty texts on white before the first practice
                            // stimulus.
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 2;
                            ts.Image = "no";
                            ts.Text = "";
                            ts.Text2 = "";
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            testprocedure.Items.Add(ts);
                        }

                        // For each i from 0 to 9, exactly one branch matches, since i is below 10
                        // and i % 10 equals i. Large circles fall at 0, 2 and 6, small circles at
                        // 1, 5 and 9, checkerboards at 3 and 8, and brown noise at 4 and 7. Each
                        // pass adds one 0.7 stimulus step followed by three trigger steps.
                        for (int i = 0; i < 10; i++)
                        {
                            if (i % 10 == 0 || i % 10 == 2 || i % 10 == 6)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = "CircleBlueBig";
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    // After a large circle, all three trigger steps carry TrImage
                                    // "Correct", while every other stimulus is followed by
                                    // "Wrong". This is the only place practice feedback differs
                                    // between target and non-target. Practice trigger steps all
                                    // use TrigerType 1; the NeuroFeedback steps use 2.
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }

                            // Non-target branch: same timing as the target branch, with "Wrong" on
                            // all three trigger steps.
                            if (i % 10 == 1 || i % 10 == 5 || i % 10 == 9)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = "CircleBlueSmall";
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }

                            if (i % 10 == 3 || i % 10 == 8)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = "CheckerBoard2";
                                    // In this practice only checkerboard and brown-noise stimuli
                                    // carry annotation types; the circle stimuli are added without
                                    // one.
                                    ts.AnnotationType = (int)DTAnnotationType.ERP_V_CheckerBoard;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }

                            if (i % 10 == 4 || i % 10 == 7)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = "no";
                                    ts.Sound = "Brown_Noise";
                                    // The practice brown noise honours the same sound output mode
                                    // as the main test.
                                    ts.SoundOutMode = p_SoundOutMode;
                                    ts.AnnotationType = (int)DTAnnotationType.ERP_A_BrownNoise;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }
                        }

                        {
                            // The practice after-step prompts to begin the test, because the main
                            // evoked test is appended directly after this block.
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = -2;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Image = "no";
                            ts.Text = _appContext.GetText("Practice") + " " + _appContext.GetText("Completed");
                            ts.Text2 = _appContext.GetText("Press the response button to begin the test.");
                            ts.Sound = "Press the button to continue.";
                            testprocedure.AfterTheTest = ts;
                        }

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;

                        testprocedure = new DTnTestProcedure();
                        // Main evoked test length is the option times 60. Its loop below runs
                        // while i < Duration / 3, computed in double. For example, 1 gives 60 and
                        // 20 passes; a Duration of 10 gives 3.33, so passes 0 to 3 run and the
                        // steps total 12.
                        testprocedure.Duration = p_EvokedResponse * 60;
                        testprocedure.Code = "EvokedResponse";
                        testprocedure.Name = _appContext.GetText("Evoked") + " " + _appContext.GetText("Response");
                        // EEG_Activity_ERP on the procedure is what GetSegmentCode reports as
                        // "ERP". Each stimulus step carries its own ERP_* type describing the
                        // stimulus.
                        testprocedure.AnnotationType = (int)DTAnnotationType.EEG_Activity_ERP;

                        ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        // The same intro text is used for the auditory and visual tests: a title,
                        // a note that no feedback is given, and the formatted duration.
                        ts_before.Text = (_appContext.GetText("Response") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("You will not be informed whether your responses are correct during the test.")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);

                        ts_before.Sound = "You will not be informed whether your responses are correct during the test.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 6000;
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        // Pattern per ten passes: large circle at 0, 6 and 8; small circle at 1
                        // and 5; checkerboard at 2, 3 and 9; brown noise at 4 and 7. Every
                        // remainder falls in exactly one branch, so each pass adds one 0.7
                        // stimulus and then a 2.3 blank, 3 in all.
                        for (int i = 0; i < (testprocedure.Duration / 3); i++)
                        {
                            // ts starts null and takes whichever stimulus the matching branch
                            // creates. The i == 0 edit below depends on one branch always
                            // matching, so a change to the remainder lists must keep every value 0
                            // to 9 covered.
                            DTnTestStep ts = null;

                            if (i % 10 == 0 || i % 10 == 6 || i % 10 == 8)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = "CircleBlueBig";
                                ts.AnnotationType = (int)DTAnnotationType.ERP_V_CircleBlue;
                                testprocedure.Items.Add(ts);
                            }

                            if (i % 10 == 1 || i % 10 == 5)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = "CircleBlueSmall";
                                ts.AnnotationType = (int)DTAnnotationType.ERP_V_CircleBlueSmall;
                                testprocedure.Items.Add(ts);
                            }

                            if (i % 10 == 3 || i % 10 == 9 || i % 10 == 2)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = "CheckerBoard2";
                                ts.AnnotationType = (int)DTAnnotationType.ERP_V_CheckerBoard;
                                testprocedure.Items.Add(ts);
                            }

                            if (i % 10 == 4 || i % 10 == 7)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = "no";
                                ts.Sound = "Brown_Noise";
                                ts.SoundOutMode = p_SoundOutMode;
                                ts.AnnotationType = (int)DTAnnotationType.ERP_A_BrownNoise;
                                testprocedure.Items.Add(ts);
                            }

                            // Only on the first pass, the stimulus just added gets empty texts and
                            // a white background. DTnTestStep is a reference type, since ts is
                            // assigned null above, so editing it after Items.Add changes the
                            // stored step.
                            if (i == 0)
                            {
                                ts.Text = "";
                                ts.Text2 = "";
                                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            }

                            {
                                // The 2.3 blank completes the 3-unit pass. ts is reassigned here,
                                // so the first-pass edit must stay above this block to reach the
                                // stimulus.
                                ts = new DTnTestStep();
                                ts.Duration = 2.3;
                                ts.Image = "no";
                                testprocedure.Items.Add(ts);
                            }

                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.Image = "no";
                        ts_after.Text = _appContext.GetText("Test") + " " + _appContext.GetText("Completed") + ".";
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        // If any section that follows in the fixed order is enabled, the
                        // after-step only prompts to continue. Otherwise this is the final
                        // section, so it speaks "Test Completed" and then the continue prompt as
                        // Sound2 after a delay. The condition names exactly the sections appended
                        // after this one.
                        if (p_EvokedResponseAuditory > 0 || p_EvokedResponseVisual > 0 || p_EvokedResponsePhotic > 0 || p_HyperVentilation > 0 || p_PhoticStimulation > 0)
                            ts_after.Sound = "Press the button to continue.";
                        else
                        {
                            ts_after.Sound = "Test Completed";
                            ts_after.Sound2 = "Press the button to continue.";
                            ts_after.Sound2Delay = 3000;
                        }
                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // The auditory evoked section has the same three parts: an uncounted
                    // instruction, a practice counted as 30, and the main test counted as
                    // p_EvokedResponseAuditory * 60. Pink noise is the target needing a press, and
                    // the AlertLow sound is to be ignored.
                    if (p_EvokedResponseAuditory > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        testprocedure.Duration = -1;
                        testprocedure.Code = "EvokedResponseAuditoryInstruction";
                        testprocedure.Type = 2;
                        testprocedure.BeforeTheTest = null;
                        testprocedure.AfterTheTest = null;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.ActionCode = "resp_imp_stop";
                            ts.Duration = 4;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you hear a Noise play.")
                                + (" ") + ("\n") + _appContext.GetText("Press the response BUTTON.");
                            ts.Sound = "When you hear a Noise play. Press the BUTTON.";
                            // The target noise is attached as Sound2 after the spoken instruction,
                            // as brown noise is in the evoked instruction block. The step to
                            // ignore uses AlertLow in the same way.
                            ts.Sound2 = "Pink_Noise";
                            ts.Sound2Delay = 3500;
                            ts.Text2 = " ";
                            ts.Image = "no";
                            testprocedure.Items.Add(ts);
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 5;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you hear a SOUND play.") + (" \n") + _appContext.GetText("Ignore it.");
                            ts.Sound = "When you hear a SOUND play. Ignore it.";
                            ts.Sound2 = "AlertLow";
                            ts.Sound2Delay = 3500;
                            ts.Text2 = " ";
                            ts.Image = "no";
                            testprocedure.Items.Add(ts);
                        }

                        retVal.Items.Add(testprocedure);

                        testprocedure = new DTnTestProcedure();
                        // Fixed practice length of 30, again 10 passes of 0.7 + 0.8 + 1 + 0.5 = 3
                        // plus a 2-unit blank lead-in.
                        testprocedure.Duration = 30;
                        testprocedure.Code = "EvokedResponseAuditoryPractice";
                        testprocedure.Type = 2;

                        DTnTestStep ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Image = "no";
                        ts_before.Text = (_appContext.GetText("Practice") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("When you hear a Noise play.")
                            + (" ") + _appContext.GetText("Press the response BUTTON.")
                            + (" ") + ("\n") + _appContext.GetText("When you hear a SOUND play.")
                            + (" ") + _appContext.GetText("Ignore it.");
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the PRACTICE.");
                        ts_before.Sound = "Practice Test. Press the button to continue.";
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 2;
                            ts.Image = "no";
                            ts.Text = "";
                            ts.Text2 = "";
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            testprocedure.Items.Add(ts);
                        }

                        // Practice pattern: AlertLow at 0, 2, 3, 5, 6, 7 and 8, seven non-targets
                        // with "Wrong" feedback. Pink_Noise is at 1, 4 and 9, three targets with
                        // "Correct" feedback. The two lists together cover 0 to 9 once each.
                        for (int i = 0; i < 10; i++)
                        {
                            if (i % 10 == 0 || i % 10 == 2 || i % 10 == 3 || i % 10 == 5 || 
                                i % 10 == 6 || i % 10 == 7 || i % 10 == 8)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = "no";
                                    ts.Sound = "AlertLow";
                                    ts.SoundOutMode = p_SoundOutMode;
                                    // Alert stimuli in practice carry the alert-noise annotation;
                                    // the pink-noise practice stimuli below are added without one.
                                    ts.AnnotationType = (int)DTAnnotationType.ERP_A_AlertNoise;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }

                            if (i % 10 == 1 || i % 10 == 4 || i % 10 == 9)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = "no";
                                    ts.Sound = "Pink_Noise";
                                    ts.SoundOutMode = p_SoundOutMode;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = -2;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Image = "no";
                            ts.Text = _appContext.GetText("Practice") + " " + _appContext.GetText("Completed");
                            ts.Text2 = _appContext.GetText("Press the response button to begin the test.");
                            ts.Sound = "Press the button to continue.";
                            testprocedure.AfterTheTest = ts;
                        }

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;

                        testprocedure = new DTnTestProcedure();
                        // Main auditory length: option times 60, with passes of 3 as in the evoked
                        // test. For example, 2 gives 120 and 40 passes.
                        testprocedure.Duration = p_EvokedResponseAuditory * 60;
                        testprocedure.Code = "EvokedResponseAuditory";
                        testprocedure.Name = _appContext.GetText("Evoked") + " " + _appContext.GetText("Response") + " - " + _appContext.GetText("Auditory");
                        testprocedure.AnnotationType = (int)DTAnnotationType.EEG_Activity_ERP;

                        ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Text = (_appContext.GetText("Response") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("You will not be informed whether your responses are correct during the test.")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        ts_before.Sound = "You will not be informed whether your responses are correct during the test.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 6000;
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        // Main auditory loop keeps the practice ratio: seven AlertLow and three
                        // Pink_Noise stimuli per ten passes, each followed by a 2.3 blank. Every
                        // remainder is covered, so ts is non-null at the i == 0 edit.
                        for (int i = 0; i < (testprocedure.Duration / 3); i++)
                        {
                            DTnTestStep ts = null;

                            if (i % 10 == 0 || i % 10 == 2 || i % 10 == 3 || i % 10 == 5 ||
                                i % 10 == 6 || i % 10 == 7 || i % 10 == 8)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = "no";
                                ts.Sound = "AlertLow";
                                ts.SoundOutMode = p_SoundOutMode;
                                ts.AnnotationType = (int)DTAnnotationType.ERP_A_AlertNoise;
                                testprocedure.Items.Add(ts);
                            }

                            if (i % 10 == 1 || i % 10 == 4 || i % 10 == 9)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = "no";
                                ts.Sound = "Pink_Noise";
                                ts.SoundOutMode = p_SoundOutMode;
                                // Targets carry ERP_A_PinkNoise and non-targets ERP_A_AlertNoise,
                                // which keeps the two kinds apart in the recorded annotations.
                                ts.AnnotationType = (int)DTAnnotationType.ERP_A_PinkNoise;
                                testprocedure.Items.Add(ts);
                            }

                            if (i == 0)
                            {
                                ts.Text = "";
                                ts.Text2 = "";
                                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            }

                            {
                                ts = new DTnTestStep();
                                ts.Duration = 2.3;
                                ts.Image = "no";
                                testprocedure.Items.Add(ts);
                            }
                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.Image = "no";
                        ts_after.Text = _appContext.GetText("Test") + " " + _appContext.GetText("Completed") + ".";
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        // Same ending rule as the evoked section, checking only the sections
                        // ordered after the auditory one.
                        if (p_EvokedResponseVisual > 0 || p_EvokedResponsePhotic > 0 || p_HyperVentilation > 0 || p_PhoticStimulation > 0)
                            ts_after.Sound = "Press the button to continue.";
                        else
                        {
                            ts_after.Sound = "Test Completed";
                            ts_after.Sound2 = "Press the button to continue.";
                            ts_after.Sound2Delay = 3000;
                        }
                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // The visual evoked section uses vegetables as targets needing a press, and
                    // fruit and checkerboards as images to ignore. Stimulus images are taken in
                    // turn from two nine-entry path lists declared below.
                    if (p_EvokedResponseVisual > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        testprocedure.Duration = -1;
                        testprocedure.Code = "EvokedResponseVisualInstruction";
                        testprocedure.Type = 2;
                        testprocedure.BeforeTheTest = null;
                        testprocedure.AfterTheTest = null;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.ActionCode = "resp_imp_stop";
                            ts.Duration = 4;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you see a Vegetable.")
                                + (" ") + ("\n") + _appContext.GetText("Press the response BUTTON.");
                            ts.Sound = "When you see a Vegetable. Press the BUTTON.";
                            ts.Text2 = " ";
                            // Each instruction image is one entry of the lists used later, so it
                            // looks like the stimuli that follow.
                            ts.Image = "vegetable_fruit/vegetable_tomato";
                            testprocedure.Items.Add(ts);
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 4;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you see a Fruit.") + (" \n") + _appContext.GetText("Ignore it.");
                            ts.Sound = "When you see a Fruit. Ignore it.";
                            ts.Text2 = " ";
                            ts.Image = "vegetable_fruit/fruit_grape";
                            testprocedure.Items.Add(ts);
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 4;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Text = _appContext.GetText("When you see Checker Board.") + (" \n") + _appContext.GetText("Ignore it.");
                            ts.Sound = "When you see Checker Board. Ignore it.";
                            ts.Text2 = " ";
                            ts.Image = "CheckerBoard2";
                            testprocedure.Items.Add(ts);
                        }

                        retVal.Items.Add(testprocedure);

                        testprocedure = new DTnTestProcedure();
                        // Practice fixed at 30, with the same four-step, 3-unit passes as the
                        // other practice blocks.
                        testprocedure.Duration = 30;
                        testprocedure.Code = "EvokedResponseVisualPractice";
                        testprocedure.Type = 2;

                        DTnTestStep ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Image = "no";
                        ts_before.Text = (_appContext.GetText("Practice") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("When you see a Vegetable.")
                            + (" ") + _appContext.GetText("Press the response BUTTON.")
                            + (" ") + ("\n") + _appContext.GetText("When you see a Fruit.")
                            + (" ") + _appContext.GetText("Ignore it.");
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the PRACTICE.");
                        ts_before.Sound = "Practice Test. Press the button to continue.";
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 2;
                            ts.Image = "no";
                            ts.Text = "";
                            ts.Text2 = "";
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            testprocedure.Items.Add(ts);
                        }

                        // Both lists hold 9 paths. fx and vx step through them in order and are
                        // wrapped back to 0 by the checks at the end of each pass.
                        string[] fruits = new string[]
                        {
                            "vegetable_fruit/fruit_apple",
                            "vegetable_fruit/fruit_banana",
                            "vegetable_fruit/fruit_cherry",
                            "vegetable_fruit/fruit_grape",
                            "vegetable_fruit/fruit_orange",
                            "vegetable_fruit/fruit_pear",
                            "vegetable_fruit/fruit_pineapple",
                            "vegetable_fruit/fruit_strawberry",
                            "vegetable_fruit/fruit_watermelon"
                        };

                        string[] vegetables = new string[]
                        {
                            "vegetable_fruit/vegetable_beet",
                            "vegetable_fruit/vegetable_broccoli",
                            "vegetable_fruit/vegetable_carrot",
                            "vegetable_fruit/vegetable_corn",
                            "vegetable_fruit/vegetable_cucumber",
                            "vegetable_fruit/vegetable_eggplant",
                            "vegetable_fruit/vegetable_onion",
                            "vegetable_fruit/vegetable_red_pepper",
                            "vegetable_fruit/vegetable_tomato"
                        };

                        // fx and vx are declared once for the section and not reset before the
                        // main test, so the test continues where practice stopped. Practice uses
                        // vegetables at passes 0, 5 and 8 and fruits at 2, 3, 7 and 9, leaving vx
                        // = 3 and fx = 4. The first main stimulus is therefore vegetables[3],
                        // "vegetable_fruit/vegetable_corn".
                        int fx = 0;
                        int vx = 0;
                        // Practice pattern: vegetables at 0, 5 and 8 with "Correct" feedback;
                        // fruits at 2, 3, 7 and 9 and checkerboards at 1, 4 and 6 with "Wrong".
                        // Each i matches exactly one branch.
                        for (int i = 0; i < 10; i++)
                        {
                            if (i % 10 == 0 || i % 10 == 5 || i % 10 == 8)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    // Post-increment reads the current index and then advances it
                                    // for the next vegetable.
                                    ts.Image = vegetables[vx++];
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Correct";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }

                            if (i % 10 == 3 || i % 10 == 9 ||
                                i % 10 == 2 || i % 10 == 7)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = fruits[fx++];
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }

                            if (i % 10 == 1 || i % 10 == 4 || i % 10 == 6)
                            {
                                {
                                    DTnTestStep ts = new DTnTestStep();
                                    ts.Duration = 0.7;
                                    ts.Image = "CheckerBoard2";
                                    ts.AnnotationType = (int)DTAnnotationType.ERP_V_CheckerBoard;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.8;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 1;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                                {
                                    DTnTestTrigerStep ts = new DTnTestTrigerStep();
                                    ts.Duration = 0.5;
                                    ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                                    ts.Image = "no";
                                    ts.TrImage = "Wrong";
                                    ts.TrigerType = 1;
                                    testprocedure.Items.Add(ts);
                                }
                            }

                            // Wrap checks run after each pass. At most one index advances per
                            // pass, so an index that reaches 9 is reset to 0 before its next read
                            // and the arrays are never indexed past their end.
                            if (fx >= fruits.Length)
                                fx = 0;

                            if (vx >= vegetables.Length)
                                vx = 0;
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = -2;
                            ts.Type = 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.Image = "no";
                            ts.Text = _appContext.GetText("Practice") + " " + _appContext.GetText("Completed");
                            ts.Text2 = _appContext.GetText("Press the response button to begin the test.");
                            ts.Sound = "Press the button to continue.";
                            testprocedure.AfterTheTest = ts;
                        }

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;

                        testprocedure = new DTnTestProcedure();
                        // Main visual length: option times 60; 1 gives 60 and 20 passes.
                        testprocedure.Duration = p_EvokedResponseVisual * 60;
                        testprocedure.Code = "EvokedResponseVisual";
                        testprocedure.Name = _appContext.GetText("Evoked") + " " + _appContext.GetText("Response") + " - " + _appContext.GetText("Visual");
                        testprocedure.AnnotationType = (int)DTAnnotationType.EEG_Activity_ERP;

                        ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Text = (_appContext.GetText("Response") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("You will not be informed whether your responses are correct during the test.")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        ts_before.Sound = "You will not be informed whether your responses are correct during the test.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 6000;
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        // Pattern per ten passes: 3 vegetables, 4 fruits and 3 checkerboards, each
                        // followed by a 2.3 blank. Example: 20 passes use 6 vegetables and 8
                        // fruits, starting from the indices practice left.
                        for (int i = 0; i < (testprocedure.Duration / 3); i++)
                        {
                            DTnTestStep ts = null;

                            if (i % 10 == 0 || i % 10 == 5 || i % 10 == 8)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = vegetables[vx++];
                                // Vegetable stimuli carry ERP_V_Vegetable and fruit stimuli
                                // ERP_V_Fruit, marking targets and non-targets in the annotations.
                                ts.AnnotationType = (int)DTAnnotationType.ERP_V_Vegetable;
                                testprocedure.Items.Add(ts);
                            }

                            if (i % 10 == 3 || i % 10 == 9 || i % 10 == 2 || i % 10 == 7)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = fruits[fx++];
                                ts.AnnotationType = (int)DTAnnotationType.ERP_V_Fruit;
                                testprocedure.Items.Add(ts);
                            }

                            if (i % 10 == 1 || i % 10 == 4 || i % 10 == 6)
                            {
                                ts = new DTnTestStep();
                                ts.Duration = 0.7;
                                ts.Image = "CheckerBoard2";
                                ts.AnnotationType = (int)DTAnnotationType.ERP_V_CheckerBoard;
                                testprocedure.Items.Add(ts);
                            }

                            // Every remainder is covered by one branch, so ts is non-null here.
                            // The edit reaches the stored stimulus, as in the evoked loop.
                            if (i == 0)
                            {
                                ts.Text = "";
                                ts.Text2 = "";
                                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            }

                            {
                                ts = new DTnTestStep();
                                ts.Duration = 2.3;
                                ts.Image = "no";
                                testprocedure.Items.Add(ts);
                            }

                            // Same wrap rule as in practice. Without these checks,
                            // vegetables[vx++] would read index 9 once nine vegetables had been
                            // shown.
                            if (fx >= fruits.Length)
                                fx = 0;

                            if (vx >= vegetables.Length)
                                vx = 0;

                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.Image = "no";
                        ts_after.Text = _appContext.GetText("Test") + " " + _appContext.GetText("Completed") + ".";
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        // Ending rule for the visual section: only photic evoked, hyperventilation
                        // and photic stimulation can still follow.
                        if (p_EvokedResponsePhotic > 0 || p_HyperVentilation > 0 || p_PhoticStimulation > 0)
                            ts_after.Sound = "Press the button to continue.";
                        else
                        {
                            ts_after.Sound = "Test Completed";
                            ts_after.Sound2 = "Press the button to continue.";
                            ts_after.Sound2Delay = 3000;
                        }

                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // The photic evoked section has no instruction or practice block. Its steps
                    // alternate a 0.7 step with PhoticFrequency 200 and a 2.3 step with
                    // PhoticFrequency -1, 3 per pass; 1 gives 60 and 20 passes.
                    if (p_EvokedResponsePhotic > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        testprocedure.Duration = p_EvokedResponsePhotic * 60;
                        testprocedure.Code = "EvokedResponsePhotic";
                        testprocedure.Name = _appContext.GetText("Evoked") + " " + _appContext.GetText("Response") + " - " + _appContext.GetText("Photic");
                        testprocedure.AnnotationType = (int)DTAnnotationType.EEG_Activity_ERP;

                        DTnTestStep ts_before = new DTnTestStep();
                        // Here the before-step itself carries the action code that the other
                        // evoked sections put on their first instruction step.
                        ts_before.ActionCode = "resp_imp_stop";
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Text = (_appContext.GetText("Evoked") + " " + _appContext.GetText("Response") + " - " + _appContext.GetText("Photic")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("Please relax and focus on the screen during the test. Keep your eyes open.")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        ts_before.Sound = "Please relax and focus on the screen during the test. Avoid talking and body movements. Keep your eyes open. Avoid blinking.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 7000;
                        ts_before.Image = "no";
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        for (int i = 0; i < (testprocedure.Duration / 3); i++)
                        {
                            // Unlike the other evoked loops, every pass creates its stimulus
                            // unconditionally, so ts is never null when the i == 0 edit runs.
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = 0.7;
                            ts.PhoticFrequency = 200;
                            ts.AnnotationType = (int)DTAnnotationType.ERP_A_Photic;
                            testprocedure.Items.Add(ts);

                            // The first flash step gets no image, empty texts and a black
                            // background. Because ts is the same reference just added, the change
                            // applies to the stored step.
                            if (i == 0)
                            {
                                ts.Text = "";
                                ts.Text2 = "";
                                ts.Image = "no";
                                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.Black;
                            }

                            {
                                ts = new DTnTestStep();
                                ts.Duration = 2.3;
                                // The gap steps set PhoticFrequency to -1, the same value the
                                // after-step below uses.
                                ts.PhoticFrequency = -1;
                                testprocedure.Items.Add(ts);
                            }
                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.PhoticFrequency = -1;
                        ts_after.Text = _appContext.GetText("Test") + " " + _appContext.GetText("Completed") + ".";
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        // Ending rule for the photic evoked section: only hyperventilation and
                        // photic stimulation remain.
                        if (p_HyperVentilation > 0 || p_PhoticStimulation > 0)
                            ts_after.Sound = "Press the button to continue.";
                        else
                        {
                            ts_after.Sound = "Test Completed";
                            ts_after.Sound2 = "Press the button to continue.";
                            ts_after.Sound2Delay = 3000;
                        }

                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // Hyperventilation: two main steps, each half of the section Duration. The
                    // steps carry the codes "HyperVentilation" and "HyperVentilationPost", which
                    // GetSegmentAnnotationType maps to the matching activity types.
                    if (p_HyperVentilation > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        testprocedure.Duration = p_HyperVentilation * 60;
                        testprocedure.Name = _appContext.GetText("HyperVentilation");
                        testprocedure.GraphColor = GALRALIX.Lib.Drawing.DSColor.Green;

                        DTnTestStep ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Text = (_appContext.GetText("HyperVentilation") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("Please be ready for Deep Breathing, 5 seconds inhale, 5 seconds exhale. Relax and breath in and breath out deeply")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        ts_before.Sound = "Please be ready for Deep Breathing, 5 seconds inhale, 5 seconds exhale. Relax and breath in and breath out deeply";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 10000;
                        ts_before.Image = "no";
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Code = "HyperVentilation";
                            // Division in double, so the halves add up exactly: 4 gives 240 and
                            // 120 + 120, while 0.25 gives 15 and 7.5 + 7.5.
                            ts.Duration = testprocedure.Duration/2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.AnnotationType = (int)DTAnnotationType.EEG_Activity_HyperVentilation;
                            ts.Name = _appContext.GetText("HyperVentilation");
                            // The breathing phase shows the exhale/inhale instruction. The second
                            // half switches to a relax prompt with its own spoken Sound.
                            ts.Text = _appContext.GetText("EXHALE 5 seconds") + ", "
                                     + _appContext.GetText("INHALE 5 seconds");
                            ts.Text2 = "";
                            ts.WinArrangement = 6;
                            testprocedure.Items.Add(ts);
                        }

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Code = "HyperVentilationPost";
                            ts.Duration = testprocedure.Duration/ 2;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.AnnotationType = (int)DTAnnotationType.EEG_Activity_HyperVentilationPost;
                            ts.Name = _appContext.GetText("HyperVentilation");
                            ts.Text = _appContext.GetText("Please relax and focus on the screen during the test. Keep your eyes open.");
                            ts.Sound = "Please relax, breathe normally, avoid body movements";
                            ts.Text2 = "";
                            ts.WinArrangement = 6;
                            testprocedure.Items.Add(ts);
                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.Text = _appContext.GetText("HyperVentilation") + " " + _appContext.GetText("Test Completed");
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        // Only photic stimulation is ordered after hyperventilation, so it alone
                        // decides whether this after-step announces completion.
                        if (p_PhoticStimulation > 0)
                            ts_after.Sound = "Press the button to continue.";
                        else
                        {
                            ts_after.Sound = "Test Completed";
                            ts_after.Sound2 = "Press the button to continue.";
                            ts_after.Sound2Delay = 3000;
                        }

                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // Photic stimulation is last in the order, so its after-step always speaks
                    // "Test Completed" with no check. One main step spans the whole section with
                    // PhoticFrequency 20, and the after-step sets it to -1.
                    if (p_PhoticStimulation > 0)
                    {
                        testprocedure = new DTnTestProcedure();
                        testprocedure.Duration = p_PhoticStimulation * 60;
                        testprocedure.Code = "PhoticStimulation";
                        testprocedure.Name = _appContext.GetText("Photic Stimulation");
                        testprocedure.GraphColor = GALRALIX.Lib.Drawing.DSColor.Green;

                        DTnTestStep ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Text = (_appContext.GetText("Photic Stimulation") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("Please relax and focus on the screen during the test. Keep your eyes open.")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        ts_before.Sound = "Please relax and focus on the screen during the test. Avoid talking and body movements. Keep your eyes open. Avoid blinking.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 7000;
                        ts_before.Image = "no";
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;

                        {
                            DTnTestStep ts = new DTnTestStep();
                            ts.Duration = testprocedure.Duration;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.Black;
                            ts.TextColor = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.White;
                            ts.AnnotationType = (int)DTAnnotationType.EEG_Activity_PhoticStimulation;
                            ts.Name = _appContext.GetText("Photic Stimulation");
                            ts.Text = _appContext.GetText("Please relax.");
                            ts.Text2 = "";
                            ts.PhoticFrequency = 20;
                            ts.WinArrangement = 6;
                            testprocedure.Items.Add(ts);
                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.PhoticFrequency = -1;
                        ts_after.Text = _appContext.GetText("Photic Stimulation") + " " + _appContext.GetText("Test Completed");
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        ts_after.Sound = "Test Completed";
                        ts_after.Sound2 = "Press the button to continue.";
                        ts_after.Sound2Delay = 3000;

                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    // The root's Duration is set only after all sections have been added, from the
                    // counted total described above.
                    retVal.Duration = dur_total;
                    return retVal;
                }
            }

            // NeuroFeedback builds one child of consecutive 3-unit trigger steps whose trigger
            // settings all come from collectOpt.
            if (test == DTTestType.NeuroFeedback)
            {
                if (test1 == 0 || test1 == 1 || test1 == 2)
                {
                    DTnTestProcedure retVal = new DTnTestProcedure();
                    double dur_total = 0;

                    // The duration comes from collectOpt.duration, unless the "Duration" option
                    // converts to an int above 0, which overrides it. Example: duration 600 with
                    // option "300" gives 300, and an absent option keeps 600. The value is used
                    // as-is, not multiplied by 60.
                    double p_Duration = collectOpt.duration;
                    int p_DurationO = DSConvert.ToInt(collectOpt.GetCollectOption("Duration"), 0);
                    if (p_DurationO > 0) 
                            p_Duration = p_DurationO;

                    int p_FeedbackEnginePMode = DSConvert.ToInt(collectOpt.GetCollectOption("FeedbackEnginePMode"), 0);
                    // The threshold parameter code, threshold and inverse flag are copied onto
                    // every trigger step unchanged.
                    String p_Threshold1ParameterCode = DSConvert.GetString(collectOpt.GetCollectOption("Threshold1ParameterCode"));
                    double p_Threshold1 = DSConvert.ToDouble(collectOpt.GetCollectOption("Threshold1"), 0);
                    bool p_Threshold1Inverse = DSConvert.ToBool(collectOpt.GetCollectOption("Threshold1Inverse"));

                    int p_StimulationType = DSConvert.ToInt(collectOpt.GetCollectOption("StimulationType"), 0);
                    String p_StimulationCode = DSConvert.GetString(collectOpt.GetCollectOption("StimulationCode"));

                    // If neither source gives a value above 0, no child is added. The method then
                    // returns a root with no Items and Duration 0, not null.
                    if (p_Duration > 0)
                    {
                        DTnTestProcedure testprocedure = new DTnTestProcedure();
                        testprocedure.Duration = p_Duration;
                        testprocedure.Code = "NeuroFeedback";

                        DTnTestStep ts_before = new DTnTestStep();
                        ts_before.Duration = -1;
                        ts_before.Type = 2;
                        ts_before.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_before.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_before.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_before.Text = (_appContext.GetText("NeuroFeedback") + " " + _appContext.GetText("Test")).ToUpper()
                            + (" ") + ("\n") + _appContext.GetText("Please relax and focus on the screen during the test. Keep your eyes open.")
                            + (" ") + ("\n") + _appContext.GetText("Test Time") + " " + _appContext.GetText("Duration") + ": " + DSConvert.DurationToString(testprocedure.Duration);
                        ts_before.Sound = "Please relax and focus on the screen during the test. Keep your eyes open.";
                        ts_before.Sound2 = "Press the button to begin the test.";
                        ts_before.Sound2Delay = 6000;
                        ts_before.Text2 = _appContext.GetText("Press the response button to begin the test.");
                        ts_before.WinArrangement = 6;
                        testprocedure.BeforeTheTest = ts_before;


                        // One trigger step per 3 units, with i < Duration / 3 computed in double.
                        // Duration 300 gives 100 steps; Duration 10 gives 3.33, so 4 steps.
                        for (int i = 0; i < (testprocedure.Duration / 3); i++)
                        {
                            DTnTestTrigerStep ts = new DTnTestTrigerStep();
                            ts.Duration = 3;
                            ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;

                            ts.Image = "no";
                            // TrigerType 2 sets these steps apart from the practice triggers (1).
                            // TrigerType2 receives the feedback engine mode option as read.
                            ts.TrigerType = 2;
                            ts.TrigerType2 = p_FeedbackEnginePMode;
                            ts.TrigerParameterCode = p_Threshold1ParameterCode;

                            // StimulationType chooses which field receives StimulationCode. Type 1
                            // sets TrImage, type 2 sets TrSound, and type 5 converts it to a
                            // double for TrPhoticFrequency, with 0 as the fallback. Any other
                            // value sets none of the three.
                            if (p_StimulationType == 1)
                                ts.TrImage = p_StimulationCode;
                            else if (p_StimulationType == 2)
                                ts.TrSound = p_StimulationCode;
                            else if (p_StimulationType == 5)
                                ts.TrPhoticFrequency = DSConvert.ToDouble(p_StimulationCode, 0);

                            ts.TrigerThreshold = p_Threshold1;
                            // The bool option is stored as 1 or 0 in the int field.
                            ts.TrigerInverse = p_Threshold1Inverse ? 1 : 0;
                            ts.TrigerParams = "ChannelTypes=CollectOpt";

                            testprocedure.Items.Add(ts);
                            // Only the first trigger step gets its texts cleared and a white
                            // background, after it has been added to Items.
                            if (i == 0)
                            {
                                ts.Text = "";
                                ts.Text2 = "";
                                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                            }
                        }

                        DTnTestStep ts_after = new DTnTestStep();
                        ts_after.Duration = -2;
                        ts_after.Type = 2;
                        ts_after.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                        ts_after.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                        ts_after.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                        ts_after.Image = "no";
                        ts_after.Text = _appContext.GetText("Test") + " " + _appContext.GetText("Completed") + ".";
                        ts_after.Text2 = _appContext.GetText("Press the response button to continue.");
                        ts_after.Sound = "Test Completed";
                        ts_after.Sound2 = "Press the button to continue.";
                        ts_after.Sound2Delay = 3000;
                        testprocedure.AfterTheTest = ts_after;

                        retVal.Items.Add(testprocedure);
                        dur_total += testprocedure.Duration;
                    }

                    retVal.Duration = dur_total;
                    return retVal;
                }
            }

            // M1 returns a root whose Items are three steps added directly, with no child
            // procedures. The root's Duration is not set here. All three steps use Duration -1.
            if (test == DTTestType.M1)
            {
                DTnTestProcedure retVal = new DTnTestProcedure();

                DTnTestStep ts = new DTnTestStep();
                ts.Duration = -1;
                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                ts.Image = "no";
                ts.Text = _appContext.GetText("Signal Quality Check").ToUpper()
                    + (" ") + ("\n") + _appContext.GetText("Apply gel at each hole in the cap, move back and foreword.")
                    + (" ") + ("\n") + _appContext.GetText("Proceeds when all sites are green.");
                ts.Text2 = _appContext.GetText("Press the response button to continue.");
                ts.WinArrangement = 1;
                ts.WidgetType = 3;
                // A query-style options string. The two quality-check steps differ only in the
                // numbers, "PMode=10&VMode=1" here and "PMode=11&VMode=3" on the third step.
                ts.WidgetOptions = "PMode=" + 10.ToString() + "&VMode=1";
                retVal.Items.Add(ts);

                ts = new DTnTestStep();
                ts.Duration = -1;
                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                // The middle step shows an image and setup text and has no widget options.
                ts.Image = "EEG_setup";
                ts.Text = _appContext.GetText("Attach ECG electrodes, PPG/SpO2 finger sensor and Headset")
                    + (" ") + ("\n") + _appContext.GetText("to the patient as it is shown on the picture.");
                ts.Text2 = _appContext.GetText("Press the response button to continue.");
                retVal.Items.Add(ts);

                ts = new DTnTestStep();
                ts.Duration = -1;
                ts.BackgroundColor = GALRALIX.Lib.Drawing.DSColor.White;
                ts.TextColor = GALRALIX.Lib.Drawing.DSColor.DarkBlue;
                ts.Text2Color = GALRALIX.Lib.Drawing.DSColor.Black;
                ts.Image = "no";
                ts.Text = _appContext.GetText("Signal Quality Check").ToUpper()
                    + (" ") + ("\n") + _appContext.GetText("Eye-blinks, Movement and Muscle tension are natural but interfere with the signal.")
                    + (" ") + ("\n") + _appContext.GetText("During the test please relax, keep your eyes still and blink as little as possible.");
                ts.Text2 = _appContext.GetText("Press the response button to begin the test.");
                ts.Sound = "Please relax and focus on the screen during the test. Avoid talking and body movements. Keep your eyes open. Avoid blinking.";
                ts.Sound2 = "Press the button to continue.";
                ts.Sound2Delay = 7000;
                ts.WinArrangement = 1;
                ts.WidgetType = 3;
                ts.WidgetOptions = "PMode=" + 11.ToString() + "&VMode=3";
                retVal.Items.Add(ts);

                return retVal;
            }

            // Reached for any other test type, for NeuroReaction with test1 other than 1 or 2, and
            // for NeuroFeedback with test1 outside 0 to 2.
            return null;
        }


        /// <summary>
        /// Maps an activity annotation type to its segment code through a chain of independent ifs.
        /// Any value not listed, including the ERP_* stimulus types used above, returns null. The
        /// signal overload of GetTestProcedure uses it to set Code on rebuilt steps.
        /// </summary>
        public static String GetSegmentCode(DTAnnotationType test_condition)
        {
            String retVal = null;

            if (test_condition == DTAnnotationType.EEG_Activity_EyesOpen)
                retVal = "EyesOpen";
            if (test_condition == DTAnnotationType.EEG_Activity_EyesClosed)
                retVal = "EyesClosed";
            if (test_condition == DTAnnotationType.EEG_Activity_Sleep)
                retVal = "Sleep";
            if (test_condition == DTAnnotationType.EEG_Activity_ERP)
                retVal = "ERP";
            if (test_condition == DTAnnotationType.EEG_Activity_Drowsy)
                retVal = "Drowsy";
            if (test_condition == DTAnnotationType.EEG_Activity_HyperVentilation)
                retVal = "HyperVentilation";
            if (test_condition == DTAnnotationType.EEG_Activity_HyperVentilationPost)
                retVal = "HyperVentilationPost";
            if (test_condition == DTAnnotationType.EEG_Activity_PhoticStimulation)
                retVal = "PhoticStimulation";
            if (test_condition == DTAnnotationType.EEG_Activity_PhoticStimulationPost)
                retVal = "PhoticStimulationPost";
            if (test_condition == DTAnnotationType.EEG_Activity_BrainTask)
                retVal = "BrainTask";
            if (test_condition == DTAnnotationType.EEG_Activity_Awake)
                retVal = "Awake";
            if (test_condition == DTAnnotationType.EEG_Activity_Coma)
                retVal = "Coma";
            if (test_condition == DTAnnotationType.EEG_Activity_SemiComa)
                retVal = "SemiComa";
            if (test_condition == DTAnnotationType.EEG_Activity_Epilepticus)
                retVal = "Epilepticus";
            return retVal;
        }

        /// <summary>
        /// Reverse mapping from segment code to annotation type, using C# string ==, which is
        /// ordinal and case-sensitive. A null or unlisted code gives Unknown. The codes
        /// "EvokedResponse", "EvokedResponseAuditory", "EvokedResponseVisual" and
        /// "EvokedResponsePhotic" also map to ERP, while "Initializing" and the instruction and
        /// practice codes give Unknown. Round trip: "EvokedResponseVisual" gives ERP, and
        /// GetSegmentCode then returns "ERP".
        /// </summary>
        public static DTAnnotationType GetSegmentAnnotationType(String test_segment_code)
        {
            var retVal = DTAnnotationType.Unknown;

            if (test_segment_code == "EyesOpen")
                retVal = DTAnnotationType.EEG_Activity_EyesOpen;
            if (test_segment_code == "EyesClosed")
                retVal = DTAnnotationType.EEG_Activity_EyesClosed;
            if (test_segment_code == "Sleep")
                retVal = DTAnnotationType.EEG_Activity_Sleep;
            // Several section codes collapse into ERP here, so the stimulus kind is not
            // recoverable from the code alone.
            if (test_segment_code == "ERP" || 
                test_segment_code == "EvokedResponse" || test_segment_code == "EvokedResponseAuditory" ||
                test_segment_code == "EvokedResponseVisual" || test_segment_code == "EvokedResponsePhotic")
                retVal = DTAnnotationType.EEG_Activity_ERP;
            if (test_segment_code == "Drowsy")
                retVal = DTAnnotationType.EEG_Activity_Drowsy;
            if (test_segment_code == "HyperVentilation")
                retVal = DTAnnotationType.EEG_Activity_HyperVentilation;
            if (test_segment_code == "HyperVentilationPost")
                retVal = DTAnnotationType.EEG_Activity_HyperVentilationPost;
            if (test_segment_code == "PhoticStimulation")
                retVal = DTAnnotationType.EEG_Activity_PhoticStimulation;
            if (test_segment_code == "PhoticStimulationPost")
                retVal = DTAnnotationType.EEG_Activity_PhoticStimulationPost;
            if (test_segment_code == "BrainTask")
                retVal = DTAnnotationType.EEG_Activity_BrainTask;
            if (test_segment_code == "Awake")
                retVal = DTAnnotationType.EEG_Activity_Awake;
            if (test_segment_code == "Coma")
                retVal = DTAnnotationType.EEG_Activity_Coma;
            if (test_segment_code == "SemiComa")
                retVal = DTAnnotationType.EEG_Activity_SemiComa;
            if (test_segment_code == "Epilepticus")
                retVal = DTAnnotationType.EEG_Activity_Epilepticus;
            return retVal;
        }

        /// <summary>
        /// Parses a procedure from JSON text. Null text returns null, and so does JSON that does
        /// not yield an IDSHashtable. A procedure whose Items end up null or empty also returns
        /// null; otherwise the filled procedure is returned.
        /// </summary>
        public static DTnTestProcedure GetTestProcedure(String s_testprocedure)
        {
            if (s_testprocedure != null)
            {
                Object oval = DSJson.FromJsonString(s_testprocedure);
                if (oval is IDSHashtable)
                {
                    var testprocedure = new DTnTestProcedure();
                    // FromHashtable fills the freshly created instance from the parsed table.
                    testprocedure.FromHashtable(oval as IDSHashtable);
                    if (testprocedure?.Items != null)
                    {
                        if (testprocedure == null || testprocedure.Items.Count > 0)
                            return testprocedure;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tries two sources in turn. First comes the JSON in measurementinfo.testprocedure, under
        /// the same rules as the string overload. If that yields nothing, a procedure is rebuilt
        /// from the signal's events. Returns null only when both give nothing, or when signal is
        /// null.
        /// </summary>
        public static DTnTestProcedure GetTestProcedure(DTSignal signal)
        {
            if (signal != null)
            {
                // The null-conditional access lets a signal without measurementinfo go straight to
                // the event fallback.
                if (signal.measurementinfo?.testprocedure != null)
                {
                    Object oval = DSJson.FromJsonString(signal?.measurementinfo?.testprocedure);
                    if (oval is IDSHashtable)
                    {
                        var testprocedure = new DTnTestProcedure();
                        testprocedure.FromHashtable(oval as IDSHashtable);
                        if (testprocedure?.Items != null)
                        {
                            if (testprocedure == null || testprocedure.Items.Count > 0)
                                return testprocedure;
                        }
                    }
                }
            }

            // The fallback runs when the stored JSON is absent, is not a table, or has no items. A
            // null signal also lands here, and signal?.eventList then skips to the final null.
            if (signal?.eventList != null && signal.eventList.Count > 0)
            {
                var testprocedure = new DTnTestProcedure();
                for (int i = 0; i < signal.eventList.Count; i++)
                {
                    IDTEvent ev = signal.eventList[i];
                    if (ev != null)
                    {
                        // An event becomes a step only if it is an EEG event with Type2 equal to 3
                        // and an AnnotationType numerically between EEG_Activity_EyesOpen and
                        // EEG_Activity_BrainTask inclusive. Which activity types pass therefore
                        // depends on the enum's numeric values.
                        if (ev.ChCatType == DTChCatType.EEG)
                        {
                            if (ev.Type2 == 3)
                            {
                                if (ev.AnnotationType >= (int)DTAnnotationType.EEG_Activity_EyesOpen &&
                                    ev.AnnotationType <= (int)DTAnnotationType.EEG_Activity_BrainTask)
                                {
                                    // Each matched event's Status is set to 7 on the signal
                                    // itself. This write happens only in this fallback path, never
                                    // when the JSON source succeeds.
                                    ev.Status = 7;

                                    // Each step takes its time, duration and annotation type from
                                    // the event. Steps keep the event list order, with no sorting.
                                    var step = new DTnTestStep();
                                    step.ActualStartTime = ev.Time;
                                    step.ActualDuration = ev.Duration;
                                    step.AnnotationType = ev.AnnotationType;
                                    // GetSegmentCode returns null for annotation types it does not
                                    // list. An event inside the numeric range but not listed there
                                    // gets a null Code.
                                    step.Code = GetSegmentCode((DTAnnotationType)step.AnnotationType);
                                    step.Name = ev.AlertText;
                                    // Null and empty AlertText are treated alike; both fall back
                                    // to the defined name for the annotation type.
                                    if ((step.Name ?? "") == "")
                                        step.Name = DTDefinitions.G(null).GetAnnotationName((DTAnnotationType)step.AnnotationType);
                                    testprocedure.Items.Add(step);
                                }
                            }
                        }
                    }
                }
                // If events exist but none match, the empty procedure is discarded and null is
                // returned.
                if (testprocedure.Items.Count > 0)
                    return testprocedure;
            }
            return null;
        }
    }
}
