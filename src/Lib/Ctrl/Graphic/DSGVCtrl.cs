using System.Threading.Tasks;
using GALRALIX.Lib;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Flow;
using GALRALIX.Lib.Signal;
using GALRALIX.Lib.Service;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    /// <summary>
    /// UI Control, which has the controller role for itself and supported some attached controls. 
    /// </summary>
    /// <remarks>
    /// DSGV is a UI control. State controller is one of its roles. All state controllers should 
    /// inherited from this class or configured from this class and are competitive to the CT parameter.
    /// </remarks>
    public class DSGVCtrl : DSGV, IDSGVCtrl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The context from MOM system or other environment.</param>
        public DSGVCtrl(IDSContext context) : base(context)
        {
            // Each constructor creates both scroll bars, so ScrollBarH and ScrollBarV are non-null
            // right after construction whichever base constructor runs.
            ScrollBarH = new DSScrollBar();
            ScrollBarV = new DSScrollBar();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DSGVCtrl() : base()
        {
            ScrollBarH = new DSScrollBar();
            ScrollBarV = new DSScrollBar();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cm">Control Manager.</param>
        public DSGVCtrl(DSCtrlManager cm) : base(cm)
        {
            ScrollBarH = new DSScrollBar();
            ScrollBarV = new DSScrollBar();
        }

        public bool DisableScrollBars { get; set; }

        public DSScrollBar ScrollBarH { get; set; }

        public DSScrollBar ScrollBarV { get; set; }

        public int ArrangeType { get; set; }

        /// <summary>
        /// Hook to run after configuration; the base version does nothing, so overrides need not
        /// call it.
        /// </summary>
        public virtual async ValueTask AfterConfig(int mode = 0)
        {

        }
    }

    /// <summary>
    /// Wraps an existing DSGV instead of inheriting from it, forwarding settings to it and taking
    /// ownership of it on disposal.
    /// </summary>
    public class DSGVCtrl2 : IDSGVCtrl
    {
        private DSGV dsGV;

        public DSGVCtrl2(DSGV gv)
        {
            dsGV = gv;
        }

        public virtual void Dispose()
        {
            // Clearing ch and signal before Dispose detaches the view from its links while it is
            // torn down.
            if(dsGV != null)
            {
                dsGV.ch = null;
                dsGV.signal = null;
                dsGV.Dispose();
            }
            // Nulling the field makes a second Dispose a no-op, and every forwarding member then
            // falls back to null or 0.
            dsGV = null;
            
        }


        public bool DisableScrollBars { get; set; }

        public int ArrangeType { get; set; }

        public DSThickness BorderSize { get; set; }

        public DSColor BorderColor { get; set; }


        public DSGV GV
        {
            get
            {
                return dsGV;
            }
            set
            {
                dsGV = value;
            }
        }

        public DSSize LabelSize
        {
            get
            {
                return GV?.LabelSize;
            }
            set
            {
                if(GV != null)
                {
                    // Skips the assignment when the size is unchanged, so the view's setter only
                    // runs on a real change.
                    if (GV?.LabelSize?.Equals(value) == true) return;
                    GV.LabelSize = value;
                }
            }
        }

        public int ShowTitleMode
        {
            get
            {
                // With no view, 0 stands in for the title mode, and setters are silently ignored.
                if (GV == null) return 0;
                return GV.ShowTitleMode;
            }
            set
            {
                if (GV != null)
                    GV.ShowTitleMode = value;
            }
        }

        public virtual string Text
        {
            get
            {
                return GV?.Text;
            }
            set
            {
                if (GV != null)
                    GV.Text = value;
            }
        }
        public virtual string Text2
        {
            get
            {
                return GV?.Text2;
            }
            set
            {
                if (GV != null)
                    GV.Text2 = value;
            }
        }
    }
}
