/*
 * Presents a page as a modal dialog and lets the caller await its result. ShowModalAsync pushes
 * the page inside a DSNavigationPage and then blocks on a one-slot semaphore that it has already
 * drained. Close or OnClosed releases that semaphore, which resumes the waiting call and hands
 * back DialogResult. Show pushes the bare page without waiting.
 */
using GALRALIX.Lib.Data;
using GALRALIX.Lib.Ctrl;

using GALRALIX.Lib.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GALRALIX.Lib.Ctrl
{
    public class DSDialogPage : DSPage
    {
        /// <summary>
        /// Non-null only while ShowModalAsync is waiting. Close and OnClosed release it and reset
        /// it to null, so a second closing call finds nothing to release.
        /// </summary>
        private SemaphoreSlim modal_locker;
        public DSDialogPage(IDSContext context) : base(context)
        {
            
        }

        public DSDialogPage() : base()
        {
            
        }



        /// <summary>
        /// Returns true for every result in this class, since the OK and Next arm does nothing; an
        /// override decides which results to reject.
        /// </summary>
        public virtual bool DoValdate(DSDialogBoxResult buttonResult)
        {
            switch (buttonResult)
            {
                case DSDialogBoxResult.OK:
                case DSDialogBoxResult.Next:
                    break;
            }

            return true;
        }

        public void ConfigureButtons(DSDialogBoxButtons button)
        {
            GetDSUIContext();
        }

        public override async Task OnClosed(EventArgs e)
        {
            await base.OnClosed(EventArgs.Empty);
            if(modal_locker!=null)
            {
                modal_locker.Release();
            }
            modal_locker = null;
        }

        public virtual async Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
        {
            if (context == null)
            {
                context = GetDSUIContext();
            }


            bool IsModal = true;
            Xamarin.Forms.INavigation nav = DSUIHelper.GetNavigation(context);
            if (nav != null)
            {
                await nav.PushModalAsync(new DSNavigationPage(this));
            }
            else
            {
                IsModal = false;
            }
            if (IsModal)
            {
                // The first wait takes the single slot at once, and the second suspends until
                // Close or OnClosed calls Release. If no navigation was found, this is skipped and
                // DialogResult is returned straight away.
                modal_locker = new SemaphoreSlim(1, 1);
                await modal_locker.WaitAsync();
                await modal_locker.WaitAsync();
                modal_locker = null;
                await DSAsyncHelper.SleepAsync(100);
            }



            return DialogResult;

        }


        public override async Task Show(IDSUIContext context, string title=null)
        {
            if (context == null)
                context = GetDSUIContext();

            Xamarin.Forms.INavigation nav = DSUIHelper.GetNavigation(context);
            
            await nav.PushModalAsync(this);
            
        }

        



        public override async Task Close()
        {
            // A true result from OnClosing stops the close, leaving the page shown and the
            // semaphore held.
            if (await OnClosing(new System.ComponentModel.CancelEventArgs()))
                return;

            
            Xamarin.Forms.INavigation nav = DSUIHelper.GetNavigation((IDSUIContext)this);
            if (nav != null)
            {
                await nav.PopModalAsync();
            }
            if (modal_locker != null)
            {
                modal_locker.Release();
            }
            modal_locker = null;
        }

        
    }
}
