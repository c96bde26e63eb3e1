/*
 * Draws event annotations and executed test-procedure segments as translucent filled, labelled
 * rectangles into the figure layer of up to two graph views, a main view and a secondary one.
 * SetGVMarkers first settles the x step of each view. It then gets or creates each view's figure
 * model and resolves which channel category is shown. After that it appends one rectangle per
 * surviving event and per executed segment, placing each at time divided by that view's step.
 * GetAnnotationViewType and GetAnnotationChannelType classify events for the filters in that loop,
 * and GetColors supplies the segment palette. The only state touched is the FigureList of the
 * passed views, which is changed in place.
 */
using GALRALIX.Base;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Base;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.DO.Settings;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Charts;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Document;
using GALRALIX.Lib.Document.Control;
using GALRALIX.Lib.Document.Presenter;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Event;
using System;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.UI {
    public partial class DTChannelTools : DTObjectBase {
        /// <summary>
        /// Builds a new array of 20 colours on every call, all with alpha a (opaque by default).
        /// Segment drawing asks for alpha 40 and indexes it with i % 20, so the 21st segment reuses
        /// the first colour.
        /// </summary>
        public static DSColor[] GetColors(int a = 255) {
            return new DSColor[] {
                DSColor.FromArgb(a, 192, 192, 255),
                DSColor.FromArgb(a, 0, 255, 0),
                DSColor.FromArgb(a, 0, 0, 255),
                DSColor.FromArgb(a, 255, 255, 0),
                DSColor.FromArgb(a, 255, 0, 0),
                DSColor.FromArgb(a, 255, 0, 255),
                DSColor.FromArgb(a, 0, 255, 255),

                DSColor.FromArgb(a, 242, 101, 34),
                DSColor.FromArgb(a, 141, 198, 63),
                DSColor.FromArgb(a, 0, 169, 157),
                DSColor.FromArgb(a, 0, 174, 239),
                DSColor.FromArgb(a, 102, 45, 145),
                DSColor.FromArgb(a, 146, 39, 143),
                DSColor.FromArgb(a, 171, 160, 0),
                DSColor.FromArgb(a, 168, 100, 168),
                DSColor.FromArgb(a, 158, 11, 15),
                DSColor.FromArgb(a, 46, 49, 146),
                DSColor.FromArgb(a, 0, 166, 81),
                DSColor.FromArgb(a, 43, 43, 43),
                DSColor.FromArgb(a, 128, 128, 128),
                };
        }

        /// <summary>
        /// gv is the main view and is measured in xstep; gv1 is the secondary view and is measured
        /// in xstep1. mode selects filtering: 1 filters the main view by category and type1, 2 and
        /// 3 by category only, and 3 also filters the secondary view. view_mode sets rectangle
        /// height, base_start seeds start times for segments that lack one, and do_clear,
        /// add_events and add_segments gate the three phases.
        /// </summary>
        public async Task SetGVMarkers(
            DSGVCtrl gv,
            DSGVCtrl gv1,
            DT.Lib1.DO.Signal.DTChannelMarkers chMarkers,
            int mode,
            double base_start = 0,
            double xstep = 0,
            double xstep1 = 0,
            DTChCatType ch_cattype = DTChCatType.Unknown,
            int ch_type1 = 0,
            int view_mode = 1,
            DSGVModel gvModel = null,
            bool do_clear = true,
            bool add_events = true,
            bool add_segments = true,
            int skin_index = 1) {
            // With no markers object the method returns before clearing, so any figures already in
            // either view stay, even when do_clear is true.
            if (chMarkers == null) return;

            var test_proc = chMarkers?.TestProcedure;
            var ev_list = chMarkers?.EventList;
            var ch_proc_list = test_proc?.GetItems();

            // When there are neither procedure items nor events, nothing is cleared or drawn and
            // earlier markers remain.
            if ((test_proc != null && ch_proc_list != null && ch_proc_list.Count > 0) ||
                (ev_list != null && ev_list.Count > 0)) {

                // A positive step passed by the caller wins; only a zero or negative one is
                // replaced by the XStep of the view's channel, when that channel is a DTChannel.
                if (xstep <= 0) {
                    if (gv?.GV?.ch is DTChannel) {
                        xstep = ((DTChannel)gv.GV.ch).XStep;
                    }
                }
                if (xstep1 <= 0) {
                    if (gv1?.GV?.ch is DTChannel) {
                        xstep1 = ((DTChannel)gv1.GV.ch).XStep;
                    }
                }

                // Steps that are still zero or negative are forced to 1 here, because every x
                // coordinate below is a division by that step.
                if (xstep <= 0) xstep = 1;
                if (xstep1 <= 0) xstep1 = 1;

                // Segment palette at alpha 40; a procedure GraphColor is also forced to alpha 40
                // below, so all segments share that transparency.
                var colors = GetColors(40);

                // Gets or creates the figure model of the main view. If the view has no ModelList,
                // f stays null, and rectangles built for that view are never added.
                var f = gv?.GV?.ModelList?.GetModelFigure();
                if (gv?.GV?.ModelList != null && f == null) {
                    f = new DSGVModelFigure();
                    gv.GV.ModelList.Add(f);
                }
                // Clearing happens only with do_clear, so passing false lets a caller stack these
                // markers on top of earlier ones.
                if (f != null && do_clear) {
                    f.FigureList.Clear();
                }

                // Same get-or-create and clear for the secondary view's figure model.
                var f1 = gv1?.GV?.ModelList?.GetModelFigure();
                if (gv1?.GV?.ModelList != null && f1 == null) {
                    f1 = new DSGVModelFigure();
                    gv1.GV.ModelList.Add(f1);
                }
                if (f1 != null && do_clear) {
                    f1.FigureList.Clear();
                }

                // The caller's category is kept unless it is Unknown or mode is 1; in those cases
                // it is overridden from the first DTChannel found, checking gvModel, then gv, then
                // gv1. If none is found, the passed values stay.
                if (ch_cattype == DTChCatType.Unknown || mode == 1) {
                    DTChannel ch = null;
                    if (gvModel?.ch != null && gvModel.ch is DTChannel) {
                        ch = (DTChannel)gvModel.ch;
                    }
                    else if (gv?.GV?.ch != null && gv.GV.ch is DTChannel) {
                        ch = (DTChannel)gv.GV.ch;
                    }
                    else if (gv1?.GV?.ch != null && gv1.GV.ch is DTChannel) {
                        ch = (DTChannel)gv1.GV.ch;
                    }

                    if (ch != null) {
                        ch_cattype = ch.ch_cattype;
                        ch_type1 = ch.ch_type1;
                    }
                }
                // ch_type1 goes through DTDefinitions.CheckChType1 for the resolved category
                // before it is compared with event types in the mode 1 filter.
                ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);

                if (ev_list != null && ev_list.Count > 0 && add_events) {
                    // The default width of an event with zero Duration scales with view width. For
                    // example, XSize 1000 gives wScale 2, so tm_end = tm + 2 * xstep and the drawn
                    // width (tm_end - tm) / xstep is 2 x-units, whatever the step.
                    double wScale = 1;
                    double wScale1 = 1;
                    if (gv?.GV != null) {
                        wScale = gv.GV.View.XSize / 500.0;
                    }
                    if (gv1?.GV != null) {
                        wScale1 = gv1.GV.View.XSize / 500.0;
                    }

                    bool ecgNTransTM = false;
                    for (int i = 0; i < ev_list.Count; i++) {
                        var ev = ev_list[i];
                        if (ev == null) continue;
                        // An event is skipped unless all of these hold: Time is positive,
                        // SeverityLevel is positive, Status is positive and is neither Rejected
                        // nor Cancelled, and Type2 is not 2.
                        if (ev.Time <= 0) continue;
                        if (ev.SeverityLevel <= 0) continue;
                        if (ev.Status <= 0 || ev.Status == (int)DTEventStatus.Rejected || ev.Status == (int)DTEventStatus.Cancelled) continue;
                        if (ev.Type2 == 2) continue;

                        // Events classed as view type 3 are drawn only when Type1 is 2, 4 or 5.
                        if (GetAnnotationViewType(ev) == 3) {
                            if (ev.Type1 != 2 && ev.Type1 != 5 && ev.Type1 != 4) continue;
                        }
                        if (ecgNTransTM) {
                            if (ev.Type1 != 5 && ev.Type1 != 2 && ev.Type1 != 4) continue;
                        }

                        // Both views share the same start and end times, but each divides them by
                        // its own step, so a view with a smaller step draws the same event wider.
                        double tm = ev.Time + ev.Offset;
                        double tm_end = tm + wScale * xstep;
                        double tm_end1 = tm + wScale1 * xstep1;

                        // Any nonzero Duration replaces the width-based default for both views.
                        if (ev.Duration != 0) {
                            tm_end = tm + ev.Duration;
                            tm_end1 = tm + ev.Duration;
                        }

                        // si is only used for the fallback colour, with R and G set to si * 40.
                        // For example, severity 13 gives si 2 and the colour (80, 80, 80);
                        // severities of 11 or less give black-blue (0, 0, 80).
                        int si = ev.SeverityLevel - 11; if (si < 0) si = 0;
                        // Alpha is replaced on both the looked-up colour and the fallback: 80 in
                        // view modes 2 and 3, and 100 otherwise.
                        var cl = GetEventColor((DTAnnotationType)ev.AnnotationType, skin_index, 1);
                        if (cl != null) {
                            if (view_mode == 2 || view_mode == 3)
                                cl = DSColor.FromArgb(80, cl.R, cl.G, cl.B);
                            else
                                cl = DSColor.FromArgb(100, cl.R, cl.G, cl.B);
                        }
                        else {
                            if (view_mode == 2 || view_mode == 3)
                                cl = DSColor.FromArgb(80, si * 40, si * 40, 80);
                            else
                                cl = DSColor.FromArgb(100, si * 40, si * 40, 80);
                        }

                        // add1 gates only the secondary view. The main view is filtered later by
                        // continue, and that skips only its own rectangle because the secondary
                        // one has already been added by then.
                        bool add1 = true;
                        if (gv1?.GV != null) {
                            if (mode == 3) {
                                int evch_type = ev.ChannelType;
                                evch_type = GetAnnotationChannelType(evch_type, ev.AnnotationType, ev.ChCatType);
                                if (evch_type > 0) {
                                    var evch_cat_type1 = DTChCatType.Unknown;
                                    int evch_type1 = 0;
                                    // GetChannelName1 returns through its out parameters the
                                    // category and type1 of the channel type that the event maps
                                    // to.
                                    GetDTUtils().GetChannelName1(evch_type, out evch_cat_type1, out evch_type1, 1);
                                    // In mode 3, events whose category differs from the view's
                                    // category are left off this view (the main view still applies
                                    // its own filter), but only when the event maps to a positive
                                    // channel type.
                                    if (ch_cattype != DTChCatType.Unknown && mode == 3) {
                                        if (ch_cattype != evch_cat_type1) add1 = false;
                                    }
                                }
                            }

                            // The rectangle spans x = tm / xstep1 with width (tm_end1 - tm) /
                            // xstep1. For example, tm 10 with xstep1 0.5 starts at x 20. Height is
                            // 100 under YSizeMode 3, or 15 in view_mode 2.
                            var r1 = new DSVisualRectangleText();
                            r1.YSizeMode = 3;
                            r1.Rect = new DSRectangle(tm / xstep1, 0, ((tm_end1 - tm) / xstep1),
                                100);
                            if (view_mode == 2) {
                                r1.Rect = new DSRectangle(tm / xstep1, 0, ((tm_end1 - tm) / xstep1),
                                15);
                            }
                            // In view_mode 3 with a model, y follows the model's value scale
                            // instead. OScale limits replace Data.Min and Data.Max only when
                            // either limit is nonzero. For example, min 0, max 10, VScale 2 and V
                            // 5 give py 5 and ph 20, so the band is 4 high. Without a model the
                            // band is a fixed 15 high.
                            if (view_mode == 3) {
                                if (gvModel != null) {
                                    r1.YSizeMode = 1;
                                    var data = gvModel.Data;
                                    double min = data.Min, max = data.Max;
                                    if (data is DSGVModelData2D || data is DSGVModelData3D) {
                                        if (data.OScale.YMin != 0 || data.OScale.YMax != 0) {
                                            min = data.OScale.YMin;
                                            max = data.OScale.YMax;
                                        }
                                    }
                                    else if (data is DSGVModelData1D) {
                                        if (data.OScale.VMin != 0 || data.OScale.VMax != 0) {
                                            min = data.OScale.VMin;
                                            max = data.OScale.VMax;
                                        }
                                    }
                                    double py = min * data.OScale.VScale + data.OScale.V;
                                    double ph = (max - min) * data.OScale.VScale;
                                    r1.Rect = new DSRectangle(tm / xstep1, py, ((tm_end1 - tm) / xstep1),
                                        ph * 0.2);
                                }
                                else {
                                    r1.Rect = new DSRectangle(tm / xstep1, 0, ((tm_end1 - tm) / xstep1),
                                        15);
                                }
                            }

                            // The rectangle is filled but has no border or pen; Brush1 carries the
                            // event colour and Brush is black.
                            r1.BorderFigure = false;
                            r1.FillFigure = true;
                            r1.Pen = null;
                            r1.Brush = DSBrush.Black;
                            r1.Brush1 = DSBrush.GatBrush(cl);

                            r1.MinWidthToShowText = 20;
                            r1.AdjustTextY = true;
                            // The label is AlertText when present. Otherwise a name is looked up
                            // by category or channel type, with ECG, then Sleep, then EEG. Events
                            // with category Events and channel type Unknown also use EEG names
                            // here, but not in the main view, which has no such branch.
                            string txt = ev.AlertText;
                            if ((txt ?? "") == "") {
                                if (ev.ChCatType == DTChCatType.ECG || ev.ChannelType == (int)DTChannelType.ECG) {
                                    txt = GetDTUtils().GetECGEventName(ev.AnnotationType);
                                }
                                else if (ev.ChCatType == DTChCatType.Sleep || ev.ChannelType == (int)DTChannelType.Sleep) {
                                    txt = GetDTUtils().GetSleepEventName(ev.AnnotationType);
                                }
                                else if (ev.ChCatType == DTChCatType.EEG || ev.ChannelType == (int)DTChannelType.EEG) {
                                    txt = GetDTUtils().GetEEGEventName(ev.AnnotationType);
                                }
                                else if (ev.ChCatType == DTChCatType.Events && ev.ChannelType == (int)DTChannelType.Unknown) {
                                    txt = GetDTUtils().GetEEGEventName(ev.AnnotationType);
                                }
                            }
                            r1.Text = txt;
                            if (f1 != null && add1) {
                                f1.FigureList.Add(r1);
                            }
                        }
                        // The main-view filter applies only when the view's channel is a DTChannel
                        // and the event maps to a positive channel type.
                        if (gv?.GV != null) {
                            if (gv.GV.ch != null && gv.GV.ch is DT.Lib1.DO.Signal.DTChannel) {
                                int evch_type = ev.ChannelType;
                                evch_type = GetAnnotationChannelType(evch_type, ev.AnnotationType, ev.ChCatType);
                                if (evch_type > 0) {
                                    var evch_cat_type1 = DTChCatType.Unknown;
                                    int evch_type1 = 0;
                                    GetDTUtils().GetChannelName1(evch_type, out evch_cat_type1, out evch_type1, 1);
                                    // When the lookup yields no category, the event's own
                                    // ChCatType is used for the comparison.
                                    if (evch_cat_type1 == DTChCatType.Unknown) {
                                        evch_cat_type1 = ev.ChCatType;
                                    }
                                    // This applies only when the view category is known. In mode
                                    // 1, the event is dropped if its category differs, or if
                                    // ch_type1 is nonzero, differs from the event's type1, and the
                                    // event names a specific positive channel type other than the
                                    // generic ECG, Sleep, EEG or Unknown ones. In modes 2 and 3,
                                    // only a differing category drops it.
                                    if (ch_cattype != DTChCatType.Unknown && mode == 1 &&
                                        ((ch_cattype != evch_cat_type1) ||
                                        // need to check for multi channel but similair channel type, like ecg leads with different ecg type1
                                        ((ch_type1 != 0) && ch_type1 != evch_type1 && ev.ChannelType > 0 && ev.ChannelType != (int)DTChannelType.ECG
                                            && ev.ChannelType != (int)DTChannelType.Sleep && ev.ChannelType != (int)DTChannelType.EEG
                                            && ev.ChannelType != (int)DTChannelType.Unknown))
                                        ||
                                        (ch_cattype != DTChCatType.Unknown && ((mode == 2 || mode == 3) && ch_cattype != evch_cat_type1))) {
                                        continue;
                                    }
                                }
                            }

                            // Same geometry as the secondary rectangle but in xstep. Here
                            // view_mode 2 gives height 20 rather than 15.
                            var r = new DSVisualRectangleText();
                            r.YSizeMode = 3;
                            r.Rect = new DSRectangle(tm / xstep, 0, ((tm_end - tm) / xstep),
                                100);
                            if (view_mode == 2) {
                                r.Rect = new DSRectangle(tm / xstep, 0, ((tm_end - tm) / xstep),
                                20);
                            }
                            if (view_mode == 3) {
                                if (gvModel != null) {
                                    r.YSizeMode = 1;
                                    var data = gvModel.Data;
                                    double min = data.Min, max = data.Max;
                                    if (data is DSGVModelData2D || data is DSGVModelData3D) {
                                        if (data.OScale.YMin != 0 || data.OScale.YMax != 0) {
                                            min = data.OScale.YMin;
                                            max = data.OScale.YMax;
                                        }
                                    }
                                    else if (data is DSGVModelData1D) {
                                        if (data.OScale.VMin != 0 || data.OScale.VMax != 0) {
                                            min = data.OScale.VMin;
                                            max = data.OScale.VMax;
                                        }
                                    }
                                    double py = min * data.OScale.VScale + data.OScale.V;
                                    double ph = (max - min) * data.OScale.VScale;
                                    r.Rect = new DSRectangle(tm / xstep, py, ((tm_end - tm) / xstep),
                                        ph * 0.2);
                                }
                                else {
                                    r.Rect = new DSRectangle(tm / xstep, 0, ((tm_end - tm) / xstep),
                                        15);
                                }
                            }

                            r.BorderFigure = false;
                            r.FillFigure = true;
                            r.Pen = null;
                            r.Brush = DSBrush.Black;
                            r.Brush1 = DSBrush.GatBrush(cl);

                            r.MinWidthToShowText = 20;
                            r.AdjustTextY = true;
                            string txt = ev.AlertText;
                            if ((txt ?? "") == "") {
                                if (ev.ChCatType == DTChCatType.ECG || ev.ChannelType == (int)DTChannelType.ECG) {
                                    txt = GetDTUtils().GetECGEventName(ev.AnnotationType);
                                }
                                else if (ev.ChCatType == DTChCatType.Sleep || ev.ChannelType == (int)DTChannelType.Sleep) {
                                    txt = GetDTUtils().GetSleepEventName(ev.AnnotationType);
                                }
                                else if (ev.ChCatType == DTChCatType.EEG || ev.ChannelType == (int)DTChannelType.EEG) {
                                    txt = GetDTUtils().GetEEGEventName(ev.AnnotationType);
                                }
                            }
                            r.Text = txt;
                            if (f != null) {
                                f.FigureList.Add(r);
                            }
                        }
                    }
                }

                // Segments are not filtered by category or mode; each executed procedure is drawn
                // into every view present.
                if (ch_proc_list != null && ch_proc_list.Count > 0 && add_segments) {
                    for (int iself = 0; iself < ch_proc_list.Count; iself++) {
                        if (ch_proc_list[iself] != null) {
                            var ts = ch_proc_list[iself];
                            // Only procedures with status Executed are drawn, and a
                            // DTDBTestProcedure with a non-null Cat1 is skipped.
                            if (ts != null && ts.Status == (int)DTTestProcedureStatus.Executed) {
                                if (ts is DTDBTestProcedure) {
                                    if (((DTDBTestProcedure)ts).Cat1 != null)
                                        continue;
                                }
                                // A procedure without a positive AStartTime is placed at
                                // base_start, which then advances by its duration. For example,
                                // with base_start 0 and two such procedures of 30 and 20, the
                                // spans are [0, 30] and [30, 50]. base_start is a parameter, so
                                // this chaining lasts only for one call.
                                double dtime = ts.AStartTime;
                                if (dtime <= 0) {
                                    dtime = base_start;
                                    base_start += ts.ADuration;
                                }
                                double dtime_end = dtime + ts.ADuration;
                                // Type 2 procedures are not drawn, but when they had no start time
                                // base_start has already advanced past them, which leaves a gap.
                                if (ts.Type != 2) {   //not for start event,, only scenario
                                    // The palette colour depends on the procedure's position in
                                    // the list, counting skipped items, so a procedure keeps its
                                    // colour when others are filtered out.
                                    var cl = colors[iself % colors.Length];
                                    if (ts.GraphColor != null) {
                                        cl = ts.GraphColor;
                                        cl = DSColor.FromArgb(40, cl.R, cl.G, cl.B);
                                    }
                                    if (gv?.GV != null) {
                                        var r = new DSVisualRectangleText();
                                        r.Rect = new DSRectangle(dtime / xstep, 0, ((dtime_end - dtime) / xstep),
                                            100);
                                        r.YSizeMode = 3;
                                        r.BorderFigure = false;
                                        r.FillFigure = true;
                                        r.Pen = null;
                                        r.Brush = DSBrush.Black;
                                        r.Brush1 = DSBrush.GatBrush(cl);
                                        r.MinWidthToShowText = 20;
                                        r.AdjustTextY = true;
                                        // Name is preferred over Title; when both are empty the
                                        // rectangle has no text.
                                        if ((ts.Name ?? "") != "") {
                                            r.Text = ts.Name;
                                        }
                                        else if ((ts.Title ?? "") != "") {
                                            r.Text = ts.Title;
                                        }

                                        if (f != null) {
                                            f.FigureList.Add(r);
                                        }
                                    }

                                    // The secondary view gets the same segment span, measured in
                                    // xstep1.
                                    if (gv1?.GV != null) {
                                        var r = new DSVisualRectangleText();
                                        r.Rect = new DSRectangle(dtime / xstep1, 0, ((dtime_end - dtime) / xstep1),
                                            100);
                                        r.YSizeMode = 3;
                                        r.BorderFigure = false;
                                        r.FillFigure = true;
                                        r.Pen = null;
                                        r.Brush = DSBrush.Black;
                                        r.Brush1 = DSBrush.GatBrush(cl);
                                        r.MinWidthToShowText = 20;
                                        r.AdjustTextY = true;
                                        if ((ts.Name ?? "") != "") {
                                            r.Text = ts.Name;
                                        }
                                        else if ((ts.Title ?? "") != "") {
                                            r.Text = ts.Title;
                                        }

                                        if (f1 != null) {
                                            f1.FigureList.Add(r);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 3 for a null event, for any event whose channel type is Events, and for the
        /// listed annotation types of ECG, Sleep and EEG events; it returns 1 otherwise. Each
        /// category matches on either ChCatType or ChannelType, so an event needs only one of them
        /// set.
        /// </summary>
        public static int GetAnnotationViewType(IDTEvent ev) {
            if (ev == null) return 3;
            int ch_type = ev.ChannelType;
            int annotation_type = ev.AnnotationType;
            var ch_cattype = ev.ChCatType;

            if (ch_type == (int)DTChannelType.Events) {
                return 3;
            }
            if (ch_cattype == DTChCatType.ECG || ch_type == (int)DTChannelType.ECG) {
                if (annotation_type == 49 ||
                    annotation_type == 38 ||
                    annotation_type == 8 ||
                    annotation_type == 7) {
                    return 3;
                }
            }

            if (ch_cattype == DTChCatType.Sleep || ch_type == (int)DTChannelType.Sleep) {
                if (annotation_type == (int)DTSleepEventType.SLEEP_EVENT_PARASOMNIA ||
                    annotation_type == (int)DTSleepEventType.SLEEP_EVENT_WAKE ||
                    annotation_type == (int)DTSleepEventType.SLEEP_EVENT_FRAGMENTED_SLEEP ||
                    annotation_type == (int)DTSleepEventType.SLEEP_EVENT_COUGH) {
                    return 3;
                }
            }

            if (ch_cattype == DTChCatType.EEG || ch_type == (int)DTChannelType.EEG) {
                if (annotation_type == (int)DTEEGEventType.EEG_EVENT_EPILEPSY_WARNING ||
                    annotation_type == (int)DTEEGEventType.EEG_EVENT_EPILEPSY ||
                    annotation_type == (int)DTEEGEventType.EEG_EVENT_WAKE ||
                    annotation_type == (int)DTEEGEventType.EEG_EVENT_ARTIFACT) {
                    return 3;
                }
            }

            return 1;
        }

        #region helper functions
        /// <summary>
        /// A null event maps to 0. SetGVMarkers only accepts mapped types above 0 for its category
        /// lookups.
        /// </summary>
        public static int GetAnnotationChannelType(IDTEvent ev) {
            if (ev == null) return 0;
            return GetAnnotationChannelType(ev.ChannelType, ev.AnnotationType, ev.ChCatType);
        }

        /// <summary>
        /// Maps an event to the channel type its marker belongs to, applying the rules in order.
        /// Generic ECG maps to ECG_1. Generic Sleep maps Kawasaki apnea to Nasal_pressure_2_1, 1000
        /// to 1999 to ECG_2, 2001 to 2999 to Flow_L_mstar, and anything else to Flow_L_mstar.
        /// Generic EEG maps to ECG_2. A non-positive or Unknown result maps to Events_NonDef.
        /// </summary>
        public static int GetAnnotationChannelType(
            int channel_type,
            int annotation_type,
            DTChCatType ch_cattype = DTChCatType.Unknown) {
            // The annotation type is copied once; only channel_type changes as the rules run.
            var anno_type = annotation_type;

            //return the chan_type from annotation_type
            //if the channel is annotation column,
            //find the show col type
            if ((ch_cattype == DTChCatType.ECG && channel_type == 0) || channel_type == (int)DTChannelType.ECG) {
                channel_type = (int)DTChannelType.ECG_1;
            }
            if ((ch_cattype == DTChCatType.Sleep && channel_type == 0) || channel_type == (int)DTChannelType.Sleep) {
                if (annotation_type == (int)DTSleepEventType.SLEEP_EVENT_KAWASAKI_APNEA) {
                    channel_type = (int)DTChannelType.Nasal_pressure_2_1;
                }
            }
            // For example, a Sleep-category event with channel 0 and annotation 1500 becomes
            // ECG_2, and the rules below then leave it alone.
            if ((ch_cattype == DTChCatType.Sleep && channel_type == 0) || channel_type == (int)DTChannelType.Sleep) {
                if (anno_type >= 1000 && anno_type < 2000)  //arousal
                    channel_type = (int)DTChannelType.ECG_2;
            }
            if ((ch_cattype == DTChCatType.Sleep && channel_type == 0) || channel_type == (int)DTChannelType.Sleep) {
                if (anno_type >= 2001 && anno_type < 2010)  //resp
                    channel_type = (int)DTChannelType.Flow_L_mstar;
            }
            if ((ch_cattype == DTChCatType.Sleep && channel_type == 0) || channel_type == (int)DTChannelType.Sleep) {
                if (anno_type >= 2010 && anno_type < 3000)  //resp
                    channel_type = (int)DTChannelType.Flow_L_mstar;
            }
            // This catches any Sleep event left generic by the ranges above, including annotation
            // 2000 and values below 1000.
            if ((ch_cattype == DTChCatType.Sleep && channel_type == 0) || channel_type == (int)DTChannelType.Sleep) {
                channel_type = (int)DTChannelType.Flow_L_mstar;
            }
            if ((ch_cattype == DTChCatType.EEG && channel_type == 0) || channel_type == (int)DTChannelType.EEG) {
                channel_type = (int)DTChannelType.ECG_2;
            }

            // This is the last step, so a type that no rule resolved, including a negative one,
            // still comes back as a definite type.
            if (channel_type <= 0 || channel_type == (int)DTChannelType.Unknown) {
                channel_type = (int)DTChannelType.Events_NonDef;
            }

            return channel_type;
        }
        #endregion helper functions
    }
}
