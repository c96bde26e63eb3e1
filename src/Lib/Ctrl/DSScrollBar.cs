/*
 * Scroll bar model holding a range from Min to Max, a visible span (ViewPart) and a Position;
 * SetValues clamps the pair into that range. The horizontal and vertical variants add only
 * constructors.
 */
using System;

namespace GALRALIX.Lib.Ctrl
{
	public class DSScrollBar : DSControl
	{
		public DSScrollBar(IDSContext context)
			: base(context)
		{
		}

		public DSScrollBar()
		{ }

		public DSScrollBar(DSCtrlManager cm)
			: base(cm)
		{
		}

		public double Min { get; set; }

		public double Max { get; set; }
		public double Value { get; set; }

		public double ViewPart { get; set; }
		public double Step { get; set; }
		public double Step1 { get; set; }
		public double Step2 { get; set;  }
		public double Step3 { get; set; }

		public double Position { get; set; }

		/// <summary>
		/// Does nothing when both values already match. Example: Min 0, Max 100, p 95, view 20
		/// keeps ViewPart at 20 and moves Position to 80 so the span ends at Max; view 150 is cut
		/// to 100 and Position to 0.
		/// </summary>
		public void SetValues(double p, double view)
		{
			if(this.Position != p || this.ViewPart != view) {
				bool bOld = this.DisableEvents;
				// Events are suppressed while clamping and the earlier flag is restored, so an
				// outer suppression stays in force.
				this.DisableEvents = true;
				this.Position = p;
				this.ViewPart = view;
				if (this.Max < this.Min)
					this.Max = this.Min + 1;
				if (this.ViewPart > this.Max - this.Min)
					this.ViewPart = this.Max - this.Min;
				if (this.ViewPart < 0)
					this.ViewPart = 0;
				if (this.Position + ViewPart > this.Max)
					this.Position = this.Max - ViewPart;
				if (this.Position < this.Min)
					this.Position = this.Min;

				this.DisableEvents = bOld;
			}
		}

		protected bool DisableEvents;

		private EventHandler onChange;
		/// <summary>
		/// Declared new, so it hides an inherited Change member.
		/// </summary>
		public new event EventHandler Change
		{
			add { onChange += value; }
			remove { onChange -= value; }
		}


	}

	public class DSScrollBarH : DSScrollBar
	{
		public DSScrollBarH(IDSContext context)
			: base(context) {
		}

		public DSScrollBarH()
		{
		}

		public DSScrollBarH(DSCtrlManager cm)
			: base(cm)
		{ }

	}

	public class DSScrollBarV : DSScrollBar
	{
		public DSScrollBarV(IDSContext context)
			: base(context) {
		}

		public DSScrollBarV()
		{
		}

		public DSScrollBarV(DSCtrlManager cm)
			: base ( cm)
		{ }

	}

}
