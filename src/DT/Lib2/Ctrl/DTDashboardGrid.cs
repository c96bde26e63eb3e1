/*
 * Grid that attaches a tap recognizer to each view child it receives. A tap stores that view's
 * BindingContext in SelectedItem and then raises ItemTapped with empty arguments, so handlers must
 * read SelectedItem to learn which item was tapped.
 */
using System;
using GALRALIX.Lib.Ctrl;
using UXDivers.Artina.Shared;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public class DTDashboardGrid : GridOptionsView
    {
        public object SelectedItem { get; set; }
        
        public event EventHandler<EventArgs> ItemTapped;

        public DTDashboardGrid() : base()
        {
            
        }

        /// <summary>
        /// A tap on an item's view reports that item.
        /// </summary>
        protected override void OnChildAdded(Xamarin.Forms.Element child)
        {
            base.OnChildAdded(child);
            // Only View children get a recognizer; the lambda captures the view and reads
            // BindingContext at tap time, so a later rebinding is reported.
            if (child is Xamarin.Forms.View view)
                view.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer { Command = new Xamarin.Forms.Command(() => OnItemTapped(view.BindingContext)) });
        }

        public virtual void OnItemTapped(object item)
        {
            try
            {
                // Set before raising the event so handlers see the tapped item.
                SelectedItem = item;
                ItemTapped?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
            }
        }
    }
}
