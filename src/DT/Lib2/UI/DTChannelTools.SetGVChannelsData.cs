/*
 * Binds drawable channels to graph controls, and builds spectrogram arrays from a channel.
 * SetGVChannelsData walks the channels and the controls with separate indexes. It gives each
 * usable channel the next free control, loads the data through SetGVChannelData, resets scroll-bar
 * steps and cursor width, and adds markers. GetSpectrumData runs MakeSpectrum over evenly spaced
 * windows and scales each result into one column. It forces EnableAutoVStep on during the loop and
 * puts the earlier value back before returning the filled array.
 */
#nullable enable

using System.Collections.Generic;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;
using GALRALIX.Lib.Ctrl.Graphic;

namespace GALRALIX.DT.Lib2.UI
{
    /// <summary>
    /// API for accessing DTChannel actions.
    /// </summary>
    public partial class DTChannelTools : DTObjectBase
    {
        /// <summary>
        /// SetGVChannelsData
        /// </summary>
        public async Task<(int ShowLastTimeMax, int ShowLastTimeMin)> SetGVChannelsData(DTChannelList? Channels, IList<DSGVCtrl>? gv, int color_mode, double sStart, double sView, bool MemorySaveEnable, DTChannelMarkers? chMarkers)
        {
            if (Channels is null || gv is null)
            {
                return (0, 0);
            }

            var N = Channels.Count;
            var j = 0;

            for (var i = 0; i < N; i++)
            {
                // i walks channels and j walks controls, so the loop ends once every control has
                // been used.
                if (j >= gv.Count)
                {
                    break;
                }

                var ch = Channels[i];
                // Channels with no samples, or with view_type 3, 4 or 6, are skipped without using
                // up a control.
                if (ch is null || ch.Size <= 0 || ch.view_type is 3 or 4 or 6)
                {
                    continue;
                }

                var gvC = gv[j];
                if (gvC?.GV is null)
                {
                    continue;
                }

                // The value returned here is passed on as the last argument of SetGVMarkers.
                var m = await SetGVChannelData(ch, null, gvC, color_mode, sStart, sView, MemorySaveEnable);
                gvC.ScrollBarH.Step = -1;
                gvC.ScrollBarH.Step1 = -1;
                gvC.ScrollBarH.Step2 = -1;

                gvC.ScrollBarV.Step = -1;
                gvC.ScrollBarV.Step1 = -1;
                gvC.ScrollBarV.Step2 = -1;

                if (gvC.GV.GVCursor is not null)
                {
                    gvC.GV.GVCursor.Value.XSize = 0;
                }

                gvC.Enabled = true;
                gvC.Visible = true;
                // Breathing, RR and RR1 channels never get markers.
                if (chMarkers is not null && ch.ch_cattype is not (DTChCatType.Breathing or DTChCatType.RR or DTChCatType.RR1))
                {
                    await SetGVMarkers(gvC, null, chMarkers, 1, gvC.GV.View.XMin * ch.XStep, ch.XStep, ch.XStep, ch.ch_cattype, ch.ch_type1, 1, m);
                }

                j++;
            }

            // Both tuple items equal the number of controls that were filled.
            return (j, j);
        }

        /// <summary>
        /// Для получения спектрограммы - fft - фрагментов
        /// </summary>
        public async Task<double[,]> GetSpectrumData(double length, double steps, double nb, DTChannel ch, int spectrum_type, double start)
        {
            try
            {
                var sLen = DTMainMath.GetSpectrumLength((int)length, 2);
                // Rows are frequency bins (half the spectrum length) and columns are time windows.
                var data = new double[sLen / 2, (int)steps];
                var sp_tmp = new DTChannelData(sLen);
                // Hop between window starts, for example nb=1000, length=200, steps=8 gives 100,
                // so the windows start at start+0, 100, …, 700.
                var size = (nb - length) / steps;

                var t1 = ch.EnableAutoVStep;
                ch.EnableAutoVStep = true;

                var dopScale = 2d;

                // Types 3 and 4 use scale 1. Below 5 Hz, RR channels use 50 and HeartRate channels
                // use 6. Every other case keeps 2.
                if (spectrum_type is 3 or 4)
                {
                    dopScale = 1;
                    if (ch.frequency < 5)
                    {
                        if (ch.ch_cattype is DTChCatType.RR or DTChCatType.RR1)
                        {
                            dopScale = 50d;
                        }
                        else if (ch.ch_cattype is DTChCatType.HeartRate)
                        {
                            dopScale = 6;
                        }
                    }
                }

                var dRatio = dopScale * sLen * ch.XStep;

                for (var j = 0; j < steps; j++)
                {
                    if (spectrum_type is 1 or 2)
                    {
                        DTMainMath.MakeSpectrum(ch, (int)(start + j * size), (int)length, 17, -1, 1, sp_tmp);
                    }
                    else if (spectrum_type is 3 or 4)
                    {
                        DTMainMath.MakeSpectrum(ch, (int)(start + j * size), (int)length, 17, -1, 6, sp_tmp);
                    }

                    // Bins 0 and 1 are never written and stay zero.
                    for (var k = 2; k < (sLen / 2); k++)
                    {
                        data[k, j] = (sp_tmp[k]) * dRatio;
                    }
                }

                ch.EnableAutoVStep = t1;
                return data;
            }
            catch
            {
                // Any exception gives null, even though the return type is non-nullable.
                return null!;
            }
        }
    }
}
