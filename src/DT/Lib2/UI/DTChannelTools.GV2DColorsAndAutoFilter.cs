/*
 * Builds and caches palettes of brushes for 2D graph views, runs optional automatic filters on ECG
 * and EEG channel samples, and turns a channel into a 3D spectrum matrix. GetGV2DBrushsColors
 * picks one of several palette recipes by colorType, fills a DSBrushList and stores it in the
 * static BrushsCache so later calls for the same type reuse it. AutoFilterChannels walks a channel
 * list and hands each channel to AutoFilterChannel, which picks a 50/60 Hz notch or an FFT band
 * filter from the mode, the channel category and registry flags. Make3DSpectrum runs the spectrum
 * computation on a thread-pool thread and then copies its result into a plain 2D array.
 */
using GALRALIX.DT.Lib1.DO.Conf;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Sensors;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Proc;
using GALRALIX.DT.Proc.Maths;
using GALRALIX.Lib.Base;
using GALRALIX.Lib.Ctrl.Draw;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.UI;
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : DTObjectBase
    {
        /// <summary>
        /// Static, so one value is shared by every instance in the process.
        /// </summary>
        public static double PenThickness = 1.0;
        /// <summary>
        /// Palette cache keyed by "GV2D_" plus the colorType number. It stays null until the first
        /// palette is built, is then created in GetGV2DBrushsColors, and is never cleared here.
        /// </summary>
        public static DSHashtable<DSBrushList> BrushsCache = null;

        /// <summary>
        /// Returns a brush palette for colorType, built on first use and then served from
        /// BrushsCache. Types 1 to 12 and 14 have recipes here. Type 1 allocates a list of 10000
        /// entries and the others 256 entries. alfa sets the alpha (0–255) for every type, either
        /// directly or as the top of an alpha ramp.
        /// </summary>
        public static DSBrushList GetGV2DBrushsColors(int colorType, int size, int alfa = 255)
        {

            DSBrushList g2d_brs = null;
            if (BrushsCache != null)
            {
                // The key holds only colorType. A palette built with one alfa is therefore
                // returned for later calls with a different alfa, until that list is disposed.
                g2d_brs = BrushsCache["GV2D_" + colorType.ToString()];
            }

            // A disposed cached list counts as a miss, so it is rebuilt below and replaced in the
            // cache.
            if (g2d_brs != null && !g2d_brs.IsDisposed)
            {
                return g2d_brs;
            }


            // Type 1 is made of ramps of up to 2560 steps each, where j / 10 gives one color step
            // per ten slots. The first ramp sets red to j/10 and blue to 64 + j*3/40 with integer
            // division. For example, j = 1000 gives (100, 0, 139), and j = 2559 reaches (255, 0,
            // 255).
            if (colorType == 1)
            {

                g2d_brs = new DSBrushList(10000);
                g2d_brs.IsShared = true;

                g2d_brs[0] = DSBrush.GatBrush(DSColor.FromArgb(alfa, 255, 255, 255));

                for (int j = 0; j < 2560; j++)
                {

                    DSColor cor_act = DSColor.FromArgb(alfa, j / 10, 0, (64 + j * 3 / 40));



                    g2d_brs[j] = (DSBrush.GatBrush(cor_act));

                }


                for (int j = 0; j < 2560; j++)
                {

                    // The second ramp lowers blue from 255 to 0 while red stays at 255, filling
                    // slots 2560 to 5119.
                    DSColor cor_act = DSColor.FromArgb(alfa, 255, 0, 255 - j / 10);



                    g2d_brs[2560 + j] = (DSBrush.GatBrush(cor_act));

                }

                for (int j = 0; j < 2560; j++)
                {

                    // The third ramp raises green from 0 to 255 while red stays at 255, filling
                    // slots 5120 to 7679.
                    DSColor cor_act = DSColor.FromArgb(alfa, 255, j / 10, 0);



                    g2d_brs[5120 + j] = (DSBrush.GatBrush(cor_act));

                }

                // The fourth ramp runs j from 1 to 1999 into slots 7681 to 9679. It lowers red
                // from 255 to 56 (255 - 1999/10) while green stays at 255.
                for (int j = 1; j < 2000; j++)
                {

                    DSColor cor_act = DSColor.FromArgb(alfa, 255 - j / 10, 255, 0);



                    g2d_brs[7680 + j] = (DSBrush.GatBrush(cor_act));

                }


            }
            else if (colorType == 2 || colorType == 3)
            {
                // Types 2 and 3 share this 256-entry table of packed 24-bit values, one per
                // palette slot.
                long[] arrayCor = {
				0x000000, 0x040000, 0x0c0000, 0x100000, 0x100000, 0x140000,
				0x1c0000, 0x200000, 0x200000, 0x240000, 0x2c0000, 0x300000,
				0x300000, 0x340000, 0x3c0000, 0x400000, 0x400000, 0x440000,
				0x4c0000, 0x500000, 0x500000, 0x540000, 0x5c0000, 0x600000,
				0x600000, 0x640000, 0x6c0000, 0x700000, 0x700000, 0x740000,
				0x7c0000, 0x800000, 0x800000, 0x840000, 0x8c0000, 0x900000,
				0x900000, 0x940000, 0x9c0000, 0xa00000, 0xa00000, 0xa40800,
				0xac1000, 0xb01800, 0xb02000, 0xb42800, 0xbc3000, 0xc03800,
				0xc04000, 0xce4800, 0xcc5000, 0xd05800, 0xd46000, 0xd86800,
				0xdc7000, 0xe07800, 0xe48000, 0xe88800, 0xec9000, 0xf09800,
				0xf4a000, 0xf8a800, 0xfcb000, 0xffb800, 0xffc000, 0xffc202,
				0xffc404, 0xffc600, 0xffc808, 0xffca0a, 0xffcc0c, 0xffce0e,
				0xffd010, 0xffd212, 0xffd414, 0xffd616, 0xffd818, 0xffda1a,
				0xffdc1c, 0xffde1e, 0xffe020, 0xffe222, 0xffe424, 0xffe626,
				0xffe828, 0xffea2a, 0xffec2c, 0xffee2e, 0xfff030, 0xfff232,
				0xfff434, 0xfff636, 0xfff838, 0xfffa3a, 0xfffc3c, 0xfffe3e,
				0xf8ff40, 0xf0ff42, 0xe8ff44, 0xe0ff46, 0xd8ff48, 0xd0ff4a,
				0xc8ff4c, 0xc0ff4e, 0xb8ff50, 0xb0ff52, 0xa8ff54, 0xa0ff56,
				0x98ff58, 0x90ff5a, 0x88ff5c, 0x80ff5e, 0x78ff60, 0x70ff62,
				0x68ff64, 0x60ff66, 0x58ff68, 0x50ff6a, 0x48ff6c, 0x40ff6e,
				0x38ff70, 0x30ff72, 0x28ff74, 0x20ff76, 0x18ff78, 0x10ff7a,
				0x08ff7c, 0x00ff7e, 0x00ff80, 0x00ff82, 0x00ff84, 0x00ff86,
				0x00ff88, 0x00ff8a, 0x00ff8c, 0x00ff8e, 0x00ff90, 0x00ff92,
				0x00ff94, 0x00ff96, 0x00ff98, 0x00ff9a, 0x00ff9c, 0x00ff9e,
				0x00ffa0, 0x00ffa2, 0x00ffa4, 0x00ffa6, 0x00ffa8, 0x00ffaa,
				0x00ffac, 0x00ffae, 0x00ffb0, 0x00ffb2, 0x00ffb4, 0x00ffb6,
				0x00ffb8, 0x00ffba, 0x00ffbc, 0x00ffbe, 0x00ffc0, 0x00ffc2,
				0x00ffc4, 0x00ffc6, 0x00ffc8, 0x00ffca, 0x00ffcc, 0x00ffce,
				0x00ffd0, 0x00ffd2, 0x00ffd4, 0x00ffd6, 0x00ffd8, 0x00ffda,
				0x00ffdc, 0x00ffde, 0x00ffe0, 0x00ffe2, 0x00ffe4, 0x00ffe6,
				0x00ffe8, 0x00ffea, 0x00ffec, 0x00ffee, 0x00fff0, 0x00fff2,
				0x00fff4, 0x00fff6, 0x00fff8, 0x00fffa, 0x00fffc, 0x00fffe,
				0x00fcff, 0x00f8ff, 0x00f4ff, 0x00f0ff, 0x00fcff, 0x00f8ff,
				0x00f4ff, 0x00f0ff, 0x00ecff, 0x00e8ff, 0x00e4ff, 0x00e0ff,
				0x00dcff, 0x00d8ff, 0x00d4ff, 0x00d0ff, 0x00ccff, 0x00c8ff,
				0x00c4ff, 0x00c0ff, 0x00bcff, 0x00b8ff, 0x00b4ff, 0x00b0ff,
				0x00acff, 0x00a8ff, 0x00a4ff, 0x00a0ff, 0x009cff, 0x0098ff,
				0x0094ff, 0x0090ff, 0x008cff, 0x008dff, 0x0084ff, 0x0080ff,
				0x007cff, 0x0078ff, 0x0074ff, 0x0070ff, 0x006cff, 0x0068ff,
				0x0064ff, 0x0060ff, 0x005cff, 0x0058ff, 0x0054ff, 0x0050ff,
				0x004cff, 0x0048ff, 0x0044ff, 0x0040ff, 0x003cff, 0x0038ff,
				0x0034ff, 0x0030ff, 0x002cff, 0x0028ff, 0x0024ff, 0x0020ff,
				0x001cff, 0x0018ff, 0x0014ff, 0x0000ff
			};



                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                for (int j = 0; j < 256; j++)
                {

                    DSColor cor_act = null;
                    // Both branches unpack the same three bytes in the same way: bits 8–15 become
                    // red, bits 0–7 green and bits 16–23 blue. Type 3 uses 255 minus each byte,
                    // which gives the inverted palette.
                    if (colorType == 3)
                    {
                        cor_act = DSColor.FromArgb(alfa, (int)(byte)(0xFF - ((arrayCor[j] >> 8) & 0xFF)), (int)(byte)(0xFF - (arrayCor[j] & 0xFF)), (int)(byte)(0xFF - ((arrayCor[j] >> 16) & 0xFF)));
                    }
                    else
                    {
                        cor_act = DSColor.FromArgb(alfa, (int)(byte)((arrayCor[j] >> 8) & 0xFF), (int)(byte)(arrayCor[j] & 0xFF), (int)(byte)((arrayCor[j] >> 16) & 0xFF));

                    }

                    g2d_brs[j] = (DSBrush.GatBrush(cor_act));

                }

            }
            else if (colorType == 4 || colorType == 8)
            {
                // Types 4 and 8 are gray ramps. Type 4 sets all channels to j, so slot 0 is black
                // and slot 255 white. Type 8 uses 255 - j, the same ramp in reverse order.
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                for (int j = 0; j < 256; j++)
                {

                    DSColor cor_act = null;
                    if (colorType == 4)
                    {
                        cor_act = DSColor.FromArgb(alfa, (int)(byte)j, (int)(byte)j, (int)(byte)j);
                    }

                    if (colorType == 8)
                    {
                        cor_act = DSColor.FromArgb(alfa, (int)(byte)(255 - j), (int)(byte)(255 - j), (int)(byte)(255 - j));
                    }

                    g2d_brs[j] = (DSBrush.GatBrush(cor_act));

                }
            }
            else if (colorType == 5)
            {
                // Type 5 sets red to the slot index and scales alpha with it as (j / 255.0) *
                // alfa. Slot 0 is fully transparent and slot 255 has the full alfa. For example, j
                // = 51 with alfa 255 gives alpha 51.
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                for (int j = 0; j < 256; j++)
                {

                    DSColor cor_act = null;
                    if (colorType == 5)
                    {
                        cor_act = DSColor.FromArgb((int)(byte)((j / 255.0) * alfa), (int)(byte)j, (int)0, (int)0);
                    }

                    g2d_brs[j] = (DSBrush.GatBrush(cor_act));

                }

            }
            else if (colorType == 6 || colorType == 7)
            {
                // Types 6 and 7 build the same two-sided palette. The lower half is blue and the
                // upper half red, and both are most transparent next to the middle.
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                for (int j = 0; j < 128; j++)
                {

                    DSColor cor_act = null;
                    if (colorType == 6 || colorType == 7)
                    {
                        cor_act = DSColor.FromArgb((int)(byte)((j / 128.0) * alfa), (int)0, (int)0, (int)(byte)(j * 2));
                    }

                    // Index 128 - j - 1 fills the lower half backwards. Slot 127 (j = 0) therefore
                    // has alpha 0, and slot 0 (j = 127) has blue 254 and alpha 127/128 of alfa.
                    g2d_brs[128 - j - 1] = (DSBrush.GatBrush(cor_act));

                }


                for (int j = 0; j < 128; j++)
                {

                    DSColor cor_act = null;

                    if (colorType == 6 || colorType == 7)
                    {
                        cor_act = DSColor.FromArgb((int)(byte)((j / 128.0) * alfa), (int)(byte)(j * 2), (int)0, (int)0);
                    }

                    // The upper half runs forward: slot 128 + j gets red j * 2 and alpha j/128 of
                    // alfa. For example, slot 192 gives red 128 and alpha alfa/2.
                    g2d_brs[j + 128] = (DSBrush.GatBrush(cor_act));

                }
            }
            else if (colorType == 9)
            {
                // Type 9 is a four-stage ramp over 256 slots. max / 3 and max / 6 are integer
                // divisions, so fc1 = 85 and fc2 = 42, and the stage borders fall at 85, 128 and
                // 170.
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                int max = 256;
                double fc1 = max / 3;
                double fc2 = max / 6;
                for (int j = 0; j < max; j++)
                {

                    double A = 0, R = 0, G = 0, B = 0;
                    // Slots 0–84 keep blue at 255 while green rises as j/85*255. Slots 85–127 keep
                    // green at 255 while blue falls to 0 at slot 127. Slots 128–169 raise red to
                    // 248 at slot 169. Slots 170–255 keep red at 255 while green falls from 255 to
                    // 0.
                    if (j < fc1)
                    {
                        A = alfa;
                        R = 0;
                        G = j / fc1 * 255;
                        B = 255;
                    }
                    else if (j < max / 2)
                    {
                        A = alfa;
                        R = 0;
                        G = 255;
                        B = (fc2 - (j - fc1)) / fc2 * 255;
                    }
                    else if (j < fc1 * 2)
                    {
                        A = alfa;
                        R = (j - max / 2) / fc2 * 255;
                        G = 255;
                        B = 0;
                    }
                    else
                    {
                        A = alfa;
                        R = 255;
                        G = (fc1 - (j - fc1 * 2)) / fc1 * 255;
                        B = 0;
                    }
                    // Only an upper clamp is applied, because the formulas above stay at or above
                    // zero for every j from 0 to 255. The (int) cast below truncates any fraction.
                    if (A > 255) A = 255;
                    if (R > 255) R = 255;
                    if (G > 255) G = 255;
                    if (B > 255) B = 255;

                    DSColor cor_act = DSColor.FromArgb((int)A, (int)R, (int)G, (int)B);

                    g2d_brs[j] = (DSBrush.GatBrush(cor_act));

                }
            }
            else if (colorType == 10)
            {
                // Type 10 uses the same stage borders as type 9 but passes through white. Red
                // rises to 255 by slot 127 while green and blue stay at 255, then blue falls from
                // slot 128. For example, slot 148 gives blue (42 - 20)/42*255 = 133.
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                int max = 256;
                double fc1 = max / 3;
                double fc2 = max / 6;
                for (int j = 0; j < max; j++)
                {

                    double A = 0, R = 0, G = 0, B = 0;

                    if (j < fc1)
                    {
                        A = alfa;
                        R = 0;
                        G = j / fc1 * 255;
                        B = 255;
                    }
                    else if (j < max / 2)
                    {
                        A = alfa;
                        R = (j - fc1) / fc2 * 255;
                        G = 255;
                        B = 255;
                    }
                    else if (j < fc1 * 2)
                    {
                        A = alfa;
                        R = 255;
                        G = 255;
                        B = (fc2 - (j - max / 2)) / fc2 * 255;
                    }
                    else
                    {
                        A = alfa;
                        R = 255;
                        G = (fc1 - (j - fc1 * 2)) / fc1 * 255;
                        B = 0;
                    }
                    if (A > 255) A = 255;
                    if (R > 255) R = 255;
                    if (G > 255) G = 255;
                    if (B > 255) B = 255;

                    DSColor cor_act = DSColor.FromArgb((int)A, (int)R, (int)G, (int)B);

                    g2d_brs[j] = (DSBrush.GatBrush(cor_act));

                }
            }
            else if (colorType == 11)
            {
                // Type 11 is type 9 sampled in 16 bands. Only j1 = 0, 16, ..., 240 are evaluated,
                // and each color fills 16 consecutive slots. With ARes = 1 the rounding below goes
                // to the nearest integer. For example, band j = 6 gives j1 = 96 and blue (42 -
                // 11)/42*255 = 188.2, rounded to 188, in slots 96–111.
                double ARes = 1;
                double fq = 16;
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                int max = 256;
                double fc1 = max / 3;
                double fc2 = max / 6;
                for (int j = 0; j < max / fq; j++)
                {
                    double j1 = j * fq;

                    double A = 0, R = 0, G = 0, B = 0;

                    if (j1 < fc1)
                    {
                        A = alfa;
                        R = 0;
                        G = j1 / fc1 * 255;
                        B = 255;
                    }
                    else if (j1 < max / 2)
                    {
                        A = alfa;
                        R = 0;
                        G = 255;
                        B = (fc2 - (j1 - fc1)) / fc2 * 255;
                    }
                    else if (j1 < fc1 * 2)
                    {
                        A = alfa;
                        R = (j1 - max / 2) / fc2 * 255;
                        G = 255;
                        B = 0;
                    }
                    else
                    {
                        A = alfa;
                        R = 255;
                        G = (fc1 - (j1 - fc1 * 2)) / fc1 * 255;
                        B = 0;
                    }

                    A = (int)(Math.Round(A / ARes) * ARes);
                    R = (int)(Math.Round(R / ARes) * ARes);
                    G = (int)(Math.Round(G / ARes) * ARes);
                    B = (int)(Math.Round(B / ARes) * ARes);


                    if (A > 255) A = 255;
                    if (R > 255) R = 255;
                    if (G > 255) G = 255;
                    if (B > 255) B = 255;

                    DSSolidBrush cor_act = DSBrush.GatBrush(DSColor.FromArgb((int)A, (int)R, (int)G, (int)B));


                    // The same brush object is stored in all 16 slots of the band.
                    for (int c = 0; c < fq; c++)
                    {
                        g2d_brs[(int)(j * fq + c)] = (cor_act);
                    }
                }

            }
            else if (colorType == 12)
            {
                // Type 12 is type 10 sampled in the same 16 bands of 16 slots, one evaluated color
                // per band.
                double ARes = 1;
                double fq = 16;
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                int max = 256;
                double fc1 = max / 3;
                double fc2 = max / 6;
                for (int j = 0; j < max / fq; j++)
                {
                    double j1 = j * fq;

                    double A = 0, R = 0, G = 0, B = 0;

                    if (j1 < fc1)
                    {
                        A = alfa;
                        R = 0;
                        G = j1 / fc1 * 255;
                        B = 255;
                    }
                    else if (j1 < max / 2)
                    {
                        A = alfa;
                        R = (j1 - fc1) / fc2 * 255;
                        G = 255;
                        B = 255;
                    }
                    else if (j1 < fc1 * 2)
                    {
                        A = alfa;
                        R = 255;
                        G = 255;
                        B = (fc2 - (j1 - max / 2)) / fc2 * 255;
                    }
                    else
                    {
                        A = alfa;
                        R = 255;
                        G = (fc1 - (j1 - fc1 * 2)) / fc1 * 255;
                        B = 0;
                    }

                    A = (int)(Math.Round(A / ARes) * ARes);
                    R = (int)(Math.Round(R / ARes) * ARes);
                    G = (int)(Math.Round(G / ARes) * ARes);
                    B = (int)(Math.Round(B / ARes) * ARes);

                    if (A > 255) A = 255;
                    if (R > 255) R = 255;
                    if (G > 255) G = 255;
                    if (B > 255) B = 255;

                    DSSolidBrush cor_act = DSBrush.GatBrush(DSColor.FromArgb((int)A, (int)R, (int)G, (int)B));

                    for (int c = 0; c < fq; c++)
                    {
                        g2d_brs[(int)(j * fq + c)] = (cor_act);
                    }
                }

            }
            else if (colorType == 14)
            {
                // Type 14 uses type 11's bands and colors but also ramps alpha across the two
                // middle stages, dropping back to 0 at j1 = 128. For example, j1 = 144 with alfa
                // 255 gives alpha 16/85*255 = 48 and red 16/42*255 = 97.
                double ARes = 1;
                double fq = 16;
                g2d_brs = new DSBrushList(256);
                g2d_brs.IsShared = true;
                int max = 256;
                double fc1 = max / 3;
                double fc2 = max / 6;
                for (int j = 0; j < max / fq; j++)
                {
                    double j1 = j * fq;

                    double A = 0, R = 0, G = 0, B = 0;

                    if (j1 < fc1)
                    {
                        A = alfa;
                        R = 0;
                        G = j1 / fc1 * 255;
                        B = 255;
                    }
                    else if (j1 < max / 2)
                    {
                        A = (j1 - fc1) / fc1 * alfa;
                        R = 0;
                        G = 255;
                        B = (fc2 - (j1 - fc1)) / fc2 * 255;
                    }
                    else if (j1 < fc1 * 2)
                    {
                        A = (j1 - max / 2) / fc1 * alfa;
                        R = (j1 - max / 2) / fc2 * 255;
                        G = 255;
                        B = 0;
                    }
                    else
                    {
                        A = alfa;
                        R = 255;
                        G = (fc1 - (j1 - fc1 * 2)) / fc1 * 255;
                        B = 0;
                    }

                    A = (int)(Math.Round(A / ARes) * ARes);
                    R = (int)(Math.Round(R / ARes) * ARes);
                    G = (int)(Math.Round(G / ARes) * ARes);
                    B = (int)(Math.Round(B / ARes) * ARes);

                    if (A > 255) A = 255;
                    if (R > 255) R = 255;
                    if (G > 255) G = 255;
                    if (B > 255) B = 255;

                    DSSolidBrush cor_act = DSBrush.GatBrush(DSColor.FromArgb((int)A, (int)R, (int)G, (int)B));

                    for (int c = 0; c < fq; c++)
                    {
                        g2d_brs[(int)(j * fq + c)] = (cor_act);
                    }
                }
            }


            // The cache is created lazily here. Storing under the same key replaces any disposed
            // list found earlier.
            if (BrushsCache == null) BrushsCache = new DSHashtable<DSBrushList>();
            BrushsCache["GV2D_" + colorType.ToString()] = g2d_brs;

            return g2d_brs;
     
        }





        /// <summary>
        /// Runs AutoFilterChannel on each entry with the same mode and writes the returned channel
        /// back into its slot. The list object itself is returned, and a null list comes back as
        /// null.
        /// </summary>
        public DTChannelList AutoFilterChannels(DTChannelList channel_list, int mode)
        {
            if (channel_list == null)
                return channel_list;

            for (int j = 0; j < channel_list.Count; j++)
            {
                DTChannel ch = channel_list[j];
                ch = AutoFilterChannel(ch, mode);
                channel_list[j] = ch;

            }



            return channel_list;
        }


        /// <summary>
        /// Applies at most one automatic filter to a channel's samples and returns the same
        /// channel. data defaults to the channel itself, and a caller can pass another sample
        /// buffer, which is then the one handed to the filters. Mode 2 selects the ECG notch and
        /// mode 1 the EEG FFT filter. Other modes, other categories or a flag set off leave the
        /// method with no filter call.
        /// </summary>
        public DTChannel AutoFilterChannel(DTChannel ch, int mode, System.Collections.Generic.IList<double> data = null)
        {
            if (ch == null)
                return ch;

            if (data == null) data = ch;

            if (mode == 2 && ch.ch_cattype == DTChCatType.ECG && GetPropBool("REGKEY", "", "HW_ECG_AUTO_FILTER_POWER", "N"))
            {
                // The notch centre is 50 Hz unless the PowerFilter60Hz app setting is positive, in
                // which case it is 60 Hz.
                double f00 = 50;
                if (GetAppSettingInt("PowerFilter60Hz") > 0)
                {
                    f00 = 60;
                }

                DTDSPFilters flt = new DTDSPFilters();
                // Kernels are loaded for the channel's sample rate truncated to int, the same rate
                // that is passed to the notch call.
                flt.LoadFilterKernels((int)ch.Frequency);

                flt.IIR_Filter_Notch(data, data.Count, (int)ch.Frequency, f00, 0);
            }

            if (mode == 1 && ch.ch_cattype == DTChCatType.EEG && GetPropBool("REGKEY", "", "HW9N_EEG_AUTO_FFTFilter", "N"))
            {
                // The FFT filter takes its invalid-value markers from the channel. AjustVStart =
                // -(VStart / VStep) and AjustVStep = VStep carry the channel's scaling. The last
                // input and output values both start as the invalid value.
                DTQFilterFFT flt_fft = new DTQFilterFFT();
                flt_fft.invalid_value = ch.invalid_value;
                flt_fft.invalid_min = ch.invalid_min;
                flt_fft.invalid_max = ch.invalid_max;
                flt_fft.AjustVStart = -(ch.VStart / ch.VStep);
                flt_fft.AjustVStep = ch.VStep;
                flt_fft.LastInputValue = flt_fft.invalid_value;
                flt_fft.LastOutputValue = flt_fft.invalid_value;

                // Output limits are set from the storage type only when data is the channel
                // itself: 0–255 for byte data, 0–65535 for UInt16 and the full Int32 range for
                // Int32. Other types, or a separate buffer, leave the filter's own limits.
                if (ch == data)
                {
                    if (ch.data is DTChannelData1DByte)
                    {
                        flt_fft.OutMin = 0;
                        flt_fft.OutMax = 255;
                    }
                    else if (ch.data is DTChannelData1DUInt16)
                    {
                        flt_fft.OutMin = 0;
                        flt_fft.OutMax = 65535;
                    }
                    else if (ch.data is DTChannelData1DInt32)
                    {
                        flt_fft.OutMin = -2147483648;
                        flt_fft.OutMax = 2147483647;
                    }



                }


                // The input window is ±1000 when the unit label is one of the microvolt spellings,
                // and ±1 otherwise. It is converted to sample units by (value - VStart) / VStep.
                // For example, VStart -500 and VStep 0.5 give a window of -1000 to 3000.
                if (ch.VLabel == "µV" || ch.VLabel == "µv" || ch.VLabel == "uV" || ch.VLabel == "uv")
                {
                    flt_fft.InMin3 = ((-1000) - ch.VStart) / ch.VStep;
                    flt_fft.InMax3 = (1000 - ch.VStart) / ch.VStep;
                }
                else
                {
                    flt_fft.InMin3 = ((-1) - ch.VStart) / ch.VStep;
                    flt_fft.InMax3 = (1 - ch.VStart) / ch.VStep;
                }


                flt_fft.SampleFrequency = ch.frequency;
                // The spectrum size grows with the sample rate: 1024 below 500 Hz, 2048 from 500
                // Hz and 4096 from 1000 Hz. It is then doubled, so a 256 Hz channel ends at 2048.
                flt_fft.SpectrumSize = 1024;
                if (flt_fft.SampleFrequency >= 500.0) flt_fft.SpectrumSize = 2048;
                if (flt_fft.SampleFrequency >= 1000.0) flt_fft.SpectrumSize = 4096;



                flt_fft.SpectrumSize = flt_fft.SpectrumSize * 2;

                // Step is the spectrum size minus one second of samples, and BadDataWait is half a
                // second of samples. At 256 Hz these are 1792 and 128.
                flt_fft.Step = (int)(flt_fft.SpectrumSize - ch.frequency);
                flt_fft.BadDataWait = (int)(ch.frequency / 2.0);


                // Each registry flag adds one band, all with CType 1: 1.8–2.25 Hz (with TimeValue
                // 2), 47–54 Hz and 70–130 Hz.
                flt_fft.FrequencyRanges = new DSArrayList<DTQFilterFFTFrequencyRange>();
                if (GetPropBool("REGKEY", "", "HW9N_EEG_AUTO_FFTFilter_2Hz", "N"))
                {
                    DTQFilterFFTFrequencyRange frl21 = new DTQFilterFFTFrequencyRange() { FrequencyFrom = 1.8, FrequencyTo = 2.25, CType = 1, TimeValue = 2 };
                    flt_fft.FrequencyRanges.Add(frl21);
                }
                if (GetPropBool("REGKEY", "", "HW9N_EEG_AUTO_FFTFilter_50Hz", "N"))
                {
                    DTQFilterFFTFrequencyRange frl21 = new DTQFilterFFTFrequencyRange() { FrequencyFrom = 47, FrequencyTo = 54, CType = 1 };
                    flt_fft.FrequencyRanges.Add(frl21);
                }
                if (GetPropBool("REGKEY", "", "HW9N_EEG_AUTO_FFTFilter_70Hz", "N"))
                {
                    DTQFilterFFTFrequencyRange frl211 = new DTQFilterFFTFrequencyRange() { FrequencyFrom = 70, FrequencyTo = 130, CType = 1 };
                    flt_fft.FrequencyRanges.Add(frl211);
                }

                // When no band is enabled the filter is skipped. data is passed both as the input
                // and as the target buffer. Flush runs only when Calculate reports at least one
                // step.
                if (flt_fft.FrequencyRanges != null && flt_fft.FrequencyRanges.Count > 0)
                {
                    int StepCount;
                    flt_fft.Calculate(0, data, data.Count, out StepCount, 0, true, data, 0);
                    if (StepCount > 0)
                        flt_fft.Flush(data.Count, 0, data, 0);
                }


            }

            return ch;
        }


        public void SetGVChannelsCustom(DTChannelList Channels, IList<DSGVCtrl> gv, SetGVChannelsSettings settings, int OneGVViewMode)
        {

        }
        public partial class SetGVChannelsSettings
        {
            public DTChCatType PrimaryChType;
            public DSArrayListInt HiddenChannelTypes = null;
            public bool CheckIfEmpty = true;
            public double VScaleMin = -1.0;
            public double VScaleMax = -1.0;
            public double ScaleCentre = double.MinValue;
            public int markers_view_mode = 1;
            public int SkinIndex = 1;

        }



        /// <summary>
        /// Computes a 3D spectrum of ch and returns it as a matrix of TotalId rows by Steps + 10
        /// columns. After a 500 ms delay, the computation runs on a thread-pool thread with a
        /// progress callback that always returns 0. GenerateImage then runs after the await and
        /// before the copy.
        /// </summary>
        public static async Task<double[,]> Make3DSpectrum(
            DTChannel ch, double start, double nb, double length, double steps, int spectrum_type = 1)
        {
            double[,] arr2 = null;

            DTQFilters3DSpectrum fv = DTQFiltersExt.get3DSpectrum(ch, start, nb, length, steps, spectrum_type);
            bool loader = false;
            await System.Threading.Tasks.Task.Delay(500);
            await Task.Run(() =>
            {
                fv.CalcRealTime((j) =>
                {
                    return 0;
                }, loader);

            });

            fv.GenerateImage();
            arr2 = new double[fv.TotalId * 1, fv.Steps + 10];
            // Row i is copied from EEGData_Main[i + 1], so source row 0 is not included. The inner
            // loop stops at Steps + 9, which leaves the last column at its default of 0.
            for (int i = 0; i < fv.TotalId * 1; i++)
                for (int j = 0; j < fv.Steps + 10 - 1; j++)
                    arr2[i, j] = fv.EEGData_Main[i * 1L + 1][j];

            return arr2;
        }


    }
}
