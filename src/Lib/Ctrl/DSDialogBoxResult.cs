/*
 * Button sets a dialog box offers (DSDialogBoxButtons) and the result it returns
 * (DSDialogBoxResult); None is 0 in both.
 */
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Drawing.Visual;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;

namespace GALRALIX.Lib.Ctrl
{
    public enum DSDialogBoxButtons
    {
        None = 0,

        OK = 1,

        OKCancel = 2,

        Cancel = 3,

        AbortRetryIgnore = 4,

        YesNoCancel = 5,

        YesNo = 6,

        RetryCancel = 7,

        PreviousNext = 8,

        PreviousNextCancel = 9,

        Custom = 10,

        AbortYesIgnore = 11,
        OKCancelRetry = 12,
    }

    /// <summary>
    /// Values differ from the button-set enum (Cancel is 3 there and 2 here), so a button set
    /// cannot be cast to a result.
    /// </summary>
    public enum DSDialogBoxResult
    {
        None = 0,

        OK = 1,

        Cancel = 2,

        Yes = 3,

        No = 4,

        Abort = 5,

        Retry = 6,

        Ignore = 7,

        Next = 8,

        Previous = 9,

        Apply = 10,

        Start = 11,
        Stop = 12,
        Error = 13,

        Custom1 = 14,
        Custom2 = 15,
        Custom3 = 16,
        Custom4 = 17,
    }
}
