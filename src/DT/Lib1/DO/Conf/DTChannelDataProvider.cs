using System;
using System.Collections.Generic;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Proc;
using GALRALIX.Lib.Drawing;

namespace GALRALIX.DT.Lib1.DO.Conf
{
    // What a channel graph draws (DTChannelTools.SetGVChannels, DTChannelTools.GV2DColorsAndAutoFilter): the providers that
    // a graph holds for a channel, the pen, the placement and the vertical corridor.

    /// <summary>
    /// A line pen: its colour, its thickness and the two values (LineJoin above, LineJoin2 below)
    /// past which the line is broken.
    /// </summary>
    public class DSColorPen
    {
        public DSColor LineColor;
        public double Thickness = 1;
        public double LineJoin;
        public double LineJoin2;

        public DSColorPen(DSColor color)
        {
            LineColor = color;
        }

        public DSColorPen(DSColor color, double thickness)
        {
            LineColor = color;
            Thickness = thickness;
        }
    }

    /// <summary>
    /// Placement of a graph: its corner (X, Y) and size, in the 2000 x 2000 layout units that
    /// DTChannelTools divides among the graphs.
    /// </summary>
    public class DSCoord : DSPoint
    {
        public double Width;
        public double Height;

        public DSCoord(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// The vertical corridor (normal range) of a channel, drawn between Min and Max.
    /// </summary>
    public class DSCorridorDouble
    {
        public double Min;
        public double Max;

        public DSCorridorDouble(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// The providers that one graph draws side by side (DSGVCtrl.GetData2Ds).
    /// </summary>
    public class ParallelData3DProvider
    {
        public DataProviderList DataProviders = new DataProviderList();
    }

    public class DataProviderList : List<object>
    {
        public object FindFirst(Predicate<object> match) => Find(match);
    }

    /// <summary>
    /// Line view of a channel: DataChannel drawn with Pen between ShowXSecMin and ShowXSecMax
    /// seconds and ShowYValueMin and ShowYValueMax.
    /// </summary>
    public class DTChannelDataProvider
    {
        public DTChannel DataChannel;
        public double ShowXSecMin;
        public double ShowXSecMax;
        public double ShowYValueMin;
        public double ShowYValueMax;
        public DSColorPen Pen;
    }

    /// <summary>
    /// Colour (2D) view of a channel: up to MaxSampleCount samples of DataChannelProvider, loaded
    /// LoadingFactor at a time (progressively when LoadingProgressive is above 0) from Phase on.
    /// Type tells the providers of one graph apart. IDParent is the provider that raises
    /// OnLoadProgressive: the provider itself unless another is set.
    /// </summary>
    public class DTChannelDataProvider2
    {
        public object IDContainer;
        public int LoadingProgressive;
        public DTChannel DataChannelProvider;
        public long MaxSampleCount;
        public double LoadingFactor = 1;
        public double Phase;
        public int Type;
        public ChannelMidleware Midleware;

        private DTChannelDataProvider2 parent;
        public DTChannelDataProvider2 IDParent
        {
            get => parent ?? this;
            set => parent = value;
        }

        public event EventHandler OnLoadProgressive;
    }

    /// <summary>
    /// A colour provider that keeps what it loaded; re-pointed to a new channel when the graph is
    /// set up again.
    /// </summary>
    public class CachedChannelDataProvider2 : DTChannelDataProvider2
    {
    }

    /// <summary>
    /// The operations applied to a colour provider's values before they are drawn: each colour
    /// operation maps values from Min to Max onto its colour in the given colour mode.
    /// </summary>
    public class ChannelMidleware
    {
        public DTChannelDataProvider2 IDParent;
        public bool FloatMode;
        public readonly List<(DSColor Color, double Min, double Max, int ColorMode)> Ops = new List<(DSColor, double, double, int)>();

        public void AddOpGV2DColor_V1(DSColor color, double min, double max, int color_mode)
        {
            Ops.Add((color, min, max, color_mode));
        }
    }

    /// <summary>
    /// Spectrogram of a channel: Steps windows of Length samples spread over Nb samples from Start
    /// (as DTChannelTools.GetSpectrumData spaces them). CalcRealTime computes the spectra, calling
    /// back with each step; GenerateImage lays them out as EEGData_Main[frequency row][step], rows
    /// 1..TotalId, with ten spare columns.
    /// </summary>
    public class DTQFilters3DSpectrum
    {
        public DTChannel Channel;
        public double Start;
        public double Nb;
        public double Length;
        public int Steps;
        public int SpectrumType = 1;
        public int TotalId;
        public double[][] EEGData_Main;
        private DTChannelData[] spectra;
        private int sLen;

        public void CalcRealTime(Func<int, int> onStep, bool loader)
        {
            sLen = DTMainMath.GetSpectrumLength((int)Length, 2);
            TotalId = sLen / 2 - 1;
            spectra = new DTChannelData[Steps];
            double size = (Nb - Length) / Steps;
            for (int j = 0; j < Steps; j++)
            {
                var sp = new DTChannelData(sLen);
                DTMainMath.MakeSpectrum(Channel, (int)(Start + j * size), (int)Length, 17, -1, SpectrumType is 3 or 4 ? 6 : 1, sp);
                spectra[j] = sp;
                onStep?.Invoke(j);
            }
        }

        public void GenerateImage()
        {
            EEGData_Main = new double[TotalId + 1][];
            for (int k = 0; k <= TotalId; k++)
            {
                EEGData_Main[k] = new double[Steps + 10];
                for (int j = 0; j < Steps && spectra != null; j++)
                    if (k < spectra[j].Count) EEGData_Main[k][j] = spectra[j][k];
            }
        }
    }

    public static class DTQFiltersExt
    {
        public static DTQFilters3DSpectrum get3DSpectrum(DTChannel ch, double start, double nb, double length, double steps, int spectrum_type)
        {
            return new DTQFilters3DSpectrum { Channel = ch, Start = start, Nb = nb, Length = length, Steps = (int)steps, SpectrumType = spectrum_type };
        }
    }
}
