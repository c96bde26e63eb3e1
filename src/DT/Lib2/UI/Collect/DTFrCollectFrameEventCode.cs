/*
 * Event codes a collect frame raises: ToClose, then four blocks of the same thirteen events, one
 * block each for collect, collect1, collect2 and collect3.
 */
using GALRALIX.Lib.Drawing;

namespace GALRALIX.DT.Lib2.UI.Collect
{
    public enum DTFrCollectFrameEventCode
    {
        /// <summary>
        /// ToClose is 21 and lies outside the blocks; 21 / 1000 is 0, so it maps to no collector.
        /// </summary>
        ToClose = 21,

        /// <summary>
        /// Each block starts at the next thousand and lists the events in the same order. So code %
        /// 1000 gives the event and code / 1000 - 1 gives the block: 3007 gives event 7
        /// (StatusChanged) in block 2 (collect2).
        /// </summary>
        collect_ErrorChanged = 1001,
        collect_StopChanged = 1002,
        collect_CancelChanged = 1003,
        collect_ProcessStatusChanged = 1004,
        collect_FinishChanged = 1005,
        collect_DeviceChanged = 1006,
        collect_StatusChanged = 1007,
        collect_DevicesChanged = 1008,
        collect_ActiveDeviceChanged = 1009,
        collect_DataChanged = 1010,
        collect_DataShortChanged = 1011,
        collect_DevicesDataChanged = 1012,
        collect_EventChanged = 1013,


        /// <summary>
        /// A new event needs the same last three digits in all four blocks to keep the blocks
        /// aligned.
        /// </summary>
        collect1_ErrorChanged = 2001,
        collect1_StopChanged = 2002,
        collect1_CancelChanged = 2003,
        collect1_ProcessStatusChanged = 2004,
        collect1_FinishChanged = 2005,
        collect1_DeviceChanged = 2006,
        collect1_StatusChanged = 2007,
        collect1_DevicesChanged = 2008,
        collect1_ActiveDeviceChanged = 2009,
        collect1_DataChanged = 2010,
        collect1_DataShortChanged = 2011,
        collect1_DevicesDataChanged = 2012,
        collect1_EventChanged = 2013,

        collect2_ErrorChanged = 3001,
        collect2_StopChanged = 3002,
        collect2_CancelChanged = 3003,
        collect2_ProcessStatusChanged = 3004,
        collect2_FinishChanged = 3005,
        collect2_DeviceChanged = 3006,
        collect2_StatusChanged = 3007,
        collect2_DevicesChanged = 3008,
        collect2_ActiveDeviceChanged = 3009,
        collect2_DataChanged = 3010,
        collect2_DataShortChanged = 3011,
        collect2_DevicesDataChanged = 3012,
        collect2_EventChanged = 3013,

        collect3_ErrorChanged = 4001,
        collect3_StopChanged = 4002,
        collect3_CancelChanged = 4003,
        collect3_ProcessStatusChanged = 4004,
        collect3_FinishChanged = 4005,
        collect3_DeviceChanged = 4006,
        collect3_StatusChanged = 4007,
        collect3_DevicesChanged = 4008,
        collect3_ActiveDeviceChanged = 4009,
        collect3_DataChanged = 4010,
        collect3_DataShortChanged = 4011,
        collect3_DevicesDataChanged = 4012,
        collect3_EventChanged = 4013,
    }
}
