/*
 * A view control that creates its layout panel from PanelType and keeps nesting counts for a busy
 * indicator. OnContentBuild makes the panel once, and Children exposes that panel's child list.
 * SetProgressBar and ProgressBarDisable first pass the request to a master parent from DSUIHelper
 * when one is found. Otherwise they change this view's counters, call ShowProgressBar only when a
 * count moves between zero and nonzero, and switch IsEnabled on the view and its parent View.
 * ShowProgressBar does nothing here, so a subclass overrides it to draw the indicator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using XForms = Xamarin.Forms;
using GALRALIX.Lib.To;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
	public class DSView : DSControl
	{
		public int PanelType { get; set; } = 0;

		public DSView(IDSContext context) : base(context)
		{
		}

		public DSView()
		{
		}

		public DSView(DSCtrlManager cm) : base(cm)
		{
		}

		protected override void Dispose(bool disposing)
		{
			// Child controls are disposed only on the UI thread; on any other thread only the base
			// disposal runs.
			if (DSAsyncHelper.IsUIThread(this))
				DSUIHelper.DisposeChildrens(this, disposing);
			base.Dispose(disposing);
		}

		public override async ValueTask OnContentBuild()
		{
			// Returning early keeps the first panel and its children when a build is repeated.
			if (Content != null)
				return;

			// PanelType 2 gives a StackLayout, 3 a RelativeLayout, 4 an AbsoluteLayout, and any
			// other value, including the default 0, a Grid.
			if (PanelType == 2)
			{
				Content = new StackLayout() { };
			}
			else if (PanelType == 3)
			{
				Content = new RelativeLayout() { };
			}
			else if (PanelType == 4)
			{
				Content = new AbsoluteLayout() { };
			}
			else
			{
				Content = new Grid() { };
			}

			if (Content != null)
			{
				if (Content != null)
				{
					Content.BackgroundColor = this.BackgroundColor;
				}
			}
		}

		public virtual IList<View> Children
		{
			get
			{
				// Gives null when Content is not a Layout<View>, so callers must check for null
				// before adding children.
				if (Content is Layout<View> layout)
				{
					return layout.Children;
				}
				return null;
			}
		}

		/// <summary>
		/// Each enable adds one and each disable takes one away, so nested busy sections show a
		/// single indicator.
		/// </summary>
		private int progressBarGlobalVisibleCount = 0;
		private int progressBarLocalVisibleCount = 0;
		/// <summary>
		/// Holds the disable_ui value of the most recent enable call; disable calls leave it
		/// unchanged.
		/// </summary>
		private bool progressBarDisableUI = false;

		public virtual async Task SetProgressBar1(bool global, bool enable, bool disable_ui = true,
			int i=-1, int total=-1)
		{
			SetProgressBar(global, enable, disable_ui, i, total);
		}

		public virtual void SetProgressBar(bool global, bool enable, bool disable_ui = true,
				int i = -1, int total = -1)
		{
			global = true;
			// With a count of zero every call may be forwarded, but with a count above zero a
			// disable is handled here.
			if ((global && progressBarGlobalVisibleCount <= 0) || enable)
			{
				var master_ctrl = DSUIHelper.GetDSMasterParent(this, false);
				if (master_ctrl != null)
				{
					if (master_ctrl is DSPage parent1)
					{
						parent1.SetProgressBar(global, enable, disable_ui, i, total);
					}
					else
					if (master_ctrl is DSView parent2)
					{
						parent2.SetProgressBar(global, enable, disable_ui, i, total);
					}
					else
					if (master_ctrl is DSDialogPage parent3)
					{
						parent3.SetProgressBar(global, enable, disable_ui, i, total);
					}
					return;
				}
			}

			// Read before the count changes so that only edges are acted on: counts 0→1 show the
			// indicator, 1→2 and 2→1 do nothing, and 1→0 hides it.
			var prg_bar_enabled = this.IsProgressBarEnabled(global);

			if (enable)
			{
				this.progressBarDisableUI = disable_ui;
			}

			if (global)
			{
				if (enable)
					this.progressBarGlobalVisibleCount++;
				else
					this.progressBarGlobalVisibleCount--;
				// An extra disable at zero leaves the count at 0 rather than -1, so the next
				// enable still shows the indicator.
				if (this.progressBarGlobalVisibleCount < 0)
					this.progressBarGlobalVisibleCount = 0;
			}
			else
			{
				if (enable)
					this.progressBarLocalVisibleCount++;
				else
					this.progressBarLocalVisibleCount--;
				if (this.progressBarLocalVisibleCount < 0)
					this.progressBarLocalVisibleCount = 0;
			}

			if (global)
			{
				if (enable && !prg_bar_enabled && this.progressBarGlobalVisibleCount > 0)
				{
					this.ShowProgressBar(true);
				}
				else if (!enable && prg_bar_enabled && this.progressBarGlobalVisibleCount <= 0)
				{
					this.ShowProgressBar(false);
				}
			}
			else
			{
				if (enable && !prg_bar_enabled && this.progressBarLocalVisibleCount > 0)
				{
					this.ShowProgressBar(true);
				}
				else if (!enable && prg_bar_enabled && this.progressBarLocalVisibleCount <= 0)
				{
					this.ShowProgressBar(false);
				}
			}

			// Input blocking follows the global count even when the local count was the one
			// changed.
			if (this.progressBarDisableUI)
			{
				if (enable && !prg_bar_enabled && this.progressBarGlobalVisibleCount > 0)
				{
					this.IsEnabled = false;
					if (global && this.Parent != null && this.Parent is View)
					{
						((((View)this.Parent)).IsEnabled) = false;
					}
				}
				else if (!enable && prg_bar_enabled && this.progressBarGlobalVisibleCount <= 0)
				{
					this.IsEnabled = true;
					if (global && this.Parent != null && this.Parent is View)
					{
						((((View)this.Parent)).IsEnabled) = true;
					}
				}
			}
		}

		public virtual void ProgressBarDisable(bool global)
		{
			// An enclosing page, view or dialog owns the counter and indicator, so the reset goes there.
			var master_ctrl = DSUIHelper.GetDSMasterParent(this, false);
			if (master_ctrl != null)
			{
				if (master_ctrl is DSPage parent1)
				{
					parent1.ProgressBarDisable(global);
				}
				else
				if (master_ctrl is DSView parent2)
				{
					parent2.ProgressBarDisable(global);
				}
				else
				if (master_ctrl is DSDialogPage parent3)
				{
					parent3.ProgressBarDisable(global);
				}
				return;
			}

			// Unlike SetProgressBar, this sets the count to zero, so every nested enable is
			// cancelled at once.
			var prg_bar_enabled = this.IsProgressBarEnabled(global);

			if (global)
			{
				this.progressBarGlobalVisibleCount = 0;
			}
			else
			{
				this.progressBarLocalVisibleCount = 0;
			}

			if (global)
			{
				if (prg_bar_enabled && this.progressBarGlobalVisibleCount <= 0)
				{
					this.ShowProgressBar(false);
				}
			}
			else
			{
				if (prg_bar_enabled && this.progressBarLocalVisibleCount <= 0)
				{
					this.ShowProgressBar(false);
				}
			}

			// Input is enabled again without checking the counts, but only if the last enable
			// asked to disable it.
			if (this.progressBarDisableUI)
			{
				this.IsEnabled = true;
				if (global && this.Parent != null && this.Parent is View)
				{
					((((View)this.Parent)).IsEnabled) = true;
				}
			}
		}

		/// <summary>
		/// Reads only this view's own counters, never those of a master parent.
		/// </summary>
		public virtual bool IsProgressBarEnabled(bool global)
		{
			if(global)
			{
				if (this.progressBarGlobalVisibleCount > 0)
				{
					return true;
				}
			}
			else
			{
				if (this.progressBarLocalVisibleCount > 0)
				{
					return true;
				}
			}
			return false;
		}

		protected virtual void ShowProgressBar(bool enable)
		{

		}
	}
}
