/*
 * Keeps a panel of parameter tiles keyed by code and keeps their text in step with incoming
 * values. SetItemValue looks a tile up with GetItem, or creates, styles and adds one on first use,
 * then writes the value. SetItemValueIfExist only updates tiles that already exist, and removes a
 * tile when its value is null. Both set the inherited isInvalideRequire flag when a tile is added
 * or its shown value or comment changes. Both accept text that DTCollectParameterListWidget1 has
 * reformatted as name, value and units, so that format is not overwritten.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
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
public class DTCollectParameterListWidget:DTFrWPanelBase
{

 /// <summary>
 /// Fallback tile size used by DTCollectParameterListWidget1 when a caller passes 0; a 0 here falls
 /// through to that layout's built-in size.
 /// </summary>
 public double DefaultWidth = 0;
 public double DefaultHeight = 0;

 public DTCollectParameterListWidget()
 : base()
 {
 }

 public DTCollectParameterListWidget(int type)
 : base(type)
 {
 }


 protected override void Dispose(bool disposing)
 {
  base.Dispose(disposing);
 }


 public override async ValueTask OnPaint(DSPaintEventArgs e)
 {
  await base.OnPaint(e);  
 }


 public override void AfterInitializeComponent()
 {
  base.AfterInitializeComponent();
 }


#region 功能函数===============================================

 // 设置显示项
 public virtual DTCollectParameterItem SetItemValue(out bool isNew, string code, int type, int view_type, string param_name, string param_value = null, string units = null, string comment = null, int priority = 0)
 {




  isNew = false;

  // A null result means no tile exists yet for this code; the cast assumes every stored item is a
  // DTCollectParameterItem.
  DTCollectParameterItem item = (DTCollectParameterItem)GetItem(code);

  // 需创建
  if (item == null)
  {
   item = new DTCollectParameterItem(type, code, null);
   item.Code = code;

   item.ParamName = param_name;
   item.Units = units;
   item.Priority = priority;


   AddItem(item);

   item.Type = type;
   item.ViewType = view_type;
   isNew = true;
   



   // Type 1 keeps the value in Text with name, comment and units in Text1 to Text3; type 2 shows
   // only the value; other types get no text here.
   if (item.Type == 1)
   {
    item.Text = param_value;
    item.Text1 = param_name;
    item.Text2 = comment;
    item.Text3 = units;
   }
   else if (item.Type == 2)
   {
    item.Text = param_value;
   }


   item.BorderSize = new DSThickness(1, 1, 1, 1);
   item.BorderColor = DSColor.LightGray;
   item.TextFont = DSFont.UIFont19Bold;
   item.TextColor = DSColor.Black;
   // With no comment the value sits at the bottom; with one it moves to the middle, since the
   // comment (Text2) is drawn bottom-left.
   if ((comment ?? "") == "")
   {
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.BottomLeft;
   }
   else
   {
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.MiddleLeft;
   }
   item.Text1Font = DSFont.UIFont12;
   item.Text1Color = DSColor.Gray;
   item.Text1Align = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
   item.Text2Font = item.Text1Font;
   item.Text2Color = item.Text1Color;
   item.Text2Align = GALRALIX.Lib.Drawing.ContentAlignment.BottomLeft;
   item.Text3Font = item.Text1Font;
   item.Text3Color = item.Text1Color;
   item.Text3Align = GALRALIX.Lib.Drawing.ContentAlignment.TopRight;
   if (item.Type == 2)
   {
    item.TextFont = DSFont.UIFont13Bold;
    item.TextAlign = GALRALIX.Lib.Drawing.ContentAlignment.TopLeft;
   }
   else if (item.Type == 3)
   {
    item.BorderSize = new DSThickness(0, 0, 0, 0);
   }

   
   item.DesiredSize = new DSSize(-1, 40);


   isInvalideRequire = true;
  }



  // Runs for new and existing tiles. For type 1 the Text is only replaced when it matches none of
  // three forms: name "HR", value "72", units "bpm" accepts "72", "HR: 72bpm" and "72bpm", so a
  // tile already showing the combined form is left as is.
  if (item.Type == 1)
  {
   string s2 = param_value + units;
   if (param_name != "")s2 = param_name + ": " + s2;
   if (item.Text != param_value && item.Text != s2 && item.Text != param_value + units)
   {
    item.Text = param_value;
    isInvalideRequire = true;
   }
   // Text1 and Text3 are rewritten on every call without setting isInvalideRequire, so a change of
   // name or units alone does not raise the flag.
   item.Text1 = param_name;
   if (item.Text2 != comment)
   {
    item.Text2 = comment;
    isInvalideRequire = true;
   }
   item.Text3 = units;
  }
  else if (item.Type == 2)
  {
   if (item.Text != param_value)
   {
    item.Text = param_value;
    isInvalideRequire = true;
   }
  }


  return item;


 }

 // 设置显示项值
 public virtual DTCollectParameterItem SetItemValueIfExist(string code, string param_value, string comment = null)
 {
  // Passing null clears the parameter: the tile is removed and null returned.
  if (param_value == null)
  {
   RemoveItem(code);
   return null;
  } 
  DTCollectParameterItem item = (DTCollectParameterItem)GetItem(code);
  // Unknown codes are not created here; the method then returns null, as for a removed tile.
  if (item != null)
  {
   if (item.Type == 1)
   {
    // Uses the name and units stored at creation, since this method does not receive them.
    string s2 = param_value + item.Units;
    if (item.ParamName != "") s2 = item.ParamName + ": " + s2;
    if (item.Text != param_value && item.Text != s2 && item.Text != param_value + item.Units)
    {
     item.Text = param_value;
     isInvalideRequire = true;
    }
     if (item.Text2 != comment)
    {
     item.Text2 = comment;
     isInvalideRequire = true;
    }

   }
   else if (item.Type == 2)
   {
    if (item.Text != param_value)
    {
     item.Text = param_value;
     isInvalideRequire = true;
    }
   }

  }

  return item;
 }

#endregion


}
}
