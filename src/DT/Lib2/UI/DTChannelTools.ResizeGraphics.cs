/*
 * Lays out a list of graph controls inside a container rectangle, either stacked in one column or
 * spread over a grid, and hides the controls that have nothing to show. OnResizeGraphics makes two
 * passes over the first nbChannels controls. The first pass counts the visible curves and the
 * graphs that will hold them; in the single-graph modes it also marks each curve model Normal or
 * Invisible. The second pass uses those counts to choose label styles, sizes and positions, and to
 * show or hide each control. A curve or graph is left out when it has no channel, when its
 * DTChannel has view_type 6, or when its ChannelType is listed in hiddenChannelTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.UI {
    /// <summary>
    /// Outils pour limiter l'encombrement du code dcs gestionnaires de formulaire dans l'application
    /// </summary>
    public partial class DTChannelTools : DTObjectBase {
        /// <summary>
        /// Gère le positionnement et l'affichage des listes de canaux
        /// </summary>
        /// <param name="gv"></param>
        /// <param name="nbChannels"></param>
        /// <param name="container_rect"></param>
        /// <param name="gv_size"></param>
        /// <param name="update_location"></param>
        /// <param name="update_size"></param>
        /// <param name="arrange_mode"></param>
        /// <param name="revert_order"></param>
        /// <param name="selected_gv_index"></param>
        /// <param name="show_scrollbar"></param>
        /// <param name="hiddenChannelTypes"></param>
        /// <param name="channels_label_mode"></param>
        public async ValueTask<(int nbcanauxutil, int nbgvutil)> OnResizeGraphics(IList<DSGVCtrl> gv, int nbChannels, DSRectangle container_rect, DSSize gv_size, bool update_location, bool update_size, DTChannelsArrangeMode arrange_mode, bool revert_order = false, int selected_gv_index = -1,  int show_scrollbar =1, DSArrayListInt hiddenChannelTypes = null, int channels_label_mode = 1) {
            // A null list returns (0,0) and no control is touched.
            if(gv == null) return (0,0);
            int i, j, k;
            int nbc = nbChannels;
            // nbc never exceeds the list size, so indexing gv with an index below nbc stays inside
            // the list.
            if(nbc > gv?.Count)  nbc = gv.Count;
            double x = container_rect.X;
            double y = container_rect.Y;
            double width = container_rect.Width;
            double height = container_rect.Height;

            double gv_width = 0, gv_height = 0;
            // A missing or non-positive size leaves the dimension at 0, which the layout branches
            // below read as "derive it from the container".
            if(gv_size?.Width > 0)         gv_width = gv_size.Width;
            if(gv_size?.Height > 0)         gv_height = gv_size.Height;

            // An empty or NaN container returns (0,0) before any control's Visible or Enabled
            // state or any model status is changed.
            if(width <= 0 || Double.IsNaN(width) || height <= 0 || Double.IsNaN(height)) return (0,0);

            // Compte le nb de signaux utiles à afficher (signaux non masqués par hiddenChannelTypes)
            i = 0;
            j = 0;
            k = 0;
            // i advances with l on every branch, so each of the first nbc controls is looked at
            // once; k ends as the number of shown curves and j as the number of graphs holding at
            // least one of them.
            for(int l = 0; l < nbc; l++) {
                if(gv.Count <= i) {
                    i++;
                    continue;
                }
                DSGVCtrl gv1 = gv[i];
                if(gv1 == null || gv1.GV == null || gv1.GV.ModelList.Count <= 0) {
                    i++;
                    continue;
                }
                // In OneGV and OneGVGrouped each curve model counts separately; null models and
                // DSGVModelFigure entries are neither counted nor have their status changed.
                if(arrange_mode == DTChannelsArrangeMode.OneGV || arrange_mode == DTChannelsArrangeMode.OneGVGrouped) {
                    // un gv avec toutes les courbes affichées
                    int ok_cnt = 0;
                    for(int m = 0; m < gv1.GV.ModelList.Count; m++) {
                        DSGVModel mod = gv1?.GV?.ModelList[m];
                        if(mod != null && !(mod is DSGVModelFigure)) {
                            IDSChannel ch = mod.ch;
                            if(ch == null || (ch is DT.Lib1.DO.Signal.DTChannel &&
                             (((DT.Lib1.DO.Signal.DTChannel) ch).view_type == 6 ||
                              hiddenChannelTypes?.IndexOf(((DT.Lib1.DO.Signal.DTChannel) ch).ChannelType) >= 0))) {
                                // Status is written only in this pass; the layout pass below
                                // counts curves with the same filters but leaves Status as set
                                // here.
                                mod.Status = DSGVModelStatus.Invisible;
                                continue;
                            }
                            mod.Status = DSGVModelStatus.Normal;
                            k++;
                            ok_cnt++;
                        }
                    }
                    // A graph whose curves are all filtered out adds nothing to k and is not
                    // counted in j, and the layout pass hides it.
                    if(ok_cnt > 0) j++;
                    i++;
                    continue;
                }
                // In the other modes each graph carries a single channel, so a kept graph adds one
                // to both counts.
                IDSChannel ch1 = gv1.GV.ch;
                if(ch1 == null) {
                    i++;
                    continue;
                }
                if(ch1 is DT.Lib1.DO.Signal.DTChannel) {
                    if(((DT.Lib1.DO.Signal.DTChannel) ch1).view_type == 6 ||
                     hiddenChannelTypes?.IndexOf(((DT.Lib1.DO.Signal.DTChannel) ch1).ChannelType) >= 0) {
                        i++;
                        continue;
                    }
                }
                j++;
                k++;
                i++;
            }

            // cnt is the number of visible curves and later divides the container height; nbgv is
            // the number of graphs that will be shown.
            int cnt = k;
            int nbgv = j;
            // Cas spécial : force l'affichage d'un seul canal/ligne
            if(selected_gv_index >= 0 && nbgv > 1) nbgv = 1;
            if(arrange_mode == DTChannelsArrangeMode.OneGV && nbgv > 1) nbgv = 1;
            if(nbc > 0) {
                // && binds before ||, so the single column is used when a graph is selected, when
                // the mode is not Columns2 and fewer than 4 graphs remain, or for Columns1,
                // Columns1FixHeight, OneGVGrouped and OneGV; for example Columns3 with 5 graphs
                // goes to the grid branch with 2 columns.
                if(selected_gv_index >= 0 || (arrange_mode != DTChannelsArrangeMode.Columns2 && nbgv < 4 ||
                (arrange_mode == DTChannelsArrangeMode.Columns1 || arrange_mode == DTChannelsArrangeMode.Columns1FixHeight || arrange_mode == DTChannelsArrangeMode.OneGVGrouped || arrange_mode == DTChannelsArrangeMode.OneGV))) {

                    // cas 1 colonne
                    if(gv_width == 0) gv_width = width;
                    // While change_height is true, each graph's height is the unit height times
                    // its own curve count, so grouped graphs grow with the number of curves they
                    // hold.
                    bool change_height = true;
                    if(gv_height == 0) {
                        // Example: height 600 and three graphs with 1, 2 and 3 shown curves give
                        // cnt 6 and a unit of 100, so the heights are 100, 200 and 300, placed at
                        // y, y+100 and y+300.
                        gv_height = height / cnt;
                        // A selected graph, or the single graph of OneGV, fills the whole height
                        // and is not multiplied by its curve count.
                        if(selected_gv_index >= 0) {
                            gv_height = height;
                            change_height = false;
                        }

                        if(arrange_mode == DTChannelsArrangeMode.OneGV) {
                            gv_height = height;
                            change_height = false;
                        }
                    }
                    // pos_y adds up the heights already placed, so the graphs stack top to bottom
                    // with no gap.
                    double pos_y = 0;
                    i = 0;
                    j = 0;
                    k = 0;
                    for(int l = 0; l < nbc; l++) {
                        if(gv.Count <= i) {
                            i++;
                            continue;
                        }
                        DSGVCtrl gv1 = gv[i];
                        // Null entries are skipped, and controls without a graph or without models
                        // are hidden and disabled.
                        if(gv1 == null || gv1.GV == null || gv1.GV.ModelList.Count <= 0) {
                            if(gv1 != null) {
                                gv1.Visible = false;
                                gv1.Enabled = false;
                            }
                            i++;
                            continue;
                        }

                        // When a graph is selected, every other control is hidden and disabled
                        // even if it has curves.
                        if(selected_gv_index >= 0 && i != selected_gv_index) {
                            gv1.Visible = false;
                            gv1.Enabled = false;
                            i++;
                            continue;
                        }
                        int cnt1 = 0;
                        // Curves are counted with the same filters as in the first pass, so cnt1
                        // matches the share of the height set aside for this graph.
                        if(arrange_mode == DTChannelsArrangeMode.OneGV || arrange_mode == DTChannelsArrangeMode.OneGVGrouped) {
                            for(int m = 0; m < gv1.GV.ModelList.Count; m++) {
                                DSGVModel mod = gv1?.GV?.ModelList[m];
                                if(mod != null && !(mod is DSGVModelFigure)) {
                                    IDSChannel ch = mod.ch;
                                    if(ch == null) continue;
                                    if(ch is DT.Lib1.DO.Signal.DTChannel) {
                                        if(((DT.Lib1.DO.Signal.DTChannel) ch).view_type == 6) continue;
                                        if(hiddenChannelTypes?.IndexOf(((DT.Lib1.DO.Signal.DTChannel) ch).ChannelType) >= 0) continue;
                                    }
                                    k++;
                                    cnt1++;
                                }
                            }
                            if(cnt1 <= 0) {
                                gv1.Visible = false;
                                gv1.Enabled = false;
                                i++;
                                continue;
                            }
                        } else {
                            IDSChannel ch = gv1.GV.ch;
                            if(ch == null || (ch is DT.Lib1.DO.Signal.DTChannel &&
                             (((DT.Lib1.DO.Signal.DTChannel) ch).view_type == 6 || hiddenChannelTypes?.IndexOf(((DT.Lib1.DO.Signal.DTChannel) ch).ChannelType) >= 0))) {
                                gv1.Visible = false;
                                gv1.Enabled = false;
                                i++;
                                continue;
                            }
                            k++;
                            cnt1 = 1;
                        }
                        // The smaller label areas (PaintLabelsMode 2 to 4) are used when more than
                        // 3 graphs are shown, for label modes 3 and 4, or in the single-graph
                        // modes; otherwise labels get PaintLabelsMode 1 and a 40 by 14 area.
                        if(nbgv > 3 || channels_label_mode == 3 || channels_label_mode == 4 || arrange_mode == DTChannelsArrangeMode.OneGV || arrange_mode == DTChannelsArrangeMode.OneGVGrouped) {

                            if(channels_label_mode == 2) {
                                gv1.GV.PaintLabelsMode = 3; gv1.LabelSize = new DSSize(30, 0);
                            } else if(channels_label_mode == 5) {
                                gv1.GV.PaintLabelsMode = 4; gv1.LabelSize = new DSSize(0, 14);
                            } else {
                                gv1.GV.PaintLabelsMode = 2; gv1.LabelSize = new DSSize(0, 0);
                            }
                            // j counts only the graphs already shown in this pass, so with label
                            // mode 4 every shown graph after the first gets XLabelNumber 0.
                            if(j > 0 && channels_label_mode == 4) {
                                gv1.GV.XLabelNumber = 0;
                            }
                        } else {
                            gv1.GV.PaintLabelsMode = 1; gv1.LabelSize = new DSSize(40, 14);
                        }

                        // A selected graph takes the top-left corner of the container and does not
                        // advance pos_y.
                        if(selected_gv_index >= 0) {
                            if(update_size) gv1.Size = new DSSize(gv_width, gv_height);
                            if(update_location) gv1.Location = new DSPoint(x, y);
                        } else {
                            double h;
                            if(!change_height) {
                                h = gv_height;
                            } else {
                                h = gv_height * cnt1;
                            }
                            if(update_size) gv1.Size = new DSSize(gv_width, h);
                            if(update_location) gv1.Location = new DSPoint(x, y + pos_y);
                            pos_y += h;
                        }
                        gv1.Enabled = true;
                        gv1.Visible = true;

                        i++;
                        j++;
                    }
                } else {
                    // The grid has 2 columns by default; Columns3 needs at least 6 graphs for 3
                    // columns and Columns4 needs at least 12 for 4, otherwise they also use 2.
                    int nbc_h = 2;
                    if(arrange_mode == DTChannelsArrangeMode.Columns2 && nbgv >= 4) {
                        nbc_h = 2;
                    }
                    if(arrange_mode == DTChannelsArrangeMode.Columns3 && nbgv >= 6) {
                        nbc_h = 3;
                    }
                    if(arrange_mode == DTChannelsArrangeMode.Columns4 && nbgv >= 12) {
                        nbc_h = 4;
                    }
                    // nby is the row count rounded up: 7 graphs over 3 columns give 7/3 = 2 with a
                    // remainder, so nby becomes 3.
                    int nby = nbgv / nbc_h;
                    if((double)nbgv / (double)nbc_h != nby)
                        nby++;

                    // Cell sizes are derived before the optional swap below, so gv_width always
                    // divides the width by the real column count.
                    if(gv_width == 0) gv_width = width/nbc_h;
                    if(gv_height == 0)  gv_height = height / nby;
                    i = 0;
                    j = 0;

                    // With revert_order the loop bounds are swapped, and below ln becomes the
                    // column index and cl the row index, so graphs fill each column top to bottom
                    // before moving right; 5 graphs in 2 columns land in column 0 rows 0 to 2,
                    // then column 1 rows 0 and 1.
                    if(revert_order) {
                        int tmp = nby;
                        nby = nbc_h;
                        nbc_h = tmp;
                    }
                    for(int l = 0; l < nby; l++) {
                        for(int m = 0; m < nbc_h; m++) {
                            // An index past the list or past nbc uses up a cell without placing
                            // anything, which lets the nested loops finish once the controls run
                            // out.
                            if(gv.Count <= i || nbc <= i) {
                                i++;
                                continue;
                            }

                            DSGVCtrl gv1 = gv[i];
                            // m-- keeps the current cell free for the next control, so a skipped
                            // control leaves no hole in the grid.
                            if(gv1 == null || gv1.GV == null || gv1.GV.ch == null || gv1.GV.ModelList.Count <= 0) {
                                if(gv1 != null) {
                                    gv1.Visible = false;
                                    gv1.Enabled = false;
                                }
                                m--;
                                i++;
                                continue;
                            }

                            if(gv1.GV.ch != null && gv1.GV.ch is DT.Lib1.DO.Signal.DTChannel &&
                                (((DT.Lib1.DO.Signal.DTChannel) gv1.GV.ch).view_type == 6 ||
                             hiddenChannelTypes?.IndexOf(((DT.Lib1.DO.Signal.DTChannel) gv1.GV.ch).ChannelType) >= 0)) {
                                gv1.Visible = false;
                                gv1.Enabled = false;
                                m--;
                                i++;
                                continue;
                            }
                            // ln and cl split the count of placed graphs by nbc_h cells per line:
                            // with 3 cells per line, j = 4 gives ln 1 and cl 1.
                            int ln = j / nbc_h;
                            int cl = j - (ln * nbc_h);


                            if(nbgv > 3 || channels_label_mode == 3 || channels_label_mode == 4) {
                                if(channels_label_mode == 2) {
                                    gv1.GV.PaintLabelsMode = 3; gv1.LabelSize = new DSSize(30, 0);
                                } else if(channels_label_mode == 5) {
                                    gv1.GV.PaintLabelsMode = 4; gv1.LabelSize = new DSSize(0, 14);
                                } else {
                                    gv1.GV.PaintLabelsMode = 2; gv1.LabelSize = new DSSize(0, 0);
                                }
                            // Both orders test the row index on screen (cl when reversed, ln
                            // otherwise), so with label mode 4 the graphs below the top row get
                            // XLabelNumber 0.
                            if(revert_order) {
                                    if(cl > 0 && channels_label_mode == 4) {
                                        gv1.GV.XLabelNumber = 0;
                                    }
                                } else {
                                    if(ln > 0 && channels_label_mode == 4) {
                                        gv1.GV.XLabelNumber = 0;
                                    }
                                }
                            } else {
                                gv1.GV.PaintLabelsMode = 1; gv1.LabelSize = new DSSize(40, 14);
                            }

                            // Every grid cell has the same size, and the location is the container
                            // origin plus the cell size times the column and row index.
                            if(update_size) gv1.Size = new DSSize(gv_width, gv_height);
                            if(update_location) {
                                if(revert_order) {
                                    gv1.Location = new DSPoint(x + gv_width * ln, y + gv_height * cl);
                                } else {
                                    gv1.Location = new DSPoint(x + gv_width * cl, y + gv_height * ln);
                                }
                            }
                            gv1.Enabled = true;
                            gv1.Visible = true;
                            i++;
                            j++;
                        }
                    }
                }
            }
            // Only controls handled above, those with an index below i, that ended up visible and
            // enabled get their layout invalidated.
            for(int l = 0; l < i && l < gv.Count; l++) {
                if(gv[l]?.GV != null && gv[l].Visible && gv[l].Enabled) {

                    gv[l].InvalidateLayout();
                }
            }
            // Controls from min(i, nbc) on are hidden: those past nbChannels and, in the grid
            // case, any left after all cells were filled; with nbc 0, i is still 0, so every
            // control is hidden.
            for(int l = Math.Min(i, nbc); l < gv.Count; l++) {
                if(gv[l] != null) {
                    gv[l].Enabled = false;
                    gv[l].Visible = false;
                }
            }
            // The pair returned is the visible curve count and the graph count, after that count
            // was forced to 1 for a selection or for OneGV.
            return (cnt, nbgv);
        }
    }
}
