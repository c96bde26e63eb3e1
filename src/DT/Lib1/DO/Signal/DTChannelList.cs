/*
 * Holds a signal's channels and offers lookups, filters and exports over them. Lookups scan in
 * list order and return the first channel whose category and type1, or whose code, matches. The
 * filter methods put the matching channel objects, not copies, into a new list made by Create, so
 * a neuro list template keeps its kind and ChSettings. As2DArrayJagged and As1DArray chain these
 * steps: an optional type filter, an optional not-empty filter, then the first remaining channel's
 * frequency and size set the timeline that every other channel is resampled onto.
 */
using GALRALIX.Lib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib1.DO.Signal
{
    public class DTChannelList : DSArrayList<DTChannel>, IDSChannelList
    {
        /// <summary>
        /// Sentinel positions that GetRangeIndex can put into a range's From, To or
        /// OffsetOutputIndex; the export methods resolve them against the first channel's Size or
        /// SizeC before any index is used.
        /// </summary>
        private const long RangeIndexStart = -2147483647;
        private const long RangeIndexEnd = -2147483646;
        private const long RangeIndexEndC = -2147483645;
        private const long RangeIndexError = -2147483644;
        private const long RangeIndexEndNext = -2147483643;
        private const long OutputIndexStart = -2147483642;
        private const long OutputIndexSameInput = -2147483641;

        /// <summary>
        /// Method used to get a channel by type
        /// </summary>
        /// <param name="ch_cattype"></param>
        /// <param name="ch_type1"></param>
        /// <returns></returns>
        public DTChannel GetChannelByType(DTChCatType ch_cattype, int ch_type1 = 0)
		{
            // A category of zero or below yields null without scanning; GetChannelByChannelType
            // has no such guard.
            if (ch_cattype <= 0) return null;
            int chIndex = GetChannelIndexByType(ch_cattype, ch_type1);
            if (chIndex < 0) return null;
            return this[chIndex];
		}

        /// <summary>
        /// Method used to get a channel by type code
        /// </summary>
        /// <param name="ch_code"></param>
        /// <returns></returns>
        public DTChannel GetChannelByCode(string ch_code)
        {
            int chIndex = GetChannelIndexByCode(ch_code);
            if (chIndex < 0) return null;
            return this[chIndex];
        }

        

        /// <summary>
        /// Method used to get a channel by type
        /// </summary>
        /// <param name="channel_type">Channel type code</param>
        /// <returns></returns>
        public DTChannel GetChannelByChannelType(Int32 channel_type)
        {
            DTChCatType ch_catype;
            int ch_type1 = 0;
            // The single channel type code is split into a category and a type1, and the lookup
            // then runs like GetChannelByType.
            DTDefinitions.GetChannelType1Static(channel_type, out ch_catype, out ch_type1);
            int chIndex = GetChannelIndexByType(ch_catype, ch_type1);
            if (chIndex < 0) return null;
            return this[chIndex];
        }


        /// <summary>
        /// Method used to get a channel by type
        /// </summary>
        /// <param name="ch_cattype">Channel category type see DT_CHCATTYPE</param>
        /// <param name="ch_type1">Channel type1 see DTChType1</param>
        /// <returns></returns>
        public int GetChannelIndexByType(DTChCatType ch_cattype, int ch_type1 = 0)
        {
            int index = -1;
            // Matching uses the type1 returned by DTDefinitions.CheckChType1, not the raw
            // argument.
            ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);
            for (int i = 0; i < this.Count; i++)
            {
                DTChannel ch = this[i];
                if (ch != null && ch.ch_cattype == ch_cattype)
                {
                    // A type1 of zero or below accepts the first channel of the category, whatever
                    // its own type1; a positive type1, such as 2, accepts only channels whose
                    // ch_type1 is exactly 2.
                    if (ch_type1 <= 0 ||
                        ch.ch_type1 == ch_type1 ||
                        ((ch_type1 == -1) && (ch.ch_type1 == 0 || ch.ch_type1 == 1)))
                    {
                        index = i;
                        // The first match wins, so later channels of the same type are never
                        // returned here.
                        break;
                    }
                }
            }
            return index;
        }

        public int GetChannelIndexByCode(string ch_code)
        {
            // A null or empty code returns -1 at once, so a channel with an empty code can never
            // be found.
            if (ch_code == null || ch_code == "") return -1;
            int index = -1;
            for (int i = 0; i < this.Count; i++)
            {
                DTChannel ch = this[i];
                if (ch != null)
                {
                    // Either code field may match; the string comparison is ordinal and
                    // case-sensitive.
                    if (ch.channel_code  == ch_code || ch.name_code  == ch_code)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// Method used to get a channel by type
        /// </summary>
        /// <param name="ch_cattype">Channel category type see DT_CHCATTYPE</param>
        /// <param name="ch_type1">Channel type1 see DTChType1</param>
        /// <returns></returns>
        public DTChannelList GetChannelsByType(DTChCatType ch_cattype, int ch_type1 = 0)
        {
            // Stays null when nothing matches, so callers get null rather than an empty list.
            DTChannelList lst = null;
            ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);
            for (int i = 0; i < Count; i++)
            {
                DTChannel ch = this[i];
                if (ch != null && ch.ch_cattype == ch_cattype)
                {
                    if (ch_type1 <= 0 || ch.ch_type1 == ch_type1)
                    {
                        if (lst == null)
                        {
                            // The list is created lazily from this list as template, so a neuro
                            // list yields a neuro result with the same ChSettings.
                            lst = DTChannelList.Create(this, false);
                        }
                        lst.Add(ch);
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Method used to get the channels whose percentage of not empty data
        /// reaches the given criteria
        /// </summary>
        /// <param name="percent_gooddata_criteria">Minimum percentage of not empty data</param>
        /// <param name="range">Range of data to check</param>
        /// <returns></returns>
        public DTChannelList GetNotEmptyChannels(double percent_gooddata_criteria = 2, DSRange range = null)
        {
            DTChannelList lst = this;
            DTChannelList lstr = null;
            for (int i = 0; i < lst.Count; i++)
            {
                DTChannel ch = lst[i];
                if (ch != null)
                {
                    // A channel passes when PercentNotEmpty over the range is at least the
                    // criterion; with the default of 2, a result of exactly 2 passes.
                    if (ch.PercentNotEmpty(range, false) >= percent_gooddata_criteria)
                    {
                        if (lstr == null)
                        {
                            // As in GetChannelsByType, the result is null when no channel passes.
                            lstr = DTChannelList.Create(lst, false);
                        }
                        lstr.Add(ch);
                    }
                }
            }
            return lstr;
        }

        /// <summary>
        /// Exposes a channel through the IDSChannel&lt;double&gt; interface that IDSChannelList
        /// needs; the index goes straight to the list indexer.
        /// </summary>
        public IDSChannel<double> GetIChannel(int index)
        {
            return this[index];
        }

        public IList<IList<double>> As2DList()
        {
            DTChannelList chs = this;
            // A DTChannel[] is returned through array covariance, so the rows are the channel
            // objects themselves; storing anything other than a DTChannel into the result throws
            // ArrayTypeMismatchException.
            IList<IList<double>> ret_list = new DTChannel[chs.Count];
            for (int i = 0; i < chs.Count; i++)
            {
                ret_list[i] = chs[i];
            }
            return ret_list;
        }

        public Double[][] As2DArrayJagged(
            DTChCatType ch_cattype, int ch_type1 = 0,
            bool row_data = false,
            DSRange range=null,
            bool transpose=true,
            double percent_gooddata_criteria=0,
            double invalid_value = Double.NaN )
        {
            DTChannelList chs = this;
            if (chs == null) return null;

            // Unknown as category means every channel is exported; otherwise a null from the
            // filter makes the method return null.
            if (ch_cattype != DTChCatType.Unknown)
            {
                chs = chs.GetChannelsByType(ch_cattype, ch_type1);
            }
 
            if (chs == null) return null;
            // The not-empty filter runs only for a positive criterion and works on the already
            // type-filtered list.
            if (percent_gooddata_criteria > 0)
            {
                chs = chs.GetNotEmptyChannels(percent_gooddata_criteria,range);
            }

            if (chs == null) return null;
            if (chs.Count <= 0) return new Double[0][];
            // The first channel is the reference: its frequency and size define the timeline for
            // all channels, so an empty first channel empties the whole result.
            if (chs[0] == null || chs[0].Size <= 0) return new Double[0][];
            DTChannel ch1 = chs[0];
            double freq = ch1.frequency;
            int nchans = chs.Count;

            if (range == null)
            {
                range = DSRange.AllRange;
            }
            // The range is translated into indices of the reference channel; its ends may come
            // back as the sentinel constants.
            range = ch1.GetRangeIndex(range);
            long from = (long)range.From;
            long to = (long)range.To;
            long to_index = range.OffsetOutputIndex;
            // An error sentinel on either end makes the whole export return null.
            if (from == RangeIndexError || to == RangeIndexError)
            {
                return null;
            }
            // Start resolves to 0, End and EndNext to Size, and EndC to SizeC; any other value is
            // used as an index.
            if (from == RangeIndexStart)
            {
                from = 0;
            }
            else if (from == RangeIndexEnd || from == RangeIndexEndNext)
            {
                from = ch1.Size;
            }
            else if (from == RangeIndexEndC)
            {
                from = (long)ch1.SizeC;
            }
            if (to == RangeIndexStart)
            {
                to = 0;
            }
            else if (to == RangeIndexEnd || to == RangeIndexEndNext)
            {
                to = ch1.Size;
            }
            else if (to == RangeIndexEndC)
            {
                to = (long)ch1.SizeC;
            }
            // A position covers exactly one sample.
            if (range is DSPosition)
            {
                to = from + 1;
            }
            // An offset of 0 or SameInput makes output row 0 hold sample from; Start sets the
            // offset to 0, so sample j lands in row j.
            if (to_index == OutputIndexSameInput || to_index == 0)
            {
                to_index = from;
            }
            else if (to_index == OutputIndexStart)
            {
                to_index = 0;
            }
            if (from < 0)
            {
                return new Double[0][];
            }
            // This reduces to to - to_index; with from 10, to 15 and offset 10 it is 5 rows, while
            // an offset resolved to 0 gives 15 rows whose first 10 stay 0.0.
            long tsize = to - from + (from - to_index);
            if (tsize <= 0)
            {
                return new Double[0][];
            }

            int[] invalid_ch_ind = new int[nchans];

            // Transposed output has one row per sample and one column per channel; otherwise one
            // row per channel.
            if (transpose)
            {
                Double[][] data = new Double[tsize][];
                for (int i = 0; i < tsize; i++)
                {
                    data[i] = new Double[nchans];
                }
                for (int i = 0; i < nchans; i++)
                {
                    DTChannel ch = chs[i];
                    // A null channel's cells keep the array default of 0.0, not invalid_value.
                    if (ch == null) continue;
                    // Resamples by frequency ratio: with the reference at 100 and this channel at
                    // 50, f is 0.5, so output sample 7 reads channel index (long)3.5 = 3.
                    double f = ch.frequency / freq;
                    for (long j = from; j < to; j++)
                    {
                        long jj = (long)(j * f);
                        // Samples outside the channel, such as a slower channel running out early,
                        // are written as invalid_value.
                        if (jj < 0 || jj >= ch.Size)
                        {
                            data[j - to_index][i] = invalid_value;
                            invalid_ch_ind[i]++;
                            continue;
                        }
                        // Only index 0 of the channel's other three dimensions is read.
                        Double val = ch[jj, 0, 0, 0];
                        // The channel's own invalid marker is replaced by the caller's
                        // invalid_value.
                        if (ch.IsInvalidValue(val))
                        {
                            data[j - to_index][i] = invalid_value;
                            invalid_ch_ind[i]++;
                        }
                        else
                        {
                            // Unless row_data is set, raw values are scaled: raw 200 with VStep
                            // 0.5 and VStart -10 gives 90.
                            if (!row_data)
                            {
                                val = val * ch.VStep + ch.VStart;
                            }
                            data[j - to_index][i] = val;
                        }
                    }
                }
                return data;
            }
            else
            {
                // Same mapping and invalid handling as above, with the row being the channel and
                // the column the sample.
                Double[][] data = new Double[chs.Count][];
                for (int i = 0; i < nchans; i++)
                {
                    data[i] = new Double[tsize];
                }
                for (int i = 0; i < nchans; i++)
                {
                    DTChannel ch = chs[i];
                    if (ch == null) continue;
                    double f = ch.frequency / freq;
                    for (long j = from; j < to; j++)
                    {
                        long jj = (long)(j * f);
                        if (jj < 0 || jj >= ch.Size)
                        {
                            data[i][j - to_index] = invalid_value;
                            invalid_ch_ind[i]++;
                            continue;
                        }
                        Double val = ch[jj, 0, 0, 0];
                        if (ch.IsInvalidValue(val))
                        {
                            data[i][j - to_index] = invalid_value;
                            invalid_ch_ind[i]++;
                        }
                        else
                        {
                            if (!row_data)
                            {
                                val = val * ch.VStep + ch.VStart;
                            }
                            data[i][j - to_index] = val;
                        }
                    }
                }
                return data;
            }
        }

        /// <summary>
        /// Method used to retrieve the value at a position of each channel as a vector 
        /// Used by autoencoders
        /// </summary>
        /// <param name="ch_cattype"></param>
        /// <param name="ch_type1"></param>
        /// <returns></returns>
        public Double[] As1DArray(
            DTChCatType ch_cattype,
            int ch_type1,
            bool row_data,
            DSPosition position,
            double invalid_value = Double.NaN)
        {
            DTChannelList chs = this;
            if (chs == null) return null;

            // Filtering and the reference-channel rules match As2DArrayJagged, but no not-empty
            // filter is applied.
            if (ch_cattype != DTChCatType.Unknown)
            {
                chs = chs.GetChannelsByType(ch_cattype, ch_type1);
            }

            if (chs == null) return null;
            if (chs.Count <= 0) return new Double[0];
            if (chs[0] == null || chs[0].Size <= 0) return new Double[0];
            DTChannel ch1 = chs[0];
            double freq = ch1.frequency;
            int nchans = chs.Count;

            if (position == null)
            {
                // A null position reads the start of the reference channel.
                position = DSPosition.StartPosition;
            }
            // The translated range is cast back to DSPosition; any other result type throws
            // InvalidCastException here.
            position = (DSPosition)ch1.GetRangeIndex(position);
            long at = (long)position.Position;
            long output_index = position.OffsetOutputIndex;
            if (at == RangeIndexError)
            {
                return null;
            }
            if (at == RangeIndexStart)
            {
                at = 0;
            }
            else if (at == RangeIndexEnd || at == RangeIndexEndNext)
            {
                // End and EndNext resolve to Size, one past the last sample, so a channel at the
                // reference frequency gets invalid_value there.
                at = ch1.Size;
            }
            else if (at == RangeIndexEndC)
            {
                at = (long)ch1.SizeC;
            }
            if (output_index == OutputIndexSameInput || output_index == 0)
            {
                output_index = at;
            }
            else if (output_index == OutputIndexStart)
            {
                output_index = 0;
            }
            if (at < 0)
            {
                return new Double[0];
            }

            int[] invalid_ch_ind = new int[nchans];
            
            // One value per channel, in list order; a null channel leaves its slot at 0.0.
            Double[] ret = new Double[chs.Count];
            for (int i = 0; i < nchans; i++)
            {
                DTChannel ch = chs[i];
                if (ch == null) continue;
                double f = ch.frequency / freq;
                // The position is mapped by frequency ratio: position 9 with f of 0.5 reads index
                // 4.
                long jj = (long)(at * f);
                if (jj < 0 || jj >= ch.Size)
                {
                    ret[i] = invalid_value;
                    invalid_ch_ind[i]++;
                    continue;
                }
                Double val = ch[jj, 0, 0, 0];
                if (ch.IsInvalidValue(val))
                {
                    ret[i] = invalid_value;
                    invalid_ch_ind[i]++;
                }
                else
                {
                    if (!row_data)
                    {
                        val = val * ch.VStep + ch.VStart;
                    }
                    ret[i] = val;
                }
            }
            return ret;
        }

        public DTChannelList GetSlice(DSRange range)
        {
            DTChannelList ret = this;
            // A null or all-covering range, or an empty list, returns this list itself rather than
            // a copy.
            if (range == null || range.IsAll || ret == null || ret.Count <= 0) return ret;
            // The template keeps a neuro list a neuro list; no channels are copied here.
            DTChannelList lst = DTChannelList.Create(ret);
            for (int i = 0; i < ret.Count; i++)
            {
                // Null entries and channels whose slice is null are dropped, so the result can be
                // shorter than the source and indices can shift.
                DTChannel ch = ret[i]?.GetSlice(range);
                if (ch != null)
                {
                    lst.Add(ch);
                }
            }
            return lst;
        }

        public static DTChannelList Create(DTChannelList ch_list_template=null, bool copy_channels = false)
        {
            // With no template, the result is a plain empty list.
            DTChannelList ret = new DTChannelList();
            if (ch_list_template != null)
            {
                // A neuro channel list template produces a neuro list carrying the same
                // ChSettings; the template's channels are then copied into it like any other.
                if (ch_list_template is GALRALIX.DT.Proc.Neuro.DTnChannelList && !(ret is GALRALIX.DT.Proc.Neuro.DTnChannelList))
                {
                    //handle neurosignal case
                    ret = new GALRALIX.DT.Proc.Neuro.DTnChannelList() { ChSettings = ((GALRALIX.DT.Proc.Neuro.DTnChannelList)ch_list_template).ChSettings };
                }
                // copy_channels adds the template's own channel objects, nulls included, not
                // clones of them.
                if (copy_channels)
                {
                    for (int i = 0; i < ch_list_template.Count; i++)
                    {
                        ret.Add(ch_list_template[i]);
                    }
                }
            }
            return ret;
        }

        public DTChannelList Copy(bool copy_data=false)
        {
            DTChannelList chs = this;
            // Starts from an empty list of the same kind as this one; channels are added below.
            DTChannelList ret = DTChannelList.Create(chs);
            if (chs == null || chs.Count <= 0) return ret;
            for (int i = 0; i < chs.Count; i++)
            {
                DTChannel ch1 = chs[i];
                if (ch1 == null)
                {
                    // Null entries are kept as null so indices stay aligned with the source.
                    ret.Add(null);
                    continue;
                }
                // Each channel is rebuilt as a new DTChannel filled by DoCopy; its samples are
                // copied below only when copy_data is set.
                DTChannel ch = new DTChannel();
                ch.DoCopy(ch1, 0, -1, -1);
                if (ch != null)
                {
                    ret.Add(ch);
                }
                // Data copying walks every sample and every YSize element, using GetObj and SetObj
                // for object channels and the numeric indexer otherwise; only index 0 of the last
                // two dimensions is copied.
                if (copy_data)
                {
                    ch.SetSize(ch1.Size);
                    if (ch.IsObj())
                    {
                        for (int j = 0; j < ch1.Size; j++)
                        {
                            for (int k = 0; k < ch1.YSize; k++)
                            {
                                ch.SetObj(ch1.GetObj(j, k, 0), j, k, 0);
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < ch1.Size; j++)
                        {
                            for (int k = 0; k < ch1.YSize; k++)
                            {
                                ch[j, k, 0, 0] = ch1[j, k, 0, 0];
                            }
                        }
                    }
                }
            }
            return ret;
        }
    }
}
