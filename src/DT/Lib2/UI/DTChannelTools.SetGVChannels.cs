/*
 * Regroups channel lists and prepares a list of graph view controls before passing them, with the
 * channels and markers, to the shared _SetGVChannels routine. SortChannels reorders a channel list
 * so entries with the same ch_cattype sit together. SetGVChannels2 and SetGVChannels do the same
 * per-control setup. Controls outside the visible index range are cleared, and those inside get a
 * color, the IsHV flag, a memory mode and markers. A base output folder is then built from the
 * temporary path, and everything is forwarded. SetGVChannels is the fixed-default form, with no
 * view limit, SortOption 0 and no settings callbacks.
 */
using System;
using GALRALIX.DT.Lib1.DAL;
using GALRALIX.DT.Lib1.DO.Signal;

using System.Threading.Tasks;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Base.DTPath;

using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.DT.Lib1.Annotation;
using GALRALIX.DT.Lib1.Base;
using GALRALIX.DT.Lib1.Parsing;
using System.Collections.Generic;
using System.Linq;
using GALRALIX.DT.Lib1.Reader;
using GALRALIX.DT.Lib2.UI.SubView;
using Xamarin.Forms;


namespace GALRALIX.DT.Lib2.UI
{
    public partial class DTChannelTools : DTObjectBase
    {
        // 순서 정리
        public DTChannelList SortChannels(DTChannelList channel_list)
        {
            // Null lists and lists of two or fewer entries are returned as the same instance
            // rather than a new list.
            if (channel_list == null || channel_list.Count <= 2)
            {
                return channel_list;
            }

            DTChannelList new_channels = DTChannelList.Create(channel_list, false);

            for (int i = 0; i < channel_list?.Count; i++)
            {
                var item = channel_list[i];
                // An item already placed as part of an earlier group is skipped, so each channel
                // appears once; null entries are dropped.
                if (item != null && new_channels.IndexOf(item) < 0)
                {
                    new_channels.Add(item);
                    // After an item is placed, every other entry with the same ch_cattype is
                    // pulled in right behind it, in list order; for example, types A,B,A,C,B
                    // become A,A,B,B,C, with groups ordered by first appearance.
                    for (int j = 0; j < channel_list?.Count; j++)
                    {
                        var item2 = channel_list[j];
                        if (item2 != null && item2.ch_cattype == item.ch_cattype && i != j && new_channels.IndexOf(item2) < 0)
                        { new_channels.Add(item2); }
                    }
                }
            }

            return new_channels;
        }


        public partial class SetGVChannelsSettings
        {
            /// <summary>
            /// Within this file only its presence matters: when it is set, the visible controls get
            /// no DTMarkers.
            /// </summary>
            public Func<List<int>, Task<(bool, int, int)>> RefreshGVGroups;
            public Func<DTChannelList, Task<bool>> ShowChannelListView;
            public Action WaitingBarInit;
            public Action<int, string, Color> WaitingBarPerentUpdate;
            public Action WaitingBarOff;

            public Action<string, bool> Msg;
            public Func<string, bool, Task<bool>> MsgWithCancel;
        }

        public async Task<(int, int)> SetGVChannels2(IList<DSGVCtrl> gv, DTChannelList Channels,
            DTChannelMarkers chMarkers, int color_mode,

            bool VScaleFixSame, int OneGVViewMode,
            double sStart = 0, double sView = 0.0, bool MemorySaveEnable = false,
            SetGVChannelsSettings settings = null
            )
        {
            // SortOption is 1 when a shared vertical scale is requested and 0 otherwise, and it is
            // only forwarded to _SetGVChannels.
            int SortOption = VScaleFixSame ? 1 : 0;

            // An empty gv gives an end_index of -1, so the loop below does nothing.
            int start_index = 0, end_index = gv.Count - 1;

            // A non-negative OneGVViewMode below gv.Count keeps only the first N controls; for
            // example, 8 controls with mode 3 give an end_index of 2, so controls 3 to 7 are
            // cleared, and mode 0 gives -1, so all are cleared.
            if (OneGVViewMode >= 0 && gv.Count > OneGVViewMode)
            {
                end_index = start_index + OneGVViewMode - 1;
            }


            for (int i = 0; i < gv.Count; i++)
            {
                if ((i < start_index) || (i > end_index))
                {
                    // Out-of-range controls are reset to -1 bounds with no signal, data or
                    // channel, so nothing from a prior call stays shown.
                    gv[i].ZOrder = -1;
                    gv[i].Minimum = -1;
                    gv[i].Maximum = -1;
                    gv[i].Signal = null;
                    gv[i].SignalData = null;
                    gv[i].DTChannel = null;
                }
                else
                {
                    if (color_mode >= 0)
                    {
                        // The color depends on the mode, the index and the total control count; a
                        // negative color_mode leaves the existing stroke untouched.
                        gv[i].CustomStroke = DTUIResource.SetupIChart_Color(color_mode, i, gv.Count);
                    }

                    if ((OneGVViewMode >= 0) && gv.Count > OneGVViewMode)
                    {
                        // IsHV is true on every visible control exactly when the view limit is in
                        // effect.
                        gv[i].IsHV = true;
                    }
                    else
                    {
                        gv[i].IsHV = false;
                    }

                    if (MemorySaveEnable)
                    {
                        gv[i].AllMode = GraphicViewHelper.GVMode.MemorySave;
                    }
                    else
                    {
                        gv[i].AllMode = GraphicViewHelper.GVMode.Default;
                    }

                    gv[i].DTMarkers = settings?.RefreshGVGroups != null ? null : chMarkers;
                }
            }

            //# insert visualization datatpePath output folder
            string pBaseFolder = DTPath.MakeIVWave_API_Output_BasePath(UtilTools.GetDTPathConfig().TemporaryPath);

            // start_index and end_index tell _SetGVChannels which controls to fill.
            return await _SetGVChannels(gv, Channels, chMarkers, color_mode, SortOption, OneGVViewMode, sStart, sView, MemorySaveEnable, settings, start_index, end_index, pBaseFolder);
        }

        public async Task<(int, int)> SetGVChannels(IList<DSGVCtrl> gv, DTChannelList Channels,
            DTChannelMarkers chMarkers = null, int color_mode = -1,
            double sStart = 0, double sView = 0.0, bool MemorySaveEnable = false
            )
        {
            // With these fixed values there is no view limit, so every control is in range and
            // IsHV is false; settings is null, so each control receives chMarkers, which may be
            // null.
            int OneGVViewMode = -1;
            bool VScaleFixSame = false;
            SetGVChannelsSettings settings = null;
            int SortOption = VScaleFixSame ? 1 : 0;

            int start_index = 0, end_index = gv.Count - 1;


            // This is the same per-control setup as in SetGVChannels2, but here the clearing
            // branch never runs because the range covers all controls.
            for (int i = 0; i < gv.Count; i++)
            {
                if ((i < start_index) || (i > end_index))
                {
                    gv[i].ZOrder = -1;
                    gv[i].Minimum = -1;
                    gv[i].Maximum = -1;
                    gv[i].Signal = null;
                    gv[i].SignalData = null;
                    gv[i].DTChannel = null;
                }
                else
                {
                    if (color_mode >= 0)
                    {
                        gv[i].CustomStroke = DTUIResource.SetupIChart_Color(color_mode, i, gv.Count);
                    }

                    if ((OneGVViewMode >= 0) && gv.Count > OneGVViewMode)
                    {
                        gv[i].IsHV = true;
                    }
                    else
                    {
                        gv[i].IsHV = false;
                    }

                    if (MemorySaveEnable)
                    {
                        gv[i].AllMode = GraphicViewHelper.GVMode.MemorySave;
                    }
                    else
                    {
                        gv[i].AllMode = GraphicViewHelper.GVMode.Default;
                    }

                    gv[i].DTMarkers = settings?.RefreshGVGroups != null ? null : chMarkers;
                }
            }

            //# insert visualization datatpePath output folder
            string pBaseFolder = DTPath.MakeIVWave_API_Output_BasePath(UtilTools.GetDTPathConfig().TemporaryPath);

            return await _SetGVChannels(gv, Channels, chMarkers, color_mode, SortOption, OneGVViewMode, sStart, sView, MemorySaveEnable, settings, start_index, end_index, pBaseFolder);
        }
    }
}
