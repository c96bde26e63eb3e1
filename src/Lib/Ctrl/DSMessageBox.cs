/*
 * Shows a message box through the current page's DisplayAlert and turns the user's choice into a
 * DSDialogBoxResult. Show asks GetButtonTitles for up to three localized button titles for the
 * chosen layout. It then displays either a one-button or a two-button alert and numbers the choice
 * 1 for the first button and 2 for the second. GetButtonResult maps that layout and number to a
 * result. The third title is computed but never shown, so from Show the number is only ever 1 or
 * 2.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.I18Ns;

namespace GALRALIX.Lib.Ctrl
{
    public class DSMessageBox
    {
        /// <summary>
        /// Defaults to a single OK button, whose result is always OK.
        /// </summary>
        public static async Task<DSDialogBoxResult> Show(IDSUIContext context, string messageBoxText, string title = null)
        {
            return await Show(context, messageBoxText, title, DSDialogBoxButtons.OK);
        }

        public static async Task<DSDialogBoxResult> Show(IDSUIContext context, string messageBoxText, string title, DSDialogBoxButtons buttons)
        {
            string button1, button2, button3;
            GetButtonTitles(context, buttons, out button1, out button2, out button3);

            // Starts at 1, the first button. A one-button alert never changes it, and a two-button
            // alert sets 2 when DisplayAlert returns false, meaning the second button was tapped.
            int res = 1;
            var page = DSUIHelper.GetCurrentPage(context);
            // A null second title selects the one-button overload, which is the case for OK,
            // Cancel and any layout without titles.
            if (button2 == null)
            {
                await page.DisplayAlert(title, messageBoxText, button1);
            }
            else if (!(await page.DisplayAlert(title, messageBoxText, button1, button2)))
            {
                res = 2;
            }

            return GetButtonResult(buttons, res);
        }

        /// <summary>
        /// Each check is independent and assigns all three outputs; since the layout holds only one
        /// value, at most one matches. Titles are looked up by English key through
        /// DSUIHelper.GetI18nText. Layouts not listed here, such as None and Custom, leave all
        /// three null.
        /// </summary>
        public static void GetButtonTitles(IDSContext contx, DSDialogBoxButtons buttons, out string button1, out string button2, out string button3)
        {
            button1 = null;
            button2 = null;
            button3 = null;
            if (buttons == DSDialogBoxButtons.OK)
            {
                button1 = DSUIHelper.GetI18nText(contx, "OK");
                button2 = null;
                button3 = null;
            }

            if (buttons == DSDialogBoxButtons.OKCancel)
            {
                button1 = DSUIHelper.GetI18nText(contx, "OK");
                button2 = DSUIHelper.GetI18nText(contx, "Cancel");
                button3 = null;
            }

            if (buttons == DSDialogBoxButtons.Cancel)
            {
                button1 = DSUIHelper.GetI18nText(contx, "Cancel");
                button2 = null;
                button3 = null;
            }

            // AbortYesIgnore receives the same Abort, Retry and Ignore titles as AbortRetryIgnore.
            if (buttons == DSDialogBoxButtons.AbortRetryIgnore || buttons == DSDialogBoxButtons.AbortYesIgnore)
            {
                button1 = DSUIHelper.GetI18nText(contx, "Abort");
                button2 = DSUIHelper.GetI18nText(contx, "Retry");
                button3 = DSUIHelper.GetI18nText(contx, "Ignore");
            }

            if (buttons == DSDialogBoxButtons.OKCancelRetry)
            {
                button1 = DSUIHelper.GetI18nText(contx, "OK");
                button2 = DSUIHelper.GetI18nText(contx, "Cancel");
                button3 = DSUIHelper.GetI18nText(contx, "Retry");
            }

            if (buttons == DSDialogBoxButtons.YesNoCancel)
            {
                button1 = DSUIHelper.GetI18nText(contx, "Yes");
                button2 = DSUIHelper.GetI18nText(contx, "No");
                button3 = DSUIHelper.GetI18nText(contx, "Cancel");
            }

            if (buttons == DSDialogBoxButtons.YesNo)
            {
                button1 = DSUIHelper.GetI18nText(contx, "Yes");
                button2 = DSUIHelper.GetI18nText(contx, "No");
                button3 = null;
            }

            if (buttons == DSDialogBoxButtons.RetryCancel)
            {
                button1 = DSUIHelper.GetI18nText(contx, "Retry");
                button2 = DSUIHelper.GetI18nText(contx, "Cancel");
                button3 = null;
            }

            if (buttons == DSDialogBoxButtons.PreviousNext)
            {
                button1 = DSUIHelper.GetI18nText(contx, "Previous");
                button2 = DSUIHelper.GetI18nText(contx, "Next");
                button3 = null;
            }

            // The second title here uses the OK key, not Next.
            if (buttons == DSDialogBoxButtons.PreviousNextCancel)
            {
                button1 = DSUIHelper.GetI18nText(contx, "Previous");
                button2 = DSUIHelper.GetI18nText(contx, "OK");
                button3 = DSUIHelper.GetI18nText(contx, "Cancel");
            }
        }

        /// <summary>
        /// Maps a layout and a one-based button number to a result. Single-button layouts ignore
        /// the number. For the rest, a number with no matching button falls through every later
        /// check and yields None. For example, YesNo with id 2 returns No, and YesNo with id 3
        /// returns None.
        /// </summary>
        public static DSDialogBoxResult GetButtonResult(DSDialogBoxButtons buttons, int id)
        {
            if (buttons == DSDialogBoxButtons.None)
                   return DSDialogBoxResult.None;

            if (buttons == DSDialogBoxButtons.OK)
            {
                return DSDialogBoxResult.OK;
            }

            // Custom is numbered like OKCancel: 1 is OK and 2 is Cancel.
            if (buttons == DSDialogBoxButtons.OKCancel || buttons == DSDialogBoxButtons.Custom)
            {
                if (id == 1)
                    return DSDialogBoxResult.OK;
                else if (id == 2)
                    return DSDialogBoxResult.Cancel;
            }

            if (buttons == DSDialogBoxButtons.Cancel)
            {
                
                return DSDialogBoxResult.Cancel;
                
            }

            // Both Abort layouts map 1, 2 and 3 to Abort, Retry and Ignore.
            if (buttons == DSDialogBoxButtons.AbortRetryIgnore || buttons == DSDialogBoxButtons.AbortYesIgnore)
            {
                if (id == 1)
                    return DSDialogBoxResult.Abort;
                else if (id == 2)
                    return DSDialogBoxResult.Retry;
                else if (id == 3)
                    return DSDialogBoxResult.Ignore;
            }

            if (buttons == DSDialogBoxButtons.OKCancelRetry)
            {
                if(id==1)
                    return DSDialogBoxResult.OK;
                else if (id == 2)
                    return DSDialogBoxResult.Cancel;
                else if (id == 3)
                    return DSDialogBoxResult.Retry;
            }

            if (buttons == DSDialogBoxButtons.YesNoCancel)
            {
                if (id == 1)
                    return DSDialogBoxResult.Yes;
                else if (id == 2)
                    return DSDialogBoxResult.No;
                else if (id == 3)
                    return DSDialogBoxResult.Cancel;
            }

            if (buttons == DSDialogBoxButtons.YesNo)
            {
                if (id == 1)
                    return DSDialogBoxResult.Yes;
                else if (id == 2)
                    return DSDialogBoxResult.No;
            }

            if (buttons == DSDialogBoxButtons.RetryCancel)
            {
                if (id == 1)
                    return DSDialogBoxResult.Retry;
                else if (id == 2)
                    return DSDialogBoxResult.Cancel;
            }

            if (buttons == DSDialogBoxButtons.PreviousNext)
            {
                if (id == 1)
                    return DSDialogBoxResult.Previous;
                else if (id == 2)
                    return DSDialogBoxResult.Next;
            }

            // Number 2 maps to Next, whatever title was shown for it.
            if (buttons == DSDialogBoxButtons.PreviousNextCancel)
            {
                if (id == 1)
                    return DSDialogBoxResult.Previous;
                else if (id == 2)
                    return DSDialogBoxResult.Next;
                else if (id == 3)
                    return DSDialogBoxResult.Cancel;
            }
            // Reached when the layout is unknown or the number matches no button in it.
            return DSDialogBoxResult.None;
        }
    }

}
