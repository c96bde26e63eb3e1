using System;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.Lib.Utils;
using Xunit;

namespace DT.Tests
{
    public class Lib1ProcChannelTests
    {
        // The heart-rate belt collector keeps RR intervals in an Int32 channel with a 300-sample
        // buffer and grows it by one for every beat (SetSizeC, then the indexer).
        [Fact]
        public void RRChannelGrowsPastItsBufferAndReadsBackByIndex()
        {
            var ch = new DTChannel();
            ch.data = new DTChannelData1DInt32();
            ch.initDataWithBuffer(300, 0);

            for (int k = 0; k < 1000; k++)
            {
                ch.SetSizeC(k + 1);
                ch[k] = 600 + k % 400;
            }

            Assert.Equal(1000, ch.Size);
            for (int k = 0; k < 1000; k++)
                Assert.Equal(600 + k % 400, ch[k]);
        }

        // A spectrum channel written to a table and made again from it keeps its class, shape and
        // values.
        [Fact]
        public void TwoDimensionalChannelRoundTripsThroughItsTable()
        {
            var d = new DTChannelData2DUInt16(3, 4);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    d.SetValue(i * 10 + j, i, j);

            DTChannelDataBase r = DTChannelDataBase.FromHashtableObj(d.ToHashtable());

            Assert.IsType<DTChannelData2DUInt16>(r);
            Assert.Equal(3, r.GetSize(0));
            Assert.Equal(4, r.GetSizeY());
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    Assert.Equal(i * 10 + j, r.GetValue(i, j));
        }

        // A neuro test procedure is kept in measurementinfo.testprocedure as the JSON of its table
        // (DTCollectBrokerTestSetting) and rebuilt with FromObject: a playback step stays playback.
        [Fact]
        public void TestProcedureKeepsThePlaybackSoundModeOfItsSteps()
        {
            var tp = new DTnTestProcedure();
            tp.Items.Add(new DTnTestStep { Sound = "beep.wav", SoundOutMode = 1 });

            var back = (DTnTestProcedure)DTnTestStepBase.FromObject(DSJson.ToJsonString(tp.ToHashtable()));

            Assert.Equal(1, ((DTnTestStep)back.Items[0]).SoundOutMode);
        }

        // The live ECG parameters (QRS, PR, QT) come from DTCaECG.ProcessQRS on the beat the
        // detector marked. A synthetic beat at 500 Hz: P top 160 ms before R, QRS from -40 to
        // +40 ms, T top 300 ms after R.
        [Fact]
        public void QRSAnalysisMeasuresTheIntervalsOfABeat()
        {
            const double fs = 500;
            const int n = 1000, r = 500;
            var ch = new DTChannel(n) { frequency = fs };
            var bits = new DTChannel(n) { frequency = fs };
            for (int i = 0; i < n; i++)
            {
                double t = (i - r) / fs * 1000;
                double v = 0.15 * Math.Exp(-(t + 160) * (t + 160) / 800) + 0.3 * Math.Exp(-(t - 300) * (t - 300) / 3200);
                if (t > -40 && t <= -20) v += -0.1 * (t + 40) / 20;
                else if (t > -20 && t <= 0) v += -0.1 + 1.1 * (t + 20) / 20;
                else if (t > 0 && t <= 20) v += 1.0 - 1.2 * t / 20;
                else if (t > 20 && t < 40) v += -0.2 + 0.2 * (t - 20) / 20;
                ch[i] = v;
            }
            bits[r] = 11;

            var q = new DTDOQRSResult();
            Assert.Equal(1, new DTCaECG(null).ProcessQRS(ch, ch, bits, r, 0, 0, q));
            Assert.Equal(r, (int)q.rR);
            Assert.InRange(q.QRS, 50, 90);
            Assert.InRange(q.PRint, 130, 200);
            Assert.InRange(q.QT, 380, 450);
        }

        // A pulse-wave result's report items, as the report reads them back by code.
        [Fact]
        public void PulseWaveReportCarriesEachPressureVariation()
        {
            var r = DTDOResultXML.GetResultData(new DTDOPWVResult { BSA = 2, PPV = 12, SPV = 7 });

            Assert.Equal("2", r["PTG-BSA"]);
            Assert.Equal("12", r["PTG-PPV"]);
            Assert.Equal("7", r["PTG-SPV"]);
        }

        // Mode 2 of the interval-to-rate conversion (DTCaHRV.GetHRFromRR) gives one value a second:
        // 20 beats of 1000 ms make 20 s, the last at 60 bpm; beats 5 to 14 alone make 10 s.
        [Fact]
        public void RRToRatePerSecondCoversTheBeatsAsked()
        {
            var rr = new DTChannel(20);
            for (int i = 0; i < 20; i++)
                rr[i] = 1000;

            DTChannel all = DTCaHRV.GetHRFromRR(rr, 2);

            Assert.Equal(20, all.Size);
            Assert.Equal(60, all[19]);
            Assert.Equal(10, DTCaHRV.GetHRFromRR(rr, 2, 5, 10).Size);
        }

        // Without a profile VO2max the activity result takes the table estimate, whose bands run
        // in five-year steps: at the same training level a 27-year-old sits between 22 and 32.
        [Fact]
        public void VO2maxEstimateUsesTheAgeBandOfTheTable()
        {
            var pa = new DTCaPhysicalActivity(null);
            double at22 = pa.GetVO2max(22, 1, 4, 80, 175);
            double at27 = pa.GetVO2max(27, 1, 4, 80, 175);
            double at32 = pa.GetVO2max(32, 1, 4, 80, 175);

            Assert.InRange(at27, at32, at22);
            Assert.True(at27 > at32);
        }
    }
}
