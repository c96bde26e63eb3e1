namespace GALRALIX.DT.Lib1.DO
{
    /// <summary>
    /// Named by a `using static` of DTHRContinuesEngine; it holds nothing that the code uses.
    /// </summary>
    public static class DTDescriptor
    {
    }
}
