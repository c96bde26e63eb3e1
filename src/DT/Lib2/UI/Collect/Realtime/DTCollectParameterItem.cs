/*
 * Draws one realtime parameter tile in the collect panel using the DTFrWPanelItem painting
 * helpers. OnPaint gets each image, colour and font through the parent, then paints the
 * background, the border and an inner padded rectangle. Only for view type 1 does it then draw the
 * picture and four text slots into that rectangle, before the foreground layer.
 */
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Drawing;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2;
using GALRALIX.Lib.MVP;
using static GALRALIX.DT.Lib2.UI.Layout.DTFrWPanelItem;
using GALRALIX.DT.Lib2.UI.Layout;
using System.Timers;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public class DTCollectParameterItem : DTFrWPanelItem
    {
        public string ParamName = "";
        public string Units = "";
        public DTCollectParameterItem() : base() { }
        public DTCollectParameterItem(int type, string c, string t) : base(type, c, t) { }
        /// <summary>
        /// ClickedShift is set to zero after base initialisation, so a clicked tile draws in place
        /// unless the shift is assigned again later.
        /// </summary>
        public override void AfterInitializeComponent()
        {
            base.AfterInitializeComponent();
            ClickedShift = new DSSize(0,0);
        }
        public override void OnPaint(DSGraphicsBase g, DSRectangle ClientRectangle, DTFrWPanelBase Parent)
        {
            // Size and location are copied from the rectangle the parent passes in, so the item's
            // bounds follow each paint call.
            this.Size = ClientRectangle.Size;
            this.Location = ClientRectangle.Location;
            
            DSImage backgroundImage = GetBackgroundImage(Parent);
            DSImage picture = GetPicture(Parent);
            DSColor backgroundColor = GetBackgroundColor(Parent);
            DSColor background1Color = GetBackground1Color(Parent);
            DSColor borderColor = GetBorderColor(Parent);
            DSColor textColor = GetTextColor(Parent);
            DSColor text1Color = GetText1Color(Parent);
            DSColor text2Color = GetText2Color(Parent);
            DSColor text3Color = GetText3Color(Parent);
            DSFont textFont = GetTextFont(Parent);
            DSFont text1Font = GetText1Font(Parent);
            DSFont text2Font = GetText2Font(Parent);
            DSFont text3Font = GetText3Font(Parent);

            OnPaintBackground(g, ClientRectangle, Parent, backgroundImage, backgroundColor, BackgroundImageMode);

            DSRectangle r = new DSRectangle(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height);

            // The border call takes r by ref and may narrow it; the padding step then insets what
            // is left, e.g. r at X 0 and 100 wide with ContentPadding.X 4 and X1 6 becomes X 4,
            // width 90.
            OnPaintBorder(g, ClientRectangle, ref r, Parent, borderColor, BorderSize, true);
            r = new DSRectangle(r.X + ContentPadding.X, r.Y + ContentPadding.Y, r.Width - ContentPadding.X1 - ContentPadding.X, r.Height - ContentPadding.Y1 - ContentPadding.Y);

            OnPaintBackground1(g, ClientRectangle, Parent, background1Color);
            // Other view types get only the background, the border and the foreground.
            if (ViewType == 1)
            {
                if (Clicked)
                {
                    r.X += ClickedShift.Width;
                    r.Y += ClickedShift.Height;
                }
                OnPaintPicture(g, ClientRectangle, ref r, Parent, picture, ContentAlignment.TopCenter, this.PictureAjustPadding);

                
                // Each text call also takes r by ref, so their order decides which slot is laid
                // out first; a null font or colour for a slot falls back to the main text font and
                // colour.
                OnPaint1Text(g, ClientRectangle, ref r, Parent, Text1, text1Font?? textFont, text1Color ?? textColor, Text1Align, Text1AjustPadding);
                OnPaint2Text(g, ClientRectangle, ref r, Parent, Text2, text2Font ?? textFont, text2Color ?? textColor, Text2Align, Text2AjustPadding);
                OnPaint3Text(g, ClientRectangle, ref r, Parent, Text3, text3Font ?? textFont,text3Color ?? textColor, Text3Align, Text3AjustPadding);
                OnPaintText(g, ClientRectangle, ref r, Parent, Text, textFont, textColor, TextAlign, TextAjustPadding);
            }
            OnPaintFrontground(g, ClientRectangle, Parent);
        }
    }

}
