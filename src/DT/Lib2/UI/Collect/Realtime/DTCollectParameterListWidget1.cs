/*
 * Extends the parameter panel with two settings, SkinIndex for a light or dark palette and
 * SkinDesign for one of several tile layouts, plus a heart-rate percentage calculation.
 * SetItemValue2 lets the base create or update a tile, restyles it only when it was just created,
 * then rewrites the text for layouts 2 and 3 on every call. SetSkin later swaps the fixed light
 * and dark colours of tiles already in NavItems. Because layout styling is applied once at
 * creation, tiles created before SkinDesign changes keep their earlier layout.
 */
using System;
using System.Runtime.CompilerServices;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.DB;
using GALRALIX.DT.Lib1.DO.Calib;
using GALRALIX.DT.Lib1.DO.DBImpad;
using GALRALIX.DT.Lib1.DO.DBImpad.Rqs;
using GALRALIX.DT.Lib1.DO.Data;
using GALRALIX.DT.Lib1.DO.DBImpad.Invite;
using GALRALIX.DT.Lib1.DO.Patient;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.User;
using GALRALIX.DT.Lib1.UBLib.DTUtils;
using GALRALIX.DT.Lib2.DTControls;
using GALRALIX.DT.Lib2.DTControls.UBDialog;
using GALRALIX.DT.Lib2.UI;
using GALRALIX.DT.Lib2.UI.Layout;
using GALRALIX.DT.Lib2.DTControls.Charts;
using Accord.Statistics.Filters;
using GALRALIX.DT.Lib2.DTControls.Peakboard.Notation.BarsNLines;
using GALRALIX.DT.Lib2.UI.DTCtrls4.ChartSP;
using GALRALIX.DT.Lib2.UI.DTCtrls4;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using Version.Plugin;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
public class DTCollectParameterListWidget1: DTCollectParameterListWidget
{
 /// <summary>
 /// 1 gives black text on white, 2 white text on black; SetSkin maps any value above 2 to 1.
 /// </summary>
 public int SkinIndex = 1;
 /// <summary>
 /// Layout applied to new tiles in SetItemValue2: 1, 2, 3, 4/5 (same apart from default height) and
 /// 6; other values keep the base fonts and size.
 /// </summary>
 public int SkinDesign = 1;

 public DTCollectParameterListWidget1()
 : base()
 {
 }



 // 设置显示项
 public void SetItemValue2(string code, int type, int view_type, string param_name, string param_value = null, string units = null, string comment = null, int priority = 0,
  DTChCatType ch_cattype = DTChCatType.Unknown, int ch_type1 = 0,
  double width = 0, double height = 0)
 {

  bool isNew=false;

  // isNew is true only when the base created the tile, so the styling below runs once per code and
  // later calls only update text.
  DTCollectParameterItem item = SetItemValue(out isNew, code, type, view_type, param_name, param_value, units, comment, priority);
  if (isNew && item != null)
  {

   item.BorderSize = new DSThickness(1, 1, 1, 1);
   if (SkinIndex == 2)
   {
    item.BorderColor = DSColor.DarkGray;
   }
   else
   {
    item.BorderColor = DSColor.LightGray;
   }
   if (SkinIndex == 2)
   {
    item.TextColor = DSColor.White;
   }
   else
   {
    item.TextColor = DSColor.Black;
   }
   if ((comment ?? "") == "")
   {
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.BottomLeft;
   }
   else
   {
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.MiddleLeft;
   }
   // With a channel category given, and outside layout 2, the value colour comes from
   // GetChannelColor, passing 5 for the dark skin and 1 for the light skin.
   if ((int)ch_cattype > 0 && SkinDesign != 2)
   {
    if (SkinIndex == 2)
    {
     item.TextColor = GetDTUtils().GetChannelColor(ch_cattype, ch_type1, 5);
    }
    else
    {
     item.TextColor = GetDTUtils().GetChannelColor(ch_cattype, ch_type1, 1);
    }
    // A red or ARGB(50, 192, 0, 0) channel colour is replaced by the plain skin text colour.
    if (item.TextColor == DSColor.Red || item.TextColor == DSColor.FromArgb(50, 192, 0, 0))
    {
     if (SkinIndex == 2)
     {
      item.TextColor = DSColor.White;
     }
     else
     {
      item.TextColor = DSColor.Black;
     }
    }

   }


   if (SkinDesign == 1)
   {
    item.TextFont = DSFont.UIFont26Bold;
    
    item.Text1Font = DSFont.UIFont11;
    if (SkinIndex == 2)
    {
     item.Text1Color = DSColor.LightGray;
    }
    else
    {
     item.Text1Color = DSColor.Gray;
    }
    item.Text1Align = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    item.Text2Font = item.Text1Font;
    if (SkinIndex == 2)
    {
     item.Text2Color = DSColor.LightGray;
    }
    else
    {
     item.Text2Color = DSColor.Gray;
    }
    item.Text2Align = GALRALIX.Lib.Drawing.ContentAlignment.BottomLeft;
    item.Text3Font = item.Text1Font;
    if (SkinIndex == 2)
    {
     item.Text3Color = DSColor.LightGray;
    }
    else
    {
     item.Text3Color = DSColor.Gray;
    }
    item.Text3Align = GALRALIX.Lib.Drawing.ContentAlignment.TopRight;
    if (item.Type == 2)
    {
     item.TextFont = DSFont.UIFont13Bold;
     item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    }
    else if (item.Type == 3)
    {
     item.BorderSize = new DSThickness(0, 0, 0, 0);
     // Type 3 tiles with no given height are 10 high in this layout.
     if (height == 0) height = 10;
    }
    // Size falls back in order: argument, DefaultWidth/DefaultHeight, then the layout constant.
    // With width and height 0 and both defaults 0, a type 1 tile here gets DSSize(-1, 45).
    if (width == 0) width = DefaultWidth;
    if (height == 0) height = DefaultHeight;
    if (width == 0) width = -1;
    if (height == 0) height = 45;
    item.DesiredSize = new DSSize(width, height);
   }
   else if (SkinDesign == 2)
   {
    // Compact single-line layout: small value font and a background set by skin; its text is
    // rebuilt after this block.
    item.ContentPadding = new DSThickness(3, 0, 3, 0);
    item.ContentItemsSpace = new DSSize(3, 1 );
    item.TextFont = DSFont.UIFont12;
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    if (SkinIndex == 2)
    {
     item.BackgroundColor = DSColor.Black;
    }
    else
    {
     item.BackgroundColor = DSColor.White;
    }
    if (item.Type == 2)
    {
     item.TextFont = DSFont.UIFont12;
     item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    }
    else if (item.Type == 3)
    {
     item.BorderSize = new DSThickness(0, 0, 0, 0);
     if (height == 0) height = 0;
    }
    if (width == 0) width = DefaultWidth;
    if (height == 0) height = DefaultHeight;
    if (width == 0) width = -2;
    if (height == 0) height = 18;
    item.DesiredSize = new DSSize(width, height);

   }
   else if (SkinDesign == 3)
   {
    // Right-aligned value with name and units stacked in Text1, which is filled after this block.
    item.ContentPadding = new DSThickness(2, 0, 2, 0);
    item.ContentItemsSpace = new DSSize(2, 1);
    item.TextFont = DSFont.UIFont14;
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopRight;
    if (SkinIndex == 2)
    {
     item.BackgroundColor = DSColor.Black;
    }
    else
    {
     item.BackgroundColor = DSColor.White;
    }
    item.Text1Font = DSFont.UIFont8;
    if (SkinIndex == 2)
    {
     item.Text1Color = DSColor.LightGray;
    }
    else
    {
     item.Text1Color = DSColor.Gray;
    }
    item.Text1Align = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    if (item.Type == 2)
    {
     item.TextFont = DSFont.UIFont11;
     item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    }
    else if (item.Type == 3)
    {
     item.BorderSize = new DSThickness(0, 0, 0, 0);
     if (height == 0) height = 0;
    }
    if (width == 0) width = DefaultWidth;
    if (height == 0) height = DefaultHeight;
    if (width == 0) width = -2;
    if (height == 0) height = 19;
    item.DesiredSize = new DSSize(width, height);
   }
   else if (SkinDesign == 4 || SkinDesign == 5)
   {
    // Layouts 4 and 5 differ only in default height: 24 for 4 and 22 for 5 when no other height is
    // given.
    item.ContentPadding = new DSThickness(3, 0, 3, 0);
    item.ContentItemsSpace = new DSSize(3, 1);
    item.TextFont = DSFont.UIFont21Bold;
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.MiddleRight;
    if (SkinIndex == 2)
    {
     item.BackgroundColor = DSColor.Black;
    }
    else
    {
     item.BackgroundColor = DSColor.White;
    }
    item.Text1Font = DSFont.UIFont10;
    if (SkinIndex == 2)
    {
     item.Text1Color = DSColor.LightGray;
    }
    else
    {
     item.Text1Color = DSColor.Gray;
    }
    item.Text1Align = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    item.Text2Font = item.Text1Font;
    if (SkinIndex == 2)
    {
     item.Text2Color = DSColor.LightGray;
    }
    else
    {
     item.Text2Color = DSColor.Gray;
    }
    item.Text2Align = GALRALIX.Lib.Drawing.ContentAlignment.TopRight;
    item.Text3Font = item.Text1Font;
    if (SkinIndex == 2)
    {
     item.Text3Color = DSColor.LightGray;
    }
    else
    {
     item.Text3Color = DSColor.Gray;
    }
    item.Text3Align = GALRALIX.Lib.Drawing.ContentAlignment.BottomLeft;
    if (item.Type == 2)
    {
     item.TextFont = DSFont.UIFont12;
     item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    }
    else if (item.Type == 3)
    {
     item.BorderSize = new DSThickness(0, 0, 0, 0);
     if (height == 0) height = 0;
    }
    if (width == 0) width = DefaultWidth;
    if (height == 0) height = DefaultHeight;
    if (width == 0) width = -2;
    if (height == 0 && SkinDesign == 4) height = 24;
    if (height == 0) height = 22;
    item.DesiredSize = new DSSize(width, height);
   
   }
   else if (SkinDesign == 6)
   {
    // Same as layouts 4 and 5 except the default width is -1 instead of -2.
    item.ContentPadding = new DSThickness(3, 0, 3, 0);
    item.ContentItemsSpace = new DSSize(3, 1);
    item.TextFont = DSFont.UIFont21Bold;
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.MiddleRight;
    if (SkinIndex == 2)
    {
     item.BackgroundColor = DSColor.Black;
    }
    else
    {
     item.BackgroundColor = DSColor.White;
    }
    item.Text1Font = DSFont.UIFont10;
    if (SkinIndex == 2)
    {
     item.Text1Color = DSColor.LightGray;
    }
    else
    {
     item.Text1Color = DSColor.Gray;
    }
    item.Text1Align = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    item.Text2Font = item.Text1Font;
    if (SkinIndex == 2)
    {
     item.Text2Color = DSColor.LightGray;
    }
    else
    {
     item.Text2Color = DSColor.Gray;
    }
    item.Text2Align = GALRALIX.Lib.Drawing.ContentAlignment.TopRight;
    item.Text3Font = item.Text1Font;
    if (SkinIndex == 2)
    {
     item.Text3Color = DSColor.LightGray;
    }
    else
    {
     item.Text3Color = DSColor.Gray;
    }
    item.Text3Align = GALRALIX.Lib.Drawing.ContentAlignment.BottomLeft;
    if (item.Type == 2)
    {
     item.TextFont = DSFont.UIFont12;
     item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
    }
    else if (item.Type == 3)
    {
     item.BorderSize = new DSThickness(0, 0, 0, 0);
     if (height == 0) height = 0;
    }
    if (width == 0) width = DefaultWidth;
    if (height == 0) height = DefaultHeight;
    if (width == 0) width = -1;
    if (height == 0) height = 22;
    item.DesiredSize = new DSSize(width, height);

   }

  }
  // Runs on every call, not only for new tiles: layout 2 shows name, value and units as one
  // string, so "HR", "72", "bpm" gives "HR: 72bpm", and Text1 to Text3 are cleared. The base
  // method accepts this form as a match and so does not reset it to the bare value.
  if (SkinDesign == 2 && item!=null)
  {

   if (item.Type == 1)
   {
    string s2 = param_value + units;
    if (param_name != "") s2 = param_name + ": " + s2;
    item.Text = s2;
    if (item.Text != param_value && item.Text != s2 && item.Text != param_value + units)
    {
     item.Text = s2;
     isInvalideRequire = true;
    }
    item.Text1 = "";
    item.Text2 = "";
    item.Text3 = "";
   }

  }
  // Layout 3 stacks name and units in Text1: "Heart Rate" with "bpm" becomes "Heart\r\nRate bpm",
  // and "HR" becomes "HR\r\nbpm". A space only at index 0 counts as no space.
  if (SkinDesign == 3 && item != null)
  {

   if (item.Type == 1)
   {
    if(param_name.IndexOf(' ')>0)
    {
     item.Text1 = param_name.Replace(" ", "\r\n") + " " + units;
    }
    else
    {
     item.Text1 = param_name + "\r\n" + units;
    }
    item.Text2 = "";
    item.Text3 = "";
   }

  }


 }


 // 设置显示项值
 public override DTCollectParameterItem SetItemValueIfExist(string code, string param_value, string comment = null)
 {

  // For a null value the base removes the tile and returns null, so the layout 2 rewrite is
  // skipped.
  DTCollectParameterItem item=base.SetItemValueIfExist(code, param_value, comment);
  if (SkinDesign == 2 && item != null)
  {

   if (item.Type == 1)
   {
    string s2 = param_value + item.Units;
    if (item.ParamName != "") s2 = item.ParamName + ": " + s2;
    // Rebuilds the combined layout 2 string from the stored name and units; Text2 is cleared, so a
    // comment passed here is not shown.
    item.Text = s2;
    if (item.Text != param_value && item.Text != s2 && item.Text != param_value + item.Units)
    {
     item.Text = s2;
     isInvalideRequire = true;
    }
    item.Text2 = "";
   }

  }
  return item;
 }



#region 外部计算算法==================================

 /// <summary>
 /// Missing patient data falls back to weight 60, height 165, sex 1, and age from the birth year or
 /// else 35. hrMax comes from the patient when at least 120, otherwise from GetHRmax, and finally
 /// 180.
 /// </summary>
 public double GetVO2MaxP(double rr, DTPatientInfo patientinfo)
 {
  int traininglevel = patientinfo.traininglevel;
  int weight = (int)patientinfo.weight; if (weight < 20) weight = 60;
  int height = (int)patientinfo.height; if (height < 100) height = 165;

  int sex = patientinfo.sex; if (sex <= 0) sex = 1;
  int age = patientinfo.age; if (age <= 0 && patientinfo.birhtDate != null && patientinfo.birhtDate.Year > 1920)age = DateTime.Now.Year - patientinfo.birhtDate.Year;
  if (age <= 0) age = 35;

  int hrMax = patientinfo.hr_max; if (hrMax < 120) hrMax = GetHRmax(age, sex, traininglevel, weight, height);
  if (hrMax < 120) hrMax = 180;

  // If rr is in milliseconds, 60*1000/rr is a rate per minute, returned as a percentage of hrMax:
  // rr 750 gives 80, and with hrMax 180 the result is about 44.4.
  double vo2max = 60 * 1000.0 / rr / (double)hrMax * 100;
  return vo2max;

 }

 /// <summary>
 /// Age-based maximum heart rate, truncated to int. Training level 5 or above uses one formula for
 /// sex 2 and another for every other value; lower levels use a single formula. Age 35 gives 182
 /// (level 5, sex 1), 177 (level 5, sex 2) or 183 (below level 5).
 /// </summary>
 protected int GetHRmax(int age, int sex, int traininglevel, int weight, int height)
 {
  int hrMax = 0;
  if (traininglevel >= 5)
  {
   if (sex != 2)
   {
    hrMax = (int)(202 - 0.55 * age);
   }
   else
   {
    hrMax = (int)(216 - 1.09 * age);

   }

  }
  else
  {
   hrMax = (int)(206.9 - 0.67 * age);
  }
  return hrMax;
 }


#endregion



 /// <summary>
 /// Swaps only exact palette colours on existing tiles, so channel colours and other custom colours
 /// are kept. Values above 2 become 1; values below 1 are stored but change no colours and only
 /// trigger the repaint.
 /// </summary>
 public virtual void SetSkin(int skinIndex)
 {
  if (skinIndex > 2) skinIndex = 1;
  SkinIndex = skinIndex;
  if (SkinIndex == 1)
  {
   if (NavItems != null)
   {
    for (int i = 0; i < NavItems.Count; i++)
    {
     if (NavItems[i] != null && NavItems[i] is DTCollectParameterItem)
     {
      DTCollectParameterItem item = (DTCollectParameterItem)NavItems[i];

      // Dark-to-light mapping: black background to white, dark grey border to light grey, white
      // text to black and light grey text to grey; the branch below is its exact inverse.
      if (item.BackgroundColor == DSColor.Black)
      {
       item.BackgroundColor = DSColor.White;
      }

      if (item.BorderColor == DSColor.DarkGray)
      {
       item.BorderColor = DSColor.LightGray;
      }
      if (item.TextColor == DSColor.White)
      {
       item.TextColor = DSColor.Black;
      }
      else if (item.TextColor == DSColor.LightGray)
      {
       item.TextColor = DSColor.Gray;
      }
      if (item.Text1Color == DSColor.White)
      {
       item.Text1Color = DSColor.Black;
      }
      else if (item.Text1Color == DSColor.LightGray)
      {
       item.Text1Color = DSColor.Gray;
      }
      if (item.Text2Color == DSColor.White)
      {
       item.Text2Color = DSColor.Black;
      }
      else if (item.Text2Color == DSColor.LightGray)
      {
       item.Text2Color = DSColor.Gray;
      }
      if (item.Text3Color == DSColor.White)
      {
       item.Text3Color = DSColor.Black;
      }
      else if (item.Text3Color == DSColor.LightGray)
      {
       item.Text3Color = DSColor.Gray;
      }

     }
    }

   }
   BackColor = DSColor.White;
  }
  else if (SkinIndex == 2)
  {

   if (NavItems != null)
   {
    for (int i = 0; i < NavItems.Count; i++)
    {
     if (NavItems[i] != null && NavItems[i] is DTCollectParameterItem)
     {
      DTCollectParameterItem item = (DTCollectParameterItem)NavItems[i];

      if (item.BackgroundColor == DSColor.White)
      {
       item.BackgroundColor = DSColor.Black;
      }

      if (item.BorderColor == DSColor.LightGray)
      {
       item.BorderColor = DSColor.DarkGray;
      }
      if (item.TextColor == DSColor.Black)
      {
       item.TextColor = DSColor.White;
      }
      else if (item.TextColor == DSColor.Gray)
      {
       item.TextColor = DSColor.LightGray;
      }
      if (item.Text1Color == DSColor.Black)
      {
       item.Text1Color = DSColor.White;
      }
      else if (item.Text1Color == DSColor.Gray)
      {
       item.Text1Color = DSColor.LightGray;
      }
      if (item.Text2Color == DSColor.Black)
      {
       item.Text2Color = DSColor.White;
      }
      else if (item.Text2Color == DSColor.Gray)
      {
       item.Text2Color = DSColor.LightGray;
      }
      if (item.Text3Color == DSColor.Black)
      {
       item.Text3Color = DSColor.White;
      }
      else if (item.Text3Color == DSColor.Gray)
      {
       item.Text3Color = DSColor.LightGray;
      }
     }
    }

   }
   BackColor = DSColor.Black;
  }
  Invalidate(true);
 }
}
}
