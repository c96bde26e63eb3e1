namespace GALRALIX.DT.Lib1.DO.Results
{
    // Enums named by the result processes of DT/Proc/ResultProcess and the result objects. Where
    // no file gives a member's number, members are numbered in order; store them by name.

    /// <summary>
    /// Patient sex as DTPatientInfo.sex holds it (1 male, 2 female).
    /// </summary>
    public enum DTEGender
    {
        Female = 2,
    }

    /// <summary>
    /// What a result process does with the stored result.
    /// </summary>
    public enum DTEProcessingMode
    {
        Create = 1,
        Read = 2,
        Update = 3,
    }

    /// <summary>
    /// Measured segment of a bio-impedance reading (DTRpBioImpedanceBase).
    /// </summary>
    public enum DTEBIASegment
    {
        All = 1,
        All1,
        All2,
        All3,
        Arms,
        Legs,
        Legs1,
        Legs2,
        Chest1,
        Chest2,
        Chest3,
        Abdomen1,
        Abdomen2,
        ForeArm1,
        ForeArm2,
        ForeArm3,
        ForeArm4,
        Limb1,
        Limb2,
        Limb3,
        Limb4,
        Thigh1,
        Thigh2,
        Thigh3,
        Thigh4,
        Hand1,
        Hand2,
        Foot1,
        Foot2,
        Semgents1,
        Semgents2,
        Semgents3,
        Semgents4,
        Blood,
        Cuff,
    }

    /// <summary>
    /// Body part a bio-impedance share refers to.
    /// </summary>
    public enum DTEBodyPart
    {
        WholeBody = 1,
        Torso,
        UpperLimbRight,
        UpperLimbLeft,
        LowerLimbRight,
        LowerLimbLeft,
        HandRight,
        HandLeft,
        FootRight,
    }

    /// <summary>
    /// Organ a bio-impedance estimate refers to.
    /// </summary>
    public enum DTEBodyOrgan
    {
        Body = 1,
        Muscle,
        Brain,
        Heart,
        Liver,
        LungL,
        LungR,
        KidneyR,
        SpleenR,
        PancreasG,
        ThyroidG,
    }

    /// <summary>
    /// Second key of the sleep result's event summaries (DTDOTrendResult.Get/SetTrendEventSummary).
    /// </summary>
    public static class DTDOTrendEventType
    {
        public const int DTDOSleepSummaryEvent = 1;
    }

    /// <summary>
    /// Second key of the sleep result's segment summaries (kept in their own table).
    /// </summary>
    public static class DTDOTrendSegmentType
    {
        public const int DTDOSleepSummarySegment = 1;
    }
}
