namespace GALRALIX.DT.Proc.Maths
{
    /// <summary>
    /// Scale spacing option for the continuous wavelet transform.
    /// </summary>
    public enum DSCWTScaleType
    {

        LINEAR_SCALE = 0,
        LOG_SCALE = 1
    }

    //* Mother Wavelet
    //* * 'mhat' - "Mexican hat" wavelet
    //* * 'morl' - Morlet wavelet
    //* * 'gaus1','gaus2','gaus3','gaus4','gaus5','gaus6','gaus7' - Gaussian wavelets
    public enum DSCWTWavelet
    {
        MHAT = 0,
        INV = 1,

        MORL = 2,
        MORLPOW = 3,
        MORLFULL = 4,

        GAUS = 5,
        GAUS1 = 6,
        GAUS2 = 7,
        GAUS3 = 8,
        GAUS4 = 9,
        GAUS5 = 10,
        GAUS6 = 11,
        GAUS7 = 12,
    }
}
