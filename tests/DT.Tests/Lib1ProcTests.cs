using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Maths;
using Xunit;

namespace DT.Tests
{
    public class Lib1ProcTests
    {
        // The channel view's mains filter (DTChannelTools.AutoFilterChannel) runs this notch at
        // 50 Hz on the shown samples: the mains tone must go and the slow wave stay.
        [Fact]
        public void NotchRemovesTheMainsToneAndKeepsTheSignal()
        {
            const int fs = 500, n = 2000;
            var data = new List<double>();
            for (int i = 0; i < n; i++)
                data.Add(Math.Sin(2 * Math.PI * 5 * i / fs) + Math.Sin(2 * Math.PI * 50 * i / fs));

            new DTDSPFilters().IIR_Filter_Notch(data, data.Count, fs, 50, 0);

            for (int i = 1000; i < n; i++)
                Assert.InRange(data[i] - Math.Sin(2 * Math.PI * 5 * i / fs), -0.05, 0.05);
        }

        // The continuous engine scores EWS in mode 3 (DTHRContinuesEngine.Init_EWS). A heart rate
        // of 41 lies in the mild 41-50 band and scores as 45 does.
        [Fact]
        public void EWSScoresAHeartRateOf41InTheMildBand()
        {
            double Score(double hr)
            {
                var ews = new DTEWSEngine(null);
                ews.Initialize(3);
                return ews.CalculateEWS(DateTime.UtcNow, 0, hr, 98, 37, 16, 120, 0, 0, 0, 0, 0);
            }

            Assert.True(Score(45) > 0);
            Assert.Equal(Score(45), Score(41));
        }

        // In online mode (2) the score and each parameter's share come from the server's reply
        // (DTEWSEngine.GetEWSByXML); the engine lists every share under its own label.
        [Fact]
        public void EWSContributionsShowEachParametersOwnShare()
        {
            var ews = new DTEWSEngine(null);
            ews.Initialize(2);
            ews.GetEWSByXML("<EWS>3</EWS><HR_CONTRIBUTION>0.1</HR_CONTRIBUTION><SPO2_CONTRIBUTION>0.2</SPO2_CONTRIBUTION>"
                + "<TEMPERATURE_CONTRIBUTION>0.3</TEMPERATURE_CONTRIBUTION><RESPIRATION_RATE_CONTRIBUTION>0.15</RESPIRATION_RATE_CONTRIBUTION>"
                + "<BP_SYS_CONTRIBUTION>0.25</BP_SYS_CONTRIBUTION>");
            var engine = new DTHRContinuesEngine(null) { Enable_EWS = true, EWSEngine = ews };

            engine.Calculate_EWS();

            Assert.Equal(3, engine.channels_info.last_value["ews"]);
            Assert.Equal("HR:10% SpO2:20% Temp:30% Resp:15% BP: 25% ", engine.channels_info.last_object["ews_contributions"]);
        }

        // A belt gives beat intervals only ("rr", no "hr"): sleep staging runs on them and fills
        // the stage channel over the whole record.
        [Fact]
        public void SleepStagesRunOnBeatIntervalsWithoutAHeartRateChannel()
        {
            var rr = new DTChannel();
            rr.SetSizeC(300);
            for (int i = 0; i < 300; i++)
                rr[i] = 900 + 50 * Math.Sin(i / 3.0);
            var engine = new DTHRContinuesEngine(null) { Enable_SleepStages = true };
            engine.channels_info.channel["rr"] = rr;

            engine.Init_SleepStages();

            Assert.Equal(1, engine.Calculate_SleepStages());
            Assert.Equal(300, engine.channels_info.channel["sleep_stage"].SizeC);
        }

        // The collectors build their IIR filters from the coefficient tables
        // (DTQFilterCreator.GetFilterIIR): the 1 Hz low-pass at 100 Hz passes a steady level unchanged.
        [Fact]
        public void TableLowPassKeepsASteadyLevel()
        {
            IDTQFilter flt = DTQFilterCreator.GetFilterIIR(2, new DTChannel(10) { frequency = 100 }, 1);

            double y = 0;
            for (int i = 0; i < 3000; i++)
                y = flt.Calculate(5, i, out _);

            Assert.Equal(5, y, 3);
        }

        // The table's fourth-order high-pass at 0.00005 of the sampling rate (0.001 Hz at 20 Hz)
        // lets a tone at its cutoff through at 1/sqrt(2).
        [Fact]
        public void TableHighPassLetsItsCutoffThroughAtHalfPower()
        {
            IDTQFilter flt = DTQFilterCreator.GetFilterIIR(1, new DTChannel(10) { frequency = 20 }, 0.001, 0, 4);

            double peak = 0;
            for (int i = 0; i < 120000; i++)
            {
                double y = flt.Calculate(Math.Sin(2 * Math.PI * 0.001 * i / 20), i, out _);
                if (i >= 100000) peak = Math.Max(peak, y);
            }

            Assert.Equal(Math.Sqrt(0.5), peak, 2);
        }

        // The despike filter with its default settings runs a channel past its warm-up.
        [Fact]
        public void DespikeWithDefaultsRunsPastTheWarmUp()
        {
            var data = new double[20];
            for (int i = 0; i < data.Length; i++)
                data[i] = i % 5;

            IList<double> output = new DTQFilterSpike().Calculate(0, data, data.Length, out _);

            Assert.Equal(data, output);
        }

        // The cross-channel mean filter (DTQMFilterAvg) called without an output list makes one
        // of the block's length: each sample loses the mean of the channels at that sample.
        [Fact]
        public void ChannelMeanFilterWithoutAnOutputListMakesOne()
        {
            var input = new DTChannelList();
            foreach (double[] v in new[] { new double[] { 1, 4, 10 }, new double[] { 3, 8, 20 } })
            {
                var ch = new DTChannel(v.Length);
                for (int i = 0; i < v.Length; i++) ch[i] = v[i];
                input.Add(ch);
            }

            DTChannelList output = new DTQMFilterAvg().CalculateN(input, 1, 2);

            Assert.Equal(new double[] { -2, -5 }, new[] { output[0][0], output[0][1] });
            Assert.Equal(new double[] { 2, 5 }, new[] { output[1][0], output[1][1] });
        }

        // Window type 2 of the spectrum (DSFIRFilters.Window) starts at 0 and gives finite weights.
        [Fact]
        public void SpectrumWindowTwoGivesFiniteWeights()
        {
            var data = new double[16];
            for (int i = 0; i < data.Length; i++)
                data[i] = 1;

            DTMainMath.MakeSpectrumWindow(16, 2, 0, data, null);

            Assert.Equal(0, data[0]);
            Assert.All(data, w => Assert.InRange(w, 0, 1));
        }

        // The real-input spectrum (DSSpectrumType.Real, DTFFT.FFTA_Real) of one sine period over 64
        // samples: -32i at bin 1, +32i at bin 63, 0 elsewhere.
        [Fact]
        public void RealSpectrumOfOneSinePeriodHasOnlyTheFirstBin()
        {
            double[] x = new double[64], re = new double[64], im = new double[64];
            for (int n = 0; n < 64; n++)
                x[n] = Math.Sin(2 * Math.PI * n / 64);

            DTMainMath.MakeSpectrum1(x, null, 0, 64, (int)DSSpectrumType.Real, 0, false, null, re, im);

            for (int k = 0; k < 64; k++)
            {
                Assert.Equal(0, re[k], 9);
                Assert.Equal(k == 1 ? -32 : k == 63 ? 32 : 0, im[k], 9);
            }
        }
    }
}
