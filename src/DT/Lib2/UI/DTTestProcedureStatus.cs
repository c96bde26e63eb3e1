namespace GALRALIX.DT.Lib2.UI
{
    /// <summary>
    /// Status of a test procedure step (IDTTestProcedure.Status), as DTnTestStepBase lists it:
    /// 0 uninitialized, 1 added in Dash test, 2 changed when run.
    /// </summary>
    public enum DTTestProcedureStatus
    {
        Executed = 2,
    }
}
