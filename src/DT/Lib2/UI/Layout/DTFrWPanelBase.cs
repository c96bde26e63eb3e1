/*
 * Draws a panel that lays out and paints a list of child item objects (NavItems) and manages their
 * state by code. OnPaint takes one pass: it paints the background, draws the border and shrinks
 * the working rectangle by it, shrinks it again by ContentPadding, then calls OnPaintItems.
 * OnPaintItems flows auto-placed items left to right, wraps them into rows and reports the gaps
 * between them to OnPaintItemsSpace. The virtual hooks (AfterInitializeComponent,
 * OnPaintBackground1, OnPaintFrontground, OnPaintItemsSpace and the Get*Color methods) let
 * subclasses change single steps. The item helpers look items up by Code in NavItems order and
 * repaint through Invalidate.
 */
using System;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;
namespace GALRALIX.DT.Lib2.UI.Layout
{
	public class DTFrWPanelBase : DSGraphicControl
	{
		/// <summary>
		/// Set by the int constructor before AfterInitializeComponent runs, so an override can read
		/// it.
		/// </summary>
		public int Type = 1;
		public int ViewType = 1;
		public int Skin = 1;
		/// <summary>
		/// Paint order comes from list order, which AddItem keeps sorted by descending Priority.
		/// </summary>
		public DTArrayListWPanelItem NavItems = new DTArrayListWPanelItem();
		/// <summary>
		/// Its DesiredSize.Width serves only as the assumed item width when OnPaintItems centres a
		/// row for ItemAlignment TopCenter.
		/// </summary>
		public DTFrWPanelItem DefaultItem = new DTFrWPanelItem();
		public DSColor BorderColor = DSColor.Empty;
		/// <summary>
		/// Read as X = left, Y = top, X1 = right, Y1 = bottom insets. OnPaint replaces a null value
		/// with a new DSThickness before using it.
		/// </summary>
		public DSThickness ContentPadding = new DSThickness(0, 0, 0, 0);
		/// <summary>
		/// Width is the horizontal gap and Height the vertical gap between flowed items, both
		/// multiplied by the Android DPI factor. If it is null, OnPaintItems paints no items at
		/// all.
		/// </summary>
		public DSSize ContentItemsSpace = new DSSize(0, 0);
		/// <summary>
		/// Uses the same side order as ContentPadding. While it is null or all zero, no border is
		/// drawn and the content area is not reduced.
		/// </summary>
		public DSThickness BorderSize;
		public DSColor Background1Color;
		public int BackgroundImageMode = 1;
		public ContentAlignment ItemAlignment;
		/// <summary>
		/// When false, items never wrap to a new row and can run past the right edge.
		/// </summary>
		public bool EnableMultiLines = true;
		protected EventHandler onSelectedItem;
		/// <summary>
		/// True from construction until an OnPaint call reaches its end. Nothing shown here sets it
		/// back to true.
		/// </summary>
		protected bool isInvalideRequire = true;
		/// <summary>
		/// The hook runs from the base constructor, so an override executes before the body of any
		/// derived constructor.
		/// </summary>
		public DTFrWPanelBase() { AfterInitializeComponent(); }
		public DTFrWPanelBase(int type) { this.Type = type; AfterInitializeComponent(); }
		/// <summary>
		/// Disposes and clears every non-null item and DefaultItem, drops event subscribers and
		/// nulls the style objects before base disposal. Any use of the control after this point
		/// sees null fields.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (NavItems != null) {
				for (int i = 0; i < NavItems.Count; i++) {
					if (NavItems[i] != null) NavItems[i].Dispose();
					NavItems[i] = null;
				}
				NavItems.Clear();
				NavItems = null;
			}
			if (DefaultItem != null) {
				DefaultItem.Dispose();
				DefaultItem = null;
			}
			onSelectedItem = null;
			BorderSize = null;
			BorderColor = null;
			ContentPadding = null;
			ContentItemsSpace = null;
			Background1Color = null;
			base.Dispose(disposing);
		}
		public virtual void AfterInitializeComponent()
		{
		}
		public override async System.Threading.Tasks.ValueTask OnContentBuild()
		{
			// Turned off before the base build call, so the setting is already in place when that
			// call runs.
			SnapsToDevicePixels = false;
			base.OnContentBuild(4);
		}
		public override async System.Threading.Tasks.ValueTask OnPaint(DSPaintEventArgs e)
		{
			await base.OnPaint(e);
			// base.OnPaint has already run by this point even when e is null.
			if (e == null) return;
			DSGraphicsBase g = e.G;
			// Only the clip rectangle is painted and used as the layout area. The control's
			// ClientRectangle is a fallback for when no clip is given.
			DSRectangle ClientRectangle = e?.ClipRectangle;
			if (ClientRectangle == null) ClientRectangle = this.ClientRectangle;
			if (ClientRectangle == null) return;
			// Always null here, so OnPaintBackground takes its colour branch.
			DSImage backgroundImage = null;
			DSColor backgroundColor = GetBackgroundColor();
			DSColor background1Color = GetBackground1Color();
			DSColor borderColor = GetBorderColor();
			OnPaintBackground(g, ClientRectangle, backgroundImage, backgroundColor, BackgroundImageMode);
			// Copies the area so OnPaintBorder can shrink r through ref while ClientRectangle
			// stays whole for the background hooks.
			DSRectangle r = new DSRectangle(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height);
			OnPaintBorder(g, ClientRectangle, ref r, borderColor, BorderSize, true);
			if (this.ContentPadding == null) this.ContentPadding = new DSThickness();
			// Example: r = (2,2,96,46) with 4 on every side gives (6,6,88,38).
			r = new DSRectangle(r.X + this.ContentPadding.X, r.Y + this.ContentPadding.Y, r.Width - this.ContentPadding.X1 - this.ContentPadding.X, r.Height - this.ContentPadding.Y1 - this.ContentPadding.Y);
			OnPaintBackground1(g, ClientRectangle, background1Color);
			OnPaintItems(g, ClientRectangle, ref r);
			OnPaintFrontground(g, ClientRectangle);
			// Cleared only after every paint step has run, so an exception in a step leaves the
			// flag set.
			isInvalideRequire = false;
		}
		public virtual void OnPaintFrontground(DSGraphicsBase g, DSRectangle ClientRectangle)
		{
		}
		/// <summary>
		/// An image takes precedence over the colour. DSColor.Empty and null colours paint nothing.
		/// Each brush is disposed right after its single use.
		/// </summary>
		public virtual void OnPaintBackground(DSGraphicsBase g, DSRectangle ClientRectangle, DSImage backgroundImage, DSColor backgroundColor, int backgroundImageMode)
		{
			if (backgroundImage != null) {
				DSTextureBrush backgroundTextureBrush = new DSTextureBrush(backgroundImage);
				if (backgroundTextureBrush != null) {
					g.DrawRectangle(null, backgroundTextureBrush, ClientRectangle);
					backgroundTextureBrush.Dispose();
					return;
				}
			} else if (backgroundColor != null && backgroundColor != DSColor.Empty) {
				DSSolidBrush backgroundBrush = DSBrush.GatBrush(backgroundColor);
				if (backgroundBrush != null) {
					g.DrawRectangle(null, backgroundBrush, ClientRectangle);
					backgroundBrush.Dispose();
				}
			}
		}
		public virtual void OnPaintBackground1(DSGraphicsBase g, DSRectangle ClientRectangle, DSColor backgroundColor)
		{
		}
		public virtual void OnPaintBorder(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, DSColor borderColor, DSThickness borderSize, bool ajustPadding)
		{
			// Skips both drawing and shrinking unless at least one side is positive and a
			// non-empty colour is set.
			if (borderSize != null && (borderSize.X1 > 0 || borderSize.Y1 > 0 || borderSize.X > 0 || borderSize.Y > 0)) {
				if (borderColor != null && borderColor != DSColor.Empty) {
					double scale = g.GetDpiFactor();
					// When all four sides are equal, one rectangle stroke is drawn with a pen Y1
					// wide, scaled by the graphics DPI factor.
					if (borderSize.X1 == borderSize.Y1 && borderSize.X == borderSize.Y && borderSize.X == borderSize.Y1) {
						DSPen borderPen = DSPen.GatPen(borderColor, borderSize.Y1 * scale);
						if (borderPen != null) {
							g.DrawRectangle(borderPen, null, r.X, r.Y, r.Width, r.Height);
							borderPen.Dispose();
						}
					} else {
						if (borderSize.X > 0 || borderSize.Y > 0 || borderSize.X1 > 0 || borderSize.Y1 > 0) {
							// Unequal sides are drawn as separate lines sharing one pen whose
							// width comes from the left thickness X. Each line is offset inward by
							// half its side's thickness.
							DSPen borderPen = DSPen.GatPen(borderColor, borderSize.X * scale);
							if (borderPen != null) {
								if (borderSize.X > 0) g.DrawLine(borderPen, r.X + borderSize.X / 2, r.Y, r.X + borderSize.X / 2, r.Y + r.Height);
								if (borderSize.Y > 0) g.DrawLine(borderPen, r.X, r.Y + borderSize.Y / 2, r.X + r.Width, r.Y + borderSize.Y / 2);
								if (borderSize.X1 > 0) g.DrawLine(borderPen, r.X + r.Width - borderSize.X1 / 2, r.Y, r.X + r.Width - borderSize.X1 / 2, r.Y + r.Height);
								if (borderSize.Y1 > 0) g.DrawLine(borderPen, r.X, r.Y + r.Height - borderSize.Y1 / 2, r.X + r.Width, r.Y + r.Height - borderSize.Y1 / 2);
								borderPen.Dispose();
							}
						}
					}
					// Example: r = (0,0,100,50) with a border of 2 on each side becomes
					// (2,2,96,46).
					if (ajustPadding) {
						r.X = r.X + borderSize.X;
						r.Y = r.Y + borderSize.Y;
						r.Width = r.Width - borderSize.X1 - borderSize.X;
						r.Height = r.Height - borderSize.Y1 - borderSize.Y;
					}
				}
			}
		}
		public virtual void OnPaintItemsSpace(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r, int spaceType)
		{
		}
		public virtual void OnPaintItems(DSGraphicsBase g, DSRectangle ClientRectangle, ref DSRectangle r)
		{
			// r is the content rectangle after border and padding. Items are laid out inside it in
			// NavItems order.
			if (r == null || ContentItemsSpace == null) return;
			double left = r.X;
			double top = r.Y;
			double width = r.Width;
			double height = r.Height;
			double gscale = 1;
			// Positive sizes and gaps are scaled only on Android, by DpiX/96; elsewhere gscale
			// stays 1.
			if (g is DSGraphicsAndroid) gscale = g.DpiX / 96;
			double currentLeft = left;
			double currentTop = top;
			double currentWidth = 0;
			double currentHeight = 0;
			if (NavItems != null && NavItems.Count > 0) {
				int current_i = 0;
				// Counts every visible item. With current_i it gives the number of visible items
				// still to be placed when a row is centred.
				int count = CountVisible();
				for (int i = 0; i < NavItems.Count; i++) {
					if (NavItems[i] != null && NavItems[i].Visible) {
						DTFrWPanelItem navItem = NavItems[i];
						// Items that lack a DesiredLocation or DesiredSize are skipped and do not
						// advance current_i.
						if (navItem.DesiredLocation != null && navItem.DesiredSize != null) {
							// Before every flowed item except the first, the gap after the
							// previous item is reported. Type 1 is an in-row gap when the cursor
							// has left the row start, and type 2 is a full-width gap between rows.
							if (navItem.DesiredLocation.X == 0 && navItem.DesiredLocation.Y == 0 && current_i != 0) {
								if (currentLeft != left) {
									DSRectangle space = new DSRectangle(currentLeft + currentWidth, currentTop, ContentItemsSpace.Width * gscale, currentHeight);
									OnPaintItemsSpace(g, ClientRectangle, ref space, 1);
								} else {
									DSRectangle space = new DSRectangle(left, currentTop + currentHeight, width, ContentItemsSpace.Height * gscale);
									OnPaintItemsSpace(g, ClientRectangle, ref space, 2);
								}
							}
							currentWidth = navItem.DesiredSize.Width;
							if (currentWidth > 0) currentWidth *= gscale;
							// SizeType 2 treats the size as a percentage of the content width or
							// height, for example 25 on a width of 400 gives 100.
							if (navItem.SizeType == 2) currentWidth = currentWidth * width / 100;
							// Negative codes split the content into equal parts that leave room
							// for the gaps. Example: width 200, gap 10, code -2 gives 95, so two
							// items plus one gap fill exactly 200.
							if (currentWidth == -1) currentWidth = width;
							if (currentWidth == -2) currentWidth = width / 2 - ContentItemsSpace.Width * gscale / 2;
							if (currentWidth == -3) currentWidth = width / 3 - ContentItemsSpace.Width * gscale / 3;
							if (currentWidth == -4) currentWidth = width / 4 - ContentItemsSpace.Width * gscale / 4;
							// The row wraps only when the item is not already first in its row and
							// overruns by more than one unit. This check runs before currentHeight
							// is replaced, so the new row starts below the previous item's height.
							if (EnableMultiLines && currentLeft != left && currentLeft + currentWidth - 1 > left + width) {
								currentLeft = left;
								currentTop += currentHeight + ContentItemsSpace.Height * gscale;
							}
							currentHeight = navItem.DesiredSize.Height;
							if (currentHeight > 0) currentHeight *= gscale;
							if (navItem.SizeType == 2) currentHeight = currentHeight * height / 100;
							if (currentHeight == -1) currentHeight = height;
							if (currentHeight == -2) currentHeight = height / 2 - ContentItemsSpace.Height * gscale / 2;
							if (currentHeight == -3) currentHeight = height / 3 - ContentItemsSpace.Height * gscale / 3;
							if (currentHeight == -4) currentHeight = height / 4 - ContentItemsSpace.Height * gscale / 4;
							// A zero width or height is taken from the item's measured content
							// size. That measured value is not multiplied by gscale.
							if (navItem.DesiredSize.Width == 0 || navItem.DesiredSize.Height == 0) {
								DSSize contentSize = navItem.GetContentSize(g, this);
								if (contentSize != null) {
									if (navItem.DesiredSize.Width == 0) currentWidth = contentSize.Width;
									if (navItem.DesiredSize.Height == 0) currentHeight = contentSize.Height;
								}
							}
							// At each row start with TopCenter, the cursor is shifted so that the
							// remaining visible items are centred, assuming each is DefaultItem
							// wide. Example: width 300, 2 items of 100, gap 20 gives count_width
							// 220 and a shift of 40.
							if (currentLeft == left && ItemAlignment == ContentAlignment.TopCenter) {
								if (this.DefaultItem?.DesiredSize?.Width > 0) {
									double count_width = (count - current_i) * DefaultItem.DesiredSize.Width * gscale + (count - current_i - 1) * ContentItemsSpace.Width * gscale;
									if (count_width < width) currentLeft += (width - count_width) / 2;
								}
							}
							// Only items at location (0,0) join the flow and move the cursor. Any
							// other location is used as given, with no origin offset or scaling,
							// and leaves the cursor where it is.
							if (navItem.DesiredLocation.X == 0 && navItem.DesiredLocation.Y == 0) {
								DSRectangle rectangle = new DSRectangle(currentLeft, currentTop, currentWidth, currentHeight);
								navItem.OnPaint(g, rectangle, this);
								currentLeft += currentWidth + ContentItemsSpace.Width * gscale;
							} else {
								DSRectangle rectangle = new DSRectangle(
								   navItem.DesiredLocation.X,
								   navItem.DesiredLocation.Y,
								   currentWidth, currentHeight);
								navItem.OnPaint(g, rectangle, this);
							}
							current_i++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Returns the control's BackColor. An override can return another colour for OnPaint.
		/// </summary>
		public virtual DSColor GetBackgroundColor()
		{
			DSColor backgroundColor = null;
			if (backgroundColor == null) backgroundColor = this.BackColor;
			return backgroundColor;
		}
		public virtual DSColor GetBackground1Color()
		{
			DSColor backgroundColor = null;
			if (backgroundColor == null) backgroundColor = this.Background1Color;
			return backgroundColor;
		}
		public virtual DSColor GetBorderColor()
		{
			DSColor backgroundColor = null;
			if (backgroundColor == null) backgroundColor = this.BorderColor;
			return backgroundColor;
		}
		/// <summary>
		/// Repaints only while the first full paint has not yet finished.
		/// </summary>
		public void InvalidateIfRequire()
		{
			if (isInvalideRequire) this.Invalidate();
		}
		/// <summary>
		/// Inserts the item before the first item with a lower Priority, so equal priorities keep
		/// their arrival order. Example: priorities [5,3,1] plus a new 3 gives [5,3,3(new),1]. A
		/// null item is ignored and null is returned.
		/// </summary>
		public virtual DTFrWPanelItem AddItem(DTFrWPanelItem item)
		{
			if (item == null) return null;
			if (this.NavItems == null) this.NavItems = new DTArrayListWPanelItem();
			int top = -1;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null && this.NavItems[i] != null && this.NavItems[i].Priority < item.Priority) {
					top = i;
					break;
				}
			}
			if (top == -1) this.NavItems.Add(item); else this.NavItems.Insert(top, item);
			return item;
		}
		/// <summary>
		/// Returns the first item whose Code equals code, or null if none matches.
		/// </summary>
		public DTFrWPanelItem GetItem(string code)
		{
			if (this.NavItems != null && this.NavItems.Count > 0) {
				for (int i = 0; i < this.NavItems.Count; i++) {
					if (this.NavItems[i] != null && this.NavItems[i] != null) {
						DTFrWPanelItem item = this.NavItems[i];
						if (item.Code == code) return item;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Removes matching items while scanning forward by index.
		/// </summary>
		public void RemoveItem(string code)
		{
			if (this.NavItems != null && this.NavItems.Count > 0) {
				for (int i = 0; i < this.NavItems.Count; i++) {
					if (this.NavItems[i] != null && this.NavItems[i] != null) {
						if (this.NavItems[i].Code == code) this.NavItems.RemoveAt(i);
					}
				}
			}
		}
		/// <summary>
		/// Updates every item whose Code matches, then invalidates even when nothing matched. The
		/// following Set* methods work the same way.
		/// </summary>
		public void SetItemVisible(string idd, bool status)
		{
			if (this.NavItems == null) return;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) this.NavItems[i].Visible = status;
			}
			this.Invalidate();
		}
		public void SetItemEnabled(string idd, bool status)
		{
			if (this.NavItems == null) return;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) this.NavItems[i].Enabled = status;
			}
			this.Invalidate();
		}
		public void SetItemSelected(string idd, bool status)
		{
			if (this.NavItems == null) return;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) this.NavItems[i].Selected = status;
			}
			this.Invalidate();
		}
		public void SetItemtFocused(string idd, bool status)
		{
			if (this.NavItems == null) return;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) this.NavItems[i].Focused = status;
			}
			this.Invalidate();
		}
		public void SetItemClicked(string idd, bool status)
		{
			if (this.NavItems == null) return;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) this.NavItems[i].Clicked = status;
			}
			this.Invalidate();
		}
		/// <summary>
		/// Returns the value of the last matching item, or false if no item matches. The following
		/// Is* methods work the same way.
		/// </summary>
		public bool IsItemVisible(string idd)
		{
			if (this.NavItems == null) return false;
			bool isVisible = false;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) isVisible = this.NavItems[i].Visible;
			}
			return isVisible;
		}
		public bool IsItemEnabled(string idd)
		{
			if (this.NavItems == null) return false;
			bool isEnabled = false;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) isEnabled = this.NavItems[i].Enabled;
			}
			return isEnabled;
		}
		public bool IsItemSelected(string idd)
		{
			if (this.NavItems == null) return false;
			bool isSelected = false;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) isSelected = this.NavItems[i].Selected;
			}
			return isSelected;
		}
		public bool IsItemFocused(string idd)
		{
			if (this.NavItems == null) return false;
			bool isFocused = false;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) isFocused = this.NavItems[i].Focused;
			}
			return isFocused;
		}
		public bool IsItemClicked(string idd)
		{
			if (this.NavItems == null) return false;
			bool isClicked = false;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null)
					if (this.NavItems[i].Code == idd) isClicked = this.NavItems[i].Clicked;
			}
			return isClicked;
		}
		/// <summary>
		/// With several selected items, the code of the last one in list order is returned.
		/// </summary>
		public string GetSelectedItemCode()
		{
			if (this.NavItems == null) return null;
			string code = null;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null) {
					if (this.NavItems[i].Selected) code = this.NavItems[i].Code;
				}
			}
			return code;
		}

		public string GetFocusedItemCode()
		{
			if (this.NavItems == null) return null;
			string code = null;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i] != null) {
					if (this.NavItems[i].Focused) code = this.NavItems[i].Code;
				}
			}
			return code;
		}
		/// <summary>
		/// Returns how many items actually changed, and repaints only when that count is above
		/// zero. The following bulk methods follow the same rule.
		/// </summary>
		public int UnEnableAll()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Enabled) {
					this.NavItems[i].Enabled = false;
					count++;
				}
			}
			if (count > 0) this.Invalidate();
			return count;
		}
		public int EnableAll()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (!this.NavItems[i].Enabled) {
					this.NavItems[i].Enabled = true;
					count++;
				}
			}
			if (count > 0) this.Invalidate();
			return count;
		}
		public int UnVisibleAll()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Visible) {
					this.NavItems[i].Visible = false;
					count++;
				}
			}
			if (count > 0) this.Invalidate();
			return count;
		}
		public int VisibleAll()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (!this.NavItems[i].Visible) {
					this.NavItems[i].Visible = true;
					count++;
				}
			}
			if (count > 0) this.Invalidate();
			return count;
		}
		public int UnSelectAll()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Selected) {
					this.NavItems[i].Selected = false;
					count++;
				}
			}
			if (count > 0) this.Invalidate();
			return count;
		}
		public int UnClickAll()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Clicked) {
					this.NavItems[i].Clicked = false;
					count++;
				}
			}
			if (count > 0) this.Invalidate();
			return count;
		}

		public int UnFocusAll()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Focused) {
					this.NavItems[i].Focused = false;
					count++;
				}
			}
			if (count > 0) this.Invalidate();
			return count;
		}

		/// <summary>
		/// Replaces the list with a new empty one and repaints. The old list's items are not
		/// disposed here.
		/// </summary>
		public void ClearAllItems()
		{
			this.NavItems = new DTArrayListWPanelItem();
			Invalidate();
		}
		/// <summary>
		/// Counts every entry, including hidden ones. CountVisible counts only visible entries.
		/// </summary>
		public int Count()
		{
			if (this.NavItems == null) return 0;
			return this.NavItems.Count;
		}
		public int CountVisible()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Visible) count++;
			}
			return count;
		}
		public int CountEnabled()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Enabled) count++;
			}
			return count;
		}
		public int CountSelected()
		{
			if (this.NavItems == null) return 0;
			int count = 0;
			for (int i = 0; i < this.NavItems.Count; i++) {
				if (this.NavItems[i].Selected) count++;
			}
			return count;
		}
		/// <summary>
		/// The helpers below forward to the context or DTUtils object linked to this control, or to
		/// DSConvert.
		/// </summary>
		public virtual MivoNexContext GetAppContext() { return MivoNexContext.G(this.DSC); }
		public string GetPropString(string key_type, string cat, string k, string default_value) { return this.GetAppContext().GetPropString(key_type, cat, k, default_value); }
		public long GetPropInt(string key_type, string cat, string k, long default_value = 0) { return this.GetAppContext().GetPropInt(key_type, cat, k, default_value); }
		public long CheckPermission(string k, long default_value = 0) { return this.GetAppContext().CheckPermission(k, default_value); }
		public virtual DTUtils GetDTUtils() { return DTUtils.G(this.UIC); }
		public string GetText(string s) { return this.GetAppContext().GetText(s); }
		public int ToInt(Object o, int default_value = 0) { return DSConvert.ToInt(o, default_value); }
		public Int64 ToInt64(Object o, Int64 default_value = 0) { return DSConvert.ToInt64(o, default_value); }
		public Double ToDouble(Object o, Double default_value = 0) { return DSConvert.ToDouble(o, default_value); }
		public int GetUnits() { return this.GetAppContext().Properties.GetUnits(); }
		private void OnFocusedItem(DTFrWPanelItem tabItem)
		{
			tabItem.OnFocusedChanged(this, EventArgs.Empty);
		}
		private void OnRightClickItem(DTFrWPanelItem tabItem)
		{
			tabItem.OnRightClickChanged(this, EventArgs.Empty);
		}
		/// <summary>
		/// Raises SelectedItemChanged on the panel first, then notifies the item itself.
		/// </summary>
		private void OnSelectedItem(DTFrWPanelItem tabItem)
		{
			this.OnSelectedItemChanged(tabItem, EventArgs.Empty);
			tabItem.OnClickChanged(this, EventArgs.Empty);
		}
		/// <summary>
		/// The sender argument is dropped. Subscribers always receive the panel as sender.
		/// </summary>
		private void OnSelectedItemChanged(object sender, EventArgs e)
		{
			if (onSelectedItem != null)
				onSelectedItem(this, e);
		}
		/// <summary>
		/// Subscribers are kept in onSelectedItem, which Dispose clears.
		/// </summary>
		public event EventHandler SelectedItemChanged { add { onSelectedItem += value; } remove { onSelectedItem -= value; } }
	}
}
