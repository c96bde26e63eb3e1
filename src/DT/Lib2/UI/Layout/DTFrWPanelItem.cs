/*
 * Describes one item drawn inside a DTFrWPanelBase: it holds the item's layout, state and
 * per-state look, works out which image, color and font apply, paints itself and measures its
 * content. Any value this item leaves null falls back to the parent's DefaultItem, and a disabled
 * parent also makes the item count as disabled. OnPaint first resolves every look value through
 * the Get* methods. It then paints the background, the border, a Background1 hook and, for
 * ViewType 1, the picture and four texts in a fixed order. Each of these can carve its own space
 * out of one shared content rectangle. Click, right-click and focus handlers are kept in delegate
 * fields and raised through the public On*Changed methods.
 */
using GALRALIX.Lib.Drawing;
using System;

namespace GALRALIX.DT.Lib2.UI.Layout
{
    /// <summary>
    /// Every setting is a public field or a virtual member, so a subclass can replace any
    /// resolution or painting step. The Get* methods read state through the virtual Enabled,
    /// Clicked, Selected and Focused properties, not the lower-case backing fields, so overriding a
    /// property changes which appearance is picked.
    /// </summary>
    public class DTFrWPanelItem
    {
        public int Priority = 0;

        //Object
        public object o = null;
        public object o1 = null;

        //Location and Size
        public DSPoint Location = new DSPoint(0, 0);
        /// <summary>
        /// OnPaint overwrites Location and Size with the rectangle it is given. After a paint they
        /// hold the last painted area, which is what Rectangle returns.
        /// </summary>
        public DSSize Size = new DSSize(0,0);
        /// <summary>
        /// DesiredLocation and DesiredSize are read and written here only through DesiredRectangle
        /// and by Dispose; painting and measuring never touch them.
        /// </summary>
        public DSPoint DesiredLocation = new DSPoint(0, 0);
        public DSSize DesiredSize = new DSSize(0, 0);
        public int SizeType = 1;

        //CONTROL
        public int Type = 1;
        /// <summary>
        /// OnPaint draws the picture and the four texts only when ViewType is 1. For any other
        /// value it paints just the background, the border and the two hook methods.
        /// </summary>
        public int ViewType = 1;
        public int Skin = 1;
        public string Code = "";

        //ClickedShift
        public DSSize ClickedShift = new DSSize(1, 1);

        //State
        public bool visible = true, enabled = true, selected = false, focused = false, clicked = false;

        //Background
        public int BackgroundImageMode = 1;
        /// <summary>
        /// An image found at any level of GetBackgroundImage's chain wins over every background
        /// color, because OnPaintBackground checks the image first.
        /// </summary>
        public DSImage BackgroundImage = null;
        public DSImage BackgroundImageDisabled = null;
        public DSImage BackgroundImageSelected = null;
        public DSImage BackgroundImageFocused = null;
        public DSImage BackgroundImageClicked = null;
        /// <summary>
        /// A *Disabled, *Selected, *Focused or *Clicked variant replaces the plain color only while
        /// that state holds. When several states hold at once, GetColor decides the order. A plain
        /// color set on this item beats every state color on the parent's DefaultItem.
        /// </summary>
        public DSColor BackgroundColor = null;
        public DSColor BackgroundColorDisabled = null;
        public DSColor BackgroundColorSelected = null;
        public DSColor BackgroundColorFocused = null;
        public DSColor BackgroundColorClicked = null;
        /// <summary>
        /// Background1 colors are resolved like the others and handed to OnPaintBackground1, whose
        /// base body draws nothing.
        /// </summary>
        public DSColor Background1Color = null;
        public DSColor Background1ColorDisabled = null;
        public DSColor Background1ColorSelected = null;
        public DSColor Background1ColorFocused = null;
        public DSColor Background1ColorClicked = null;
        /// <summary>
        /// X is the left inset, Y the top, X1 the right and Y1 the bottom, matching how OnPaint and
        /// GetContentSize apply them. GetContentSize and OnPaint read this field with no null
        /// check, so it must stay non-null while the item is measured or painted.
        /// </summary>
        public DSThickness ContentPadding = new DSThickness(3,3,3,3);
        /// <summary>
        /// Width is the horizontal gap and Height the vertical gap that DoAjustPadding adds after
        /// an item when it shrinks the content rectangle. GetContentSize also adds the width once
        /// after the picture.
        /// </summary>
        public DSSize ContentItemsSpace = new DSSize(3, 3);

        //BorderSize
        public DSThickness BorderSize = null;
        /// <summary>
        /// A border is painted, and takes space from the painted content, only when BorderSize has
        /// a positive side and the resolved border color is non-null and not DSColor.Empty.
        /// </summary>
        public DSColor BorderColor = null;
        public DSColor BorderColorDisabled = null;
        public DSColor BorderColorSelected = null;
        public DSColor BorderColorFocused = null;
        public DSColor BorderColorClicked = null;

        //Pictrure
        public DSImage Picture = null;
        public DSImage PictureDisabled = null;
        public DSImage PictureSelected = null;
        public DSImage PictureFocused = null;
        public DSImage PictureClicked = null;
        /// <summary>
        /// When true, the space the picture fills, plus ContentItemsSpace, is removed from the
        /// content rectangle, so the texts painted after it lay out beside or below it.
        /// </summary>
        public bool PictureAjustPadding = false;
        /// <summary>
        /// OnPaintPicture always places the picture by this field. It puts PictureAlign in place of
        /// the alignment argument it receives.
        /// </summary>
        public ContentAlignment PictureAlign = ContentAlignment.MiddleLeft;

        //Text
        public DSFont TextFont = null;
        public DSColor TextColor = null;
        public DSColor TextColorDisabled = null;
        public DSColor TextColorSelected = null;
        public DSColor TextColorFocused = null;
        public DSColor TextColorClicked = null;
        /// <summary>
        /// The main text is drawn and measured only when it is non-null, not empty, and a font
        /// resolves for it.
        /// </summary>
        public string Text = null;
        public bool TextAjustPadding = false;
        public ContentAlignment TextAlign = ContentAlignment.MiddleLeft;

        /// <summary>
        /// When Text1's font or color resolves to null, OnPaint passes the main text's resolved
        /// font or color instead. Text2 and Text3 fall back the same way.
        /// </summary>
        public DSFont Text1Font = null;
        public DSColor Text1Color = null;
        public DSColor Text1ColorDisabled = null;
        public DSColor Text1ColorSelected = null;
        public DSColor Text1ColorFocused = null;
        public DSColor Text1ColorClicked = null;
        public string Text1 = null;
        public ContentAlignment Text1Align = ContentAlignment.MiddleLeft;
        public bool Text1AjustPadding = false;

        public DSFont Text2Font = null;
        public DSColor Text2Color = null;
        public DSColor Text2ColorDisabled = null;
        public DSColor Text2ColorSelected = null;
        public DSColor Text2ColorFocused = null;
        public DSColor Text2ColorClicked = null;
        public string Text2 = null;
        /// <summary>
        /// Text2 defaults to the bottom-left corner and Text3 to the top-right corner, so with
        /// default settings the extra texts sit apart from the middle-left main text.
        /// </summary>
        public ContentAlignment Text2Align = ContentAlignment.BottomLeft;
        public bool Text2AjustPadding = false;

        public DSFont Text3Font = null;
        public DSColor Text3Color = null;
        public DSColor Text3ColorDisabled = null;
        public DSColor Text3ColorSelected = null;
        public DSColor Text3ColorFocused = null;
        public DSColor Text3ColorClicked = null;
        public string Text3 = null;
        public ContentAlignment Text3Align = ContentAlignment.TopRight;
        public bool Text3AjustPadding = false;

        /// <summary>
        /// These are the backing delegates for the ClickChanged, RightClickChanged and
        /// FocusedChanged events. Dispose sets them to null, which drops every subscriber.
        /// </summary>
        protected EventHandler onClick;
        protected EventHandler onRightClick;
        protected EventHandler onFocused;

        public DTFrWPanelItem()
        {
            // Field initializers have already run here. Each constructor calls
            // AfterInitializeComponent last, after it assigns its arguments.
            AfterInitializeComponent();
        }

        /// <summary>
        /// Sets Type, Code and Text from the arguments, in that order; every other setting keeps
        /// its field default.
        /// </summary>
        public DTFrWPanelItem(int type, string c, string t)
        {
            Type = type;
            Code = c;
            Text = t;
            AfterInitializeComponent();
        }

        public DTFrWPanelItem(int type, int viewType, int skin, string c, string t)
        {
            Type = type;
            ViewType = viewType;
            Skin = skin;
            Code = c;
            Text = t;
            AfterInitializeComponent();
        }

        /// <summary>
        /// Sets the event delegates and every reference-typed setting to null; the ints, bools and
        /// alignments keep their values. GetContentSize dereferences ContentPadding, and OnPaint
        /// also dereferences ClickedShift and Location, so the item must not be measured or painted
        /// after this call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            onClick = null;
            onRightClick = null;
            onFocused = null;

            Location = null;
            Size = null;
            DesiredLocation = null;
            DesiredSize = null;
            Code = null;
            o = null;
            o1 = null;
            ClickedShift = null;
            BackgroundImage = null;
            BackgroundImageDisabled = null;
            BackgroundImageSelected = null;
            BackgroundImageFocused = null;
            BackgroundImageClicked = null;
            Picture = null;
            PictureDisabled = null;
            PictureSelected = null;
            PictureFocused = null;
            PictureClicked = null;
            BackgroundColor = null;
            BackgroundColorDisabled = null;
            BackgroundColorSelected = null;
            BackgroundColorFocused = null;
            BackgroundColorClicked = null;
            Background1Color = null;
            Background1ColorDisabled = null;
            Background1ColorSelected = null;
            Background1ColorFocused = null;
            Background1ColorClicked = null;
            ContentPadding = null;
            ContentItemsSpace = null;
            BorderSize = null;
            BorderColor = null;
            BorderColorDisabled = null;
            BorderColorSelected = null;
            BorderColorFocused = null;
            BorderColorClicked = null;
            TextFont = null;
            TextColor = null;
            TextColorDisabled = null;
            TextColorSelected = null;
            TextColorFocused = null;
            TextColorClicked = null;
            Text = null;
            Text1Font = null;
            Text1Color = null;
            Text1ColorDisabled = null;
            Text1ColorSelected = null;
            Text1ColorFocused = null;
            Text1ColorClicked = null;
            Text1 = null;
            Text2Font = null;
            Text2Color = null;
            Text2ColorDisabled = null;
            Text2ColorSelected = null;
            Text2ColorFocused = null;
            Text2ColorClicked = null;
            Text2 = null;
            Text3Font = null;
            Text3Color = null;
            Text3ColorDisabled = null;
            Text3ColorSelected = null;
            Text3ColorFocused = null;
            Text3ColorClicked = null;
            Text3 = null;
        }

        /// <summary>
        /// Runs Dispose(true).
        /// </summary>
        public virtual void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Empty hook run at the end of every constructor. Because C# dispatches a virtual call
        /// from a base constructor, an override here runs before the body of a derived class's
        /// constructor.
        /// </summary>
        public virtual void AfterInitializeComponent()
        {

        }

        /// <summary>
        /// Sums the sizes from this item's own fields only; it does not use the DefaultItem
        /// fallbacks that painting uses. Example: BorderSize 1 on all sides, padding 3, a 16x16
        /// Picture, space 3 and text measured 40 wide give w = 2 + 6 + 16 + 3 + 40 = 67 and h = 2 +
        /// 6 + 16 = 24.
        /// </summary>
        public virtual DSSize GetContentSize(DSGraphicsBase g, DTFrWPanelBase Parent)
        {
            double w = 0, h = 0;
            // A null BorderSize adds nothing in either direction.
            if (BorderSize != null) w += BorderSize.X + BorderSize.X1;
            w += ContentPadding.X + ContentPadding.X1;
            if (BorderSize != null) h += BorderSize.Y + BorderSize.Y1;
            h += ContentPadding.Y + ContentPadding.Y1;
            if (Picture != null)
            {
                // The picture adds its width and one horizontal item gap, but only its own height,
                // because it is the one item that adds height.
                w += Picture.Width + ContentItemsSpace.Width;
                h += Picture.Height;
            }
            // Text adds only to the width. The height comes from the border, the padding and the
            // picture alone.
            if (Text != null && Text != "" && TextFont != null)
            {
                DSSize size = g.MeasureString(Text, TextFont);
                w += size.Width;
            }
            return new DSSize(w, h);
        }

        /// <summary>
        /// Returns the first non-null image in this order. If the item or its parent is disabled,
        /// it tries the disabled image, then the plain one. Next come the clicked, selected and
        /// focused images, each only while that state holds, and then the plain image. If all of
        /// these are null and the parent has a DefaultItem, the same chain is repeated on
        /// DefaultItem's images, still using this item's state.
        /// </summary>
        public virtual DSImage GetBackgroundImage(DTFrWPanelBase Parent)
        {
            DSImage ret = null;
            if (ret == null) { if ((!this.Enabled) || ((Parent != null) && (!Parent.Enabled))) ret = this.BackgroundImageDisabled; }
            // When both disabled images are null, a disabled item carries on into the clicked,
            // selected and focused checks below.
            if (ret == null) { if ((!this.Enabled) || ((Parent != null) && (!Parent.Enabled))) ret = this.BackgroundImage; }
            if (ret == null) { if (Clicked) ret = this.BackgroundImageClicked; }
            if (ret == null) { if (Selected) ret = this.BackgroundImageSelected; }
            if (ret == null) { if (Focused) ret = this.BackgroundImageFocused; }
            if (ret == null) { ret = this.BackgroundImage; }
            // The fallback is reached only if every image of this item is null. So an item that
            // sets just BackgroundImage shows it even while clicked, and DefaultItem's
            // BackgroundImageClicked is never used for it.
            if (Parent != null)
                if (Parent.DefaultItem != null)
                {
                    if (ret == null) { if ((!this.Enabled) || (!Parent.Enabled)) ret = Parent.DefaultItem.BackgroundImageDisabled; }
                    if (ret == null) { if ((!this.Enabled) || (!Parent.Enabled)) ret = Parent.DefaultItem.BackgroundImage; }
                    if (ret == null) { if (Clicked) ret = Parent.DefaultItem.BackgroundImageClicked; }
                    if (ret == null) { if (Selected) ret = Parent.DefaultItem.BackgroundImageSelected; }
                    if (ret == null) { if (Focused) ret = Parent.DefaultItem.BackgroundImageFocused; }
                    if (ret == null) { ret = Parent.DefaultItem.BackgroundImage; }
                }
            return ret;
        }

        /// <summary>
        /// Uses the same order and DefaultItem fallback as GetBackgroundImage, applied to the
        /// Picture fields.
        /// </summary>
        public virtual DSImage GetPicture(DTFrWPanelBase Parent)
        {
            DSImage ret = null;
            if (ret == null) { if ((!this.Enabled) || ((Parent != null) && (!Parent.Enabled))) ret = this.PictureDisabled; }
            if (ret == null) { if ((!this.Enabled) || ((Parent != null) && (!Parent.Enabled))) ret = this.Picture; }
            if (ret == null) { if (Clicked) ret = this.PictureClicked; }
            if (ret == null) { if (Selected) ret = this.PictureSelected; }
            if (ret == null) { if (Focused) ret = this.PictureFocused; }
            if (ret == null) { ret = this.Picture; }
            if (Parent != null)
                if (Parent.DefaultItem != null)
                {
                    if (ret == null) { if ((!this.Enabled) || (!Parent.Enabled)) ret = Parent.DefaultItem.PictureDisabled; }
                    if (ret == null) { if ((!this.Enabled) || (!Parent.Enabled)) ret = Parent.DefaultItem.Picture; }
                    if (ret == null) { if (Clicked) ret = Parent.DefaultItem.PictureClicked; }
                    if (ret == null) { if (Selected) ret = Parent.DefaultItem.PictureSelected; }
                    if (ret == null) { if (Focused) ret = Parent.DefaultItem.PictureFocused; }
                    if (ret == null) { ret = Parent.DefaultItem.Picture; }
                }
            return ret;
        }

        /// <summary>
        /// Runs GetColor on this item's five background colors. Only if that gives null does it run
        /// GetColor on DefaultItem's five, judged by this item's state. So this item's plain
        /// BackgroundColor hides every state color of DefaultItem. GetBackground1Color,
        /// GetBorderColor and the text color getters below follow the same two steps.
        /// </summary>
        public virtual DSColor GetBackgroundColor(DTFrWPanelBase Parent)
        {
            DSColor ret = null;
            if (ret == null) { ret = this.GetColor(Parent, this.BackgroundColor, this.BackgroundColorDisabled, this.BackgroundColorSelected, this.BackgroundColorFocused, this.BackgroundColorClicked); }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = this.GetColor(Parent, Parent.DefaultItem.BackgroundColor, Parent.DefaultItem.BackgroundColorDisabled, Parent.DefaultItem.BackgroundColorSelected, Parent.DefaultItem.BackgroundColorFocused, Parent.DefaultItem.BackgroundColorClicked);
            return ret;
        }

        public virtual DSColor GetBackground1Color(DTFrWPanelBase Parent)
        {
            DSColor ret = null;
            if (ret == null) { ret = this.GetColor(Parent, this.Background1Color, this.Background1ColorDisabled, this.Background1ColorSelected, this.Background1ColorFocused, this.Background1ColorClicked); }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = this.GetColor(Parent, Parent.DefaultItem.Background1Color, Parent.DefaultItem.Background1ColorDisabled, Parent.DefaultItem.Background1ColorSelected, Parent.DefaultItem.Background1ColorFocused, Parent.DefaultItem.Background1ColorClicked);
            return ret;
        }

        public virtual DSColor GetBorderColor(DTFrWPanelBase Parent)
        {
            DSColor ret = null;
            if (ret == null) { ret = this.GetColor(Parent, this.BorderColor, this.BorderColorDisabled, this.BorderColorSelected, this.BorderColorFocused, this.BorderColorClicked); }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null) ret = this.GetColor(Parent, Parent.DefaultItem.BorderColor, Parent.DefaultItem.BorderColorDisabled, Parent.DefaultItem.BorderColorSelected, Parent.DefaultItem.BorderColorFocused, Parent.DefaultItem.BorderColorClicked);
            return ret;
        }

        public virtual DSColor GetTextColor(DTFrWPanelBase Parent)
        {
            DSColor ret = null;
            if (ret == null) { ret = this.GetColor(Parent, this.TextColor, this.TextColorDisabled, this.TextColorSelected, this.TextColorFocused, this.TextColorClicked); }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = this.GetColor(Parent, Parent.DefaultItem.TextColor, Parent.DefaultItem.TextColorDisabled, Parent.DefaultItem.TextColorSelected, Parent.DefaultItem.TextColorFocused, Parent.DefaultItem.TextColorClicked);
            return ret;
        }

        public virtual DSColor GetText1Color(DTFrWPanelBase Parent)
        {
            DSColor ret = null;
            if (ret == null) { ret = this.GetColor(Parent, this.Text1Color, this.Text1ColorDisabled, this.Text1ColorSelected, this.Text1ColorFocused, this.Text1ColorClicked); }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = this.GetColor(Parent, Parent.DefaultItem.Text1Color, Parent.DefaultItem.Text1ColorDisabled, Parent.DefaultItem.Text1ColorSelected, Parent.DefaultItem.Text1ColorFocused, Parent.DefaultItem.Text1ColorClicked);
            return ret;
        }

        public virtual DSColor GetText2Color(DTFrWPanelBase Parent)
        {
            DSColor ret = null;
            if (ret == null) { ret = this.GetColor(Parent, this.Text2Color, this.Text2ColorDisabled, this.Text2ColorSelected, this.Text2ColorFocused, this.Text2ColorClicked); }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = this.GetColor(Parent, Parent.DefaultItem.Text2Color, Parent.DefaultItem.Text2ColorDisabled, Parent.DefaultItem.Text2ColorSelected, Parent.DefaultItem.Text2ColorFocused, Parent.DefaultItem.Text2ColorClicked);
            return ret;
        }

        public virtual DSColor GetText3Color(DTFrWPanelBase Parent)
        {
            DSColor ret = null;
            if (ret == null) { ret = this.GetColor(Parent, this.Text3Color, this.Text3ColorDisabled, this.Text3ColorSelected, this.Text3ColorFocused, this.Text3ColorClicked); }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = this.GetColor(Parent, Parent.DefaultItem.Text3Color, Parent.DefaultItem.Text3ColorDisabled, Parent.DefaultItem.Text3ColorSelected, Parent.DefaultItem.Text3ColorFocused, Parent.DefaultItem.Text3ColorClicked);
            return ret;
        }

        /// <summary>
        /// Picks one of five colors from this item's state, taking the first non-null match.
        /// Disabled (the item or its parent) tries disabled, then plain. Clicked tries clicked,
        /// selected, focused. Selected tries selected, clicked, focused. Focused tries focused,
        /// selected, clicked. Anything else ends on plain. Example: an item that is enabled and
        /// selected, with only colorFocused and color set, gets colorFocused.
        /// </summary>
        public virtual DSColor GetColor(DTFrWPanelBase Parent, DSColor color, DSColor colorDisabled, DSColor colorSelected, DSColor colorFocused, DSColor colorClicked)
        {
            DSColor ret = null;
            // A null Parent counts as enabled, so only the item's own Enabled decides disablement.
            if (ret == null) { if ((!this.Enabled) || ((Parent != null) && (!Parent.Enabled))) ret = colorDisabled; }
            if (ret == null) { if ((!this.Enabled) || ((Parent != null) && (!Parent.Enabled))) ret = color; }
            // The Clicked checks come before Selected, and Selected before Focused. A clicked item
            // that is also selected therefore takes colorClicked when one is set.
            if (ret == null) { if (Clicked) ret = colorClicked; }
            if (ret == null) { if (Clicked) ret = colorSelected; }
            if (ret == null) { if (Clicked) ret = colorFocused; }
            if (ret == null) { if (Selected) ret = colorSelected; }
            if (ret == null) { if (Selected) ret = colorClicked; }
            if (ret == null) { if (Selected) ret = colorFocused; }
            if (ret == null) { if (Focused) ret = colorFocused; }
            if (ret == null) { if (Focused) ret = colorSelected; }
            if (ret == null) { if (Focused) ret = colorClicked; }
            // The plain color ends every chain, so a set color is never null-returned, whatever
            // the state.
            if (ret == null) { ret = color; }
            return ret;
        }

        /// <summary>
        /// Returns this item's TextFont, or DefaultItem's when that is null and the parent has one.
        /// The Text1 to Text3 font getters below work the same way on their own fields.
        /// </summary>
        public virtual DSFont GetTextFont(DTFrWPanelBase Parent)
        {
            DSFont ret = null;
            if (ret == null) { ret = this.TextFont; }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = Parent.DefaultItem.TextFont;
            return ret;
        }

        public virtual DSFont GetText1Font(DTFrWPanelBase Parent)
        {
            DSFont ret = null;
            if (ret == null) { ret = this.Text1Font; }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = Parent.DefaultItem.Text1Font;
            return ret;
        }

        public virtual DSFont GetText2Font(DTFrWPanelBase Parent)
        {
            DSFont ret = null;
            if (ret == null) { ret = this.Text2Font; }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = Parent.DefaultItem.Text2Font;
            return ret;
        }

        public virtual DSFont GetText3Font(DTFrWPanelBase Parent)
        {
            DSFont ret = null;
            if (ret == null) { ret = this.Text3Font; }
            if (ret == null)
                if (Parent != null)
                    if (Parent.DefaultItem != null)
                        ret = Parent.DefaultItem.Text3Font;
            return ret;
        }

        /// <summary>
        /// Resolves every appearance value up front, then paints in layers. The background fills
        /// the whole ClientRectangle, the border is drawn inside it, and padding shrinks the
        /// content rectangle r. For ViewType 1, r is then shifted while clicked and the picture and
        /// texts are painted into it in turn, each able to shrink r for the ones after it.
        /// OnPaintFrontground is painted last, on top of everything.
        /// </summary>
        public virtual void OnPaint(DSGraphicsBase g, DSRectangle ClientRectangle, DTFrWPanelBase Parent)
        {
            // Stores the painted area on the item, so Rectangle reflects where it was last drawn.
            this.Size = ClientRectangle.Size;
            this.Location = ClientRectangle.Location;

            DSImage backgroundImage = GetBackgroundImage(Parent);
            DSImage picture = GetPicture(Parent);
            DSColor backgroundColor = GetBackgroundColor(Parent);
            DSColor background1Color = GetBackground1Color(Parent);
            DSColor borderColor = GetBorderColor(Parent);
            DSColor textcolor = GetTextColor(Parent);
            DSColor text1color = GetText1Color(Parent);
            DSColor text2color = GetText2Color(Parent);
            DSColor text3color = GetText3Color(Parent);
            DSFont textfont = GetTextFont(Parent);
            DSFont text1font = GetText1Font(Parent);
            DSFont text2font = GetText2Font(Parent);
            DSFont text3font = GetText3Font(Parent);

            this.OnPaintBackground(g, ClientRectangle, Parent, backgroundImage, backgroundColor, BackgroundImageMode);

            // r starts as a separate copy of ClientRectangle; only r is shrunk by the border, the
            // padding and the content items.
            DSRectangle r = new DSRectangle(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height);
            // Passing true makes the border shrink r, but only when a border is actually drawn.
            // Example: a 100x30 client at 0,0 with a one-unit border on every side leaves r = (1,
            // 1, 98, 28).
            this.OnPaintBorder(g, ClientRectangle, ref r, Parent, borderColor, BorderSize, true);

            // Applies ContentPadding inside the border. Continuing the example, padding 3 on every
            // side gives r = (4, 4, 92, 22).
            r = new DSRectangle(r.X + this.ContentPadding.X, r.Y + this.ContentPadding.Y,
                       r.Width - this.ContentPadding.X1 - this.ContentPadding.X,
                       r.Height - this.ContentPadding.Y1 - this.ContentPadding.Y);
            // Background1 gets the full ClientRectangle, not r, and is painted after the border,
            // so an override draws over the border area.
            this.OnPaintBackground1(g, ClientRectangle, Parent, background1Color);

            if (ViewType == 1)
            {
                // While clicked, the content origin moves by ClickedShift, which defaults to (1,
                // 1). Width and height are not reduced, so the content shifts by that amount as a
                // whole.
                if (this.Clicked)
                {
                    r.X = r.X + ClickedShift.Width;
                    r.Y = r.Y + ClickedShift.Height;
                }
                // The picture's position comes from PictureAlign, which OnPaintPicture puts in
                // place of this TopCenter argument. Continuing the example, a 16x16 MiddleLeft
                // picture with PictureAjustPadding set and space 3 leaves r = (23, 4, 73, 22) for
                // the texts.
                this.OnPaintPicture(g, ClientRectangle, ref r, Parent, picture, ContentAlignment.TopCenter, PictureAjustPadding);
                this.OnPaintText(g, ClientRectangle, ref r, Parent, Text, textfont, textcolor, TextAlign, TextAjustPadding);
                // Each text after the main one falls back to the main text's font and color when
                // its own resolve to null. All of them are drawn into whatever r the earlier items
                // left.
                this.OnPaint1Text(g, ClientRectangle, ref r, Parent, Text1, text1font == null ? textfont : text1font, text1color == null ? textcolor : text1color, Text1Align, Text1AjustPadding);
                this.OnPaint2Text(g, ClientRectangle, ref r, Parent, Text2, text2font == null ? textfont : text2font, text2color == null ? textcolor : text2color, Text2Align, this.Text2AjustPadding);
                this.OnPaint3Text(g, ClientRectangle, ref r, Parent, Text3, text3font == null ? textfont : text3font, text3color == null ? textcolor : text3color, Text3Align, this.Text3AjustPadding);
            }

            this.OnPaintFrontground(g, ClientRectangle, Parent);
        }

        public virtual void OnPaintFrontground(DSGraphicsBase g, DSRectangle ClientRectangle, DTFrWPanelBase Parent)
        {
        }

        /// <summary>
        /// A background image wins over the color: it is tiled through a texture brush and fills
        /// ClientRectangle. The color is used only when there is no image, and only if it is
        /// non-null and differs from DSColor.Empty. Each brush is disposed right after it is used.
        /// backgroundImageMode is not read by this base version.
        /// </summary>
        public virtual void OnPaintBackground(DSGraphicsBase g, DSRectangle ClientRectangle, DTFrWPanelBase Parent, DSImage backgroundImage, DSColor backgroundColor, int backgroundImageMode)
        {
            if (backgroundImage != null)
            {
                DSTextureBrush TextureBrush = new DSTextureBrush(backgroundImage);
                if (TextureBrush != null)
                {
                    g.DrawRectangle(null, TextureBrush, ClientRectangle);
                    TextureBrush.Dispose();
                }

            }
            else
                if (backgroundColor != null && backgroundColor != DSColor.Empty)
            {
                // Obtains a solid brush for the color and fills the whole client area with no
                // outline pen.
                DSSolidBrush SolidBrush = DSBrush.GatBrush(backgroundColor);
                if (SolidBrush != null)
                {
                    g.DrawRectangle(null, SolidBrush, ClientRectangle);
                    SolidBrush.Dispose();
                }
            }
        }

        public virtual void OnPaintBackground1(DSGraphicsBase g, DSRectangle ClientRectangle, DTFrWPanelBase Parent, DSColor backgroundColor)
        {
        }

        /// <summary>
        /// X, Y, X1 and Y1 are the left, top, right and bottom thicknesses. Drawing is done on r,
        /// and when ajustPadding is true r is then shrunk by the four thicknesses. That shrink
        /// happens only inside the color check, so a border with no usable color draws nothing and
        /// takes no space here, though GetContentSize still counts it.
        /// </summary>
        public virtual void OnPaintBorder(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DTFrWPanelBase Parent, DSColor borderColor, DSThickness borderSize, bool ajustPadding)
        {
            if (borderSize != null)
                if (borderSize.X1 > 0 ||
                borderSize.Y1 > 0 ||
                borderSize.X > 0 ||
                borderSize.Y > 0)
                    if (borderColor != null && borderColor != DSColor.Empty)
                    {
                        // Only the pen width is scaled by the DPI factor; the line positions use
                        // the raw thickness values.
                        double k = g.GetDpiFactor();

                        // The conditions hold only when all four sides are equal, and then one
                        // rectangle is stroked with that width. Example: a thickness of 2 on all
                        // sides draws one rectangle with pen width 2·k.
                        if (borderSize.X1 == borderSize.Y1 && borderSize.X == borderSize.Y && borderSize.X == borderSize.Y1)
                        {
                            DSPen Pen = DSPen.GatPen(borderColor, borderSize.Y1 * k);
                            if (Pen != null)
                            {
                                g.DrawRectangle(Pen, null, r.X, r.Y, r.Width, r.Height);
                                Pen.Dispose();
                            }
                        }
                        else
                            if (borderSize.X > 0 ||
                            borderSize.Y > 0 ||
                            borderSize.X1 > 0 ||
                            borderSize.Y1 > 0)
                        {
                            // For unequal sides, a single pen sized from the left thickness X
                            // draws every side. Each side with a positive thickness becomes a line
                            // set in from the edge by half its own thickness. Example: (2, 0, 2,
                            // 0) draws left and right lines at r.X + 1 and r.X + r.Width − 1.
                            DSPen Pen = DSPen.GatPen(borderColor, borderSize.X * k);
                            if (Pen != null)
                            {
                                if (borderSize.X > 0)
                                    g.DrawLine(Pen, r.X + borderSize.X / 2, r.Y, r.X + borderSize.X / 2, r.Y + r.Height);
                                if (borderSize.Y > 0)
                                    g.DrawLine(Pen, r.X, r.Y + borderSize.Y / 2, r.X + r.Width, r.Y + borderSize.Y / 2);
                                if (borderSize.X1 > 0)
                                    g.DrawLine(Pen, r.X + r.Width - borderSize.X1 / 2, r.Y, r.X + r.Width - borderSize.X1 / 2, r.Y + r.Height);
                                if (borderSize.Y1 > 0)
                                    g.DrawLine(Pen, r.X, r.Y + r.Height - borderSize.Y1 / 2, r.X + r.Width, r.Y + r.Height - borderSize.Y1 / 2);
                                Pen.Dispose();
                            }
                        }

                        // Continuing the (2, 0, 2, 0) example, r.X grows by 2 and r.Width shrinks
                        // by 4, while the top and bottom stay as they were.
                        if (ajustPadding)
                        {
                            r.X = r.X + borderSize.X;
                            r.Y = r.Y + borderSize.Y;
                            r.Width = r.Width - borderSize.X1 - borderSize.X;
                            r.Height = r.Height - borderSize.Y1 - borderSize.Y;
                        }
                    }
        }

        /// <summary>
        /// Draws the picture at its natural size at the point GetAlignmentPoint gives within r. It
        /// then lets DoAjustPadding, with item id 1, remove the picture's space from r. A null
        /// picture changes nothing.
        /// </summary>
        public virtual void OnPaintPicture(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DTFrWPanelBase Parent, DSImage picture, ContentAlignment alignment, bool ajustPadding)
        {
            if (picture != null)
            {
                alignment = this.PictureAlign;
                // The empty margin and item id 1 reach GetAlignmentPoint, whose base version
                // ignores both.
                DSPoint p = this.GetAlignmentPoint(r, picture.Size, alignment, new DSSize(), 1);
                g.DrawImageUnscaled(picture, p.X, p.Y);
                DoAjustPadding(g, ClientRectangle, ref r, Parent, ajustPadding, alignment, picture.Size, 1);
            }
        }

        /// <summary>
        /// Measures the text, works out its aligned point in r and draws it with a brush made from
        /// the resolved color. It then lets DoAjustPadding, with item id 2, shrink r. Nothing is
        /// drawn or adjusted when the text is null or empty, or when the font is null.
        /// </summary>
        public virtual void OnPaintText(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DTFrWPanelBase Parent, string text, DSFont font, DSColor textcolor, ContentAlignment alignment, bool ajustPadding)
        {
            if (text != null && text != "" && font != null)
            {
                DSSize size = g.MeasureString(text, font);
                DSPoint p = this.GetAlignmentPoint(r, size, alignment, new DSSize(), 2);
                // Moves the text down by a quarter of its measured height; a 16-unit high string
                // is drawn 4 units lower than the aligned point.
                p.Y = p.Y + (size.Height) / 4;
                DSSolidBrush SB = DSBrush.GatBrush(textcolor);
                if (SB != null)
                {
                    // With ContentAlignment.None the text is laid out inside the whole rectangle
                    // r, and the computed point is not used.
                    if (alignment == ContentAlignment.None)
                        g.DrawString(text, font, SB, r);
                    else
                        g.DrawString(text, font, SB, p.X, p.Y);
                    SB.Dispose();
                }
                DoAjustPadding(g, ClientRectangle, ref r, Parent, ajustPadding, alignment, size, 2);
            }
        }

        /// <summary>
        /// Works like OnPaintText, with item id 3 and no special case for None: the text is always
        /// drawn at the aligned point. OnPaint2Text and OnPaint3Text below are the same, with ids 4
        /// and 5.
        /// </summary>
        public virtual void OnPaint1Text(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DTFrWPanelBase Parent, string text, DSFont font, DSColor textcolor, ContentAlignment alignment, bool ajustPadding)
        {
            if (text != null && text != "" && font != null)
            {
                DSSize size = g.MeasureString(text, font);
                DSPoint p = this.GetAlignmentPoint(r, size, alignment, new DSSize(), 3);
                p.Y = p.Y + (size.Height) / 4;
                DSSolidBrush SB = DSBrush.GatBrush(textcolor);
                if (SB != null)
                {
                    g.DrawString(text, font, SB, p.X, p.Y);
                    SB.Dispose();
                }
                DoAjustPadding(g, ClientRectangle, ref r, Parent, ajustPadding, alignment, size, 3);
            }
        }

        public virtual void OnPaint2Text(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DTFrWPanelBase Parent, string text, DSFont font, DSColor textcolor, ContentAlignment alignment, bool ajustPadding)
        {
            if (text != null && text != "" && font != null)
            {
                DSSize size = g.MeasureString(text, font);
                DSPoint p = this.GetAlignmentPoint(r, size, alignment, new DSSize(), 4);
                p.Y = p.Y + (size.Height) / 4;
                DSSolidBrush SB = DSBrush.GatBrush(textcolor);
                if (SB != null)
                {
                    g.DrawString(text, font, SB, p.X, p.Y);
                    SB.Dispose();
                }
                DoAjustPadding(g, ClientRectangle, ref r, Parent, ajustPadding, alignment, size, 4);
            }
        }

        public virtual void OnPaint3Text(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DTFrWPanelBase Parent, string text, DSFont font, DSColor textcolor, ContentAlignment alignment, bool ajustPadding)
        {
            if (text != null && text != "" && font != null)
            {
                DSSize size = g.MeasureString(text, font);
                DSPoint p = this.GetAlignmentPoint(r, size, alignment, new DSSize(), 5);
                p.Y = p.Y + (size.Height) / 4;
                DSSolidBrush SB = DSBrush.GatBrush(textcolor);
                if (SB != null)
                {
                    g.DrawString(text, font, SB, p.X, p.Y);
                    SB.Dispose();
                }
                DoAjustPadding(g, ClientRectangle, ref r, Parent, ajustPadding, alignment, size, 5);
            }
        }

        /// <summary>
        /// item_id tells who is calling: 1 for the picture, 2 for Text and 3 to 5 for Text1 to
        /// Text3. The base version ignores item_id and margin and aligns with an empty DSThickness,
        /// so every item is placed only by rect, size and alignment.
        /// </summary>
        public virtual DSPoint GetAlignmentPoint(DSRectangle rect, DSSize objSize, ContentAlignment alignment, DSSize margin, int item_id)
        {
            return DSDrawingUtils.GetAlignmentPoint(rect, objSize, alignment, new DSThickness());
        }

        /// <summary>
        /// Does nothing unless ajustPadding is true. Otherwise it shrinks r by the item's size plus
        /// ContentItemsSpace on the side the alignment implies, so later items avoid it. Any
        /// alignment not listed in a branch leaves r as it is; for example, MiddleCenter never
        /// moves anything.
        /// </summary>
        public virtual void DoAjustPadding(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DTFrWPanelBase Parent, bool ajustPadding, ContentAlignment alignment, DSSize itemSize, int item_id)
        {
            if (ajustPadding)
            {
                // Picture rules: a left alignment pushes r's left edge right, a right alignment
                // trims its width, TopCenter pushes its top down and BottomCenter trims its
                // height. TopCenter example: a 16-high picture with space 3 turns r = (4, 4, 92,
                // 22) into (4, 23, 92, 3).
                if (item_id == 1)
                {
                    switch (alignment)
                    {
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.MiddleLeft:
                        case ContentAlignment.TopLeft:
                            r = new DSRectangle(r.X + itemSize.Width + this.ContentItemsSpace.Width, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                        case ContentAlignment.BottomRight:
                        case ContentAlignment.MiddleRight:
                        case ContentAlignment.TopRight:
                            r = new DSRectangle(r.X, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                        case ContentAlignment.TopCenter:
                            r = new DSRectangle(r.X, r.Y + itemSize.Height + this.ContentItemsSpace.Height, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.BottomCenter:
                            r = new DSRectangle(r.X, r.Y, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                    }
                }
                else
                if (item_id == 2)
                {
                    // Text rules, the same for ids 2 to 5: None, TopCenter and TopRight push r's
                    // top down, the three bottom alignments trim its height, MiddleLeft pushes its
                    // left edge right and MiddleRight trims its width. TopLeft leaves r as it is
                    // for texts, though it moves the picture's.
                    switch (alignment)
                    {
                        case ContentAlignment.None:
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.TopRight:
                            r = new DSRectangle(r.X, r.Y + itemSize.Height + this.ContentItemsSpace.Height, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            r = new DSRectangle(r.X, r.Y, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        // Example: a MiddleLeft text 40 wide with space 3 turns r = (23, 4, 73,
                        // 22) into (66, 4, 30, 22).
                        case ContentAlignment.MiddleLeft:
                            r = new DSRectangle(r.X + itemSize.Width + this.ContentItemsSpace.Width, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                        case ContentAlignment.MiddleRight:
                            r = new DSRectangle(r.X, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                    }
                }
                else
                if (item_id == 3)
                {
                    switch (alignment)
                    {
                        case ContentAlignment.None:
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.TopRight:
                            r = new DSRectangle(r.X, r.Y + itemSize.Height + this.ContentItemsSpace.Height, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            r = new DSRectangle(r.X, r.Y, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.MiddleLeft:
                            r = new DSRectangle(r.X + itemSize.Width + this.ContentItemsSpace.Width, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                        case ContentAlignment.MiddleRight:
                            r = new DSRectangle(r.X, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                    }
                }
                else
                if (item_id == 4)
                {
                    switch (alignment)
                    {
                        case ContentAlignment.None:
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.TopRight:
                            r = new DSRectangle(r.X, r.Y + itemSize.Height + this.ContentItemsSpace.Height, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            r = new DSRectangle(r.X, r.Y, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.MiddleLeft:
                            r = new DSRectangle(r.X + itemSize.Width + this.ContentItemsSpace.Width, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                        case ContentAlignment.MiddleRight:
                            r = new DSRectangle(r.X, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                    }
                }
                else
                if (item_id == 5)
                {
                    switch (alignment)
                    {
                        case ContentAlignment.None:
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.TopRight:
                            r = new DSRectangle(r.X, r.Y + itemSize.Height + this.ContentItemsSpace.Height, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            r = new DSRectangle(r.X, r.Y, r.Width, r.Height - itemSize.Height - this.ContentItemsSpace.Height);
                            break;
                        case ContentAlignment.MiddleLeft:
                            r = new DSRectangle(r.X + itemSize.Width + this.ContentItemsSpace.Width, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                        case ContentAlignment.MiddleRight:
                            r = new DSRectangle(r.X, r.Y, r.Width - itemSize.Width - this.ContentItemsSpace.Width, r.Height);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Raises ClickChanged with this item as sender, whatever sender was passed. Its signature
        /// matches EventHandler, so it can be attached to another event to forward that event's
        /// arguments. The two methods below work the same way.
        /// </summary>
        public void OnClickChanged(object sender, EventArgs e)
        {
            if (this.onClick != null)
            {
                this.onClick(this, e);
            }
        }

        /// <summary>
        /// Custom accessors store subscribers in onClick. Delegate.Combine appends, so adding the
        /// same handler twice makes it run twice, and Delegate.Remove takes off its last
        /// occurrence.
        /// </summary>
        public event EventHandler ClickChanged
        {
            add
            {
                this.onClick = (EventHandler)Delegate.Combine(this.onClick, value);
            }
            remove
            {
                this.onClick = (EventHandler)Delegate.Remove(this.onClick, value);
            }
        }

        public void OnRightClickChanged(object sender, EventArgs e)
        {
            if (this.onRightClick != null)
            {
                this.onRightClick(this, e);
            }
        }

        public event EventHandler RightClickChanged
        {
            add
            {
                this.onRightClick = (EventHandler)Delegate.Combine(this.onRightClick, value);
            }
            remove
            {
                this.onRightClick = (EventHandler)Delegate.Remove(this.onRightClick, value);
            }
        }

        public void OnFocusedChanged(object sender, EventArgs e)
        {
            if (this.onFocused != null)
            {
                this.onFocused(this, e);
            }
        }

        public event EventHandler FocusedChanged
        {
            add
            {
                this.onFocused = (EventHandler)Delegate.Combine(this.onFocused, value);
            }
            remove
            {
                this.onFocused = (EventHandler)Delegate.Remove(this.onFocused, value);
            }
        }

        /// <summary>
        /// The getter builds a new rectangle from Location and Size each time it is read. The
        /// setter splits the value back into them, and OnPaint sets them again on every paint.
        /// </summary>
        public DSRectangle Rectangle { get { return new DSRectangle(this.Location.X, this.Location.Y, this.Size.Width, this.Size.Height); } set { this.Size = value.Size; this.Location = value.Location; } }
        public DSRectangle DesiredRectangle { get { return new DSRectangle(this.DesiredLocation.X, this.DesiredLocation.Y, this.DesiredSize.Width, this.DesiredSize.Height); } set { this.DesiredSize = value.Size; this.DesiredLocation = value.Location; } }
        /// <summary>
        /// These virtual wrappers are what all the resolution and painting code reads, so a
        /// subclass can work out state, for example from a parent, without touching the backing
        /// fields.
        /// </summary>
        public virtual bool Visible { get { return this.visible; } set { this.visible = value; } }
        public virtual bool Enabled { get { return this.enabled; } set { this.enabled = value; } }
        public virtual bool Selected { get { return this.selected; } set { this.selected = value; } }
        public virtual bool Focused { get { return this.focused; } set { this.focused = value; } }
        public virtual bool Clicked { get { return this.clicked; } set { this.clicked = value; } }
    }
}
