/*
 * Describes a timed event or annotation on a recording: when it happens, its database ids, its
 * type codes, its channel and its alert data. Every member has both a getter and a setter, so any
 * holder of the interface can change each field.
 */
using System;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib1.DO
{
    public interface IDTEvent
    {
        double Time { get; set; }
        string DBID { get; set; }
        string ChannelDBID { get; set; }
        int Type { get; set; }
        int Type1 { get; set; }
        int Type2 { get; set; }
        int ViewType { get; set; }
        int Status { get; set; }
        int DateTimeMode { get; set; }
        DSDateTime Date { get; set; }
        int Mode { get; set; }
        DTChCatType ChCatType { get; set; }
        int ChannelType { get; set; }

        /// <summary>
        /// AlertSetting and ChannelIndex are long while the other codes are int.
        /// </summary>
        long AlertSetting { get; set; }
        int DTParameter { get; set; }
        long ChannelIndex { get; set; }
        string AlertText { get; set; }
        string AlertUnits { get; set; }
        string Comments { get; set; }
        string Parameters { get; set; }
        double AlertValue { get; set; }
        int AnnotationType { get; set; }
        int SeverityLevel { get; set; }
        double Duration { get; set; }
        double Offset { get; set; }
    }
}
