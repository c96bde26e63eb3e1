using GALRALIX.DT.Lib1.DO.Signal;

namespace GALRALIX.DT.Proc.Neuro
{
    /// <summary>
    /// The order in which EEG channels are arranged for display and processing.
    /// </summary>
    public enum DTnEEGChannelsOrder
    {
        Unknown = 0,
        Default = 1,
        Centre_FrontBack = 3,
        LeftRight_FrontBack = 2,
        FrontBack_LeftRight = 4,
    }

    /// <summary>
    /// Montage Reference. 
    /// (simple Montage method by EEGLAB)
    /// Negative numbers used for technical proposes - "m" means Montage, "-" means skip.
    /// </summary>
    public enum DTnEEGMontageType
    {
        /// <summary>
        /// unknown
        /// </summary>
        mAuto = -1,

        /// <summary>
        /// unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// unknown
        /// </summary>
        Default = 1,


        /// <summary>
        /// Keeps the montage that is already applied.
        /// </summary>
        Same = 1001,

        //EEG Protocols

        /// <summary>
        /// Custom, Bipolar, Longitudinals
        /// </summary>
        BipolarLongitudinal = 1002,

        //Referential

        /// <summary>
        /// M1M2
        /// </summary>
        M1M2 = 1003,

        /// <summary>
        /// ‘EKG’, ‘EMG’, ‘EOG’, etc.
        /// </summary>
        Av1Av2 = 1004,


        //Average

        /// <summary>
        /// CSD
        /// </summary>
        CSD = 1006,

        /// <summary>
        /// Neighbouring electrodes chained from side to side.
        /// </summary>
        BipolarTransverse = 1005,

        //Special

        /// <summary>
        /// Laplacian
        /// </summary>
        AvLaplacian = 1007,

        //Old

        /// <summary>
        /// Ref.
        /// </summary>
        Ref = 65,
        /// <summary>
        /// Ref. with adjusted artifacts spliced
        /// </summary>
        RefAdjusted = 1065,
        /// <summary>
        /// Ave. (Average).
        /// </summary>
        Average = 67,
        /// <summary>
        /// Av1.
        /// </summary>
        Av1 = 68,
        /// <summary>
        /// Av2.
        /// </summary>
        Av2 = 69,
    }
}
