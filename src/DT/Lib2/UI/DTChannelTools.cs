/*
 * Classifies channel categories into display and validity behaviours with static predicates, and
 * forwards a single-control graph setup to a fuller overload. Each predicate is a chain of
 * equality checks on the category that returns at the first match, so order does not affect the
 * result. Several predicates share category sets: trend-disabled and invalid-zero cover the same
 * twelve categories, and invalid-32768 and mean-collect cover the same ten. When adding a
 * category, update every predicate that should treat it alike.
 */
using System;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Event;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic;

namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : DTObjectBase
    {
        /// <summary>
        /// Passes the context to the base class; this part declares no state of its own.
        /// </summary>
        public DTChannelTools(IDSContext c) : base(c)
        {
        }

        /// <summary>
        /// Factory that builds a new instance on every call; nothing is cached or shared between
        /// calls.
        /// </summary>
        public static DTChannelTools G(IDSContext c)
        {
            return new DTChannelTools(c);
        }

        /// <summary>
        /// Returns false for twelve waveform-like categories and true for any other, including
        /// categories not listed here. For example, Direction gives true and ECG gives false.
        /// </summary>
        public static bool IsChTrendEnabled(DTChCatType ch_cattype, int ch_type1)
        {
            if (ch_cattype == DTChCatType.ECG) return false;
            if (ch_cattype == DTChCatType.PL) return false;
            if (ch_cattype == DTChCatType.EMG) return false;
            if (ch_cattype == DTChCatType.EEG) return false;
            if (ch_cattype == DTChCatType.EEGraw) return false;
            if (ch_cattype == DTChCatType.GPSLocation) return false;
            if (ch_cattype == DTChCatType.RespirationFlow) return false;
            if (ch_cattype == DTChCatType.DopplerSound) return false;
            if (ch_cattype == DTChCatType.DopplerData) return false;
            if (ch_cattype == DTChCatType.DopplerWave) return false;
            if (ch_cattype == DTChCatType.EOG) return false;
            if (ch_cattype == DTChCatType.Effort) return false;
            return true;
        }

        /// <summary>
        /// Uses the same twelve categories as IsChTrendEnabled plus Direction, so a Direction
        /// channel is trended but shows no value.
        /// </summary>
        public static bool IsChShowValueEnabled(DTChCatType ch_cattype, int ch_type1)
        {
            if (ch_cattype == DTChCatType.ECG) return false;
            if (ch_cattype == DTChCatType.PL) return false;
            if (ch_cattype == DTChCatType.EMG) return false;
            if (ch_cattype == DTChCatType.EEG) return false;
            if (ch_cattype == DTChCatType.EEGraw) return false;
            if (ch_cattype == DTChCatType.Direction) return false;
            if (ch_cattype == DTChCatType.GPSLocation) return false;
            if (ch_cattype == DTChCatType.RespirationFlow) return false;
            if (ch_cattype == DTChCatType.DopplerSound) return false;
            if (ch_cattype == DTChCatType.DopplerData) return false;
            if (ch_cattype == DTChCatType.DopplerWave) return false;
            if (ch_cattype == DTChCatType.EOG) return false;
            if (ch_cattype == DTChCatType.Effort) return false;
            return true;
        }

        /// <summary>
        /// Returns true for exactly the categories where IsChTrendEnabled returns false, so the two
        /// are complements and must be edited together.
        /// </summary>
        public static bool IsChInvalidZero(DTChCatType ch_cattype, int ch_type1)
        {
            if (ch_cattype == DTChCatType.ECG) return true;
            if (ch_cattype == DTChCatType.PL) return true;
            if (ch_cattype == DTChCatType.EMG) return true;
            if (ch_cattype == DTChCatType.EEG) return true;
            if (ch_cattype == DTChCatType.EEGraw) return true;
            if (ch_cattype == DTChCatType.GPSLocation) return true;
            if (ch_cattype == DTChCatType.RespirationFlow) return true;
            if (ch_cattype == DTChCatType.DopplerSound) return true;
            if (ch_cattype == DTChCatType.DopplerData) return true;
            if (ch_cattype == DTChCatType.DopplerWave) return true;
            if (ch_cattype == DTChCatType.EOG) return true;
            if (ch_cattype == DTChCatType.Effort) return true;
            return false;
        }

        /// <summary>
        /// Covers the invalid-zero set without GPSLocation and DopplerData. For example,
        /// DopplerData gives true in IsChInvalidZero but false here.
        /// </summary>
        public static bool IsChInvalid32768(DTChCatType ch_cattype, int ch_type1)
        {
            if (ch_cattype == DTChCatType.ECG) return true;
            if (ch_cattype == DTChCatType.PL) return true;
            if (ch_cattype == DTChCatType.EMG) return true;
            if (ch_cattype == DTChCatType.EEG) return true;
            if (ch_cattype == DTChCatType.EEGraw) return true;
            if (ch_cattype == DTChCatType.RespirationFlow) return true;
            if (ch_cattype == DTChCatType.DopplerSound) return true;
            if (ch_cattype == DTChCatType.DopplerWave) return true;
            if (ch_cattype == DTChCatType.EOG) return true;
            if (ch_cattype == DTChCatType.Effort) return true;
            return false;
        }

        /// <summary>
        /// Covers the show-value-disabled set without GPSLocation. GPSLocation therefore shows no
        /// value and is also left out of the automatic view.
        /// </summary>
        public static bool IsChAutoMinMaxView(DTChCatType ch_cattype, int ch_type1)
        {
            if (ch_cattype == DTChCatType.ECG) return true;
            if (ch_cattype == DTChCatType.PL) return true;
            if (ch_cattype == DTChCatType.EMG) return true;
            if (ch_cattype == DTChCatType.EEG) return true;
            if (ch_cattype == DTChCatType.EEGraw) return true;
            if (ch_cattype == DTChCatType.Direction) return true;
            if (ch_cattype == DTChCatType.RespirationFlow) return true;
            if (ch_cattype == DTChCatType.DopplerSound) return true;
            if (ch_cattype == DTChCatType.DopplerData) return true;
            if (ch_cattype == DTChCatType.DopplerWave) return true;
            if (ch_cattype == DTChCatType.EOG) return true;
            if (ch_cattype == DTChCatType.Effort) return true;
            return false;
        }

        /// <summary>
        /// Only SPO2 and EWS match, and neither appears in IsChAutoMinMaxView, so no category gets
        /// true from both.
        /// </summary>
        public static bool IsChNoAutoMinMax(DTChCatType ch_cattype, int ch_type1)
        {
            if (ch_cattype == DTChCatType.SPO2) return true;
            if (ch_cattype == DTChCatType.EWS) return true;
            return false;
        }

        /// <summary>
        /// Matches the same ten categories as IsChInvalid32768; keep the two in step if either
        /// changes.
        /// </summary>
        public static bool IsChMeanCollect(DTChCatType ch_cattype, int ch_type1)
        {
            if (ch_cattype == DTChCatType.ECG) return true;
            if (ch_cattype == DTChCatType.PL) return true;
            if (ch_cattype == DTChCatType.EMG) return true;
            if (ch_cattype == DTChCatType.EEG) return true;
            if (ch_cattype == DTChCatType.EEGraw) return true;
            if (ch_cattype == DTChCatType.RespirationFlow) return true;
            if (ch_cattype == DTChCatType.DopplerSound) return true;
            if (ch_cattype == DTChCatType.DopplerWave) return true;
            if (ch_cattype == DTChCatType.EOG) return true;
            if (ch_cattype == DTChCatType.Effort) return true;
            return false;
        }

        /// <summary>
        /// Delegates to IsChMeanCollect, so mean-zero and mean-collect always agree for every
        /// category.
        /// </summary>
        public static bool IsChMeanZero(DTChCatType ch_cattype,int ch_type1)
        {
            return IsChMeanCollect(ch_cattype,ch_type1);
        }

        /// <summary>
        /// Forwards to the overload that takes a second graph control, passing null for it and 1 as
        /// the trailing argument. With the defaults there are no markers, color_mode is -1, start
        /// and view are 0, and memory saving is off.
        /// </summary>
        public async System.Threading.Tasks.Task SetGVChannel(DSGVCtrl gv0, DTChannel ch,
            DTChannelMarkers chMarkers = null,
            int color_mode = -1, DTChannelGVViewParams gvViewParams = null,
            int start = 0, int view = 0,
            bool MemorySaveEnable = false)
        {
            await SetGVChannel(gv0, (DSGVCtrl)null, ch, chMarkers, color_mode, gvViewParams, start, view, MemorySaveEnable, 1);
        }

    }
}
