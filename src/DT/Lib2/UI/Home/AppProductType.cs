namespace GALRALIX.DT.Lib2.UI.Home
{
    /// <summary>
    /// Product branding, compared with the PRODUCT_TYPE (PRODUCT_CODE for MELAURA) setting, in the
    /// numbering DTProperties uses: 2 wellness, 20 and 21 telemonitoring, 22 neuro, 24 sleep.
    /// </summary>
    public enum AppProductType
    {
        ELLAVIK = 2,
        OXYLABS = 4,
        MELAURA = 12,
        ELLAVIK_DUO = 20,
        BIOSIGNS = 21,
        BRAINVIEW = 22,
        SLEEP = 24,
    }
}
