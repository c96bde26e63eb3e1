/*
 * Hosts an AbsoluteLayout as a drawing surface and paints it for ParentControl. Invalidate sets
 * request flags and queues OnLayoutUpdated through UpdateLayout. That pass wraps the layout in a
 * DSGraphics object, calls ParentControl.OnPaint and OnPaintEvent, then closes and disposes the
 * graphics. Invalidations that arrive while a pass is queued or running are folded into one extra
 * pass. Keyboard and pointer callbacks are forwarded unchanged to ParentControl when it is set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.Lib.Ctrl
{
    public class DSGraphicControlXamarinRenderer : DSContentView
    {
        /// <summary>
        /// OnLayoutUpdated paints only when this is exactly 1. Invalidate sets its request flags
        /// for any positive value.
        /// </summary>
        public int EnableOnPaintEvent = 1;
        public DSGraphicControl ParentControl { get; set; }
        /// <summary>
        /// InvalidatePaintInProcess marks a paint pass in progress. InvalidatePaintInProcess1 marks
        /// a pass that Invalidate has queued but not yet finished. InvalidatePaintInProcessReach
        /// records an invalidation that arrived meanwhile. InvalidatePaintRequested starts true, so
        /// the first queued pass paints even without a prior Invalidate.
        /// </summary>
        protected bool InvalidatePaintInProcess = false;
        protected bool InvalidatePaintInProcess1 = false;
        protected bool InvalidatePaintInProcessReach = false;
        protected bool InvalidatePaintRequested = true;

        public DSGraphicControlXamarinRenderer() : base()
        {
            InitComponent();
        }
        /// <summary>
        /// Creates the AbsoluteLayout only when no Content exists. Painting requires Content to be
        /// a Layout&lt;View&gt;, so replacing it with another view stops drawing.
        /// </summary>
        public virtual void InitComponent()
        {
            if (Content == null)
            {
                EnableOnPaintEvent = 1;
                Content = new AbsoluteLayout();
            }
        }
        /// <summary>
        /// The finalizer calls Dispose(true), which does nothing here unless a subclass overrides
        /// it.
        /// </summary>
        ~DSGraphicControlXamarinRenderer()
        {
            Dispose();
        }
        protected virtual void Dispose(bool disposing)
        {
        }
        public virtual void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The size and layout handlers are attached only while the view has a parent.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
            {
                SizeChanged += OnSizeChanged;
                LayoutChanged += OnLayoutChanged;
            }
            else
            {
                SizeChanged -= OnSizeChanged;
                LayoutChanged -= OnLayoutChanged;
            }
        }

        protected virtual Layout<View> GetDrawingUIElement()
        {
            if (Content != null && Content is Layout<View>)
            {
                return (Layout<View>)Content;
            }
            return null;
        }

        /// <summary>
        /// Worked example: two Invalidate calls before the queued pass runs. The first sets
        /// Requested and InProcess1 and queues a pass. The second sees InProcess1, sets Reach and
        /// queues nothing. The pass paints once, sees Reach, and runs itself once more.
        /// </summary>
        async Task OnLayoutUpdated()
        {
            if (!InvalidatePaintRequested)
            {
                InvalidatePaintRequested = false;
                return;
            }
            // With painting disabled, the request is dropped and the queued marker is cleared, so
            // later Invalidate calls can queue again.
            if (EnableOnPaintEvent != 1) { InvalidatePaintRequested = false; InvalidatePaintInProcess1 = false; return; }
            if (!InvalidatePaintRequested) { InvalidatePaintRequested = false; return; }
            InvalidatePaintRequested = false;

            // A pass that starts while another is painting only records Reach. The running pass
            // then repaints once when it finishes.
            if (InvalidatePaintInProcess) { InvalidatePaintInProcessReach = true; return; }

            InvalidatePaintInProcess = true;

            Layout<View> layout = GetDrawingUIElement();
            if (layout == null) { InvalidatePaintInProcess = false; InvalidatePaintInProcess1 = false; return; }
            // A layout without a positive, non-NaN size clears the in-progress flags without
            // painting.
            if (layout.Width <= 0 || Double.IsNaN(layout.Width) || layout.Height <= 0 || Double.IsNaN(layout.Height)) { InvalidatePaintInProcess = false; InvalidatePaintInProcess1 = false; return; }

            DSPaintEventArgs pe = new DSPaintEventArgs();
            pe.ClipRectangle = new DSRectangle(0, 0, layout.Width, layout.Height);
            // The clip rectangle always covers the whole layout. The rectangle given to Invalidate
            // is not used.
            DSGraphics g = DSGraphics.FromXamarinPanel(layout);
            if (g != null)
            {
                pe.G = g;
                // The parent paints only when it is set and visible. The graphics object is still
                // closed and disposed below either way.
                if (ParentControl != null && ParentControl.IsVisible)
                {
                    await ParentControl.OnPaint(pe);
                    ParentControl.OnPaintEvent(pe);
                }
            }

            if (g != null)
            {
                await pe.G.CloseAsync();
                pe.G.Dispose();
            }

            InvalidatePaintInProcess = false;
            InvalidatePaintInProcess1 = false;
            // Any number of invalidations during this pass cause exactly one recursive repaint.
            if (InvalidatePaintInProcessReach)
            {
                InvalidatePaintInProcessReach = false;
                InvalidatePaintRequested = true;
                await OnLayoutUpdated();
            }

            InvalidatePaintInProcessReach = false;

        }
        public virtual void Invalidate(DSRectangle clipRectangle)
        {
            // While a pass is queued or painting, the request is only recorded in Reach and
            // nothing new is queued.
            if ((InvalidatePaintInProcess) || (InvalidatePaintInProcess1)) { InvalidatePaintInProcessReach = true; return; }

            // With EnableOnPaintEvent at 0, UpdateLayout still queues a pass. That pass paints
            // only if an earlier request is still pending.
            if (EnableOnPaintEvent > 0)
            {
                InvalidatePaintRequested = true;
                InvalidatePaintInProcess1 = true;
            }

            UpdateLayout();
        }
        /// <summary>
        /// Any call to UpdateLayout queues OnLayoutUpdated through DSAsyncHelper.RunOnUIThread. The
        /// pass itself decides from the flags whether to paint.
        /// </summary>
        public override void UpdateLayout()
        {
            DSAsyncHelper.RunOnUIThread(async () =>
            {
                await OnLayoutUpdated();
            });
        }
        public virtual void Invalidate()
        {
            Invalidate(DSRectangle.Empty);
        }
        public virtual void Invalidate(bool bbb)
        {
            Invalidate(DSRectangle.Empty);
        }
        void OnLayoutChanged(object sender, EventArgs e)
        {
        }

        async void OnSizeChanged(object sender, EventArgs e)
        {
            await OnResize(EventArgs.Empty);
        }

        /// <summary>
        /// A new size allocation does not trigger a repaint here. Only Invalidate requests one.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        /// <summary>
        /// Only a visible view runs OnResize, which is empty in this class.
        /// </summary>
        public virtual async Task InvalidateSize()
        {
            if (IsVisible)
            {
                await OnResize(EventArgs.Empty);
            }
        }

        public virtual void InvalidateLayout()
        {
            if (IsVisible)
            {
                base.InvalidateLayout();
            }
        }
        public virtual async Task OnResize(EventArgs e)
        {
        }

        /// <summary>
        /// Each input callback passes the same event arguments to ParentControl and does nothing
        /// when it is null.
        /// </summary>
        public virtual void OnKeyDown(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnKeyDown(e);
            }
        }

        public virtual void OnPointerHolding(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerHolding(e);
            }
        }
        public virtual void OnPointerTappedRight(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerTappedRight(e);
            }
        }
        public virtual void OnPointerTappedDouble(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerTappedDouble(e);
            }
        }

        public virtual void OnPointerTapped(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerTapped(e);
            }
        }
        public virtual void OnPointerReleased(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerReleased(e);
            }
        }
        public virtual void OnPointerPressed(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerPressed(e);
            }
        }

        public virtual void OnPointerEntered(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerEntered(e);
            }
        }
        public virtual void OnPointerExited(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerExited(e);
            }
        }
        public virtual void OnPointerMoved(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerMoved(e);
            }
        }

        public virtual void OnPointerWheel(DSResponderEventArgs e)
        {
            if (ParentControl != null)
            {
                ParentControl.OnPointerWheel(e);
            }
        }
    }
}
