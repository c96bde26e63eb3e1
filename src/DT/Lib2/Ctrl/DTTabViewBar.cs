/*
 * Builds a row of tab headers from a sequence of navigation items and reports which one the user
 * tapped. Assigning ItemsSource calls Refresh, which reuses or creates the container for the
 * current ViewMode, empties it, and adds one view per item made by OnBuildItem. Each item view
 * holds its nav item as BindingContext and a tap recognizer wired to OnItemTapped. The ViewMode
 * properties are read only during Refresh, so set them before ItemsSource or call Refresh again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTTabViewBar : DSContentView
    {
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

		protected IEnumerable items;
		/// <summary>
		/// Setting this rebuilds every header view at once. Entries are used only if they are a
		/// DTDONavItem or a DTTabItemControl, and all others are skipped.
		/// </summary>
		public IEnumerable ItemsSource
		{
			get { return items; }
			set
			{
				items = value;
				Refresh();
			}
		}


		/// <summary>
		/// Holds the BindingContext of the last tapped item view. Tapping does not change
		/// IsSelected on any view.
		/// </summary>
		public object SelectedItem { get; set; }
		
        public int ViewMode { get; set; }
		public int ViewMode2 { get; set; }
		public int ItemViewMode { get; set; }


		public DTTabViewBarDisplayMode DisplayMode { get; set; }

		public DTTabViewBar()
		{			
			ViewMode = 1;

			BackgroundColor = (Color)DSUIHelper.GetResourcesStyle(this, "DTTabViewBarSeparatorColor");
		}

		public virtual View OnBuildItem(DTDONavItem item)
		{	
			var postfix = "";
			// With ViewMode2 of 2, the resource keys gain a "2", for example
			// DTTabViewBar2ItemStyle instead of DTTabViewBarItemStyle.
			if (ViewMode2 == 2)
			{
				postfix = "2";
			}

			var itemView = new DTTabViewBarItem
			{
				ViewMode = ItemViewMode,
				ViewMode2 = this.ViewMode2,
				Style = (Style)DSUIHelper.GetResourcesStyle(this, "DTTabViewBar" + postfix + "ItemStyle"),				
				IsSelected = item.IsSelected,
				BindingContext = item,
			};

			
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += OnItemTapped;
			itemView.GestureRecognizers.Add(tapGestureRecognizer);

			itemView.UpdateMeasures();

			return itemView;
		}

		void OnItemTapped(object sender, EventArgs e)
		{
			SelectedItem = ((View)sender).BindingContext;

			if (ItemTapped != null)
			{
				// The group is null and the index is always 0, so handlers must identify the tab
				// from the item argument.
				ItemTapped(this, new ItemTappedEventArgs(null, SelectedItem, 0));
			}
		}

		public virtual void Refresh()
		{
			var postfix = "";
			if (ViewMode2 == 2)
			{
				postfix = "2";
			}

			BackgroundColor = (Color)DSUIHelper.GetResourcesStyle(this, "DTTabViewBar" + postfix + "SeparatorColor");

			StackLayout vstack1 = null;
			ScrollView scrollView1 = null;
			Grid grid1 = null;
			if (ViewMode == 1)
			{
				
				// An existing container of the matching type is reused and emptied rather than
				// replaced.
				if (this.Content != null && this.Content is ScrollView)
				{
					scrollView1 = (ScrollView)this.Content;
				}
				else
				{
					scrollView1 = new ScrollView
					{
						Orientation = ScrollOrientation.Horizontal,

						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};
					this.Content = scrollView1;
				}
				
				if (scrollView1.Content != null && scrollView1.Content is StackLayout)
				{
					vstack1 = (StackLayout)scrollView1.Content;
					vstack1.Children.Clear();
				}
				else
				{
					// The stack uses the separator color as its background with a spacing of 1, so
					// that color shows as a 1-unit line between items. The grid below does the
					// same with ColumnSpacing.
					vstack1 = new StackLayout
					{
						BackgroundColor = (Color)DSUIHelper.GetResourcesStyle(this, "DTTabViewBar" + postfix + "SeparatorColor"),						
						Spacing = 1,
						
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};
					scrollView1.Content = vstack1;
				}

			}
			else if (ViewMode == 2)
			{
				if (this.Content != null && this.Content is Grid)
				{
					grid1 = (Grid)this.Content;
					grid1.Children.Clear();
					grid1.ColumnDefinitions.Clear();
				}
				else
				{					
					grid1 = new Grid
					{
						BackgroundColor = (Color)DSUIHelper.GetResourcesStyle(this, "DTTabViewBar" + postfix + "SeparatorColor"),						
						ColumnSpacing = 1,

						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};
					this.Content = grid1;
				}
			}


			if (items == null)
			{
				return;
			}

			var it1 = items.GetEnumerator();
			var i = 0;
			while(it1.MoveNext())
			{
				var o = it1.Current;
				DTDONavItem item = null;
				if (o is DTDONavItem)
				{
					item = (DTDONavItem)o;
				}
				else if (o is DTTabItemControl)
				{
					item = ((DTTabItemControl)o).HeaderData;
				}

				if (item != null)
				{					
					var view1 = OnBuildItem(item);
					view1.VerticalOptions = LayoutOptions.FillAndExpand;
					if (ViewMode == 1)
					{												
						vstack1.Children.Add(view1);
					}
					else if (ViewMode == 2)
					{
						view1.HorizontalOptions = LayoutOptions.FillAndExpand;
						// Each header gets an equal star column. Because i counts only accepted
						// items, three valid items in a source of five fill columns 0, 1 and 2.
						grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });						
						Grid.SetColumn(view1, i);						
						grid1.Children.Add(view1);
					}

					i++;
				}
			}			
		}




		public virtual async Task SetSkin(int skinIndex)
		{
			if (skinIndex > 2)
			{
				skinIndex = 1;
			}
						
		}
    }
}
