/*
 * Colors one-dimensional graph-view traces by writing a class number for each sample through
 * SetRawValue1 and installing pen and brush lists on the model. SetGVChannelColors first resets
 * every mark to 0. For Numeric1D and Sensor3D data it then scans neighbouring samples itself. For
 * ECG, blood-pressure and Doppler data it wraps the samples in a DTChannel, runs ECG or
 * beat-to-beat analysis into a byte channel, and copies those bytes back as marks.
 * GetGV1DBrushsColors builds the 100-slot brush lists for those three categories and keeps them in
 * the static BrushsCache, so every call with the same key gets one shared list instance. Channels
 * longer than 120000 samples are analyzed on a separate thread between two progress-bar calls.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Data;
using GALRALIX.DT.Lib.UI;
using GALRALIX.DT.Lib.UI.Work;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Proc.Ca;
using GALRALIX.DT.Proc.ResultProcess;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : DTObjectBase
    {

        /// <summary>
        /// Fills the per-sample marks of mModel according to its channel category and sets its pens
        /// and brushes; other categories leave the model untouched. colorType is passed on to
        /// GetGV1DBrushsColors, and gvViewParams matters only for Numeric1D and Sensor3D. ch
        /// together with ch_x_offset lets the analysis run on a longer channel than the model
        /// shows: mark i is read from analysis sample i + ch_x_offset.
        /// </summary>
        public async Task SetGVChannelColors(DSGVCtrl gv, DSGVModel1D mModel, int colorType
            , DTChannelGVViewParams gvViewParams = null, DTChannel ch = null, int ch_x_offset = 0)
        {
            // A null model, or data that is not DSGVModelData1D, ends the call before anything is
            // changed.
            var mData = (mModel?.Data as DSGVModelData1D);
            if (mData == null) return;
            if (mData.ChCatType == (long)DTChCatType.Numeric1D ||
                mData.ChCatType == (long)DTChCatType.Sensor3D)
            {
                // Data1Size is made equal to DataSize before any mark is written. Every mark is
                // then reset to 0, so samples the scan does not flag keep class 0.
                mData.Data1Size = (long)mData.DataSize;
                for (int i = 0; i < mData.DataSize; i++)
                {
                    mData.SetRawValue1(i, 0);
                }
                // Three pens and three brushes, one for each mark value 0, 1 and 2 that this
                // branch can write. All of them use PenThickness.
                mModel.GPens = new DSPenList(3);
                mModel.GPens[0] = DSPen.GatPen(DSColor.Red, PenThickness);
                mModel.GPens[1] = DSPen.GatPen(DSColor.Blue, PenThickness);
                mModel.GPens[2] = DSPen.GatPen(DSColor.DarkGreen, PenThickness);

                mModel.GBrushes = new DSBrushList(3);
                mModel.GBrushes[0] = DSBrush.GatBrush(DSColor.Red);
                mModel.GBrushes[1] = DSBrush.GatBrush(DSColor.Blue);
                mModel.GBrushes[2] = DSBrush.GatBrush(DSColor.DarkGreen);
                // noise_v is the jump threshold. It is 200 by default, or rr_maxdif when the view
                // params give a positive value; a zero or negative rr_maxdif keeps 200.
                int noise_v = 200;
                if (gvViewParams != null && gvViewParams.rr_maxdif > 0)
                {
                    noise_v = gvViewParams.rr_maxdif;
                }
                // lastDif is 1 right after a sample was flagged and 0 otherwise. It stops a large
                // fall (dif > noise_v) from being flagged directly after another flag.
                int lastDif = 0;
                // The window a, b, c, d covers samples i-2 to i+1, so i runs from 2 to DataSize-2.
                // With fewer than four samples the loop body never runs.
                for (int i = 2; i < mData.DataSize - 1; i++)
                {
                    var a = mData[i - 2, 0, 0, 0];
                    var b = mData[i - 1, 0, 0, 0];
                    var c = mData[i, 0, 0, 0];
                    var d = mData[i + 1, 0, 0, 0];
                    // dif is negative when the signal rises from b to c.
                    var dif = b - c;
                    // Class 1 needs b and c both strictly between 400 and 1600, a rise from b to c
                    // of more than noise_v, and falls of more than noise_v/4 (integer division)
                    // from a to b and from c to d. Example with noise_v 200: a 900, b 800, c 1100,
                    // d 1000 give dif -300, a-b 100 and c-d 100, both above 50, so samples i-1 and
                    // i become 1.
                    if (b > 400 && b < 1600 && c > 400 && c < 1600 && dif < -noise_v && a - b > noise_v / 4 && c - d > noise_v / 4)
                    {
                        mData.SetRawValue1(i - 1, 1);
                        mData.SetRawValue1(i, 1);
                        // This extra increment, plus the loop's own, skips one window. The next
                        // test therefore uses samples i+1 and i+2 as b and c.
                        i++;
                        lastDif = 1;
                    }
                    else if (dif < -noise_v || dif > noise_v && lastDif == 0)
                    {
                        mData.SetRawValue1(i, 2);
                        lastDif = 1;
                    }
                    else
                    {
                        // A quiet window clears lastDif, so the next large fall can be flagged
                        // again.
                        lastDif = 0;
                    }
                }
            }
            else if (mData.ChCatType == (long)DTChCatType.ECG)
            {
                // Same reset of the marks as above; the analysis below then overwrites them.
                mData.Data1Size = (long)mData.DataSize;
                for (int i = 0; i < mData.DataSize; i++)
                {
                    mData.SetRawValue1(i, 0);
                }
                // The fill color is red unless the TelemonitoringClient or SleepClient app setting
                // is positive, which switches it to black. The color is passed to
                // GetGV1DBrushsColors and also written into slot 0.
                DSColor fillColor = DSColor.Red;
                if (GetAppSettingInt("TelemonitoringClient") > 0 || GetAppSettingInt("SleepClient") > 0)
                {
                    fillColor = DSColor.Black;
                }

                // The list comes from the shared cache, so the slot 0 write below changes the
                // cached instance that later calls with the same colorType and category also
                // receive. The pens are then built from the final brushes.
                mModel.GBrushes = GetGV1DBrushsColors((int)mData.ChCatType, (int)mData.ChType1, colorType, fillColor);
                if (mModel.GBrushes != null)
                {
                    mModel.GBrushes[0] = DSBrush.GatBrush(fillColor);
                    mModel.GPens = DSPenList.Create(mModel.GBrushes, PenThickness);
                }
                // With no channel supplied, one is built from the model's scale and limits.
                // ch_x_offset is forced to 0 because the built channel starts at the model's first
                // sample.
                if (ch == null)
                {
                    ch_x_offset = 0;
                    // DSGVModelData1DChannel already holds channel data, so the new channel takes
                    // DataCH instead of copying the samples one by one.
                    if (mData is DSGVModelData1DChannel)
                    {
                        ch = new DTChannel();

                        ch.ch_cattype = (DTChCatType)mData.ChCatType;
                        // frequency is the reciprocal of the x step: an XScale of 0.002 gives 500.
                        ch.frequency = 1 / mData.RScale.XScale;
                        ch.DataType = mData.RDataType;
                        ch.SetInvalidValue(mData.InvalidValue, mData.InvalidMin, mData.InvalidMax);
                        ch.XStart = mData.RScale.X;
                        ch.XStep = mData.RScale.XScale;
                        ch.VStart = mData.RScale.V;
                        ch.VStep = mData.RScale.VScale;
                        ch.XLabel = mData.RScale.XLabel;
                        ch.VLabel = mData.RScale.VLabel;
                        // Min and Max convert the model's raw extremes with VStep and VStart. For
                        // raw 100, VStep 0.01 and VStart -2 the result is -1.
                        ch.Min = mData.Min * ch.VStep + ch.VStart;
                        ch.Max = mData.Max * ch.VStep + ch.VStart;
                        ch.data = (mData as DSGVModelData1DChannel).DataCH;
                    }
                    else
                    {
                        // Other data types get a fresh channel of DataSize samples, filled one by
                        // one from the model's first-dimension values.
                        ch = new DTChannel();
                        ch.initData((int)mData.DataSize);
                        ch.ch_cattype = (DTChCatType)mData.ChCatType;
                        ch.DataType = mData.RDataType;
                        ch.frequency = 1 / mData.RScale.XScale;
                        ch.SetInvalidValue(mData.InvalidValue, mData.InvalidMin, mData.InvalidMax);

                        ch.XStart = mData.RScale.X;
                        ch.XStep = mData.RScale.XScale;
                        ch.VStart = mData.RScale.V;
                        ch.VStep = mData.RScale.VScale;
                        ch.XLabel = mData.RScale.XLabel;
                        ch.VLabel = mData.RScale.VLabel;
                        ch.Min = mData.Min * ch.VStep + ch.VStart;
                        ch.Max = mData.Max * ch.VStep + ch.VStart;
                        // These assignments replace the converted Min and Max just computed, so
                        // this channel carries the range -5 to 5.
                        ch.Min = (double)-5;
                        ch.Max = (double)5;
                        for (int i = 0; i < mData.DataSize; i++)
                        {
                            ch[i] = mData[i, 0, 0, 0];
                        }
                    }
                }
                // Above 120000 samples the analysis runs on a new thread between two
                // SetProgressBar2 calls on UICo; shorter channels are analyzed on the caller's
                // thread. The two paths differ only in the QRS settings and the DoBitsWave switch.
                if (ch != null && ch.Size > 120000)
                {
                    await DSUIHelper.SetProgressBar2(UICo, true, true, true);
                    await DSAsyncHelper.RunSyncNewThreadAsync(async () =>
                    {
                        // chBits takes ch's metadata through DoCopy1, then gets its own byte
                        // storage with the same offset and offset_enable as ch.
                        var chBits = new DTChannel();
#pragma warning disable CS0618 // Type or member is obsolete
                        chBits.DoCopy1(ch);
#pragma warning restore CS0618 // Type or member is obsolete  
                        chBits.data = new DTChannelData1DByte();
                        chBits.data.SetOffset(ch.data.offset);
                        chBits.data.offset_enable = ch.data.offset_enable;
                        // Empty-chunk mode and its chunk size are copied only when ch's data uses
                        // them; otherwise the byte storage keeps its own settings.
                        if (ch?.data?.EnableEmptyChunks == true)
                        {
                            chBits.data_chunk_size = ch.data_chunk_size;
                            chBits.data.EnableEmptyChunks = true;
                            chBits.data.DataChunkSize = chBits.data_chunk_size;
                        }
                        // The result channel holds plain bytes: range 0 to 255, step 1 and start
                        // 0, so scaled and raw values coincide.
                        chBits.DataType = DSDataType.Byte;
                        chBits.ch_cattype = DTChCatType.Unknown;

                        chBits.VLabel = "";
                        chBits.Min = 0;
                        chBits.Max = 255;
                        chBits.VStart = 0;
                        chBits.VStep = 1;
                        chBits.SetInvalidValue(0, 0, 0);
                        var result = new DTDOECGResult();
                        // The ECG analyzer gets a fresh DTDOECGResult and DSC. It reads all of ch
                        // from sample 0 and writes its byte output into chBits, with
                        // EnableResultCurve turned off.
                        var caqrs = new DTCaECG(DSC, result);
                        caqrs.EnableResultCurve = 0;
                        // Beyond 720000 samples DoBitsWave is cleared as well. This path builds
                        // its QRS settings with 5, where the inline path uses 1.
                        if (ch.Size > 720000L)
                        {
                            caqrs.DoBitsWave = 0;
                        }
                        caqrs.QRSSettings = DTUtilsStatic.GetQRSSettings(5, null, 1);
                        caqrs.ProcessECG(ch, 0, (int)ch.GetSize(), chBits);
                        // mData is read again from mModel.Data after the analysis; if the data is
                        // no longer DSGVModelData1D, no marks are written.
                        mData = mModel.Data as DSGVModelData1D;
                        if (mData != null)
                        {
                            for (int i = 0; i < mData.DataSize; i++)
                            {
                                // Marks are taken from chBits shifted by ch_x_offset, and samples
                                // past the end of chBits keep their 0. Example: an offset of 1000
                                // with 500 model samples reads chBits[1000] to chBits[1499].
                                if (i + ch_x_offset < chBits.GetSize())
                                {
                                    mData.SetRawValue1(i, chBits[i + ch_x_offset]);
                                }
                            }
                        }
                        // The byte storage is disposed once its values have been copied into the
                        // marks.
                        chBits.data.Dispose();
                        // This method ignores the lambda's return value.
                        return 1;
                    });
                    await DSUIHelper.SetProgressBar2(UICo, true, false, true);
                }
                else
                {
                    // Same steps as the threaded path, run inline, with QRS settings built from 1
                    // and DoBitsWave left as DTCaECG sets it.
                    var chBits = new DTChannel();
#pragma warning disable CS0618 // Type or member is obsolete
                    chBits.DoCopy1(ch);
#pragma warning restore CS0618 // Type or member is obsolete   
                    chBits.data = new DTChannelData1DByte();
                    chBits.data.SetOffset(ch.data.offset);
                    chBits.data.offset_enable = ch.data.offset_enable;
                    if (ch?.data?.EnableEmptyChunks == true)
                    {
                        chBits.data_chunk_size = ch.data_chunk_size;
                        chBits.data.EnableEmptyChunks = true;
                        chBits.data.DataChunkSize = chBits.data_chunk_size;
                    }
                    chBits.DataType = DSDataType.Byte;
                    chBits.ch_cattype = DTChCatType.Unknown;

                    chBits.VLabel = "";
                    chBits.Min = 0;
                    chBits.Max = 255;
                    chBits.VStart = 0;
                    chBits.VStep = 1;
                    chBits.SetInvalidValue(0, 0, 0);
                    var result = new DTDOECGResult();
                    // Both settings are applied through the object initializer before ProcessECG
                    // runs.
                    var caqrs = new DTCaECG(DSC, result) { EnableResultCurve = 0, QRSSettings = DTUtilsStatic.GetQRSSettings(1, null, 1) };
                    caqrs.ProcessECG(ch, 0, (int)ch.GetSize(), chBits);
                    mData = mModel.Data as DSGVModelData1D;
                    if (mData != null)
                    {
                        for (int i = 0; i < mData.DataSize; i++)
                        {
                            if (i + ch_x_offset < chBits.GetSize())
                            {
                                mData.SetRawValue1(i, chBits[i + ch_x_offset]);
                            }
                        }
                    }
                    chBits.data.Dispose();
                }
            }
            else if (mData.ChCatType == (long)DTChCatType.BloodPressure || mData.ChCatType == (long)DTChCatType.DopplerWave)
            {
                // Same mark reset as the other categories. The marks stay 0 when the beat-to-beat
                // analysis below is skipped.
                mData.Data1Size = (long)mData.DataSize;
                for (int i = 0; i < mData.DataSize; i++)
                {
                    mData.SetRawValue1(i, 0);
                }
                // The fill is red, or the ARGB color (255, 0, 174, 239) when either client setting
                // is positive. It goes into the brush lookup and into slot 0, as in the ECG
                // branch.
                DSColor fillColor = DSColor.Red;
                if (GetAppSettingInt("TelemonitoringClient") > 0 || GetAppSettingInt("SleepClient") > 0)
                {
                    fillColor = DSColor.FromArgb(255, 0, 174, 239);
                }

                mModel.GBrushes = GetGV1DBrushsColors((int)mData.ChCatType, (int)mData.ChType1, colorType, fillColor);
                if (mModel.GBrushes != null)
                {
                    mModel.GBrushes[0] = DSBrush.GatBrush(fillColor);
                    mModel.GPens = DSPenList.Create(mModel.GBrushes, PenThickness);
                }

                // The channel is built as in the ECG branch, except that the converted Min and Max
                // from the model are kept.
                if (ch == null)
                {
                    ch_x_offset = 0;
                    if (mData is DSGVModelData1DChannel)
                    {
                        ch = new DTChannel();
                        ch.ch_cattype = (DTChCatType)mData.ChCatType;
                        ch.frequency = 1 / mData.RScale.XScale;
                        ch.DataType = mData.RDataType;
                        ch.SetInvalidValue(mData.InvalidValue, mData.InvalidMin, mData.InvalidMax);
                        ch.XStart = mData.RScale.X;
                        ch.XStep = mData.RScale.XScale;
                        ch.VStart = mData.RScale.V;
                        ch.VStep = mData.RScale.VScale;
                        ch.XLabel = mData.RScale.XLabel;
                        ch.VLabel = mData.RScale.VLabel;
                        ch.Min = mData.Min * ch.VStep + ch.VStart;
                        ch.Max = mData.Max * ch.VStep + ch.VStart;
                        ch.data = (mData as DSGVModelData1DChannel).DataCH;

                    }
                    else
                    {
                        ch = new DTChannel();
                        ch.initData((int)mData.DataSize);
                        ch.ch_cattype = (DTChCatType)mData.ChCatType;
                        ch.frequency = 1 / mData.RScale.XScale;
                        ch.DataType = mData.RDataType;
                        ch.SetInvalidValue(mData.InvalidValue, mData.InvalidMin, mData.InvalidMax);

                        ch.XStart = mData.RScale.X;
                        ch.XStep = mData.RScale.XScale;
                        ch.VStart = mData.RScale.V;
                        ch.VStep = mData.RScale.VScale;
                        ch.XLabel = mData.RScale.XLabel;
                        ch.VLabel = mData.RScale.VLabel;
                        ch.Min = mData.Min * ch.VStep + ch.VStart;
                        ch.Max = mData.Max * ch.VStep + ch.VStart;
                        for (int i = 0; i < mData.DataSize; i++)
                        {
                            ch[i] = mData[i, 0, 0, 0];
                        }
                    }
                }
                // Analysis runs only when GetMivoNexObject returns an object for "DTRpHRV". The
                // work itself is done by the "DTRpBeatToBeat" object, cast to DTRpBeatToBeatBase.
                if (GetMivoNexObject("DTRpHRV") != null)
                {
                    // Same 120000-sample split between a new thread and inline work as in the ECG
                    // branch.
                    if (ch != null && ch.Size > 120000)
                    {
                        await DSUIHelper.SetProgressBar2(UICo, true, true, true);
                        await DSAsyncHelper.RunSyncNewThreadAsync(async () =>
                        {
                            var chBits = new DTChannel();
#pragma warning disable CS0618 // Type or member is obsolete
                            chBits.DoCopy1(ch);
#pragma warning restore CS0618 // Type or member is obsolete   
                            chBits.data = new DTChannelData1DByte();
                            chBits.data.SetOffset(ch.data.offset);
                            chBits.data.offset_enable = ch.data.offset_enable;
                            if (ch?.data?.EnableEmptyChunks == true)
                            {
                                chBits.data_chunk_size = ch.data_chunk_size;
                                chBits.data.EnableEmptyChunks = true;
                                chBits.data.DataChunkSize = chBits.data_chunk_size;
                            }

                            chBits.DataType = DSDataType.Byte;
                            chBits.ch_cattype = DTChCatType.Unknown;

                            chBits.VLabel = "";
                            chBits.Min = 0;
                            chBits.Max = 255;
                            chBits.VStart = 0;
                            chBits.VStep = 1;
                            chBits.SetInvalidValue(0, 0, 0);
                            // Blood pressure uses ProcessPWV1 and Doppler waves use
                            // ProcessDopplerWave1. Both read all of ch from sample 0 and write
                            // into chBits.
                            if (mData.ChCatType == (long)DTChCatType.BloodPressure)
                            {
                                await ((DTRpBeatToBeatBase)GetMivoNexObject("DTRpBeatToBeat")).ProcessPWV1(ch, 0, (int)ch.GetSize(), chBits);
                            }
                            else if (mData.ChCatType == (long)DTChCatType.DopplerWave)
                            {
                                await ((DTRpBeatToBeatBase)GetMivoNexObject("DTRpBeatToBeat")).ProcessDopplerWave1(ch, 0, (int)ch.GetSize(), chBits);
                            }
                            // The lambda captures mData, so reading it again here also reassigns
                            // the outer variable.
                            mData = mModel.Data as DSGVModelData1D;
                            if (mData != null)
                            {
                                for (int i = 0; i < mData.DataSize; i++)
                                {
                                    if (i + ch_x_offset < chBits.GetSize())
                                    {
                                        mData.SetRawValue1(i, chBits[i + ch_x_offset]);
                                    }
                                }
                            }
                            chBits.data.Dispose();
                            return 1;
                        });
                        await DSUIHelper.SetProgressBar2(UICo, true, false, true);
                    }
                    else
                    {
                        // Inline variant of the analysis above, for channels of up to 120000
                        // samples.
                        var chBits = new DTChannel();
#pragma warning disable CS0618 // Type or member is obsolete
                        chBits.DoCopy1(ch);
#pragma warning restore CS0618 // Type or member is obsolete   
                        chBits.data = new DTChannelData1DByte();
                        chBits.data.SetOffset(ch.data.offset);
                        chBits.data.offset_enable = ch.data.offset_enable;
                        if (ch?.data?.EnableEmptyChunks == true)
                        {
                            chBits.data_chunk_size = ch.data_chunk_size;
                            chBits.data.EnableEmptyChunks = true;
                            chBits.data.DataChunkSize = chBits.data_chunk_size;
                        }

                        chBits.DataType = DSDataType.Byte;
                        chBits.ch_cattype = DTChCatType.Unknown;

                        chBits.VLabel = "";
                        chBits.Min = 0;
                        chBits.Max = 255;
                        chBits.VStart = 0;
                        chBits.VStep = 1;
                        chBits.SetInvalidValue(0, 0, 0);
                        if (mData.ChCatType == (long)DTChCatType.BloodPressure)
                        {
                            await ((DTRpBeatToBeatBase)GetMivoNexObject("DTRpBeatToBeat")).ProcessPWV1(ch, 0, (int)ch.GetSize(), chBits);
                        }
                        else if (mData.ChCatType == (long)DTChCatType.DopplerWave)
                        {
                            await ((DTRpBeatToBeatBase)GetMivoNexObject("DTRpBeatToBeat")).ProcessDopplerWave1(ch, 0, (int)ch.GetSize(), chBits);
                        }
                        mData = mModel.Data as DSGVModelData1D;
                        if (mData != null)
                        {
                            for (int i = 0; i < mData.DataSize; i++)
                            {
                                if (i + ch_x_offset < chBits.GetSize())
                                {
                                    mData.SetRawValue1(i, chBits[i + ch_x_offset]);
                                }
                            }
                        }
                        chBits.data.Dispose();
                    }
                }
            }
        }


        /// <summary>
        /// Returns the brush list for a channel category and colorType, built once and then kept in
        /// BrushsCache. Only ECG, BloodPressure and DopplerWave get a list; any other category
        /// yields null. ch_type1 is not used, and bColor only fills the slots that take gBrush.
        /// </summary>
        public static DSBrushList GetGV1DBrushsColors(int ch_cattype, int ch_type1, int colorType, DSColor bColor)
        {
            DSBrushList gBrushes = null;
            if (BrushsCache != null)
            {
                // The key joins colorType and ch_cattype as text with no separator; for example,
                // colorType 1 and category value 5 give "GV1D_15". bColor is not part of the key,
                // so a cached list keeps the gBrush slots from the call that built it.
                gBrushes = BrushsCache["GV1D_" + colorType.ToString() + ch_cattype.ToString()];
            }
            // A disposed cached list is skipped and rebuilt below, and the new list replaces the
            // cache entry.
            if (gBrushes != null && !gBrushes.IsDisposed)
            {
                return gBrushes;
            }
            DSBrush gBrush = null;
            // A null bColor leaves gBrush null, so every slot assigned gBrush ends up null.
            if (bColor != null)
            {
                gBrush = DSBrush.GatBrush(bColor);
            }
            if (ch_cattype == (int)DTChCatType.ECG)
            {
                // ECG lists have 100 slots, and only the indices below are set. Slot 0 is filled
                // by SetGVChannelColors after the lookup.
                gBrushes = new DSBrushList(100);
                gBrushes.IsShared = true;
                // colorType 1 gives distinct colors to slots 11, 21 to 25 and 31 to 35. colorType
                // 2 paints those slots with gBrush, and any other colorType returns the list with
                // none of these slots set.
                if (colorType == 1)
                {
                    gBrushes[6] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[7] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[11] = DSBrush.GatBrush(DSColor.Black);

                    gBrushes[14] = gBrush;
                    gBrushes[15] = gBrush;

                    gBrushes[21] = DSBrush.GatBrush(DSColor.Yellow);
                    gBrushes[22] = DSBrush.GatBrush(DSColor.DarkBlue);
                    gBrushes[23] = DSBrush.GatBrush(DSColor.Blue);
                    gBrushes[24] = DSBrush.GatBrush(DSColor.Violet);
                    gBrushes[25] = DSBrush.GatBrush(DSColor.DarkGreen);


                    gBrushes[31] = DSBrush.GatBrush(DSColor.Black);
                    gBrushes[32] = DSBrush.GatBrush(DSColor.DarkBlue);
                    gBrushes[33] = DSBrush.GatBrush(DSColor.Blue);
                    gBrushes[34] = DSBrush.GatBrush(DSColor.Violet);
                    gBrushes[35] = DSBrush.GatBrush(DSColor.DarkGreen);



                    gBrushes[38] = DSBrush.GatBrush(DSColor.Gray);

                    gBrushes[41] = DSBrush.GatBrush(DSColor.DarkGoldenrod);
                    gBrushes[42] = DSBrush.GatBrush(DSColor.Gold);
                    gBrushes[43] = DSBrush.GatBrush(DSColor.HotPink);

                    gBrushes[49] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[51] = DSBrush.GatBrush(DSColor.BlueViolet);
                    // Copying a slot shares the same brush object, so slot 52 shows the same
                    // BlueViolet as 51.
                    gBrushes[52] = gBrushes[51];
                    gBrushes[53] = DSBrush.GatBrush(DSColor.SkyBlue);
                    gBrushes[54] = gBrushes[53];
                    gBrushes[55] = DSBrush.GatBrush(DSColor.DarkSeaGreen);

                    gBrushes[56] = DSBrush.GatBrush(DSColor.DarkSeaGreen);
                    gBrushes[57] = gBrushes[56];
                    gBrushes[58] = DSBrush.GatBrush(DSColor.DarkMagenta);
                    gBrushes[59] = gBrushes[58];


                    gBrushes[60] = gBrushes[51];
                    gBrushes[61] = gBrushes[51];
                    gBrushes[62] = gBrushes[51];

                    gBrushes[63] = DSBrush.GatBrush(DSColor.DarkMagenta);
                    gBrushes[64] = DSBrush.GatBrush(DSColor.DarkMagenta);

                    gBrushes[65] = DSBrush.GatBrush(DSColor.DarkRed);
                    gBrushes[66] = gBrushes[65];
                    // Copies read slots assigned earlier, so the order of these lines matters.
                    // Slots 68 and 69 copy 62, which already holds 51's BlueViolet, and 77 copies
                    // 76, which holds 65's DarkRed.
                    gBrushes[68] = gBrushes[62];
                    gBrushes[69] = gBrushes[62];
                    gBrushes[70] = gBrushes[51];
                    gBrushes[71] = gBrushes[51];
                    gBrushes[72] = gBrushes[58];
                    gBrushes[73] = gBrushes[58];
                    gBrushes[74] = gBrushes[53];
                    gBrushes[75] = gBrushes[53];

                    gBrushes[76] = gBrushes[65];
                    gBrushes[77] = gBrushes[76];
                    gBrushes[78] = gBrushes[65];
                    gBrushes[79] = gBrushes[78];


                    gBrushes[80] = DSBrush.GatBrush(DSColor.DarkSeaGreen);
                    gBrushes[81] = gBrushes[80];


                }
                else if (colorType == 2)
                {
                    // Apart from the slots tinted with gBrush, every slot here matches the
                    // colorType 1 assignments.
                    gBrushes[6] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[7] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[11] = gBrush;

                    gBrushes[14] = gBrush;
                    gBrushes[15] = gBrush;

                    gBrushes[21] = gBrush;
                    gBrushes[22] = gBrush;
                    gBrushes[23] = gBrush;
                    gBrushes[24] = gBrush;
                    gBrushes[25] = gBrush;
                    gBrushes[31] = gBrush;
                    gBrushes[32] = gBrush;
                    gBrushes[33] = gBrush;
                    gBrushes[34] = gBrush;
                    gBrushes[35] = gBrush;

                    gBrushes[38] = DSBrush.GatBrush(DSColor.Gray);

                    gBrushes[41] = DSBrush.GatBrush(DSColor.DarkGoldenrod);
                    gBrushes[42] = DSBrush.GatBrush(DSColor.Gold);
                    gBrushes[43] = DSBrush.GatBrush(DSColor.HotPink);

                    gBrushes[49] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[51] = DSBrush.GatBrush(DSColor.BlueViolet);
                    gBrushes[52] = gBrushes[51];
                    gBrushes[53] = DSBrush.GatBrush(DSColor.SkyBlue);
                    gBrushes[54] = gBrushes[53];

                    gBrushes[55] = DSBrush.GatBrush(DSColor.DarkSeaGreen);

                    gBrushes[56] = DSBrush.GatBrush(DSColor.DarkSeaGreen);
                    gBrushes[57] = gBrushes[56];
                    gBrushes[58] = DSBrush.GatBrush(DSColor.DarkMagenta);
                    gBrushes[59] = gBrushes[58];


                    gBrushes[60] = gBrushes[51];
                    gBrushes[61] = gBrushes[51];
                    gBrushes[62] = gBrushes[51];

                    gBrushes[63] = DSBrush.GatBrush(DSColor.DarkMagenta);
                    gBrushes[64] = DSBrush.GatBrush(DSColor.DarkMagenta);

                    gBrushes[65] = DSBrush.GatBrush(DSColor.DarkRed);
                    gBrushes[66] = gBrushes[65];
                    gBrushes[68] = gBrushes[62];
                    gBrushes[69] = gBrushes[62];
                    gBrushes[70] = gBrushes[51];
                    gBrushes[71] = gBrushes[51];
                    gBrushes[72] = gBrushes[58];
                    gBrushes[73] = gBrushes[58];
                    gBrushes[74] = gBrushes[53];
                    gBrushes[75] = gBrushes[53];

                    gBrushes[76] = gBrushes[65];
                    gBrushes[77] = gBrushes[76];
                    gBrushes[78] = gBrushes[65];
                    gBrushes[79] = gBrushes[78];


                    gBrushes[80] = DSBrush.GatBrush(DSColor.DarkSeaGreen);
                    gBrushes[81] = gBrushes[80];
                }
            }
            else if (ch_cattype == (int)DTChCatType.BloodPressure || ch_cattype == (int)DTChCatType.DopplerWave)
            {
                // Blood pressure and Doppler lists also have 100 slots, but they use slots 7 to 9,
                // 11, 22 to 28, 31 to 35 and 51 to 54.
                gBrushes = new DSBrushList(100);
                gBrushes.IsShared = true;
                if (colorType == 1)
                {
                    // With colorType 1, slot 7 takes gBrush and slots 8 and 9 are gray. colorType
                    // 2 swaps this: gBrush goes on 11 and 22 to 28, and slots 7 to 9 share one
                    // gray brush.
                    gBrushes[11] = DSBrush.GatBrush(DSColor.Black);
                    gBrushes[7] = gBrush;
                    gBrushes[8] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[9] = DSBrush.GatBrush(DSColor.Gray);

                    gBrushes[22] = DSBrush.GatBrush(DSColor.Black);
                    gBrushes[23] = DSBrush.GatBrush(DSColor.DarkBlue);
                    gBrushes[24] = DSBrush.GatBrush(DSColor.Blue);
                    gBrushes[25] = DSBrush.GatBrush(DSColor.DarkOrange);
                    gBrushes[26] = DSBrush.GatBrush(DSColor.DarkGreen);
                    gBrushes[27] = DSBrush.GatBrush(DSColor.Brown);
                    gBrushes[28] = DSBrush.GatBrush(DSColor.DarkCyan);

                    gBrushes[31] = gBrush;
                    gBrushes[32] = gBrush;
                    gBrushes[33] = gBrush;
                    gBrushes[34] = gBrush;
                    gBrushes[35] = gBrush;

                    gBrushes[51] = DSBrush.GatBrush(DSColor.BlueViolet);
                    gBrushes[52] = gBrushes[51];
                    gBrushes[53] = DSBrush.GatBrush(DSColor.SkyBlue);
                    gBrushes[54] = gBrushes[53];
                }
                else if (colorType == 2)
                {
                    gBrushes[11] = gBrush;
                    gBrushes[7] = DSBrush.GatBrush(DSColor.Gray);
                    gBrushes[8] = gBrushes[7];
                    gBrushes[9] = gBrushes[7];

                    gBrushes[22] = gBrush;
                    gBrushes[23] = gBrush;
                    gBrushes[24] = gBrush;
                    gBrushes[25] = gBrush;
                    gBrushes[26] = gBrush;
                    gBrushes[27] = gBrush;
                    gBrushes[28] = gBrush;

                    gBrushes[31] = gBrush;
                    gBrushes[32] = gBrush;
                    gBrushes[33] = gBrush;
                    gBrushes[34] = gBrush;
                    gBrushes[35] = gBrush;

                    gBrushes[51] = DSBrush.GatBrush(DSColor.BlueViolet);
                    gBrushes[52] = gBrushes[51];
                    gBrushes[53] = DSBrush.GatBrush(DSColor.SkyBlue);
                    gBrushes[54] = gBrushes[53];
                }
            }
            // The cache is created on its first store. An unmatched category stores null under its
            // key, so such calls always return null.
            if (BrushsCache == null)
            {
                BrushsCache = new DSHashtable<DSBrushList>();
            }
            BrushsCache["GV1D_" + colorType.ToString() + ch_cattype.ToString()] = gBrushes;
            return gBrushes;
        }

    }
}
