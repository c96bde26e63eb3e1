/*
 * Turns a hardware channel-group number and a position within that group into a configured
 * DTChannel, and supplies helpers that register and allocate such channels. GetChannelByQHWChGroup
 * holds the layout of each group and, for each position, passes a code string, a category and a
 * subtype to GetChannel, or to GetEEGChannel, which calls GetChannel and then attaches two EEG
 * reference values. GetChannel builds the channel with its sampling rate, storage type, value
 * step, limits and display settings, and hands step and range to the SetChBit* helpers, which
 * choose them from the channel's data_type. AddChannel merges a built channel into a DTSignal, a
 * DSHashtableChannel or both, and SetupChannelData allocates sample storage sized from the
 * channel's frequency, so it expects a channel whose frequency and data type are already set, as
 * GetChannel leaves them. GetEEGChType and GetEMGChType are separate group-and-position lookups
 * for EEG and EMG subtypes, and no member keeps state between calls.
 */
using System;
using System.Runtime.CompilerServices;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;

namespace GALRALIX.DT.Lib2.Collect
{
	/// <summary>
	/// Every member except the empty public constructor is static, so callers use the class name
	/// and nothing is shared between calls.
	/// </summary>
	public class DTQHWChannelTools
	{
		/// <summary>
		/// Chooses the group with one else-if chain and the position inside it with independent
		/// ifs; because index can equal only one listed value, at most one assignment runs per
		/// call. The hwType and data_type arguments are passed through unchanged, so the storage
		/// scale of each waveform channel comes from data_type. collectOpt is optional in the
		/// signature, but some positions read it directly, as noted at those positions.
		/// </summary>
		public static DTChannel GetChannelByQHWChGroup(int chGroup, DTHWType hwType, int index, DSDataType data_type, DTDOCollectOptQHW collectOpt = null)
		{
			// Stays null when chGroup is not one of the listed groups or index is not a listed
			// position in that group, so callers get null rather than an exception for an unknown
			// layout.
			DTChannel result = null;
			if (chGroup == 1)
			{
				// Groups 1 and 16 hold only one ECG channel at position 0; every other index in
				// these groups returns null.
				if (index == 0)
				{
					// GetChannel matches any ECG category, keeps subtype 1 and names the channel
					// from the code "ecg".
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
			}
			else if (chGroup == 4)
			{
				// Group 4 is ECG at position 0 and PL at position 1. For example, index 1 with a
				// UInt16 data_type builds the "pl" channel, whose PPG scale gives VStep
				// 0.0152587890625, Min 0 and Max 1024.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
			}
			else if (chGroup == 2)
			{
				// Group 2 carries only the PL waveform, at position 0.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
			}
			else if (chGroup == 32)
			{
				// Group 32 carries only RR; GetChannel fixes RR at UInt16 and 1 Hz whatever
				// data_type is passed here.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "rr", DTChCatType.RR, 1);
				}
			}
			else if (chGroup == 6)
			{
				// Group 6 is ECG, PL and a second PL; the second PL is subtype 2, which GetChannel
				// builds with hwremote_level 2 instead of the default.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl_2", DTChCatType.PL, 2);
				}
			}
			else if (chGroup == 7)
			{
				// Group 7 starts at position 1, so index 0 in this group returns null while 1 and
				// 2 give the two PL channels.
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl_2", DTChCatType.PL, 2);
				}
			}
			else if (chGroup == 8)
			{
				// Group 8 is group 6 plus a Doppler channel at position 3.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl_2", DTChCatType.PL, 2);
				}
				if (index == 3)
				{
					// The Doppler channel gets the same PPG value scale as PL, through SetChBitPPG
					// in GetChannel.
					result = GetChannel(chGroup, hwType, index, data_type, "doppler", DTChCatType.DopplerWave, 1);
				}
			}
			else if (chGroup == 16)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
			}
			else if (chGroup == 17)
			{
				// Group 17 is two ECG leads with subtypes 2 and 3; GetChannel keeps the passed
				// subtype for ECG and takes name_code from ch_code, so the names stay "ecg_i" and
				// "ecg_ii".
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_ii", DTChCatType.ECG, 3);
				}
			}
			else if (chGroup == 18)
			{
				// Group 18 adds lead V1 with subtype 8; the lead subtypes are not contiguous,
				// jumping from 3 to 8.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_ii", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v1", DTChCatType.ECG, 8);
				}
			}
			else if (chGroup == 19)
			{
				// Group 19 is group 18 plus V2 at subtype 9.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_ii", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v1", DTChCatType.ECG, 8);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v2", DTChCatType.ECG, 9);
				}
			}
			else if (chGroup == 20)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					// name_code keeps the caller's spelling, so groups 20, 24 and 27 produce
					// "ecg_II" while the other groups produce "ecg_ii"; string comparisons against
					// these names are case-sensitive.
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_II", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v1", DTChCatType.ECG, 8);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v2", DTChCatType.ECG, 9);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v3", DTChCatType.ECG, 10);
				}
				if (index == 5)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v4", DTChCatType.ECG, 11);
				}
				if (index == 6)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v5", DTChCatType.ECG, 12);
				}
				if (index == 7)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v6", DTChCatType.ECG, 13);
				}
			}
			else if (chGroup == 21)
			{
				// Groups 21 to 24 repeat the ECG lead layouts of groups 17, 18, 19 and 20 and
				// append the PL waveform at the next free position.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_ii", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
			}
			else if (chGroup == 22)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_ii", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v1", DTChCatType.ECG, 8);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
			}
			else if (chGroup == 23)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_ii", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v1", DTChCatType.ECG, 8);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v2", DTChCatType.ECG, 9);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
			}
			else if (chGroup == 24)
			{
				// Group 24 is the eight-lead layout of group 20 with PL at position 8.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_II", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v1", DTChCatType.ECG, 8);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v2", DTChCatType.ECG, 9);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v3", DTChCatType.ECG, 10);
				}
				if (index == 5)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v4", DTChCatType.ECG, 11);
				}
				if (index == 6)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v5", DTChCatType.ECG, 12);
				}
				if (index == 7)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v6", DTChCatType.ECG, 13);
				}
				if (index == 8)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
			}
			else if (chGroup == 25)
			{
				// Group 25 is ECG, PL and two respiration positions: position 2 holds pressure or
				// temperature respiration, position 3 always holds impedance respiration.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					// Reads collectOpt.chRespType without a null check, unlike the chEEGType reads
					// further down that fall back to 1, so a call reaching this position needs a
					// collectOpt.
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else
					{
						// Any chRespType other than 17, including 16 and 18, selects the
						// temperature channel here, because impedance already has its own position
						// in this group.
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
				}
			}
			else if (chGroup == 26)
			{
				// Group 26 is group 25 with two ECG leads in place of one, so every respiration
				// position moves up by one.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_ii", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 3)
				{
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
				}
			}
			else if (chGroup == 27)
			{
				// Group 27 is the eight-lead layout of group 20, PL at position 8, and the two
				// respiration positions at 9 and 10.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_i", DTChCatType.ECG, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_II", DTChCatType.ECG, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v1", DTChCatType.ECG, 8);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v2", DTChCatType.ECG, 9);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v3", DTChCatType.ECG, 10);
				}
				if (index == 5)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v4", DTChCatType.ECG, 11);
				}
				if (index == 6)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v5", DTChCatType.ECG, 12);
				}
				if (index == 7)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg_v6", DTChCatType.ECG, 13);
				}
				if (index == 8)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 9)
				{
					// Same two-way choice as in group 25: 17 gives pressure, everything else gives
					// temperature.
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
				}
				if (index == 10)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
				}
			}
			else if (chGroup == 28)
			{
				// Group 28 is ECG, two PL channels and the two respiration positions at 3 and 4.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl_2", DTChCatType.PL, 2);
				}
				if (index == 3)
				{
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
				}
			}
			else if (chGroup == 29)
			{
				// Group 29 extends group 28 with pvr and pvr2 at positions 5 and 6 and Doppler at
				// position 7.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl_2", DTChCatType.PL, 2);
				}
				if (index == 3)
				{
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
				}
				if (index == 5)
				{
					// pvr is a PL-category channel with subtype 4; GetChannel names it from
					// ch_code, and pvr2 to pvr4 use subtypes 5 to 7.
					result = GetChannel(chGroup, hwType, index, data_type, "pvr", DTChCatType.PL, 4);
				}
				if (index == 6)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pvr2", DTChCatType.PL, 5);
				}
				if (index == 7)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "doppler", DTChCatType.DopplerWave, 1);
				}
			}
			else if (chGroup == 30)
			{
				// Group 30 has three PL channels, one respiration position with a three-way
				// choice, and four pvr channels; impedance respiration has no position of its own
				// here.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl_2", DTChCatType.PL, 2);
				}
				if (index == 3)
				{
					// pl_3 is the third PL channel; GetChannel gives it view_type 3 where the
					// first two PL channels get 5.
					result = GetChannel(chGroup, hwType, index, data_type, "pl_3", DTChCatType.PL, 3);
				}
				if (index == 4)
				{
					// Three-way choice on chRespType: 17 gives pressure, 16 gives temperature, and
					// any other value, including 0, gives impedance. collectOpt is read without a
					// null check.
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else if (collectOpt.chRespType == 16)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
					}
				}
				if (index == 5)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pvr", DTChCatType.PL, 4);
				}
				if (index == 6)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pvr2", DTChCatType.PL, 5);
				}
				if (index == 7)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pvr3", DTChCatType.PL, 6);
				}
				if (index == 8)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pvr4", DTChCatType.PL, 7);
				}
			}
			else if (chGroup == 58)
			{
				// Group 58 is a pvr channel and a reserved position.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pvr", DTChCatType.PL, 4);
				}
				if (index == 1)
				{
					// GetChannel has no block that matches the code "reserve" or the Unknown
					// category, so this position returns null.
					result = GetChannel(chGroup, hwType, index, data_type, "reserve", DTChCatType.Unknown, 0);
				}
			}
			else if (chGroup == 33)
			{
				// Group 33 holds bioimpedance resistance and reactance, current and voltage, all
				// built at 50 Hz with the resistance value scale.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "resistance_r", DTChCatType.BioImpedance, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "impedance_x", DTChCatType.BioImpedance, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "current", DTChCatType.ElectricCurrent, 1);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "voltage", DTChCatType.Voltage, 1);
				}
			}
			else if (chGroup == 34)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "resistance_r", DTChCatType.BioImpedance, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "impedance_x", DTChCatType.BioImpedance, 3);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "current", DTChCatType.ElectricCurrent, 1);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "voltage", DTChCatType.Voltage, 1);
				}
				// Group 34 is group 33 plus frequency and two segment channels; those three are
				// built at 2 Hz.
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "frequency", DTChCatType.Frequency, 1);
				}
				if (index == 5)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "segment", DTChCatType.Segment, 1);
				}
				if (index == 6)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "segment_mode", DTChCatType.Segment, 2);
				}
			}
			else if (chGroup == 35)
			{
				// Group 35 holds 1 Hz vital numbers: heart rate, SpO2, temperature, battery and
				// event.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "hr", DTChCatType.HeartRate, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "spo2", DTChCatType.SPO2, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "temperature", DTChCatType.Temperature, 2);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "battery", DTChCatType.Battery, 1);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
			}
			else if (chGroup == 36)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "hr", DTChCatType.HeartRate, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "spo2", DTChCatType.SPO2, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "temperature", DTChCatType.Temperature, 2);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "battery", DTChCatType.Battery, 1);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
				if (index == 5)
				{
					// Group 36 extends group 35 with an accelerometer at subtype 0 and GPS,
					// altitude and speed channels.
					result = GetChannel(chGroup, hwType, index, data_type, "accelerometer", DTChCatType.Direction, 0);
				}
				if (index == 6)
				{
					// Longitude is subtype 2 and latitude subtype 1, so the position order here is
					// the reverse of the subtype order.
					result = GetChannel(chGroup, hwType, index, data_type, "gps_longitude", DTChCatType.GPSLocation, 2);
				}
				if (index == 7)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "gps_latitude", DTChCatType.GPSLocation, 1);
				}
				if (index == 8)
				{
					// GetChannel has no block for the codes "altitude" and "speed" or for these
					// categories, so positions 8 and 9 return null.
					result = GetChannel(chGroup, hwType, index, data_type, "altitude", DTChCatType.Altitude, 1);
				}
				if (index == 9)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "speed", DTChCatType.Speed, 1);
				}
			}
			else if (chGroup == 37)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "hr", DTChCatType.HeartRate, 2);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "spo2", DTChCatType.SPO2, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "temperature", DTChCatType.Temperature, 2);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "battery", DTChCatType.Battery, 1);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
				if (index == 5)
				{
					// GetChannel matches body_position by its code and then sets subtype 2, so the
					// subtype 1 passed here does not reach the channel.
					result = GetChannel(chGroup, hwType, index, data_type, "body_position", DTChCatType.BodyPosition, 1);
				}
				if (index == 6)
				{
					// The reserved position returns null for the same reason as in group 58.
					result = GetChannel(chGroup, hwType, index, data_type, "reserve", DTChCatType.Unknown, 0);
				}
			}
			else if (chGroup == 96)
			{
				// Group 96 lists every respiration sensor at a fixed position, so collectOpt is
				// not read for this group.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
				}
				if (index == 3)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_effort_belt", DTChCatType.Effort, 2);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "respiration_effort_belt2", DTChCatType.Effort, 3);
				}
			}
			else if (chGroup == 48)
			{
				// Group 48 holds only SpO2; group 50 starts at position 1, so index 0 there
				// returns null.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "spo2", DTChCatType.SPO2, 1);
				}
			}
			else if (chGroup == 50)
			{
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "spo2", DTChCatType.SPO2, 1);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "spo2_2", DTChCatType.SPO2, 2);
				}
			}
			else if (chGroup == 64)
			{
				// Groups 64 and 80 each hold one channel, the accelerometer or the event channel.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "accelerometer", DTChCatType.Direction, 0);
				}
			}
			else if (chGroup == 80)
			{
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
			}
			else if (chGroup == 112)
			{
				// Group 112 is four EEG channels with subtypes 2 to 5, built through GetEEGChannel
				// to get reference values, then two EMG channels built without them.
				if (index == 0)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg", DTChCatType.EEG, 2);
				}
				if (index == 1)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg2", DTChCatType.EEG, 3);
				}
				if (index == 2)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg3", DTChCatType.EEG, 4);
				}
				if (index == 3)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg4", DTChCatType.EEG, 5);
				}
				if (index == 4)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg", DTChCatType.EMG, 2);
				}
				if (index == 5)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg2", DTChCatType.EMG, 3);
				}
			}
			else if (chGroup == 113)
			{
				// Group 113 is two EEG electrodes and one EMG channel with subtype 33.
				if (index == 0)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp1", DTChCatType.EEG, 12);
				}
				if (index == 1)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T3", DTChCatType.EEG, 18);
				}
				if (index == 2)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg", DTChCatType.EMG, 33);
				}
			}
			else if (chGroup == 114)
			{
				// Group 114 puts ECG and PL at positions 0 and 1 and EEG from position 2, which is
				// why GetEEGChType shifts its index by 2 for this group.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				// eegType defaults to 1 when collectOpt is null, so the EEG positions below stay
				// available without options.
				int eegType = 1;
				if (collectOpt != null)
				{
					eegType = collectOpt.chEEGType;
				}
				// Only chEEGType 1, 2 or 3 enables positions 2 to 22; any other value, 0 included,
				// makes them return null while the other positions of the group still resolve.
				if (eegType == 1 || eegType == 2 || eegType == 3)
				{
					if (index == 2)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp1", DTChCatType.EEG, 12);
					}
					if (index == 3)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F3", DTChCatType.EEG, 13);
					}
					if (index == 4)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C3", DTChCatType.EEG, 14);
					}
					if (index == 5)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P3", DTChCatType.EEG, 15);
					}
					if (index == 6)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O1", DTChCatType.EEG, 16);
					}
					if (index == 7)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F7", DTChCatType.EEG, 17);
					}
					if (index == 8)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T3", DTChCatType.EEG, 18);
					}
					if (index == 9)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T5", DTChCatType.EEG, 19);
					}
					if (index == 10)
					{
						// The mastoid positions use subtypes 63 and 64, outside the 12 to 36 run
						// used by the other electrodes.
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_M1", DTChCatType.EEG, 63);
					}
					if (index == 11)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz", DTChCatType.EEG, 20);
					}
					if (index == 12)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Cz", DTChCatType.EEG, 35);
					}
					if (index == 13)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Pz", DTChCatType.EEG, 36);
					}
					if (index == 14)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp2", DTChCatType.EEG, 27);
					}
					if (index == 15)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F4", DTChCatType.EEG, 28);
					}
					if (index == 16)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C4", DTChCatType.EEG, 29);
					}
					if (index == 17)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P4", DTChCatType.EEG, 30);
					}
					if (index == 18)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O2", DTChCatType.EEG, 31);
					}
					if (index == 19)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F8", DTChCatType.EEG, 32);
					}
					if (index == 20)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T4", DTChCatType.EEG, 33);
					}
					if (index == 21)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T6", DTChCatType.EEG, 34);
					}
					if (index == 22)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_M2", DTChCatType.EEG, 64);
					}
				}
				// In group 114 the raw positions 23 to 26 sit outside the chEEGType gate, so they
				// resolve whatever the EEG type.
				if (index == 23)
				{
					// These four positions pass the EEGraw category; GetChannel builds channels
					// only for the categories and codes it lists, and returns null otherwise.
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Pz_raw", DTChCatType.EEGraw, 136);
				}
				if (index == 24)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_raw", DTChCatType.EEGraw, 120);
				}
				if (index == 25)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_Gnd", DTChCatType.EEGraw, 70);
				}
				if (index == 26)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_Ref", DTChCatType.EEGraw, 65);
				}
				if (index == 27)
				{
					// Position 27 uses the three-way respiration choice of group 30 and reads
					// collectOpt without a null check.
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else if (collectOpt.chRespType == 16)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
					}
				}
				if (index == 28)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
			}
			else if (chGroup == 115)
			{
				// Group 115 follows the group 114 pattern with nine electrodes at positions 2 to
				// 10, respiration at 11 and the event channel at 12.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				// Same default as in group 114: with no collectOpt the EEG positions are enabled.
				int eegType = 1;
				if (collectOpt != null)
				{
					eegType = collectOpt.chEEGType;
				}
				if (eegType == 1 || eegType == 2 || eegType == 3)
				{
					if (index == 2)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp1", DTChCatType.EEG, 12);
					}
					if (index == 3)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C3", DTChCatType.EEG, 14);
					}
					if (index == 4)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O1", DTChCatType.EEG, 16);
					}
					if (index == 5)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T3", DTChCatType.EEG, 18);
					}
					if (index == 6)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Cz", DTChCatType.EEG, 35);
					}
					if (index == 7)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp2", DTChCatType.EEG, 27);
					}
					if (index == 8)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C4", DTChCatType.EEG, 29);
					}
					if (index == 9)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O2", DTChCatType.EEG, 31);
					}
					if (index == 10)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T4", DTChCatType.EEG, 33);
					}
				}
				if (index == 11)
				{
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else if (collectOpt.chRespType == 16)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
					}
				}
				if (index == 12)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
			}
			else if (chGroup == 117)
			{
				// Group 117 is the largest layout: ECG and PL, EEG and raw positions 2 to 69, EMG
				// 70 to 73, respiration at 74 and event at 75.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				int eegType = 1;
				if (collectOpt != null)
				{
					eegType = collectOpt.chEEGType;
				}
				// Unlike groups 114 and 115, chEEGType 2 disables the EEG positions here, and the
				// raw positions 23 to 26 are inside the gate.
				if (eegType == 1 || eegType == 3)
				{
					if (index == 2)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp1", DTChCatType.EEG, 12);
					}
					if (index == 3)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F3", DTChCatType.EEG, 13);
					}
					if (index == 4)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C3", DTChCatType.EEG, 14);
					}
					if (index == 5)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P3", DTChCatType.EEG, 15);
					}
					if (index == 6)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O1", DTChCatType.EEG, 16);
					}
					if (index == 7)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F7", DTChCatType.EEG, 17);
					}
					if (index == 8)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T3", DTChCatType.EEG, 18);
					}
					if (index == 9)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T5", DTChCatType.EEG, 19);
					}
					if (index == 10)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_M1", DTChCatType.EEG, 63);
					}
					if (index == 11)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz", DTChCatType.EEG, 20);
					}
					if (index == 12)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Cz", DTChCatType.EEG, 35);
					}
					if (index == 13)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Pz", DTChCatType.EEG, 36);
					}
					if (index == 14)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp2", DTChCatType.EEG, 27);
					}
					if (index == 15)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F4", DTChCatType.EEG, 28);
					}
					if (index == 16)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C4", DTChCatType.EEG, 29);
					}
					if (index == 17)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P4", DTChCatType.EEG, 30);
					}
					if (index == 18)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O2", DTChCatType.EEG, 31);
					}
					if (index == 19)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F8", DTChCatType.EEG, 32);
					}
					if (index == 20)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T4", DTChCatType.EEG, 33);
					}
					if (index == 21)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T6", DTChCatType.EEG, 34);
					}
					if (index == 22)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_M2", DTChCatType.EEG, 64);
					}
					if (index == 23)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Pz_raw", DTChCatType.EEGraw, 136);
					}
					if (index == 24)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_raw", DTChCatType.EEGraw, 120);
					}
					if (index == 25)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_Gnd", DTChCatType.EEGraw, 70);
					}
					if (index == 26)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_Ref", DTChCatType.EEGraw, 65);
					}
					if (index == 27)
					{
						// Positions 27 to 69 add the extended electrode set; their subtypes are
						// not in position order, for example FC3 at 31 uses subtype 23 while FC1
						// at 30 uses 84.
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_AF3", DTChCatType.EEG, 81);
					}
					if (index == 28)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F1", DTChCatType.EEG, 82);
					}
					if (index == 29)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F5", DTChCatType.EEG, 83);
					}
					if (index == 30)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC1", DTChCatType.EEG, 84);
					}
					if (index == 31)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC3", DTChCatType.EEG, 23);
					}
					if (index == 32)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC5", DTChCatType.EEG, 85);
					}
					if (index == 33)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FT7", DTChCatType.EEG, 26);
					}
					if (index == 34)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C1", DTChCatType.EEG, 86);
					}
					if (index == 35)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C5", DTChCatType.EEG, 87);
					}
					if (index == 36)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP1", DTChCatType.EEG, 88);
					}
					if (index == 37)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP3", DTChCatType.EEG, 22);
					}
					if (index == 38)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP5", DTChCatType.EEG, 89);
					}
					if (index == 39)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_TP7", DTChCatType.EEG, 24);
					}
					if (index == 40)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P1", DTChCatType.EEG, 90);
					}
					if (index == 41)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P5", DTChCatType.EEG, 91);
					}
					if (index == 42)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_PO3", DTChCatType.EEG, 92);
					}
					if (index == 43)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_PO5", DTChCatType.EEG, 93);
					}
					if (index == 44)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_PO7", DTChCatType.EEG, 94);
					}
					if (index == 45)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CB1", DTChCatType.EEG, 95);
					}
					if (index == 46)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FPz", DTChCatType.EEG, 25);
					}
					if (index == 47)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FCz", DTChCatType.EEG, 21);
					}
					if (index == 48)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CPz", DTChCatType.EEG, 37);
					}
					if (index == 49)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_POz", DTChCatType.EEG, 71);
					}
					if (index == 50)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Oz", DTChCatType.EEG, 41);
					}
					if (index == 51)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_AF4", DTChCatType.EEG, 101);
					}
					if (index == 52)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F2", DTChCatType.EEG, 102);
					}
					if (index == 53)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F6", DTChCatType.EEG, 103);
					}
					if (index == 54)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC2", DTChCatType.EEG, 104);
					}
					if (index == 55)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC4", DTChCatType.EEG, 39);
					}
					if (index == 56)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC6", DTChCatType.EEG, 105);
					}
					if (index == 57)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FT8", DTChCatType.EEG, 42);
					}
					if (index == 58)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C2", DTChCatType.EEG, 106);
					}
					if (index == 59)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C6", DTChCatType.EEG, 107);
					}
					if (index == 60)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP2", DTChCatType.EEG, 108);
					}
					if (index == 61)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP4", DTChCatType.EEG, 38);
					}
					if (index == 62)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP6", DTChCatType.EEG, 109);
					}
					if (index == 63)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_TP8", DTChCatType.EEG, 40);
					}
					if (index == 64)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P2", DTChCatType.EEG, 110);
					}
					if (index == 65)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P6", DTChCatType.EEG, 111);
					}
					if (index == 66)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_PO6", DTChCatType.EEG, 112);
					}
					if (index == 67)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_PO4", DTChCatType.EEG, 113);
					}
					if (index == 68)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_PO8", DTChCatType.EEG, 114);
					}
					if (index == 69)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CB2", DTChCatType.EEG, 115);
					}
				}
				// The EMG positions are outside the chEEGType gate, so they resolve for every EEG
				// type; GetEMGChType maps the same positions to subtypes 2 to 5.
				if (index == 70)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg", DTChCatType.EMG, 2);
				}
				if (index == 71)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg2", DTChCatType.EMG, 3);
				}
				if (index == 72)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg3", DTChCatType.EMG, 4);
				}
				if (index == 73)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg4", DTChCatType.EMG, 5);
				}
				if (index == 74)
				{
					// Three-way respiration choice as in group 30; collectOpt is read without a
					// null check.
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else if (collectOpt.chRespType == 16)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
					}
				}
				if (index == 75)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
			}
			else if (chGroup == 116)
			{
				// Group 116 is a reduced form of group 117: the same positions 2 to 26, then
				// sixteen extended electrodes at 27 to 37, EMG at 38 to 41, respiration at 42 and
				// event at 43.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				int eegType = 1;
				if (collectOpt != null)
				{
					eegType = collectOpt.chEEGType;
				}
				// The gate matches group 117: chEEGType 2 or any value outside 1 and 3 disables
				// positions 2 to 37.
				if (eegType == 1 || eegType == 3)
				{
					if (index == 2)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp1", DTChCatType.EEG, 12);
					}
					if (index == 3)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F3", DTChCatType.EEG, 13);
					}
					if (index == 4)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C3", DTChCatType.EEG, 14);
					}
					if (index == 5)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P3", DTChCatType.EEG, 15);
					}
					if (index == 6)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O1", DTChCatType.EEG, 16);
					}
					if (index == 7)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F7", DTChCatType.EEG, 17);
					}
					if (index == 8)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T3", DTChCatType.EEG, 18);
					}
					if (index == 9)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T5", DTChCatType.EEG, 19);
					}
					if (index == 10)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_M1", DTChCatType.EEG, 63);
					}
					if (index == 11)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz", DTChCatType.EEG, 20);
					}
					if (index == 12)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Cz", DTChCatType.EEG, 35);
					}
					if (index == 13)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Pz", DTChCatType.EEG, 36);
					}
					if (index == 14)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp2", DTChCatType.EEG, 27);
					}
					if (index == 15)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F4", DTChCatType.EEG, 28);
					}
					if (index == 16)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_C4", DTChCatType.EEG, 29);
					}
					if (index == 17)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_P4", DTChCatType.EEG, 30);
					}
					if (index == 18)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_O2", DTChCatType.EEG, 31);
					}
					if (index == 19)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_F8", DTChCatType.EEG, 32);
					}
					if (index == 20)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T4", DTChCatType.EEG, 33);
					}
					if (index == 21)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T6", DTChCatType.EEG, 34);
					}
					if (index == 22)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_M2", DTChCatType.EEG, 64);
					}
					if (index == 23)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Pz_raw", DTChCatType.EEGraw, 136);
					}
					if (index == 24)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_raw", DTChCatType.EEGraw, 120);
					}
					if (index == 25)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_Gnd", DTChCatType.EEGraw, 70);
					}
					if (index == 26)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fz_Ref", DTChCatType.EEGraw, 65);
					}
					if (index == 27)
					{
						// From position 27 the electrodes differ from group 117: FC1 is at 27 here
						// instead of 30, so a position never means the same electrode across these
						// two groups.
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC1", DTChCatType.EEG, 84);
					}
					if (index == 28)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC5", DTChCatType.EEG, 85);
					}
					if (index == 29)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP1", DTChCatType.EEG, 88);
					}
					if (index == 30)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP5", DTChCatType.EEG, 89);
					}
					if (index == 31)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FPz", DTChCatType.EEG, 25);
					}
					if (index == 32)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_POz", DTChCatType.EEG, 71);
					}
					if (index == 33)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Oz", DTChCatType.EEG, 41);
					}
					if (index == 34)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC2", DTChCatType.EEG, 104);
					}
					if (index == 35)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_FC6", DTChCatType.EEG, 105);
					}
					if (index == 36)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP2", DTChCatType.EEG, 108);
					}
					if (index == 37)
					{
						result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_CP6", DTChCatType.EEG, 109);
					}
				}
				if (index == 38)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg", DTChCatType.EMG, 2);
				}
				if (index == 39)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg2", DTChCatType.EMG, 3);
				}
				if (index == 40)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg3", DTChCatType.EMG, 4);
				}
				if (index == 41)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "emg4", DTChCatType.EMG, 5);
				}
				if (index == 42)
				{
					if (collectOpt.chRespType == 17)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_pressure", DTChCatType.RespirationFlow, 17);
					}
					else if (collectOpt.chRespType == 16)
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_temp", DTChCatType.RespirationFlow, 16);
					}
					else
					{
						result = GetChannel(chGroup, hwType, index, data_type, "respiration_impedance", DTChCatType.RespirationFlow, 18);
					}
				}
				if (index == 43)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "event", DTChCatType.Events, 1);
				}
			}
			else if (chGroup == 124)
			{
				// Group 124 has no chEEGType gate and never reads collectOpt, so its three EEG
				// positions always resolve.
				if (index == 0)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "ecg", DTChCatType.ECG, 1);
				}
				if (index == 1)
				{
					result = GetChannel(chGroup, hwType, index, data_type, "pl", DTChCatType.PL, 1);
				}
				if (index == 2)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_Fp1", DTChCatType.EEG, 12);
				}
				if (index == 3)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T3", DTChCatType.EEG, 18);
				}
				if (index == 4)
				{
					result = GetEEGChannel(chGroup, hwType, index, data_type, "eeg_T4", DTChCatType.EEG, 33);
				}
			}
			// Null here means the pair of group and position has no channel in this table.
			return result;
		}

		/// <summary>
		/// Builds the channel with GetChannel and, when that succeeds, sets channel_type_ref1 and
		/// channel_type_ref2 from DTnDefinitions.GetEEGSensorReferences; a null channel is returned
		/// as null with no lookup.
		/// </summary>
		public static DTChannel GetEEGChannel(int chGroup, DTHWType hwType, int index, DSDataType data_type, string ch_code, DTChCatType ch_cattype, int ch_type1, int ch_type2 = 0)
		{
			DTChannel dTChannel = GetChannel(chGroup, hwType, index, data_type, ch_code, ch_cattype, ch_type1, ch_type2);
			if (dTChannel == null)
			{
				return null;
			}
			// Uses this method's own ch_type1, which is the subtype the caller passed, because
			// GetChannel's normalisation changes only its own copy of the argument.
			var references = DTnDefinitions.GetEEGSensorReferences(ch_type1);
			dTChannel.channel_type_ref1 = references.Item1;
			dTChannel.channel_type_ref2 = references.Item2;
			return dTChannel;
		}

		/// <summary>
		/// Runs every block in order with independent ifs, so when more than one block matches, the
		/// last one overwrites the earlier ones; each block matches either by ch_code or by
		/// category plus subtype. ECG, EEG and EMG match their category with any subtype, while
		/// most other blocks also test one subtype. Returns null when no block matches. hwType,
		/// chGroup and index do not affect the result; only ch_code, ch_cattype, ch_type1 and
		/// data_type do.
		/// </summary>
		public static DTChannel GetChannel(int chGroup, DTHWType hwType, int index, DSDataType data_type, string ch_code, DTChCatType ch_cattype, int ch_type1, int ch_type2 = 0)
		{
			DTChannel dTChannel = null;
			// Normalises the subtype through DTDefinitions.CheckChType1 before any block runs, so
			// every category-plus-subtype test below sees the adjusted value.
			ch_type1 = DTDefinitions.CheckChType1(ch_cattype, ch_type1);
			// RR uses a fixed UInt16 type and 1 Hz rate regardless of data_type, with Min 300 and
			// Max 2000 in milliseconds.
			if (ch_code == "rr" || (ch_cattype == DTChCatType.RR && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.RR;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 1;
				dTChannel.XLabel = "nb";
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms";
				dTChannel.Min = 300.0;
				dTChannel.Max = 2000.0;
				dTChannel.name_code = "rr";
			}
			// Heart rate is stored as one byte per second; SetInvalidValue gets three explicit
			// arguments here instead of the defaults most blocks use.
			if (ch_code == "hr" || (ch_cattype == DTChCatType.HeartRate && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HeartRate;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 1;
				dTChannel.zoom_min = 20.0;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "bpm";
				dTChannel.Min = 40.0;
				dTChannel.Max = 200.0;
				dTChannel.name_code = "hr";
			}
			// Matches every ECG subtype, so the lead subtypes 1, 2, 3 and 8 to 13 from the group
			// table all arrive here and keep the subtype they were given.
			if (ch_code == "ecg" || ch_cattype == DTChCatType.ECG)
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ECG;
				dTChannel.ch_type1 = ch_type1;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				// Invalid-value settings are applied before SetChBitECG changes DataType, so they
				// see the data type as passed.
				dTChannel.SetInvalidValue();
				dTChannel.VStart = -5.0;
				dTChannel.VLabel = "mv";
				// For data_type UInt16, UInt12, UInt10, UInt24 and Byte, SetChBitECG sets VStep,
				// Min, Max and VStart and may widen DataType, for example UInt24 to Int32. For
				// other types the VStart of -5 set above stays and VStep keeps its default.
				DTQHWChannelTools.SetChBitECG(dTChannel);
				dTChannel.zoom_min = 0.8;
				dTChannel.view_type = 5;
				dTChannel.name_code = "ecg";
				// Keeps the caller's code as the name, for example "ecg_v3", and falls back to
				// "ecg" only when ch_code is null.
				if (ch_code != null)
				{
					dTChannel.name_code = ch_code;
				}
			}
			// Matches every EEG subtype; the scale comes from SetChBitEEG, which narrows the ECG
			// scale to a span of 2 for most types and uses a span of 1000 for UInt24.
			if (ch_code == "eeg" || ch_cattype == DTChCatType.EEG)
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.EEG;
				dTChannel.ch_type1 = ch_type1;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.VLabel = "mv";
				DTQHWChannelTools.SetChBitEEG(dTChannel);
				dTChannel.zoom_min = 0.05;
				dTChannel.view_type = 5;
				dTChannel.name_code = "eeg";
				if (ch_code != null)
				{
					dTChannel.name_code = ch_code;
				}
			}
			// Matches every EMG subtype and uses the ECG scale unchanged, with view_type 3 and
			// zoom_min 0.2.
			if (ch_code == "emg" || ch_cattype == DTChCatType.EMG)
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.EMG;
				dTChannel.ch_type1 = ch_type1;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.VLabel = "mv";
				DTQHWChannelTools.SetChBitEMG(dTChannel);
				dTChannel.zoom_min = 0.2;
				dTChannel.view_type = 3;
				dTChannel.name_code = "emg";
				if (ch_code != null)
				{
					dTChannel.name_code = ch_code;
				}
			}
			// PL and the following pvr and Doppler blocks share the PPG scale from SetChBit1000,
			// where the full code range of each data_type spans about 1000 units.
			if (ch_code == "pl" || (ch_cattype == DTChCatType.PL && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.PL;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.view_type = 5;
				dTChannel.name_code = "pl";
			}
			// The second PL channel differs from the first only in subtype, name and
			// hwremote_level 2.
			if (ch_code == "pl_2" || (ch_cattype == DTChCatType.PL && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.PL;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 2;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.view_type = 5;
				dTChannel.name_code = "pl_2";
			}
			if (ch_code == "pl_3" || (ch_cattype == DTChCatType.PL && ch_type1 == 3))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.PL;
				dTChannel.ch_type1 = 3;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 2;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.view_type = 3;
				dTChannel.name_code = "pl_3";
			}
			// pvr keeps the caller's code as its name, unlike pvr2 to pvr4, which always use their
			// fixed names.
			if (ch_code == "pvr" || (ch_cattype == DTChCatType.PL && ch_type1 == 4))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.PL;
				dTChannel.ch_type1 = 4;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 2;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.name_code = "pvr";
				if (ch_code != null)
				{
					dTChannel.name_code = ch_code;
				}
			}
			if (ch_code == "pvr2" || (ch_cattype == DTChCatType.PL && ch_type1 == 5))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.PL;
				dTChannel.ch_type1 = 5;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 2;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.name_code = "pvr2";
			}
			if (ch_code == "pvr3" || (ch_cattype == DTChCatType.PL && ch_type1 == 6))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.PL;
				dTChannel.ch_type1 = 6;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 2;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.name_code = "pvr3";
			}
			if (ch_code == "pvr4" || (ch_cattype == DTChCatType.PL && ch_type1 == 7))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.PL;
				dTChannel.ch_type1 = 7;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 2;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.name_code = "pvr4";
			}
			if (ch_code == "doppler" || (ch_cattype == DTChCatType.DopplerWave && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.DopplerWave;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 200.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 2;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitPPG(dTChannel);
				dTChannel.name_code = "doppler";
			}
			// Bioimpedance, current, voltage and frequency run at 50 Hz or 2 Hz and take their
			// step from SetChBitResistance, which picks it from data_type.
			if (ch_code == "resistance_r" || (ch_cattype == DTChCatType.BioImpedance && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BioImpedance;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				// The single argument is int.MaxValue; the other two invalid-value arguments take
				// their defaults.
				dTChannel.SetInvalidValue(2147483647.0);
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "ohm";
				dTChannel.view_type = 1;
				dTChannel.hwremote_level = 1;
				DTQHWChannelTools.SetChBitResistance(dTChannel);
				// Repeats the range SetChBitResistance already set, so a change to that helper's
				// range does not reach resistance_r.
				dTChannel.Min = -1000000.0;
				dTChannel.Max = 1000000.0;
				dTChannel.name_code = "resistance_r";
			}
			if (ch_code == "impedance_x" || (ch_cattype == DTChCatType.BioImpedance && ch_type1 == 3))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BioImpedance;
				dTChannel.ch_type1 = 3;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue(2147483647.0);
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "ohm";
				dTChannel.view_type = 1;
				dTChannel.hwremote_level = 1;
				DTQHWChannelTools.SetChBitResistance(dTChannel);
				// Reactance allows only the non-negative half of the range, overriding the
				// -1000000 that SetChBitResistance set.
				dTChannel.Min = 0.0;
				dTChannel.Max = 1000000.0;
				dTChannel.name_code = "impedance_x";
			}
			if (ch_code == "current" || (ch_cattype == DTChCatType.ElectricCurrent && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ElectricCurrent;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue(2147483647.0);
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "µA";
				dTChannel.view_type = 3;
				dTChannel.hwremote_level = 1;
				DTQHWChannelTools.SetChBitResistance(dTChannel);
				// Divides the resistance step by 8 and clamps it at 1. For UInt16 the step goes
				// from 16 to 2, for Byte from 4096 to 512, and for Int32 from 1 to 0.125, which
				// the clamp lifts back to 1.
				dTChannel.VStep = dTChannel.VStep / 8.0;
				if (dTChannel.VStep < 1.0)
				{
					dTChannel.VStep = 1.0;
				}
				dTChannel.Min = -3000.0;
				dTChannel.Max = 3000.0;
				dTChannel.name_code = "current";
			}
			if (ch_code == "voltage" || (ch_cattype == DTChCatType.Voltage && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Voltage;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue(2147483647.0);
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "µV";
				dTChannel.view_type = 3;
				dTChannel.hwremote_level = 1;
				DTQHWChannelTools.SetChBitResistance(dTChannel);
				dTChannel.VStep = dTChannel.VStep / 8.0;
				if (dTChannel.VStep < 1.0)
				{
					dTChannel.VStep = 1.0;
				}
				dTChannel.Min = -5000000.0;
				dTChannel.Max = 5000000.0;
				dTChannel.name_code = "voltage";
			}
			// Frequency uses the resistance scale, then DSConvert.GetDataTypeUnsigned on the
			// resulting DataType, then the same divide-by-8 clamp as current and voltage.
			if (ch_code == "frequency" || (ch_cattype == DTChCatType.Frequency && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Frequency;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 2.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue(2147483647.0);
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "Hz";
				dTChannel.view_type = 1;
				dTChannel.hwremote_level = 1;
				DTQHWChannelTools.SetChBitResistance(dTChannel);
				dTChannel.DataType = DSConvert.GetDataTypeUnsigned(dTChannel.DataType);
				dTChannel.VStep = dTChannel.VStep / 8.0;
				if (dTChannel.VStep < 1.0)
				{
					dTChannel.VStep = 1.0;
				}
				dTChannel.Min = 0.0;
				dTChannel.Max = 100000.0;
				dTChannel.name_code = "frequency";
			}
			// The segment channels ignore data_type, use Byte at 2 Hz, and keep values between 0
			// and 50 with a step of 1.
			if (ch_code == "segment" || (ch_cattype == DTChCatType.Segment && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Segment;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 2.0;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue();
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				dTChannel.view_type = 1;
				dTChannel.hwremote_level = 1;
				dTChannel.VStep = 1.0;
				dTChannel.Min = 0.0;
				dTChannel.Max = 50.0;
				dTChannel.name_code = "segment";
			}
			if (ch_code == "segment_mode" || (ch_cattype == DTChCatType.Segment && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Segment;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 2.0;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue();
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				dTChannel.view_type = 3;
				dTChannel.hwremote_level = 1;
				dTChannel.VStep = 1.0;
				dTChannel.Min = 0.0;
				dTChannel.Max = 50.0;
				dTChannel.name_code = "segment_mode";
			}
			// No position in GetChannelByQHWChGroup passes "test_type" or Segment subtype 3; this
			// block serves direct calls.
			if (ch_code == "test_type" || (ch_cattype == DTChCatType.Segment && ch_type1 == 3))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Segment;
				dTChannel.ch_type1 = 3;
				dTChannel.frequency = 2.0;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue();
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				dTChannel.view_type = 3;
				dTChannel.hwremote_level = 1;
				dTChannel.VStep = 1.0;
				dTChannel.Min = 0.0;
				dTChannel.Max = 50.0;
				dTChannel.name_code = "test_type";
			}
			// SpO2 channels are Byte at 1 Hz, displayed from 80 to 100 percent; the first uses
			// view_type 4, the second and third view_type 3.
			if (ch_code == "spo2" || (ch_cattype == DTChCatType.SPO2 && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.SPO2;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 70.0, 100.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "%";
				dTChannel.Min = 80.0;
				dTChannel.Max = 100.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "spo2";
			}
			if (ch_code == "spo2_2" || (ch_cattype == DTChCatType.SPO2 && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.SPO2;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 70.0, 100.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "%";
				dTChannel.Min = 80.0;
				dTChannel.Max = 100.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "spo2_2";
			}
			if (ch_code == "spo2_3" || (ch_cattype == DTChCatType.SPO2 && ch_type1 == 3))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.SPO2;
				dTChannel.ch_type1 = 3;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 70.0, 100.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "%";
				dTChannel.Min = 80.0;
				dTChannel.Max = 100.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "spo2_3";
			}
			// Blood-pressure channels are Byte at 1 Hz in mmHg; each sys, dia and cuff set is
			// matched either by its code or by its own subtype, 2 to 7 and 10 to 16.
			if (ch_code == "bp_sys" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp_sys";
			}
			if (ch_code == "bp_dia" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 3))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 3;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp_dia";
			}
			if (ch_code == "bp_cuff" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 6))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 6;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "bp_cuff";
			}
			if (ch_code == "bp2_sys" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 4))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 4;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp2_sys";
			}
			if (ch_code == "bp2_dia" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 5))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 5;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp2_dia";
			}
			if (ch_code == "bp2_cuff" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 7))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 7;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "bp2_cuff";
			}
			if (ch_code == "bp3_sys" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 10))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 10;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp3_sys";
			}
			if (ch_code == "bp3_dia" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 11))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 11;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp3_dia";
			}
			if (ch_code == "bp3_cuff" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 12))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 12;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "bp3_cuff";
			}
			if (ch_code == "bp4_sys" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 14))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 14;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp4_sys";
			}
			if (ch_code == "bp4_dia" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 15))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 15;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 4;
				dTChannel.name_code = "bp4_dia";
			}
			if (ch_code == "bp4_cuff" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 16))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.ch_type1 = 16;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 220.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "bp4_cuff";
			}
			// The calculated blood-pressure channels run at 2 Hz in group 10 with a display
			// maximum of 250 instead of 220.
			if (ch_code == "bp_sys_calc" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 8))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.zoom_min = 50.0;
				dTChannel.ch_type1 = 8;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 250.0;
				dTChannel.name_code = "bp_sys_calc";
			}
			if (ch_code == "bp_dia_calc" || (ch_cattype == DTChCatType.BloodPressure && ch_type1 == 9))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BloodPressure;
				dTChannel.zoom_min = 50.0;
				dTChannel.ch_type1 = 9;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 30.0, 250.0);
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 4;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "mmHg";
				dTChannel.Min = 0.0;
				dTChannel.Max = 250.0;
				dTChannel.name_code = "bp_dia_calc";
			}
			// Temperature ignores data_type and is fixed to a signed 16-bit type, passed through
			// DSConvert.GetDataTypeSigned.
			if (ch_code == "temperature" || (ch_cattype == DTChCatType.Temperature && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Temperature;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Int16;
				dTChannel.DataType = DSConvert.GetDataTypeSigned(dTChannel.DataType);
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.zoom_min = 10.0;
				// The branch tests data_type after DataType was assigned; the Byte case uses a
				// 0.25 step and any other type a 0.1 step, both between 0 and 50.
				if (dTChannel.data_type == DSDataType.Byte)
				{
					dTChannel.VStart = 0.0;
					dTChannel.VStep = 0.25;
					dTChannel.VLabel = "C";
					dTChannel.Min = 0.0;
					dTChannel.Max = 50.0;
				}
				else
				{
					dTChannel.VStart = 0.0;
					dTChannel.VStep = 0.1;
					dTChannel.VLabel = "C";
					dTChannel.Min = 0.0;
					dTChannel.Max = 50.0;
				}
				dTChannel.name_code = "temperature";
			}
			// Battery is a Byte percentage between 0 and 100, sampled once a second.
			if (ch_code == "battery" || (ch_cattype == DTChCatType.Battery && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Battery;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 1.0;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 0.0, 100.0);
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 4;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "%";
				dTChannel.Min = 0.0;
				dTChannel.Max = 100.0;
				dTChannel.name_code = "battery";
			}
			if (ch_code == "body_position" || (ch_cattype == DTChCatType.BodyPosition && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.BodyPosition;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 1.0;
				dTChannel.group = 4;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 0.0, 100.0);
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 10.0;
				dTChannel.name_code = "body_position";
			}
			// The accelerometer takes data_type but converts it to its signed form through
			// DSConvert.GetDataTypeSigned; its subtype is 0.
			if (ch_code == "accelerometer" || (ch_cattype == DTChCatType.Direction && ch_type1 == 0))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Direction;
				dTChannel.ch_type1 = 0;
				dTChannel.frequency = 2.0;
				dTChannel.DataType = data_type;
				dTChannel.DataType = DSConvert.GetDataTypeSigned(dTChannel.DataType);
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 256.0;
				dTChannel.name_code = "accelerometer";
			}
			// GPS coordinates are Int32 at 0.1 Hz with a step of 1E-07, so the Int32 range covers
			// about plus or minus 214.7 degrees, enough for plus or minus 180; a raw 1800000000
			// times 1E-07 gives 180.
			if (ch_code == "gps_longitude" || (ch_cattype == DTChCatType.GPSLocation && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.GPSLocation;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 0.1;
				dTChannel.DataType = DSDataType.Int32;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1E-07;
				dTChannel.VLabel = "Lon";
				dTChannel.Min = -180.0;
				dTChannel.Max = 180.0;
				dTChannel.name_code = "gps_longitude";
			}
			if (ch_code == "gps_latitude" || (ch_cattype == DTChCatType.GPSLocation && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.GPSLocation;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 0.1;
				dTChannel.DataType = DSDataType.Int32;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1E-07;
				dTChannel.VLabel = "Lat";
				dTChannel.Min = -180.0;
				dTChannel.Max = 180.0;
				dTChannel.name_code = "gps_latitude";
			}
			// The respiration sensor channels run at 50 Hz on the passed data_type and take the
			// same scale as PPG through SetChBitResp.
			if (ch_code == "respiration_temp" || (ch_cattype == DTChCatType.RespirationFlow && ch_type1 == 16))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.RespirationFlow;
				dTChannel.ch_type1 = 16;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitResp(dTChannel);
				dTChannel.name_code = "respiration_temp";
			}
			if (ch_code == "respiration_impedance" || (ch_cattype == DTChCatType.RespirationFlow && ch_type1 == 18))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.RespirationFlow;
				dTChannel.ch_type1 = 18;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitResp(dTChannel);
				dTChannel.name_code = "respiration_impedance";
			}
			if (ch_code == "respiration_pressure" || (ch_cattype == DTChCatType.RespirationFlow && ch_type1 == 17))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.RespirationFlow;
				dTChannel.ch_type1 = 17;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitResp(dTChannel);
				dTChannel.name_code = "respiration_pressure";
			}
			// The effort belts use the Effort category with subtypes 2 and 3 but otherwise match
			// the respiration waveform settings.
			if (ch_code == "respiration_effort_belt" || (ch_cattype == DTChCatType.Effort && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Effort;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitResp(dTChannel);
				dTChannel.name_code = "respiration_effort_belt";
			}
			if (ch_code == "respiration_effort_belt2" || (ch_cattype == DTChCatType.Effort && ch_type1 == 3))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Effort;
				dTChannel.ch_type1 = 3;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitResp(dTChannel);
				dTChannel.name_code = "respiration_effort_belt2";
			}
			// The calculated impedance channel is a 4 Hz UInt16 stream in group 10 with
			// hwremote_level 4; SetChBitResp then sets its step for UInt16.
			if (ch_code == "respiration_calcimp" || (ch_cattype == DTChCatType.RespirationFlow && ch_type1 == 19))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.RespirationFlow;
				dTChannel.ch_type1 = 19;
				dTChannel.frequency = 4.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 5;
				dTChannel.VStart = 0.0;
				dTChannel.VLabel = "";
				DTQHWChannelTools.SetChBitResp(dTChannel);
				dTChannel.name_code = "respiration_calcimp";
			}
			// Respiration rate and tension are 2 Hz Byte values in group 10; rate shows 0 to 60
			// breaths per minute.
			if (ch_code == "respiration_rate" || (ch_cattype == DTChCatType.Respiration && ch_type1 == 7))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Respiration;
				dTChannel.ch_type1 = 7;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue(0.0, 0.0, 100.0);
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 4;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "r/min";
				dTChannel.Min = 0.0;
				dTChannel.Max = 60.0;
				dTChannel.name_code = "respiration_rate";
			}
			if (ch_code == "respiration_tension" || (ch_cattype == DTChCatType.Respiration && ch_type1 == 8))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Respiration;
				dTChannel.ch_type1 = 8;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.view_type = 4;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 100.0;
				dTChannel.name_code = "respiration_tension";
			}
			// The ews value is a Byte with a step of 0.1, so its display range of 0 to 6 uses raw
			// values up to 60.
			if (ch_code == "ews" || (ch_cattype == DTChCatType.EWS && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.EWS;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 0.1;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 6.0;
				dTChannel.name_code = "ews";
			}
			// The ICG waveform tests data_type: Byte gets a step of 4, any other type
			// 0.0152587890625; both display from 0 to 1000.
			if (ch_code == "icg" || (ch_cattype == DTChCatType.ICG && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ICG;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 50.0;
				dTChannel.DataType = data_type;
				dTChannel.group = 10;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				if (dTChannel.data_type == DSDataType.Byte)
				{
					dTChannel.VStart = 0.0;
					dTChannel.VStep = 4.0;
					dTChannel.VLabel = "";
					dTChannel.Min = 0.0;
					dTChannel.Max = 1000.0;
				}
				else
				{
					dTChannel.VStart = 0.0;
					dTChannel.VStep = 0.0152587890625;
					dTChannel.VLabel = "";
					dTChannel.Min = 0.0;
					dTChannel.Max = 1000.0;
				}
				dTChannel.name_code = "icg";
			}
			// The ICG-derived numbers are UInt16 at 2 Hz with a step of 0.1, except SVRI, which
			// uses a step of 1 and a maximum of 5000.
			if (ch_code == "cardiac_output" || (ch_cattype == DTChCatType.ICG && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ICG;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 0.1;
				dTChannel.VLabel = "l/min";
				dTChannel.Min = 0.0;
				dTChannel.Max = 100.0;
				dTChannel.name_code = "cardiac_output";
			}
			if (ch_code == "stroke_volume" || (ch_cattype == DTChCatType.ICG && ch_type1 == 4))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ICG;
				dTChannel.ch_type1 = 4;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 0.1;
				dTChannel.VLabel = "ml";
				dTChannel.Min = 0.0;
				dTChannel.Max = 100.0;
				dTChannel.name_code = "stroke_volume";
			}
			if (ch_code == "TFC" || (ch_cattype == DTChCatType.ICG && ch_type1 == 5))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ICG;
				dTChannel.ch_type1 = 5;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 0.1;
				dTChannel.VLabel = "1/KOhm";
				dTChannel.Min = 0.0;
				dTChannel.Max = 100.0;
				dTChannel.name_code = "TFC";
			}
			if (ch_code == "SVRI" || (ch_cattype == DTChCatType.ICG && ch_type1 == 10))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ICG;
				dTChannel.ch_type1 = 10;
				dTChannel.frequency = 2.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "dyn s m2/cm5";
				dTChannel.Min = 0.0;
				dTChannel.Max = 5000.0;
				dTChannel.name_code = "SVRI";
			}
			// HRV channels are UInt16 at 0.1 Hz in group 10; these four match subtypes above 10000
			// and store the same subtype they match.
			if (ch_code == "hrv_sdnn" || (ch_cattype == DTChCatType.HRV && ch_type1 == 10017))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HRV;
				dTChannel.ch_type1 = 10017;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms";
				dTChannel.Min = 0.0;
				dTChannel.Max = 200.0;
				dTChannel.name_code = "hrv_sdnn";
			}
			if (ch_code == "hrv_vlf" || (ch_cattype == DTChCatType.HRV && ch_type1 == 10020))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HRV;
				dTChannel.ch_type1 = 10020;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms²/Hz";
				dTChannel.Min = 0.0;
				dTChannel.Max = 500.0;
				dTChannel.name_code = "hrv_vlf";
			}
			if (ch_code == "hrv_lf" || (ch_cattype == DTChCatType.HRV && ch_type1 == 10021))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HRV;
				dTChannel.ch_type1 = 10021;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms²/Hz";
				dTChannel.Min = 0.0;
				dTChannel.Max = 500.0;
				dTChannel.name_code = "hrv_lf";
			}
			if (ch_code == "hrv_hf" || (ch_cattype == DTChCatType.HRV && ch_type1 == 10022))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HRV;
				dTChannel.ch_type1 = 10022;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms²/Hz";
				dTChannel.Min = 0.0;
				dTChannel.Max = 500.0;
				dTChannel.name_code = "hrv_hf";
			}
			if (ch_code == "hrv_tp" || (ch_cattype == DTChCatType.HRV && ch_type1 == 10031))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HRV;
				dTChannel.ch_type1 = 10031;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms²/Hz";
				dTChannel.Min = 0.0;
				dTChannel.Max = 1000.0;
				dTChannel.name_code = "hrv_tp";
			}
			// The category match uses subtype 426 while the channel stores 10426; the same pattern
			// holds for hrv_relax, which matches 345 and stores 10345.
			if (ch_code == "hrv_lfhf" || (ch_cattype == DTChCatType.HRV && ch_type1 == 426))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HRV;
				dTChannel.ch_type1 = 10426;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 0.01;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 5.0;
				dTChannel.name_code = "hrv_lfhf";
			}
			if (ch_code == "hrv_relax" || (ch_cattype == DTChCatType.HRV && ch_type1 == 345))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.HRV;
				dTChannel.ch_type1 = 10345;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 0.01;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 100.0;
				dTChannel.name_code = "hrv_relax";
			}
			// ECG interval channels are UInt16 at 0.5 Hz with a 1 ms step; the ST elevation and
			// delta channels below use a 0.001 mV step from -5.
			if (ch_code == "qrs" || (ch_cattype == DTChCatType.ECGParam && ch_type1 == 10049))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ECGParam;
				dTChannel.ch_type1 = 10049;
				dTChannel.frequency = 0.5;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms";
				dTChannel.Min = 0.0;
				dTChannel.Max = 500.0;
				dTChannel.name_code = "qrs";
			}
			if (ch_code == "qrs_st_interval" || (ch_cattype == DTChCatType.ECGParam && ch_type1 == 10047))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ECGParam;
				dTChannel.ch_type1 = 10047;
				dTChannel.frequency = 0.5;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms";
				dTChannel.Min = 0.0;
				dTChannel.Max = 1000.0;
				dTChannel.name_code = "qrs_st_interval";
			}
			if (ch_code == "qrs_qt_interval" || (ch_cattype == DTChCatType.ECGParam && ch_type1 == 11390))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ECGParam;
				dTChannel.ch_type1 = 11390;
				dTChannel.frequency = 0.5;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms";
				dTChannel.Min = 0.0;
				dTChannel.Max = 1000.0;
				dTChannel.name_code = "qrs_qt_interval";
			}
			if (ch_code == "qrs_st_elevation" || (ch_cattype == DTChCatType.ECGParam && ch_type1 == 11391))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ECGParam;
				dTChannel.ch_type1 = 11391;
				dTChannel.frequency = 0.5;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = -5.0;
				dTChannel.VStep = 0.001;
				dTChannel.VLabel = "mv";
				dTChannel.Min = -5.0;
				dTChannel.Max = 5.0;
				dTChannel.name_code = "qrs_st_elevation";
			}
			if (ch_code == "qrs_st_delta" || (ch_cattype == DTChCatType.ECGParam && ch_type1 == 11392))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ECGParam;
				dTChannel.ch_type1 = 11392;
				dTChannel.frequency = 0.5;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = -5.0;
				dTChannel.VStep = 0.001;
				dTChannel.VLabel = "mv";
				dTChannel.Min = -5.0;
				dTChannel.Max = 5.0;
				dTChannel.name_code = "qrs_st_delta";
			}
			if (ch_code == "qrs_pr_interval" || (ch_cattype == DTChCatType.ECGParam && ch_type1 == 10045))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.ECGParam;
				dTChannel.ch_type1 = 10045;
				dTChannel.frequency = 0.5;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "ms";
				dTChannel.Min = 0.0;
				dTChannel.Max = 1000.0;
				dTChannel.name_code = "qrs_pr_interval";
			}
			if (ch_code == "sleep_quality" || (ch_cattype == DTChCatType.Sleep && ch_type1 == 11475))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Sleep;
				dTChannel.ch_type1 = 11475;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 100.0;
				dTChannel.name_code = "sleep_quality";
			}
			// Sleep stage starts its values at -2000 with a step of 1, so a raw value of 2000
			// reads as 0.
			if (ch_code == "sleep_stage" || (ch_cattype == DTChCatType.Stage && ch_type1 == 4))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Stage;
				dTChannel.ch_type1 = 4;
				dTChannel.frequency = 0.1;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 4;
				dTChannel.view_type = 3;
				dTChannel.VStart = -2000.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 5000.0;
				dTChannel.name_code = "sleep_stage";
			}
			// The sleep, EEG and ECG event channels are UInt16 at 1 Hz in group 10, with values
			// from 0 to 5000.
			if (ch_code == "sleep_events" || (ch_cattype == DTChCatType.Events && ch_type1 == 3))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Events;
				dTChannel.ch_type1 = 3;
				dTChannel.frequency = 1.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 1;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 5000.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "sleep_events";
			}
			if (ch_code == "eeg_events" || (ch_cattype == DTChCatType.Events && ch_type1 == 4))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Events;
				dTChannel.ch_type1 = 4;
				dTChannel.frequency = 1.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 5000.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "eeg_events";
			}
			if (ch_code == "ecg_events" || (ch_cattype == DTChCatType.Events && ch_type1 == 2))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Events;
				dTChannel.ch_type1 = 2;
				dTChannel.frequency = 1.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.UInt16;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 5000.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "ecg_events";
			}
			// The general event channel is a Byte, so its values run from 0 to 255.
			if (ch_code == "event" || (ch_cattype == DTChCatType.Events && ch_type1 == 1))
			{
				dTChannel = new DTChannel();
				dTChannel.ch_cattype = DTChCatType.Events;
				dTChannel.ch_type1 = 1;
				dTChannel.frequency = 1.0;
				dTChannel.group = 10;
				dTChannel.DataType = DSDataType.Byte;
				dTChannel.SetInvalidValue();
				dTChannel.hwremote_level = 3;
				dTChannel.VStart = 0.0;
				dTChannel.VStep = 1.0;
				dTChannel.VLabel = "";
				dTChannel.Min = 0.0;
				dTChannel.Max = 255.0;
				dTChannel.view_type = 3;
				dTChannel.name_code = "event";
			}
			// The result is the channel built by the last matching block, or null when none
			// matched.
			return dTChannel;
		}

		/// <summary>
		/// Registers chE in a signal, a hashtable keyed by ch_code, or both. replaceIfExist 0 keeps
		/// an existing channel, 1 replaces it at the same place, and 2 adds the new one anyway. The
		/// returned channel is either chE or, in mode 0, the channel already present, so callers
		/// should use the return value. A null chE returns null and touches neither collection.
		/// </summary>
		public static DTChannel AddChannel(DTChannel chE, string ch_code, DTSignal signal, DSHashtableChannel channels, int replaceIfExist)
		{
			if (chE == null)
			{
				return null;
			}
			if (signal != null)
			{
				// An existing channel is found by category and subtype, not by ch_code, so a
				// channel with another name but the same pair counts as existing.
				int channelIndexByType = signal.GetChannelIndexByType(chE.ch_cattype, chE.ch_type1);
				if (channelIndexByType >= 0)
				{
					// Mode 2 adds a second channel with the same category and subtype, calling
					// AddChannel with false.
					if (replaceIfExist == 2)
					{
						signal.AddChannel(chE, false);
					}
					else if (replaceIfExist == 1)
					{
						// Mode 1 puts chE at the index of the existing channel; name_code is not
						// set from ch_code on this path.
						signal.SetChannel(channelIndexByType, chE);
					}
					else
					{
						// Mode 0 returns the signal's channel instead of chE, and the hashtable
						// step below then works with that channel.
						chE = signal[channelIndexByType];
					}
				}
				else
				{
					// Only a channel new to the signal gets its name set from ch_code before being
					// added; the flag passed is true for modes 1 and 2.
					chE.name_code = ch_code;
					signal.AddChannel(chE, replaceIfExist > 0);
				}
			}
			if (channels != null)
			{
				// The hashtable is keyed by ch_code, unlike the signal lookup by category and
				// subtype.
				if (channels[ch_code] != null)
				{
					if (replaceIfExist == 2)
					{
						// Modes 1 and 2 both overwrite the entry, so the hashtable never holds two
						// channels for one code.
						channels[ch_code] = chE;
					}
					else if (replaceIfExist == 1)
					{
						channels[ch_code] = chE;
					}
					else if (signal == null)
					{
						// In mode 0 the stored entry is returned only when there is no signal;
						// with a signal, the signal's channel is returned and the existing entry
						// stays in the hashtable unchanged.
						chE = channels[ch_code];
					}
				}
				else
				{
					// Sets name_code on whatever chE now is, which in mode 0 may be the channel
					// taken from the signal.
					chE.name_code = ch_code;
					channels[ch_code] = chE;
				}
			}
			return chE;
		}

		/// <summary>
		/// Allocates chE.data by mode and data_type, optionally switches the data to fixed-size
		/// chunks, then sets the invalid value and a buffer sized in samples. mode 2 builds
		/// two-dimensional data, mode 3 three-dimensional, and any other mode one-dimensional. chE
		/// must not be null, and its frequency should be set, since both sizes are frequency times
		/// seconds.
		/// </summary>
		public static DTChannel SetupChannelData(DTChannel chE, double data_chunk_size_sec, double buffer_size, double invalid_value = -9.9999999E+7, double invalid_min = 0, double invalid_max = 0, long size_x = 0L, long size_y = 1L, long size_z = 1L)
		{
			if (chE.mode == 2)
			{
				// Two-dimensional data starts with 0 along the first axis and size_y along the
				// second.
				if (chE.data_type == DSDataType.Byte)
				{
					chE.data = new DTChannelData2DByte(0L, size_y);
				}
				else if (chE.data_type == DSDataType.UInt16 || chE.data_type == DSDataType.UInt12 || chE.data_type == DSDataType.UInt10)
				{
					// UInt12 and UInt10 share the UInt16 container, matching the SetChBit* helpers
					// that set DataType UInt16 for these types.
					chE.data = new DTChannelData2DUInt16(0L, size_y);
				}
				else if (chE.data_type == DSDataType.Int16)
				{
					// Int16 is held in the Int32 container; there is no 16-bit signed container
					// here.
					chE.data = new DTChannelData2DInt32(0L, size_y);
				}
				else if (chE.data_type == DSDataType.Int32 || chE.data_type == DSDataType.UInt24)
				{
					chE.data = new DTChannelData2DInt32(0L, size_y);
				}
				else if (chE.data_type == DSDataType.Float32)
				{
					chE.data = new DTChannelData2DFloat32(0L, size_y);
				}
				else if (chE.data_type == DSDataType.Double64 || chE.data_type == DSDataType.UInt32)
				{
					// UInt32, and Int64 and UInt64 below, go into the double container.
					chE.data = new DTChannelData2DDouble(0L, size_y);
				}
				else if (chE.data_type == DSDataType.Int64 || chE.data_type == DSDataType.UInt64)
				{
					chE.data = new DTChannelData2DDouble(0L, size_y);
				}
				else if (chE.data_type == DSDataType.DSData)
				{
					// Object data copies the channel's data_type1 and data_type2 into the
					// container and sets data_mode 4; this case uses the constructor without
					// sizes.
					chE.data = new DTChannelData2DObj();
					chE.data.data_type1 = chE.data_type1;
					chE.data.data_type2 = chE.data_type2;
					chE.data_mode = 4;
				}
				else
				{
					// Any other data_type falls back to the byte container in two and three
					// dimensions.
					chE.data = new DTChannelData2DByte(0L, size_y);
				}
			}
			else if (chE.mode == 3)
			{
				// Three-dimensional data uses the same type mapping as two-dimensional, with
				// size_z added.
				if (chE.data_type == DSDataType.Byte)
				{
					chE.data = new DTChannelData3DByte(0L, size_y, size_z);
				}
				else if (chE.data_type == DSDataType.UInt16 || chE.data_type == DSDataType.UInt12 || chE.data_type == DSDataType.UInt10)
				{
					chE.data = new DTChannelData3DUInt16(0L, size_y, size_z);
				}
				else if (chE.data_type == DSDataType.Int16)
				{
					chE.data = new DTChannelData3DInt32(0L, size_y, size_z);
				}
				else if (chE.data_type == DSDataType.Int32 || chE.data_type == DSDataType.UInt24)
				{
					chE.data = new DTChannelData3DInt32(0L, size_y, size_z);
				}
				else if (chE.data_type == DSDataType.Float32)
				{
					chE.data = new DTChannelData3DFloat32(0L, size_y, size_z);
				}
				else if (chE.data_type == DSDataType.Double64 || chE.data_type == DSDataType.UInt32)
				{
					chE.data = new DTChannelData3DDouble(0L, size_y, size_z);
				}
				else if (chE.data_type == DSDataType.Int64 || chE.data_type == DSDataType.UInt64)
				{
					chE.data = new DTChannelData3DDouble(0L, size_y, size_z);
				}
				else if (chE.data_type == DSDataType.DSData)
				{
					chE.data = new DTChannelData3DObj(0L, size_y, size_z);
					chE.data.data_type1 = chE.data_type1;
					chE.data.data_type2 = chE.data_type2;
					chE.data_mode = 4;
				}
				else
				{
					chE.data = new DTChannelData3DByte(0L, size_y, size_z);
				}
			}
			else if (chE.data_type == DSDataType.Byte)
			{
				// In one dimension there is no fallback: a data_type not listed leaves chE.data as
				// it was.
				chE.data = new DTChannelData1DByte();
			}
			else if (chE.data_type == DSDataType.UInt16 || chE.data_type == DSDataType.UInt12 || chE.data_type == DSDataType.UInt10)
			{
				chE.data = new DTChannelData1DUInt16();
			}
			else if (chE.data_type == DSDataType.Int16)
			{
				chE.data = new DTChannelData1DInt32();
			}
			else if (chE.data_type == DSDataType.Int32 || chE.data_type == DSDataType.UInt24)
			{
				chE.data = new DTChannelData1DInt32();
			}
			else if (chE.data_type == DSDataType.Float32)
			{
				chE.data = new DTChannelData1DFloat32();
			}
			else if (chE.data_type == DSDataType.Double64 || chE.data_type == DSDataType.UInt32)
			{
				chE.data = new DTChannelData1DDouble();
			}
			else if (chE.data_type == DSDataType.Int64 || chE.data_type == DSDataType.UInt64)
			{
				chE.data = new DTChannelData1DDouble();
			}
			else if (chE.data_type == DSDataType.DSData)
			{
				chE.data = new DTChannelData1DObj();
				chE.data.data_type1 = chE.data_type1;
				chE.data.data_type2 = chE.data_type2;
				chE.data_mode = 4;
			}
			// A positive chunk length in seconds turns on chunked storage; 0 or a negative value
			// leaves the container's chunk settings untouched.
			if (data_chunk_size_sec > 0.0)
			{
				// Chunk length in samples is frequency times seconds, truncated: 200 Hz with 2.5 s
				// gives 500, while 0.1 Hz with 5 s gives 0.5, which truncates to 0.
				chE.data_chunk_size = (int)(chE.frequency * data_chunk_size_sec);
				chE.data.EnableEmptyChunks = true;
				chE.data.DataChunkSize = chE.data_chunk_size;
				chE.data.offset_enable = 0;
			}
			// Runs after any SetInvalidValue from GetChannel, using this method's arguments, which
			// default to -9.9999999E+7 with both bounds 0.
			chE.SetInvalidValue(invalid_value, invalid_min, invalid_max);
			// Passes the buffer length in samples, frequency times buffer_size, for example 200 Hz
			// and 10 s give 2000, along with size_x.
			chE.initDataWithBuffer(chE.frequency * buffer_size, size_x);
			return chE;
		}

		/// <summary>
		/// Gives every listed data_type a step chosen so that its full code range spans about 1000
		/// units from Min 0, while Max is set to 1024. UInt16 times 65536 codes gives 1000, UInt12
		/// times 4096 gives 1000, UInt24 times 16777216 gives 1000, and Byte at 4 times 256 gives
		/// 1024. Types not listed are returned unchanged.
		/// </summary>
		public static DTChannel SetChBit1000(DTChannel chE)
		{
			// For example, a raw UInt16 value of 32768 times 0.0152587890625 is 500, half of the
			// 1000 span.
			if (chE.data_type == DSDataType.UInt16)
			{
				chE.VStep = 0.01525878906250;
				chE.Min = 0.0;
				chE.Max = 1024.0;
				chE.DataType = DSDataType.UInt16;
			}
			else if (chE.data_type == DSDataType.UInt12)
			{
				// UInt12 and UInt10 values are stored as UInt16, so only the step records the
				// narrower width.
				chE.VStep = 0.244140625;
				chE.Min = 0.0;
				chE.Max = 1024.0;
				chE.DataType = DSDataType.UInt16;
			}
			else if (chE.data_type == DSDataType.UInt10)
			{
				chE.VStep = 0.8064516129032259;
				chE.Min = 0.0;
				chE.Max = 1024.0;
				chE.DataType = DSDataType.UInt16;
			}
			else if (chE.data_type == DSDataType.UInt24)
			{
				// 24-bit values are stored as Int32.
				chE.VStep = 5.9604644775390625E-05;
				chE.Min = 0.0;
				chE.Max = 1024.0;
				chE.DataType = DSDataType.Int32;
			}
			else if (chE.data_type == DSDataType.Byte)
			{
				chE.VStep = 4.0;
				chE.Min = 0.0;
				chE.Max = 1024.0;
				chE.DataType = DSDataType.Byte;
			}
			return chE;
		}

		/// <summary>
		/// Gives each narrower type a step so that its code range times the step is 1048576: 16
		/// times 65536, 256 times 4096, 1024 times 1024 and 4096 times 256. Int32 and UInt24 use a
		/// step of 1. Every branch sets the range to plus or minus 1000000.
		/// </summary>
		public static DTChannel SetChBitResistance(DTChannel chE)
		{
			if (chE.data_type == DSDataType.Int32)
			{
				chE.VStep = 1.0;
				chE.DataType = DSDataType.Int32;
				chE.Min = -1000000.0;
				chE.Max = 1000000.0;
			}
			else if (chE.data_type == DSDataType.UInt24)
			{
				chE.VStep = 1.0;
				// UInt24 is stored as Int32 with a step of 1, the same as Int32 input.
				chE.DataType = DSDataType.Int32;
				chE.Min = -1000000.0;
				chE.Max = 1000000.0;
			}
			else if (chE.data_type == DSDataType.UInt16)
			{
				chE.VStep = 16.0;
				chE.DataType = DSDataType.UInt16;
				chE.Min = -1000000.0;
				chE.Max = 1000000.0;
			}
			else if (chE.data_type == DSDataType.UInt12)
			{
				chE.VStep = 256.0;
				chE.DataType = DSDataType.UInt16;
				chE.Min = -1000000.0;
				chE.Max = 1000000.0;
			}
			else if (chE.data_type == DSDataType.UInt10)
			{
				chE.VStep = 1024.0;
				chE.DataType = DSDataType.UInt16;
				chE.Min = -1000000.0;
				chE.Max = 1000000.0;
			}
			else if (chE.data_type == DSDataType.Byte)
			{
				chE.VStep = 4096.0;
				chE.DataType = DSDataType.Byte;
				chE.Min = -1000000.0;
				chE.Max = 1000000.0;
			}
			else
			{
				// Any other type keeps its DataType and gets a step of 1.
				chE.VStep = 1.0;
				chE.Min = -1000000.0;
				chE.Max = 1000000.0;
			}
			return chE;
		}

		/// <summary>
		/// Sets a span of 10 from -5 to 5 for each listed type: 65536 times 0.000152587890625, 4096
		/// times 0.00244140625 and 16777216 times 5.96046447753906250E-07 each give 10. VStart is
		/// -5, so the middle code of the range lands on 0. Types not listed are returned unchanged.
		/// </summary>
		public static DTChannel SetChBitECG(DTChannel chE)
		{
			if (chE.data_type == DSDataType.UInt16)
			{
				// For example, a raw UInt16 value of 32768 times 0.000152587890625 is 5, and -5
				// plus 5 gives 0.
				chE.VStep = 0.0001525878906250;
				chE.Min = -5.0;
				chE.Max = 5.0;
				chE.VStart = -5.0;
				chE.DataType = DSDataType.UInt16;
			}
			else if (chE.data_type == DSDataType.UInt12)
			{
				chE.VStep = 0.00244140625;
				chE.Min = -5.0;
				chE.Max = 5.0;
				chE.VStart = -5.0;
				chE.DataType = DSDataType.UInt16;
			}
			else if (chE.data_type == DSDataType.UInt10)
			{
				chE.VStep = 0.008064516129032258;
				chE.Min = -5.0;
				chE.Max = 5.0;
				chE.VStart = -5.0;
				chE.DataType = DSDataType.UInt16;
			}
			else if (chE.data_type == DSDataType.UInt24)
			{
				// 24-bit samples are stored as Int32 with the finest step of the listed types.
				chE.VStep = 5.96046447753906250E-07;
				chE.Min = -5.0;
				chE.Max = 5.0;
				chE.VStart = -5.0;
				chE.DataType = DSDataType.Int32;
			}
			else if (chE.data_type == DSDataType.Byte)
			{
				// A byte uses a step of 0.04, so 250 of its 256 codes cover the 10 span.
				chE.VStep = 0.04;
				chE.Min = -5.0;
				chE.Max = 5.0;
				chE.VStart = -5.0;
				chE.DataType = DSDataType.Byte;
			}
			return chE;
		}

		/// <summary>
		/// Starts from the ECG scale, divides the step by 5 for a span of 2 from -1 to 1, and uses
		/// a span of 1000 for 24-bit input. For UInt16, 0.000152587890625 divided by 5 is
		/// 0.000030517578125, and 65536 times that is 2.
		/// </summary>
		public static DTChannel SetChBitEEG(DTChannel chE)
		{
			// Keeps the type the channel had on entry, because SetChBitECG changes DataType from
			// UInt24 to Int32.
			DSDataType data_type = chE.data_type;
			chE = DTQHWChannelTools.SetChBitECG(chE);
			// The division also applies to types SetChBitECG leaves untouched, so their existing
			// VStep is divided as well.
			chE.VStep = chE.VStep / 5.0;
			chE.Min = -1.0;
			chE.Max = 1.0;
			chE.VStart = -1.0;
			// For 24-bit input the step is replaced outright: 16777216 times
			// 5.9604644775390625E-05 is 1000, the span from -500 to 500.
			if (data_type == DSDataType.UInt24)
			{
				chE.VStep = 5.9604644775390625E-05;
				chE.Min = -500.0;
				chE.Max = 500.0;
				chE.VStart = -500.0;
				chE.DataType = DSDataType.Int32;
			}
			return chE;
		}

		/// <summary>
		/// Multiplies the ECG step by 100 for a span of 1000 from -500 to 500; for UInt16,
		/// 0.0152587890625 times 65536 is 1000.
		/// </summary>
		public static DTChannel SetChBitEEGraw(DTChannel chE)
		{
			chE = DTQHWChannelTools.SetChBitECG(chE);
			chE.VStep = chE.VStep * 100.0;
			chE.Min = -500.0;
			chE.Max = 500.0;
			chE.VStart = -500.0;
			return chE;
		}

		/// <summary>
		/// Picks the multiplier from the type on entry: 24-bit input gets 100 times the ECG step
		/// for plus or minus 500, and every other type gets 10 times for plus or minus 50.
		/// </summary>
		public static DTChannel SetChBitEEGraw2(DTChannel chE)
		{
			DSDataType data_type = chE.data_type;
			chE = DTQHWChannelTools.SetChBitECG(chE);
			if (data_type == DSDataType.UInt24)
			{
				chE.VStep = chE.VStep * 100.0;
				chE.Min = -500.0;
				chE.Max = 500.0;
				chE.VStart = -500.0;
			}
			else
			{
				// For UInt16 the step becomes 0.00152587890625, and 65536 times that is 100, the
				// span from -50 to 50.
				chE.VStep = chE.VStep * 10.0;
				chE.Min = -50.0;
				chE.Max = 50.0;
				chE.VStart = -50.0;
			}
			return chE;
		}

		/// <summary>
		/// EMG channels share the ECG scale exactly.
		/// </summary>
		public static DTChannel SetChBitEMG(DTChannel chE)
		{
			chE = DTQHWChannelTools.SetChBitECG(chE);
			return chE;
		}

		/// <summary>
		/// PPG and respiration channels share the scale of SetChBit1000, so a change there affects
		/// both.
		/// </summary>
		public static DTChannel SetChBitPPG(DTChannel chE)
		{
			return DTQHWChannelTools.SetChBit1000(chE);
		}

		public static DTChannel SetChBitResp(DTChannel chE)
		{
			return DTQHWChannelTools.SetChBit1000(chE);
		}

		/// <summary>
		/// Returns the category, subtype and two further values for an EEG position, or Unknown
		/// with zeros when the group, type or position is not listed. The subtypes agree with those
		/// GetChannelByQHWChGroup uses at the same positions. The third and fourth items are
		/// returned exactly as listed here.
		/// </summary>
		public static (DTChCatType, int, int, int, int) GetEEGChType(int chGroup, DTHWType hwType, int hwType1, int chEEGType, int index)
		{
			if (chGroup == 114)
			{
				// index counts EEG positions from 0, while the group layout starts EEG at position
				// 2 after ECG and PL, so adding 2 aligns the two tables.
				index += 2;
				// chEEGType 0 is accepted here, while GetChannelByQHWChGroup accepts only 1, 2 and
				// 3 for this group.
				if (chEEGType == 0 || chEEGType == 1 || chEEGType == 2 || chEEGType == 3)
				{
					if (index == 2)
					{
						// Worked example: chGroup 114 with index 0 becomes position 2 and returns
						// EEG subtype 12, the same subtype GetChannelByQHWChGroup gives "eeg_Fp1"
						// at position 2.
						return (DTChCatType.EEG, 12, 1193, 1258, 0);
					}
					if (index == 3)
					{
						return (DTChCatType.EEG, 13, 1194, 1258, 0);
					}
					if (index == 4)
					{
						return (DTChCatType.EEG, 14, 1195, 1258, 0);
					}
					if (index == 5)
					{
						return (DTChCatType.EEG, 15, 1196, 1258, 0);
					}
					if (index == 6)
					{
						return (DTChCatType.EEG, 16, 1197, 1258, 0);
					}
					if (index == 7)
					{
						return (DTChCatType.EEG, 17, 1198, 1258, 0);
					}
					if (index == 8)
					{
						return (DTChCatType.EEG, 18, 1199, 1258, 0);
					}
					if (index == 9)
					{
						return (DTChCatType.EEG, 19, 1200, 1258, 0);
					}
					if (index == 10)
					{
						return (DTChCatType.EEG, 63, 1256, 1258, 0);
					}
					if (index == 11)
					{
						return (DTChCatType.EEG, 20, 1201, 1258, 0);
					}
					if (index == 12)
					{
						return (DTChCatType.EEG, 35, 1216, 1258, 0);
					}
					if (index == 13)
					{
						return (DTChCatType.EEG, 36, 1217, 1258, 0);
					}
					if (index == 14)
					{
						return (DTChCatType.EEG, 27, 1208, 1258, 0);
					}
					if (index == 15)
					{
						return (DTChCatType.EEG, 28, 1209, 1258, 0);
					}
					if (index == 16)
					{
						return (DTChCatType.EEG, 29, 1210, 1258, 0);
					}
					if (index == 17)
					{
						return (DTChCatType.EEG, 30, 1211, 1258, 0);
					}
					if (index == 18)
					{
						return (DTChCatType.EEG, 31, 1212, 1258, 0);
					}
					if (index == 19)
					{
						return (DTChCatType.EEG, 32, 1213, 1258, 0);
					}
					if (index == 20)
					{
						return (DTChCatType.EEG, 33, 1214, 1258, 0);
					}
					if (index == 21)
					{
						return (DTChCatType.EEG, 34, 1215, 1258, 0);
					}
					if (index == 22)
					{
						return (DTChCatType.EEG, 64, 1257, 1258, 0);
					}
					// The raw positions return the EEGraw category; unlike group 114 in
					// GetChannelByQHWChGroup, they are inside the chEEGType test here.
					if (index == 23)
					{
						return (DTChCatType.EEGraw, 136, 1268, 1258, 0);
					}
					if (index == 24)
					{
						return (DTChCatType.EEGraw, 120, 1269, 1258, 0);
					}
					// Position 25 is the only entry here whose fourth item is 0.
					if (index == 25)
					{
						return (DTChCatType.EEGraw, 70, 1267, 0, 0);
					}
					if (index == 26)
					{
						return (DTChCatType.EEGraw, 65, 1258, 1267, 0);
					}
				}
			}
			else if (chGroup == 115)
			{
				// Group 115 uses the same shift of 2 and lists the nine electrodes of that layout.
				index += 2;
				if (chEEGType == 0 || chEEGType == 1 || chEEGType == 2 || chEEGType == 3)
				{
					if (index == 2)
					{
						return (DTChCatType.EEG, 12, 1193, 1258, 0);
					}
					if (index == 3)
					{
						return (DTChCatType.EEG, 14, 1195, 1258, 0);
					}
					if (index == 4)
					{
						return (DTChCatType.EEG, 16, 1197, 1258, 0);
					}
					if (index == 5)
					{
						return (DTChCatType.EEG, 18, 1199, 1258, 0);
					}
					if (index == 6)
					{
						return (DTChCatType.EEG, 35, 1216, 1258, 0);
					}
					if (index == 7)
					{
						return (DTChCatType.EEG, 27, 1208, 1258, 0);
					}
					if (index == 8)
					{
						return (DTChCatType.EEG, 29, 1210, 1258, 0);
					}
					if (index == 9)
					{
						return (DTChCatType.EEG, 31, 1212, 1258, 0);
					}
					if (index == 10)
					{
						return (DTChCatType.EEG, 33, 1214, 1258, 0);
					}
				}
			}
			else if (chGroup == 117)
			{
				// Groups 117 and 116 reject chEEGType 2, matching the gate in
				// GetChannelByQHWChGroup but with 0 added.
				index += 2;
				if (chEEGType == 0 || chEEGType == 1 || chEEGType == 3)
				{
					if (index == 2)
					{
						return (DTChCatType.EEG, 12, 1193, 1258, 0);
					}
					if (index == 3)
					{
						return (DTChCatType.EEG, 13, 1194, 1258, 0);
					}
					if (index == 4)
					{
						return (DTChCatType.EEG, 14, 1195, 1258, 0);
					}
					if (index == 5)
					{
						return (DTChCatType.EEG, 15, 1196, 1258, 0);
					}
					if (index == 6)
					{
						return (DTChCatType.EEG, 16, 1197, 1258, 0);
					}
					if (index == 7)
					{
						return (DTChCatType.EEG, 17, 1198, 1258, 0);
					}
					if (index == 8)
					{
						return (DTChCatType.EEG, 18, 1199, 1258, 0);
					}
					if (index == 9)
					{
						return (DTChCatType.EEG, 19, 1200, 1258, 0);
					}
					if (index == 10)
					{
						return (DTChCatType.EEG, 63, 1256, 1258, 0);
					}
					if (index == 11)
					{
						return (DTChCatType.EEG, 20, 1201, 1258, 0);
					}
					if (index == 12)
					{
						return (DTChCatType.EEG, 35, 1216, 1258, 0);
					}
					if (index == 13)
					{
						return (DTChCatType.EEG, 36, 1217, 1258, 0);
					}
					if (index == 14)
					{
						return (DTChCatType.EEG, 27, 1208, 1258, 0);
					}
					if (index == 15)
					{
						return (DTChCatType.EEG, 28, 1209, 1258, 0);
					}
					if (index == 16)
					{
						return (DTChCatType.EEG, 29, 1210, 1258, 0);
					}
					if (index == 17)
					{
						return (DTChCatType.EEG, 30, 1211, 1258, 0);
					}
					if (index == 18)
					{
						return (DTChCatType.EEG, 31, 1212, 1258, 0);
					}
					if (index == 19)
					{
						return (DTChCatType.EEG, 32, 1213, 1258, 0);
					}
					if (index == 20)
					{
						return (DTChCatType.EEG, 33, 1214, 1258, 0);
					}
					if (index == 21)
					{
						return (DTChCatType.EEG, 34, 1215, 1258, 0);
					}
					if (index == 22)
					{
						return (DTChCatType.EEG, 64, 1257, 1258, 0);
					}
					if (index == 23)
					{
						return (DTChCatType.EEGraw, 136, 1268, 1258, 0);
					}
					if (index == 24)
					{
						return (DTChCatType.EEGraw, 120, 1269, 1258, 0);
					}
					if (index == 25)
					{
						return (DTChCatType.EEGraw, 70, 1267, 0, 0);
					}
					if (index == 26)
					{
						return (DTChCatType.EEGraw, 65, 1258, 1267, 0);
					}
					// The extended positions continue the same list; for example index 25 becomes
					// position 27 and returns subtype 81, matching "eeg_AF3".
					if (index == 27)
					{
						return (DTChCatType.EEG, 81, 1401, 1258, 0);
					}
					if (index == 28)
					{
						return (DTChCatType.EEG, 82, 1402, 1258, 0);
					}
					if (index == 29)
					{
						return (DTChCatType.EEG, 83, 1403, 1258, 0);
					}
					if (index == 30)
					{
						return (DTChCatType.EEG, 84, 1404, 1258, 0);
					}
					if (index == 31)
					{
						return (DTChCatType.EEG, 23, 1204, 1258, 0);
					}
					if (index == 32)
					{
						return (DTChCatType.EEG, 85, 1405, 1258, 0);
					}
					if (index == 33)
					{
						return (DTChCatType.EEG, 26, 1207, 1258, 0);
					}
					if (index == 34)
					{
						return (DTChCatType.EEG, 86, 1406, 1258, 0);
					}
					if (index == 35)
					{
						return (DTChCatType.EEG, 87, 1407, 1258, 0);
					}
					if (index == 36)
					{
						return (DTChCatType.EEG, 88, 1408, 1258, 0);
					}
					if (index == 37)
					{
						return (DTChCatType.EEG, 22, 1203, 1258, 0);
					}
					if (index == 38)
					{
						return (DTChCatType.EEG, 89, 1409, 1258, 0);
					}
					if (index == 39)
					{
						return (DTChCatType.EEG, 24, 1205, 1258, 0);
					}
					if (index == 40)
					{
						return (DTChCatType.EEG, 90, 1410, 1258, 0);
					}
					if (index == 41)
					{
						return (DTChCatType.EEG, 91, 1411, 1258, 0);
					}
					if (index == 42)
					{
						return (DTChCatType.EEG, 92, 1412, 1258, 0);
					}
					if (index == 43)
					{
						return (DTChCatType.EEG, 93, 1413, 1258, 0);
					}
					if (index == 44)
					{
						return (DTChCatType.EEG, 94, 1414, 1258, 0);
					}
					if (index == 45)
					{
						return (DTChCatType.EEG, 95, 1415, 1258, 0);
					}
					if (index == 46)
					{
						return (DTChCatType.EEG, 25, 1206, 1258, 0);
					}
					if (index == 47)
					{
						return (DTChCatType.EEG, 21, 1202, 1258, 0);
					}
					if (index == 48)
					{
						return (DTChCatType.EEG, 37, 1218, 1258, 0);
					}
					if (index == 49)
					{
						return (DTChCatType.EEG, 71, 1418, 1258, 0);
					}
					if (index == 50)
					{
						return (DTChCatType.EEG, 41, 1222, 1258, 0);
					}
					if (index == 51)
					{
						return (DTChCatType.EEG, 101, 1421, 1258, 0);
					}
					if (index == 52)
					{
						return (DTChCatType.EEG, 102, 1422, 1258, 0);
					}
					if (index == 53)
					{
						return (DTChCatType.EEG, 103, 1423, 1258, 0);
					}
					if (index == 54)
					{
						return (DTChCatType.EEG, 104, 1424, 1258, 0);
					}
					if (index == 55)
					{
						return (DTChCatType.EEG, 39, 1220, 1258, 0);
					}
					if (index == 56)
					{
						return (DTChCatType.EEG, 105, 1425, 1258, 0);
					}
					if (index == 57)
					{
						return (DTChCatType.EEG, 42, 1223, 1258, 0);
					}
					if (index == 58)
					{
						return (DTChCatType.EEG, 106, 1426, 1258, 0);
					}
					if (index == 59)
					{
						return (DTChCatType.EEG, 107, 1427, 1258, 0);
					}
					if (index == 60)
					{
						return (DTChCatType.EEG, 108, 1428, 1258, 0);
					}
					if (index == 61)
					{
						return (DTChCatType.EEG, 38, 1219, 1258, 0);
					}
					if (index == 62)
					{
						return (DTChCatType.EEG, 109, 1429, 1258, 0);
					}
					if (index == 63)
					{
						return (DTChCatType.EEG, 40, 1221, 1258, 0);
					}
					if (index == 64)
					{
						return (DTChCatType.EEG, 110, 1430, 1258, 0);
					}
					if (index == 65)
					{
						return (DTChCatType.EEG, 111, 1431, 1258, 0);
					}
					if (index == 66)
					{
						return (DTChCatType.EEG, 112, 1432, 1258, 0);
					}
					if (index == 67)
					{
						return (DTChCatType.EEG, 113, 1433, 1258, 0);
					}
					if (index == 68)
					{
						return (DTChCatType.EEG, 114, 1434, 1258, 0);
					}
					if (index == 69)
					{
						return (DTChCatType.EEG, 115, 1435, 1258, 0);
					}
				}
			}
			else if (chGroup == 116)
			{
				index += 2;
				if (chEEGType == 0 || chEEGType == 1 || chEEGType == 3)
				{
					if (index == 2)
					{
						return (DTChCatType.EEG, 12, 1193, 1258, 0);
					}
					if (index == 3)
					{
						return (DTChCatType.EEG, 13, 1194, 1258, 0);
					}
					if (index == 4)
					{
						return (DTChCatType.EEG, 14, 1195, 1258, 0);
					}
					if (index == 5)
					{
						return (DTChCatType.EEG, 15, 1196, 1258, 0);
					}
					if (index == 6)
					{
						return (DTChCatType.EEG, 16, 1197, 1258, 0);
					}
					if (index == 7)
					{
						return (DTChCatType.EEG, 17, 1198, 1258, 0);
					}
					if (index == 8)
					{
						return (DTChCatType.EEG, 18, 1199, 1258, 0);
					}
					if (index == 9)
					{
						return (DTChCatType.EEG, 19, 1200, 1258, 0);
					}
					if (index == 10)
					{
						return (DTChCatType.EEG, 63, 1256, 1258, 0);
					}
					if (index == 11)
					{
						return (DTChCatType.EEG, 20, 1201, 1258, 0);
					}
					if (index == 12)
					{
						return (DTChCatType.EEG, 35, 1216, 1258, 0);
					}
					if (index == 13)
					{
						return (DTChCatType.EEG, 36, 1217, 1258, 0);
					}
					if (index == 14)
					{
						return (DTChCatType.EEG, 27, 1208, 1258, 0);
					}
					if (index == 15)
					{
						return (DTChCatType.EEG, 28, 1209, 1258, 0);
					}
					if (index == 16)
					{
						return (DTChCatType.EEG, 29, 1210, 1258, 0);
					}
					if (index == 17)
					{
						return (DTChCatType.EEG, 30, 1211, 1258, 0);
					}
					if (index == 18)
					{
						return (DTChCatType.EEG, 31, 1212, 1258, 0);
					}
					if (index == 19)
					{
						return (DTChCatType.EEG, 32, 1213, 1258, 0);
					}
					if (index == 20)
					{
						return (DTChCatType.EEG, 33, 1214, 1258, 0);
					}
					if (index == 21)
					{
						return (DTChCatType.EEG, 34, 1215, 1258, 0);
					}
					if (index == 22)
					{
						return (DTChCatType.EEG, 64, 1257, 1258, 0);
					}
					if (index == 23)
					{
						return (DTChCatType.EEGraw, 136, 1268, 1258, 0);
					}
					if (index == 24)
					{
						return (DTChCatType.EEGraw, 120, 1269, 1258, 0);
					}
					if (index == 25)
					{
						return (DTChCatType.EEGraw, 70, 1267, 0, 0);
					}
					if (index == 26)
					{
						return (DTChCatType.EEGraw, 65, 1258, 1267, 0);
					}
					if (index == 27)
					{
						return (DTChCatType.EEG, 84, 1404, 1258, 0);
					}
					if (index == 28)
					{
						return (DTChCatType.EEG, 85, 1405, 1258, 0);
					}
					if (index == 29)
					{
						return (DTChCatType.EEG, 88, 1408, 1258, 0);
					}
					if (index == 30)
					{
						return (DTChCatType.EEG, 89, 1409, 1258, 0);
					}
					if (index == 31)
					{
						return (DTChCatType.EEG, 25, 1206, 1258, 0);
					}
					if (index == 32)
					{
						return (DTChCatType.EEG, 71, 1418, 1258, 0);
					}
					if (index == 33)
					{
						return (DTChCatType.EEG, 41, 1222, 1258, 0);
					}
					if (index == 34)
					{
						return (DTChCatType.EEG, 104, 1424, 1258, 0);
					}
					if (index == 35)
					{
						return (DTChCatType.EEG, 105, 1425, 1258, 0);
					}
					if (index == 36)
					{
						return (DTChCatType.EEG, 108, 1428, 1258, 0);
					}
					if (index == 37)
					{
						return (DTChCatType.EEG, 109, 1429, 1258, 0);
					}
				}
			}
			else if (chGroup == 112)
			{
				// Group 112 uses the index unshifted, because its EEG starts at position 0.
				if (chEEGType == 0 || chEEGType == 1 || chEEGType == 2 || chEEGType == 3)
				{
					if (index == 0)
					{
						return (DTChCatType.EEG, 2, 1174, 1258, 0);
					}
					if (index == 1)
					{
						return (DTChCatType.EEG, 3, 1175, 1258, 0);
					}
					if (index == 2)
					{
						return (DTChCatType.EEG, 4, 1118, 1258, 0);
					}
					if (index == 3)
					{
						return (DTChCatType.EEG, 5, 1117, 1258, 0);
					}
				}
			}
			else if (chGroup == 113)
			{
				// Group 113 is also unshifted; its position 2 returns EEG subtype 33, while
				// GetChannelByQHWChGroup places an EMG channel at that position.
				if (chEEGType == 0 || chEEGType == 1 || chEEGType == 2 || chEEGType == 3)
				{
					if (index == 0)
					{
						return (DTChCatType.EEG, 12, 1193, 1258, 0);
					}
					if (index == 1)
					{
						return (DTChCatType.EEG, 18, 1199, 1258, 0);
					}
					if (index == 2)
					{
						return (DTChCatType.EEG, 33, 1214, 1258, 0);
					}
				}
			}
			else if (chGroup == 124)
			{
				// Group 124 shifts by 2 like group 114, and its three electrodes match positions 2
				// to 4 of that layout.
				index += 2;
				if (chEEGType == 0 || chEEGType == 1 || chEEGType == 2 || chEEGType == 3)
				{
					if (index == 2)
					{
						return (DTChCatType.EEG, 12, 1193, 1258, 0);
					}
					if (index == 3)
					{
						return (DTChCatType.EEG, 18, 1199, 1258, 0);
					}
					if (index == 4)
					{
						return (DTChCatType.EEG, 33, 1214, 1258, 0);
					}
				}
			}
			// Callers can detect an unlisted combination by the Unknown category.
			return (DTChCatType.Unknown, 0, 0, 0, 0);
		}

		/// <summary>
		/// Returns the EMG subtype for an EMG-relative index, or 0 when the group, type or index is
		/// not listed. Each group adds the position where its EMG channels begin, so index 0 means
		/// the first EMG channel.
		/// </summary>
		public static int GetEMGChType(int chGroup, DTHWType hwType, int hwType1, int chEMGType, int index)
		{
			if (chGroup == 114)
			{
				// Group 114 starts EMG at position 25 here; with chEMGType 1, indexes 0 and 1 give
				// subtypes 2 and 3.
				index += 25;
				if (chEMGType == 1)
				{
					if (index == 25)
					{
						return 2;
					}
					if (index == 26)
					{
						return 3;
					}
				}
				else if (chEMGType == 2)
				{
					// chEMGType 2 returns a different pair, 70 and 65, for the same two positions.
					if (index == 25)
					{
						return 70;
					}
					if (index == 26)
					{
						return 65;
					}
				}
			}
			else if (chGroup == 112)
			{
				// Group 112 starts EMG at position 4, matching its layout in
				// GetChannelByQHWChGroup, where "emg" and "emg2" use subtypes 2 and 3.
				index += 4;
				if (chEMGType == 1)
				{
					if (index == 4)
					{
						return 2;
					}
					if (index == 5)
					{
						return 3;
					}
				}
				else if (chEMGType == 2)
				{
					if (index == 4)
					{
						return 70;
					}
					if (index == 5)
					{
						return 65;
					}
				}
			}
			else if (chGroup == 117)
			{
				// Group 117 starts EMG at 70 and ignores chEMGType; for example index 2 becomes 72
				// and returns 4, the subtype of "emg3" at position 72.
				index += 70;
				if (index == 70)
				{
					return 2;
				}
				if (index == 71)
				{
					return 3;
				}
				if (index == 72)
				{
					return 4;
				}
				if (index == 73)
				{
					return 5;
				}
			}
			else if (chGroup == 116)
			{
				// Group 116 starts EMG at 38 and, like group 117, returns subtypes 2 to 5 for any
				// chEMGType.
				index += 38;
				if (index == 38)
				{
					return 2;
				}
				if (index == 39)
				{
					return 3;
				}
				if (index == 40)
				{
					return 4;
				}
				if (index == 41)
				{
					return 5;
				}
			}
			// 0 means no EMG subtype for this combination.
			return 0;
		}

		/// <summary>
		/// True only for the six listed test types; the result depends on test alone, whatever
		/// test1 is.
		/// </summary>
		public static bool IsTelemonitoringTest(DTTestType test, int test1 = 0)
		{
			if (test == DTTestType.VitalSign || test == DTTestType.PhysicalActivity || test == DTTestType.ECG || test == DTTestType.EEG || test == DTTestType.RemoteSessionTest || test == DTTestType.Sleep)
			{
				return true;
			}
			return false;
		}

		public DTQHWChannelTools()
		{
		}
	}
}
