// The phone's screen as text: the page on top and what it shows, in order (title, labels, buttons,
// entries, switches, pickers, list and table rows, images and icon glyphs by name, web views by address), each line with what
// a finger on it does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
	/// <summary>
	/// Builds a text picture of the app's top page, in which each item has the line printed, the
	/// text a finger command matches against, a field name for typing or picking, and the action a
	/// tap performs. Read starts from the page TopPage finds by descending through the last modal
	/// page and any navigation, flyout, tabbed or carousel container. It lists tabs, the flyout
	/// menu and toolbar items first, then walks the visible elements in order. Each call to Read
	/// builds a new Screen, so the items reflect the page at that moment. Because unnamed fields
	/// and switches borrow the text of the last label already listed, changing the walk order
	/// changes their names. Tap, Type and Pick prefer an exact case-insensitive match and fall back
	/// to the first item whose text contains the words.
	/// </summary>
	sealed class Screen
	{
		sealed class Item
		{
			public string Line;
			public string Text;
			public string Field;
			public Action Tap;
			public Element Element;
		}

		readonly List<Item> items = new List<Item>();
		string title;

		public static Page TopPage(Application app)
		{
			Page p = app?.MainPage;
			var modal = p?.Navigation.ModalStack.LastOrDefault();
			if (modal != null) p = modal;
			while (true)
			{
				switch (p)
				{
					case NavigationPage n: p = n.CurrentPage; continue;
					case FlyoutPage f: p = f.IsPresented ? f.Flyout : f.Detail; continue;
					case TabbedPage t: p = t.CurrentPage; continue;
					case CarouselPage c: p = c.CurrentPage; continue;
				}
				return p;
			}
		}

		public static bool IsBusy(Page p)
		{
			return p != null && (p.IsBusy || Visible(p).OfType<ActivityIndicator>().Any(a => a.IsRunning));
		}

		static IEnumerable<Element> Visible(Element e)
		{
			if (e is VisualElement v && !v.IsVisible) yield break;
			yield return e;
			foreach (var c in ((IElementController)e).LogicalChildren)
				foreach (var d in Visible(c)) yield return d;
		}

		public static Screen Read(Page top)
		{
			var s = new Screen();
			if (top == null) return s;
			s.title = (string.IsNullOrEmpty(top.Title) ? "" : top.Title + " ") + "(" + top.GetType().Name + ")";
			for (Element e = top.Parent; e != null; e = e.Parent)
			{
				if (e is TabbedPage t)
					foreach (var child in t.Children)
					{
						var c = child;
						// a tab without a title shows its icon
						string name = string.IsNullOrEmpty(c.Title) ? ImageName(c.IconImageSource) : c.Title;
						s.Add("[tab " + name + (c == t.CurrentPage ? "*" : "") + "]", name, () => t.CurrentPage = c, c);
					}
				if (e is FlyoutPage f && !f.IsPresented)
					s.Add("[menu]", "menu", () => f.IsPresented = true, f);
			}
			foreach (var ti in top.ToolbarItems)
			{
				var item = ti;
				s.Add("[toolbar " + item.Text + "]", item.Text, () => ((IMenuItemController)item).Activate(), item);
			}
			s.Walk(top, "");
			return s;
		}

		Item Add(string line, string text, Action tap, Element e)
		{
			var it = new Item { Line = line, Text = text, Tap = tap, Element = e };
			items.Add(it);
			return it;
		}

		/// <summary>A tap on a view reaches the nearest tap recognizer on it or around it.</summary>
		static Action TapOf(Element e)
		{
			for (; e is View v; e = e.Parent)
			{
				var r = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
				if (r != null) return () => r.SendTapped(v);
			}
			return null;
		}

		static string ImageName(ImageSource s)
		{
			switch (s)
			{
				case FileImageSource f: return f.File;
				case UriImageSource u: return u.Uri?.ToString();
				case FontImageSource f: return f.Glyph;
				case null: return "";
				default: return s.GetType().Name;
			}
		}

		/// <summary>An icon-font glyph (one character of the private-use area) is shown by the app's name for it.</summary>
		static string IconName(string text)
		{
			if (text == null || text.Length != 1 || text[0] < '\uE000' || text[0] > '\uF8FF') return null;
			string name = Enum.GetName(typeof(GALRALIX.Lib.Ctrl.DSIconFA4Icon), (int)text[0]);
			return "[icon " + (name ?? ((int)text[0]).ToString("x4")) + "]";
		}

		void Walk(Element e, string indent)
		{
			if (e is VisualElement ve && !ve.IsVisible) return;
			switch (e)
			{
				case Button b:
					Add(indent + "[" + b.Text + "]", b.Text, b.SendClicked, b);
					return;
				case ImageButton ib:
					Add(indent + "[image button " + ImageName(ib.Source) + "]", ImageName(ib.Source), ((IButtonController)ib).SendClicked, ib);
					return;
				case Label l:
					string text = l.FormattedText != null ? l.FormattedText.ToString() : l.Text;
					text = IconName(text) ?? text;
					if (!string.IsNullOrEmpty(text)) Add(indent + text, text, TapOf(l), l);
					return;
				case Entry en:
					Field(indent, en.Placeholder, en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text, en);
					return;
				case Editor ed:
					Field(indent, ed.Placeholder, ed.Text, ed);
					return;
				case SearchBar sb:
					Field(indent, sb.Placeholder, sb.Text, sb);
					return;
				case Switch sw:
					Add(indent + "<" + (sw.IsToggled ? "on" : "off") + ">", LastLabel(), () => sw.IsToggled = !sw.IsToggled, sw);
					return;
				case CheckBox cb:
					Add(indent + "[" + (cb.IsChecked ? "x" : " ") + "]", LastLabel(), () => cb.IsChecked = !cb.IsChecked, cb);
					return;
				case Picker p:
					Field(indent, p.Title, p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "", p);
					return;
				case DatePicker dp:
					Field(indent, null, dp.Date.ToString(dp.Format), dp);
					return;
				case TimePicker tp:
					Field(indent, null, DateTime.Today.Add(tp.Time).ToString(tp.Format), tp);
					return;
				case Image im:
					Add(indent + "[image " + ImageName(im.Source) + "]", ImageName(im.Source), TapOf(im), im);
					return;
				case WebView w:
					string address = w.Source is UrlWebViewSource u ? u.Url : w.Source is HtmlWebViewSource ? "(html)" : "";
					Add(indent + "[web " + address + "]", address, null, w);
					return;
				case ActivityIndicator ai:
					if (ai.IsRunning) Add(indent + "(busy)", null, null, ai);
					return;
				case ListView lv:
					Rows(lv, indent);
					return;
				case ItemsView iv:
					Rows(iv, indent);
					return;
				case TableView tv:
					Rows(tv, indent);
					return;
				case Xamarin.Forms.Maps.Map m:
					Add(indent + "[map, " + m.Pins.Count + " pins]", null, null, m);
					return;
			}
			foreach (var c in ((IElementController)e).LogicalChildren)
				Walk(c, indent);
		}

		/// <summary>A switch or field without a name of its own is named by the label just before it.</summary>
		string LastLabel() { return items.LastOrDefault(i => i.Element is Label)?.Text; }

		void Field(string indent, string name, string value, Element v)
		{
			// An unnamed field takes its name from the label just before it.
			if (string.IsNullOrEmpty(name)) name = (v as VisualElement)?.AutomationId;
			if (string.IsNullOrEmpty(name)) name = LastLabel();
			var it = Add(indent + name + ": [" + value + "]", null, null, v);
			it.Field = name;
		}

		void Row(string indent, string line, Action tap, Element e, Element content)
		{
			var row = Add(indent + "- " + line, line, tap, e);
			int first = items.Count;
			if (content != null) Walk(content, indent + "  ");
			if (string.IsNullOrEmpty(line))
			{
				// The row shows its labels on one line; what else it holds stays on lines of its own.
				var labels = items.Skip(first).Where(i => i.Text != null && i.Element is Label).ToList();
				row.Text = string.Join(" | ", labels.Select(i => i.Text));
				row.Line = indent + "- " + row.Text;
				foreach (var l in labels) l.Line = null;
			}
		}

		void Cell(ListView lv, Cell cell, string indent, Action tap)
		{
			switch (cell)
			{
				case TextCell t: Row(indent, t.Text + (string.IsNullOrEmpty(t.Detail) ? "" : " — " + t.Detail), tap, cell, null); break;
				case SwitchCell s: Row(indent, s.Text + " <" + (s.On ? "on" : "off") + ">", () => s.On = !s.On, cell, null); break;
				case EntryCell en: Field(indent, en.Label, en.Text, en); break;
				case ViewCell v: Row(indent, null, tap, cell, v.View); break;
			}
		}

		void Rows(ListView lv, string indent)
		{
			var cells = lv.TemplatedItems;
			for (int i = 0; i < cells.Count; i++)
			{
				int ii = i;
				var c = cells[i];
				Cell(lv, c, indent, () => lv.NotifyRowTapped(ii, c));
			}
		}

		void Rows(TableView tv, string indent)
		{
			var model = ((ITableViewController)tv).Model;
			for (int si = 0; si < tv.Root.Count; si++)
			{
				var section = tv.Root[si];
				if (!string.IsNullOrEmpty(section.Title)) Add(indent + "# " + section.Title, null, null, null);
				for (int i = 0; i < section.Count; i++)
				{
					int ss = si, ii = i;
					Cell(null, section[i], indent, () => model.RowSelected(ss, ii));
				}
			}
		}

		void Rows(ItemsView iv, string indent)
		{
			if (iv.ItemsSource == null) return;
			foreach (var item in iv.ItemsSource)
			{
				var template = iv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, iv) : iv.ItemTemplate;
				View content = null;
				if (template != null)
				{
					content = template.CreateContent() as View;
					if (content != null)
					{
						content.BindingContext = item;
						content.Parent = iv;
					}
				}
				var it = item;
				Action tap = iv is SelectableItemsView s && s.SelectionMode != SelectionMode.None ? () => s.SelectedItem = it : (Action)null;
				Row(indent, content == null ? item?.ToString() : null, tap ?? (content != null ? TapOf(content) : null), iv, content);
			}
		}

		Item Find(string text, Func<Item, string> key, Func<Item, bool> usable)
		{
			var list = items.Where(usable).ToList();
			return list.FirstOrDefault(i => string.Equals(key(i), text, StringComparison.OrdinalIgnoreCase))
				?? list.FirstOrDefault(i => key(i) != null && key(i).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		public void Tap(string text)
		{
			var it = Find(text, i => i.Text, i => i.Tap != null) ?? throw new ScreenError("nothing to tap shows " + text);
			it.Tap();
		}

		/// <summary>Splits "FIELD REST" where FIELD is quoted or the longest leading words naming a field.</summary>
		(Item, string) FieldAndRest(string args)
		{
			if (args.StartsWith("\""))
			{
				int end = args.IndexOf('"', 1);
				if (end < 0) throw new ScreenError("unclosed quote");
				string name = args.Substring(1, end - 1);
				return (Find(name, i => i.Field, i => i.Field != null) ?? throw new ScreenError("no field " + name), args.Substring(end + 1).Trim());
			}
			var words = args.Split(' ');
			for (int n = words.Length - 1; n >= 1; n--)
			{
				string name = string.Join(" ", words.Take(n));
				var it = items.FirstOrDefault(i => i.Field != null && string.Equals(i.Field, name, StringComparison.OrdinalIgnoreCase));
				if (it != null) return (it, string.Join(" ", words.Skip(n)));
			}
			var first = Find(words[0], i => i.Field, i => i.Field != null) ?? throw new ScreenError("no field " + words[0]);
			return (first, string.Join(" ", words.Skip(1)));
		}

		public void Type(string args)
		{
			var (it, text) = FieldAndRest(args);
			switch (it.Element)
			{
				case InputView input: input.Text = text; break;
				case EntryCell cell: cell.Text = text; break;
				default: throw new ScreenError(it.Field + " takes no typing");
			}
		}

		public void Pick(string args)
		{
			var (it, choice) = FieldAndRest(args);
			switch (it.Element)
			{
				case Picker p:
					int index = p.Items.IndexOf(p.Items.FirstOrDefault(x => string.Equals(x, choice, StringComparison.OrdinalIgnoreCase)));
					if (index < 0) throw new ScreenError(it.Field + " offers no " + choice + " (it offers: " + string.Join(", ", p.Items) + ")");
					p.SelectedIndex = index;
					break;
				case DatePicker d:
					d.Date = DateTime.Parse(choice, System.Globalization.CultureInfo.CurrentCulture);
					break;
				case TimePicker t:
					t.Time = TimeSpan.Parse(choice, System.Globalization.CultureInfo.CurrentCulture);
					break;
				default: throw new ScreenError(it.Field + " is not a picker");
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("=== ").Append(title ?? "(no page)").Append(" ===");
			foreach (var i in items.Where(i => i.Line != null)) sb.Append('\n').Append(i.Line);
			return sb.ToString();
		}
	}
}
