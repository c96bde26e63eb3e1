/*
 * Contract for a graph control: its DSGV, border, labels and titles.
 */
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Drawing;

namespace GALRALIX.Lib.Ctrl.Graphic
{
    public interface IDSGVCtrl
    {
        /// <summary>
        /// Dispose is declared here without IDisposable, so a using statement accepts the control
        /// only if its type implements IDisposable.
        /// </summary>
        void Dispose();

        bool DisableScrollBars { set; get; }

        int ArrangeType { set; get; }

        DSThickness BorderSize { set; get; }

        DSColor BorderColor { set; get; }

        DSGV GV { get; }

        DSSize LabelSize { set; get; }

        int ShowTitleMode { set; get; }

        string Text { set; get; }

        string Text2 { set; get; }
    }
}
