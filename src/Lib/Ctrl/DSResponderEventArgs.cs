/*
 * Plain event-argument records: one carries pointer, key and wheel input for responders, the other
 * the drawing surfaces and clip area for painting.
 */
using System;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
    public class DSResponderEventArgs : EventArgs
    {
        public int EventType;
        public int EventStatus;
        /// <summary>
        /// Starts at 1 when the raiser leaves it unset.
        /// </summary>
        public int MouseKey = 1;
        public int KeyboardKey;
        public bool KeyboardShiftKey;
        public bool KeyboardCtrlKey;
        public bool KeyboardAltKey;
        public bool KeyboardWinKey;

        public GALRALIX.Lib.Drawing.DSPoint Pointer0;
        public GALRALIX.Lib.Drawing.DSPoint Pointer1;
        public GALRALIX.Lib.Drawing.DSSize PointerDelta;
        public double MouseExpansionDelta;
        public double MouseWheelDelta;
    }


    public class DSPaintEventArgs : EventArgs
    {
        public GALRALIX.Lib.Drawing.DSGraphics G;
        public GALRALIX.Lib.Drawing.DSGraphics G2;

        public Android.Graphics.Canvas Graphics;

        /// <summary>
        /// Created up front, so a fresh instance has a non-null clip rectangle.
        /// </summary>
        public GALRALIX.Lib.Drawing.DSRectangle ClipRectangle = new GALRALIX.Lib.Drawing.DSRectangle();
    }
}
