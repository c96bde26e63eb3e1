/*
 * Defines one integer-backed enum holding two families of channel codes: Ct_ members valued
 * 1001–1472, and Ch_ members valued 0–243 or 10017–11475. Because these ranges do not overlap, a
 * value's magnitude tells which family it came from. Members in each family are grouped by signal
 * kind, and most Ct_ names have a Ch_ partner with the same suffix. Many Ch_ members share a value
 * with members of other groups, so those names are aliases of a single enum value rather than
 * distinct constants.
 */
namespace GALRALIX.DT.Lib1.DO
{
    /// <summary>
    /// The underlying type is int, so any int can be cast to this enum, including values no member
    /// names. Members that share a value compare equal. Two of them cannot both be case labels in
    /// one switch. ToString on a shared value returns one of its names, and which one is not
    /// specified, so names should not be round-tripped through strings.
    /// </summary>
    public enum DTChType
    {
        /// <summary>
        /// In this ECG block the Ct_ value is its Ch_ partner plus 1000; for example, Ct_ECG_V1 =
        /// 1008 pairs with Ch_ECG_V1 = 8, and Ct_ECG_Unknown = 1001 pairs with Ch_ECG = 1. That
        /// offset holds only here. Later groups follow no arithmetic link between the two families.
        /// </summary>
        Ct_ECG_Unknown = 1001,
        Ct_ECG_I = 1002,
        Ct_ECG_II = 1003,
        Ct_ECG_III = 1004,
        Ct_ECG_aVF = 1005,
        Ct_ECG_aVL = 1006,
        Ct_ECG_aVR = 1007,
        Ct_ECG_V1 = 1008,
        Ct_ECG_V2 = 1009,
        Ct_ECG_V3 = 1010,
        Ct_ECG_V4 = 1011,
        Ct_ECG_V5 = 1012,
        Ct_ECG_V6 = 1013,
        Ct_ECG_RA = 1014,
        Ct_ECG_LA = 1015,
        Ct_ECG_RL = 1016,
        Ct_ECG_LL = 1017,

        /// <summary>
        /// The PPG and PVR codes are not contiguous: Ct_PPG_4 = 1172 sits apart from 1018–1020. Its
        /// partner Ch_PPG_4 = 8 gives no way to compute one from the other, so converting between
        /// families needs a name- or table-based mapping.
        /// </summary>
        Ct_PPG_1 = 1018,
        Ct_PPG_2 = 1019,
        Ct_PPG_3 = 1020,
        Ct_PPG_4 = 1172,
        Ct_PVR = 1160,
        Ct_PVR_2 = 1161,
        Ct_PVR_3 = 1170,
        Ct_PVR_4 = 1171,

        Ct_Breathing = 1021,

        /// <summary>
        /// Ct_RR and Ct_RR1 are distinct values, 1022 and 1023, while Ch_RR and Ch_RR1 are both 1.
        /// On the Ch_ side these two names are the same value. Ct_QT1 has no identically suffixed
        /// Ch_ member; the nearest name is Ch_QT.
        /// </summary>
        Ct_RR = 1022,
        Ct_RRAverage = 1443,
        Ct_RR1 = 1023,
        Ct_QT1 = 1266,

        Ct_EMG_Unknown = 1024,
        Ct_EMG_1 = 1176,
        Ct_EMG_2 = 1177,
        /// <summary>
        /// Ct_EMG_4 and Ct_EMG_Chin are both 1116, and Ct_EMG_5 and Ct_EMG_Chin2 are both 1115.
        /// Each pair is one value under two names, so printing either may yield the other name.
        /// </summary>
        Ct_EMG_4 = 1116,
        Ct_EMG_5 = 1115,
        Ct_EMG_Chin = 1116,
        Ct_EMG_Chin2 = 1115,
        Ct_EMG_LegLeft = 1127,
        Ct_EMG_LegRight = 1126,
        Ct_EMG_ArmLeft = 1125,
        Ct_EMG_ArmRight = 1124,
        Ct_EMG_Back = 1123,
        Ct_EMG_Chest = 1122,
        Ct_EMG_Abdomen = 1121,

        Ct_SPO2 = 1025,
        Ct_SPO2_2 = 1026,
        Ct_SPO2_3 = 1027,
        Ct_SPO2_PCO2 = 1083,
        Ct_SPO2_FSPO2 = 1084,
        Ct_SPO2_FiO2 = 1090,
        Ct_SPO2_SAO2 = 1091,
        Ct_SPO2_xSPO2 = 1094,

        Ct_HR_HeartRate = 1028,
        Ct_HR_HeartRateAverage = 1087,
        Ct_HR_FHR = 1085,
        Ct_HR_FHR_2 = 1086,

        Ct_RespWave = 1029,
        Ct_RespWave_Rate = 1078,
        Ct_RespWave_Therm = 1120,
        Ct_RespWave_Pressure = 1119,
        Ct_RespWave_Imp = 1159,
        Ct_RespWave_CalcImp = 1173,

        /// <summary>
        /// Ct_Resp = 1261 and Ct_Resp_Rate = 1260 lie outside the 1073–1095 run used by the other
        /// Resp codes. Ct_Resp_Rate and Ct_RespWave_Rate differ (1260 vs 1078), yet their Ch_
        /// partners are both 7 and therefore equal.
        /// </summary>
        Ct_Resp = 1261,
        Ct_Resp_InspTime = 1073,
        Ct_Resp_ExpTime = 1074,
        Ct_Resp_InspTidalVolume = 1075,
        Ct_Resp_ExpTidalVolume = 1076,
        Ct_Resp_IERatio = 1077,
        Ct_Resp_Rate = 1260,
        Ct_Resp_Pressure = 1079,
        Ct_Resp_MeanPressure = 1080,
        Ct_Resp_Leaks = 1081,
        Ct_Resp_TidalVolume = 1082,
        Ct_Resp_InspVolumeMinute = 1088,
        Ct_Resp_ExpVolumeMinute = 1089,
        Ct_Resp_ExpiratoryPositivePressure = 1095,
        Ct_Resp_MinuteVentilation = 1111,
        Ct_Resp_EffortBeltPhase = 1158,
        Ct_Resp_RSA = 1192,

        Ct_Events = 1030,
        Ct_Events_ECG = 1096,
        Ct_Events_Sleep = 1149,
        Ct_Events_EEG = 1150,

        Ct_Temperature = 1032,
        Ct_Temperature_Skin = 1112,
        Ct_Temperature_Recta = 1113,

        Ct_Speed = 1033,

        Ct_Force = 1034,
        /// <summary>
        /// Ct_Acceleration = 1093 is numbered after the X/Y/Z axes at 1035–1037. Its Ch_ partner is
        /// the family's only zero value.
        /// </summary>
        Ct_Acceleration = 1093,
        Ct_Acceleration_X = 1035,
        Ct_Acceleration_Y = 1036,
        Ct_Acceleration_Z = 1037,

        /// <summary>
        /// Ordering differs between the families in the fourth BP set. Ct_BP_Cuff4 = 1168 comes
        /// before Ct_BP_Dia4 = 1169, while Ch_BP_Dia4 = 15 comes before Ch_BP_Cuff4 = 16. As a
        /// result, sorting one family by value does not reproduce the other family's order.
        /// </summary>
        Ct_BP = 1038,
        Ct_BP_Sys = 1039,
        Ct_BP_Dia = 1040,
        Ct_BP_Sys2 = 1042,
        Ct_BP_Dia2 = 1043,
        Ct_BP_Cuff = 1041,
        Ct_BP_Cuff2 = 1044,
        Ct_BP_Sys3 = 1164,
        Ct_BP_Dia3 = 1165,
        Ct_BP_Cuff3 = 1166,
        Ct_BP_Sys4 = 1167,
        Ct_BP_Dia4 = 1169,
        Ct_BP_Cuff4 = 1168,
        Ct_BP_SysCalc = 1162,
        Ct_BP_DiaCalc = 1163,

        Ct_Altitude = 1045,

        Ct_Power = 1046,
        Ct_RPMCadence = 1047,

        Ct_GPS_Latitude = 1048,
        Ct_GPS_Longitude = 1049,
        Ct_GPS_Distance = 1050,

        Ct_Voltage = 1051,
        Ct_Resistance = 1052,
        Ct_ElectricCurrent = 1053,

        Ct_Sound = 1054,
        Ct_Sound_Snore_Mic = 1147,
        Ct_Sound_Snore_Resp = 1148,
        Ct_Decibels = 1055,

        Ct_Weather = 1056,
        Ct_Price = 1057,
        Ct_VO2 = 1058,
        Ct_Calories = 1059,
        Ct_Strides = 1060,

        Ct_DopplerWave = 1061,
        Ct_DopplerData = 1062,
        Ct_Doppler = 1070,
        Ct_BioImp_Z = 1063,
        Ct_BioImp_R = 1064,
        Ct_BioImp_X = 1065,
        Ct_DopplerSound = 1066,
        Ct_Frequency = 1067,

        Ct_Segment = 1068,
        Ct_SegmentMode = 1069,
        Ct_TestType = 1262,
        Ct_Battery = 1071,
        Ct_Tocodynamometer = 1072,
        Ct_EWS = 1092,

        /// <summary>
        /// The HRV and ECG parameter codes span 1097–1114, but their values do not follow
        /// declaration order. For example, Ct_Param_HRV_RelaxationIndex = 1100 falls between LF and
        /// HF.
        /// </summary>
        Ct_Param_HRV_SDNN = 1097,
        Ct_Param_HRV_VLF = 1098,
        Ct_Param_HRV_LF = 1099,
        Ct_Param_HRV_HF = 1101,
        Ct_Param_HRV_TP = 1109,
        Ct_Param_HRV_LF_HF = 1110,
        Ct_Param_HRV_RelaxationIndex = 1100,
        Ct_Param_Spectrogram = 1178,
        Ct_Param_ECG_QRS = 1102,
        Ct_Param_ECG_STInterval = 1104,
        Ct_Param_ECG_STSegment = 1103,
        Ct_Param_ECG_STElevation = 1105,
        Ct_Param_ECG_STDelta = 1114,
        Ct_Param_ECG_QTcInterval = 1107,
        Ct_Param_ECG_PRInterval = 1108,
        Ct_Param_ECG_PRSegment = 1106,
        Ct_Param_SleepQuality = 1151,

        /// <summary>
        /// EEG values are not ascending in declaration order, for example Ct_EEG_3 = 1118 and
        /// Ct_EEG_4 = 1117. Iterating by value therefore gives a different sequence from reading
        /// this list.
        /// </summary>
        Ct_EEG_Unknown = 1031,
        Ct_EEG_1 = 1174,
        Ct_EEG_2 = 1175,
        Ct_EEG_3 = 1118,
        Ct_EEG_4 = 1117,
        Ct_EEG_5 = 1129,
        Ct_EEG_6 = 1128,
        Ct_EEG_7 = 1130,
        Ct_EEG_8 = 1131,
        Ct_EEG_E1 = 1132,
        Ct_EEG_E2 = 1133,
        Ct_EEG_FP1 = 1193,
        Ct_EEG_F3 = 1194,
        Ct_EEG_C3 = 1195,
        Ct_EEG_P3 = 1196,
        Ct_EEG_O1 = 1197,
        Ct_EEG_F7 = 1198,
        Ct_EEG_T3 = 1199,
        Ct_EEG_T5 = 1200,
        Ct_EEG_Fz = 1201,
        Ct_EEG_FCz = 1202,
        Ct_EEG_CP3 = 1203,
        Ct_EEG_FC3 = 1204,
        Ct_EEG_TP7 = 1205,
        Ct_EEG_FPz = 1206,
        Ct_EEG_FT7 = 1207,
        Ct_EEG_FP2 = 1208,
        Ct_EEG_F4 = 1209,
        Ct_EEG_C4 = 1210,
        Ct_EEG_P4 = 1211,
        Ct_EEG_O2 = 1212,
        Ct_EEG_F8 = 1213,
        Ct_EEG_T4 = 1214,
        Ct_EEG_T6 = 1215,
        Ct_EEG_Cz = 1216,
        Ct_EEG_Pz = 1217,
        Ct_EEG_CPz = 1218,
        Ct_EEG_CP4 = 1219,
        Ct_EEG_FC4 = 1220,
        Ct_EEG_TP8 = 1221,
        Ct_EEG_Oz = 1222,
        Ct_EEG_FT8 = 1223,
        /// <summary>
        /// The bipolar pairs occupy 1224–1243, then 1444–1462, with Ct_EEG_Pz_O2 = 1464 placed out
        /// of sequence. The values 1446 and 1463 are left unused, matching the two gaps on the Ch_
        /// side.
        /// </summary>
        Ct_EEG_FP1_F7 = 1224,
        Ct_EEG_F7_T3 = 1225,
        Ct_EEG_T3_T5 = 1226,
        Ct_EEG_T5_O1 = 1227,
        Ct_EEG_FP1_F3 = 1228,
        Ct_EEG_F3_C3 = 1229,
        Ct_EEG_C3_P3 = 1230,
        Ct_EEG_P3_O1 = 1231,
        Ct_EEG_FP1_Fz = 1232,
        Ct_EEG_Fz_Cz = 1233,
        Ct_EEG_Cz_Pz = 1234,
        Ct_EEG_Pz_O1 = 1235,
        Ct_EEG_Pz_O2 = 1464,
        Ct_EEG_FP2_F4 = 1236,
        Ct_EEG_F4_C4 = 1237,
        Ct_EEG_C4_P4 = 1238,
        Ct_EEG_P4_O2 = 1239,
        Ct_EEG_FP2_F8 = 1240,
        Ct_EEG_F8_T4 = 1241,
        Ct_EEG_T4_T6 = 1242,
        Ct_EEG_T6_O2 = 1243,
        Ct_EEG_F7_FP1 = 1444,
        Ct_EEG_FP1_FP2 = 1445,
        Ct_EEG_F7_F3 = 1447,
        Ct_EEG_F3_Fz = 1448,
        Ct_EEG_Fz_F4 = 1449,
        Ct_EEG_F4_F8 = 1450,
        Ct_EEG_M1_T3 = 1451,
        Ct_EEG_T3_C3 = 1452,
        Ct_EEG_C3_Cz = 1453,
        Ct_EEG_Cz_C4 = 1454,
        Ct_EEG_C4_T4 = 1455,
        Ct_EEG_T4_M2 = 1456,
        Ct_EEG_T5_P3 = 1457,
        Ct_EEG_P3_Pz = 1458,
        Ct_EEG_Pz_P4 = 1459,
        Ct_EEG_P4_T6 = 1460,
        Ct_EEG_O1_O2 = 1462,
        Ct_EEG_O2_T6 = 1461,
        Ct_EEG_M1 = 1256,
        Ct_EEG_M2 = 1257,
        Ct_EEG_Nz = 1259,
        Ct_EEG_Avg = 1263,
        Ct_EEG_Av1 = 1264,
        Ct_EEG_Av2 = 1265,
        Ct_EEG_Ref = 1258,
        Ct_EEG_Gnd = 1267,
        Ct_EEG_CSD = 1465,
        Ct_EEG_Laplacian = 1471,
        Ct_EEG_RefAdjusted = 1472,
        /// <summary>
        /// The extended electrode codes run 1401–1437 with 1420 unused. On the Ch_ side, names
        /// ending in an odd number map to 81–97 and those ending in an even number to 101–117.
        /// Ct_EEG_POz = 1418 and Ct_EEG_AFz = 1419 sit in this block, but their Ch_ partners are 71
        /// and 72.
        /// </summary>
        Ct_EEG_AF3 = 1401,
        Ct_EEG_F1 = 1402,
        Ct_EEG_F5 = 1403,
        Ct_EEG_FC1 = 1404,
        Ct_EEG_FC5 = 1405,
        Ct_EEG_C1 = 1406,
        Ct_EEG_C5 = 1407,
        Ct_EEG_CP1 = 1408,
        Ct_EEG_CP5 = 1409,
        Ct_EEG_P1 = 1410,
        Ct_EEG_P5 = 1411,
        Ct_EEG_PO3 = 1412,
        Ct_EEG_PO5 = 1413,
        Ct_EEG_PO7 = 1414,
        Ct_EEG_CB1 = 1415,
        Ct_EEG_AF7 = 1416,
        Ct_EEG_FT9 = 1417,
        Ct_EEG_POz = 1418,
        Ct_EEG_AFz = 1419,
        Ct_EEG_AF4 = 1421,
        Ct_EEG_F2 = 1422,
        Ct_EEG_F6 = 1423,
        Ct_EEG_FC2 = 1424,
        Ct_EEG_FC6 = 1425,
        Ct_EEG_C2 = 1426,
        Ct_EEG_C6 = 1427,
        Ct_EEG_CP2 = 1428,
        Ct_EEG_CP6 = 1429,
        Ct_EEG_P2 = 1430,
        Ct_EEG_P6 = 1431,
        Ct_EEG_PO6 = 1432,
        Ct_EEG_PO4 = 1433,
        Ct_EEG_PO8 = 1434,
        Ct_EEG_CB2 = 1435,
        Ct_EEG_AF8 = 1436,
        Ct_EEG_FT10 = 1437,
        /// <summary>
        /// The raw Fz/Pz codes are reversed between families: Fz is 1269 here but 120 on the Ch_
        /// side, and Pz is 1268 here but 136 there.
        /// </summary>
        Ct_EEG_Fz_raw = 1269,
        Ct_EEG_Pz_raw = 1268,

        Ct_Position_Body = 1134,
        Ct_Position_Sleep = 1135,

        Ct_EOG_Unknown = 1136,
        Ct_EOG_L = 1137,
        Ct_EOG_R = 1138,

        Ct_Effort = 1139,
        Ct_Effort_Thorax = 1140,
        Ct_Effort_Abdomen = 1141,

        Ct_Stage = 1142,
        Ct_Stage_Environment = 1143,
        Ct_Stage_Sub = 1145,
        Ct_Stage_Sleep = 1146,

        Ct_Video_Video = 1144,
        Ct_Video_Image = 1466,

        Ct_ICG = 1180,
        Ct_ICG_CardiacOutput = 1191,
        Ct_ICG_ACI = 1181,
        Ct_ICG_StrokeVolume = 1182,
        Ct_ICG_TFC = 1183,
        Ct_ICG_SVR = 1184,
        Ct_ICG_VET = 1185,
        Ct_ICG_PEP = 1186,
        Ct_ICG_STR = 1187,
        Ct_ICG_SVRI = 1188,
        Ct_ICG_TFCI = 1189,
        Ct_ICG_CardiacIndex = 1190,

        Ct_Light = 1245,
        Ct_MCG = 1246,
        Ct_MEG = 1247,
        Ct_ERG = 1248,

        Ct_Angle = 1249,
        Ct_Mass = 1250,
        Ct_Duration = 1251,
        Ct_Volume = 1252,
        Ct_Area = 1253,
        Ct_Distance = 1254,
        Ct_Percentage = 1255,

        Ct_Stimulation_Type = 1270,
        Ct_Stimulation_Frequency = 1271,
        Ct_Stimulation_Intensity = 1272,

        Ct_NeuroFeedback_Score = 1467,
        Ct_NeuroFeedback_Score2 = 1468,
        Ct_NeuroFeedback_Threshold = 1469,
        Ct_NeuroFeedback_Threshold2 = 1470,

        /// <summary>
        /// The generic numbered codes equal 1300 plus their number; for example, Ct_Ch17 = 1317 and
        /// Ct_Ch40 = 1340. No Ch_ member carries these suffixes.
        /// </summary>
        Ct_Ch01 = 1301,
        Ct_Ch02 = 1302,
        Ct_Ch03 = 1303,
        Ct_Ch04 = 1304,
        Ct_Ch05 = 1305,
        Ct_Ch06 = 1306,
        Ct_Ch07 = 1307,
        Ct_Ch08 = 1308,
        Ct_Ch09 = 1309,
        Ct_Ch10 = 1310,
        Ct_Ch11 = 1311,
        Ct_Ch12 = 1312,
        Ct_Ch13 = 1313,
        Ct_Ch14 = 1314,
        Ct_Ch15 = 1315,
        Ct_Ch16 = 1316,
        Ct_Ch17 = 1317,
        Ct_Ch18 = 1318,
        Ct_Ch19 = 1319,
        Ct_Ch20 = 1320,
        Ct_Ch21 = 1321,
        Ct_Ch22 = 1322,
        Ct_Ch23 = 1323,
        Ct_Ch24 = 1324,
        Ct_Ch25 = 1325,
        Ct_Ch26 = 1326,
        Ct_Ch27 = 1327,
        Ct_Ch28 = 1328,
        Ct_Ch29 = 1329,
        Ct_Ch30 = 1330,
        Ct_Ch31 = 1331,
        Ct_Ch32 = 1332,
        Ct_Ch33 = 1333,
        Ct_Ch34 = 1334,
        Ct_Ch35 = 1335,
        Ct_Ch36 = 1336,
        Ct_Ch37 = 1337,
        Ct_Ch38 = 1338,
        Ct_Ch39 = 1339,
        Ct_Ch40 = 1340,

        /// <summary>
        /// The Ch_ family starts here, and its values restart at small numbers for every group. The
        /// value 1 alone is named by Ch_ECG, Ch_PPG_1, Ch_Breathing, Ch_RR, Ch_SPO2 and many
        /// others, which all compare equal.
        /// </summary>
        Ch_ECG = 1,
        Ch_ECG_I = 2,
        Ch_ECG_II = 3,
        Ch_ECG_III = 4,
        Ch_ECG_aVF = 5,
        Ch_ECG_aVL = 6,
        Ch_ECG_aVR = 7,
        Ch_ECG_V1 = 8,
        Ch_ECG_V2 = 9,
        Ch_ECG_V3 = 10,
        Ch_ECG_V4 = 11,
        Ch_ECG_V5 = 12,
        Ch_ECG_V6 = 13,
        Ch_ECG_RA = 14,
        Ch_ECG_LA = 15,
        Ch_ECG_RL = 16,
        Ch_ECG_LL = 17,

        /// <summary>
        /// Ch_PVR through Ch_PVR_4 take 4–7, and Ch_PPG_4 is pushed to 8. The PPG codes therefore
        /// are not 1–4.
        /// </summary>
        Ch_PPG_1 = 1,
        Ch_PPG_2 = 2,
        Ch_PPG_3 = 3,
        Ch_PPG_4 = 8,
        Ch_PVR = 4,
        Ch_PVR_2 = 5,
        Ch_PVR_3 = 6,
        Ch_PVR_4 = 7,

        Ch_Breathing = 1,

        Ch_RR = 1,
        Ch_RRAverage = 2,
        Ch_RR1 = 1,
        Ch_QT = 12,

        /// <summary>
        /// Ch_EMG_3 and Ch_EMG_Chin are both 4, and Ch_EMG_4 and Ch_EMG_Chin2 are both 5. The
        /// pairing differs from the Ct_ side, where Ct_EMG_4 aliases Ct_EMG_Chin. Ch_EMG_3 also has
        /// no Ct_EMG_3 partner.
        /// </summary>
        Ch_EMG_Unknown = 1,
        Ch_EMG_1 = 2,
        Ch_EMG_2 = 3,
        Ch_EMG_3 = 4,
        Ch_EMG_4 = 5,
        Ch_EMG_Chin = 4,
        Ch_EMG_Chin2 = 5,
        Ch_EMG_LegLeft = 6,
        Ch_EMG_LegRight = 7,
        Ch_EMG_ArmLeft = 8,
        Ch_EMG_ArmRight = 9,
        Ch_EMG_Back = 10,
        Ch_EMG_Chest = 11,
        Ch_EMG_Abdomen = 12,

        Ch_SPO2 = 1,
        Ch_SPO2_2 = 2,
        Ch_SPO2_3 = 3,
        Ch_SPO2_PCO2 = 4,
        Ch_SPO2_FSPO2 = 5,
        Ch_SPO2_FiO2 = 6,
        Ch_SPO2_SAO2 = 7,
        Ch_SPO2_xSPO2 = 8,

        /// <summary>
        /// The heart-rate codes skip 3 and 4, so the fetal values are 5 and 6.
        /// </summary>
        Ch_HR_HeartRate = 1,
        Ch_HR_HeartRateAverage = 2,
        Ch_HR_FHR = 5,
        Ch_HR_FHR_2 = 6,

        /// <summary>
        /// Ch_RespWave_Rate = 7 equals Ch_Resp_Rate, and the Therm/Pressure value 17 equals
        /// Ch_Resp_RSA. These names are therefore interchangeable as values.
        /// </summary>
        Ch_RespWave = 1,
        Ch_RespWave_Rate = 7,
        Ch_RespWave_Therm = 16,
        Ch_RespWave_Pressure = 17,
        Ch_RespWave_Imp = 18,
        Ch_RespWave_CalcImp = 19,

        Ch_Resp = 1,
        Ch_Resp_InspTime = 2,
        Ch_Resp_ExpTime = 3,
        Ch_Resp_InspTidalVolume = 4,
        Ch_Resp_ExpTidalVolume = 5,
        Ch_Resp_IERatio = 6,
        Ch_Resp_Rate = 7,
        Ch_Resp_Pressure = 8,
        Ch_Resp_MeanPressure = 9,
        Ch_Resp_Leaks = 10,
        Ch_Resp_TidalVolume = 11,
        Ch_Resp_InspVolumeMinute = 12,
        Ch_Resp_ExpVolumeMinute = 13,
        Ch_Resp_ExpiratoryPositivePressure = 14,
        Ch_Resp_MinuteVentilation = 15,
        Ch_Resp_EffortBeltPhase = 16,
        Ch_Resp_RSA = 17,

        Ch_Events = 1,
        Ch_Events_ECG = 2,
        Ch_Events_Sleep = 3,
        Ch_Events_EEG = 4,

        Ch_Temperature = 1,
        Ch_Temperature_Skin = 2,
        Ch_Temperature_Recta = 3,

        Ch_Speed = 1,

        Ch_Force = 1,
        /// <summary>
        /// Ch_Acceleration is the only member with value 0. It is what default(DTChType) and any
        /// unassigned field of this type read as.
        /// </summary>
        Ch_Acceleration = 0,
        Ch_Acceleration_X = 1,
        Ch_Acceleration_Y = 2,
        Ch_Acceleration_Z = 3,

        Ch_BP = 1,
        Ch_BP_Sys = 2,
        Ch_BP_Dia = 3,
        Ch_BP_Sys2 = 4,
        Ch_BP_Dia2 = 5,
        Ch_BP_Cuff = 6,
        Ch_BP_Cuff2 = 7,
        /// <summary>
        /// The BP codes use 8–9 for the calculated pair, 10–12 for set three and 14–16 for set
        /// four. The value 13 is left unused.
        /// </summary>
        Ch_BP_Sys3 = 10,
        Ch_BP_Dia3 = 11,
        Ch_BP_Cuff3 = 12,
        Ch_BP_Sys4 = 14,
        Ch_BP_Dia4 = 15,
        Ch_BP_Cuff4 = 16,
        Ch_BP_SysCalc = 8,
        Ch_BP_DiaCalc = 9,

        Ch_Altitude = 1,

        Ch_Power = 1,
        Ch_RPMCadence = 1,

        Ch_GPS_Latitude = 1,
        Ch_GPS_Longitude = 2,
        Ch_GPS_Distance = 3,

        Ch_Voltage = 1,
        Ch_Resistance = 1,
        Ch_ElectricCurrent = 1,

        Ch_Sound = 1,
        /// <summary>
        /// The snore codes 21 and 22 break from the value 1 shared by Ch_Sound and Ch_Decibels.
        /// They are the only Ch_ values in that range.
        /// </summary>
        Ch_Sound_Snore_Mic = 21,
        Ch_Sound_Snore_Resp = 22,
        Ch_Decibels = 1,

        Ch_Weather = 1,
        Ch_Price = 1,
        Ch_VO2 = 1,
        Ch_Calories = 1,
        Ch_Strides = 1,

        Ch_DopplerWave = 1,
        Ch_DopplerData = 1,
        Ch_Doppler = 1,
        Ch_BioImp_Z = 1,
        Ch_BioImp_R = 2,
        Ch_BioImp_X = 3,
        Ch_DopplerSound = 1,
        Ch_Frequency = 1,

        Ch_Segment = 1,
        /// <summary>
        /// Ch_TestType = 3 is grouped with the segment codes here, while its Ct_ partner 1262 lies
        /// far from Ct_Segment = 1068.
        /// </summary>
        Ch_SegmentMode = 2,
        Ch_TestType = 3,

        Ch_Battery = 1,
        Ch_Tocodynamometer = 1,
        Ch_EWS = 1,
        /// <summary>
        /// Ch_EWS2 has no Ct_ partner.
        /// </summary>
        Ch_EWS2 = 2,

        /// <summary>
        /// The parameter codes live in 10017–11475. They cannot collide with the small Ch_ values
        /// or with any Ct_ value, unlike most Ch_ groups.
        /// </summary>
        Ch_Param_HRV_SDNN = 10017,
        Ch_Param_HRV_VLF = 10020,
        Ch_Param_HRV_LF = 10021,
        Ch_Param_HRV_HF = 10022,
        Ch_Param_HRV_TP = 10031,
        Ch_Param_HRV_LF_HF = 10426,
        Ch_Param_HRV_RelaxationIndex = 10345,

        Ch_Param_Spectrogram = 10095,

        Ch_Param_ECG_QRS = 10049,
        Ch_Param_ECG_STInterval = 10047,
        Ch_Param_ECG_STSegment = 10048,
        Ch_Param_ECG_STElevation = 11391,
        Ch_Param_ECG_STDelta = 11392,
        Ch_Param_ECG_QTcInterval = 11390,
        Ch_Param_ECG_PRInterval = 10045,
        Ch_Param_ECG_PRSegment = 10046,

        Ch_Param_SleepQuality = 11475,

        Ch_NeuroFeedback_Score = 1,
        Ch_NeuroFeedback_Score2 = 2,
        Ch_NeuroFeedback_Threshold = 3,
        Ch_NeuroFeedback_Threshold2 = 4,

        /// <summary>
        /// Ch_EEG values run 1–42 for single electrodes, then 63–75 for references and derived
        /// montages, 81–117 for extended electrodes, 120 and 136 for raw channels, and 203–243 for
        /// bipolar pairs.
        /// </summary>
        Ch_EEG_Unknown = 1,
        Ch_EEG_1 = 2,
        Ch_EEG_2 = 3,
        Ch_EEG_3 = 4,
        Ch_EEG_4 = 5,
        Ch_EEG_5 = 6,
        Ch_EEG_6 = 7,
        Ch_EEG_7 = 8,
        Ch_EEG_8 = 9,
        Ch_EEG_E1 = 10,
        Ch_EEG_E2 = 11,
        Ch_EEG_FP1 = 12,
        Ch_EEG_F3 = 13,
        Ch_EEG_C3 = 14,
        Ch_EEG_P3 = 15,
        Ch_EEG_O1 = 16,
        Ch_EEG_F7 = 17,
        Ch_EEG_T3 = 18,
        Ch_EEG_T5 = 19,
        Ch_EEG_Fz = 20,
        Ch_EEG_FCz = 21,
        Ch_EEG_CP3 = 22,
        Ch_EEG_FC3 = 23,
        Ch_EEG_TP7 = 24,
        Ch_EEG_FPz = 25,
        Ch_EEG_FT7 = 26,
        Ch_EEG_FP2 = 27,
        Ch_EEG_F4 = 28,
        Ch_EEG_C4 = 29,
        Ch_EEG_P4 = 30,
        Ch_EEG_O2 = 31,
        Ch_EEG_F8 = 32,
        Ch_EEG_T4 = 33,
        Ch_EEG_T6 = 34,
        Ch_EEG_Cz = 35,
        Ch_EEG_Pz = 36,
        Ch_EEG_CPz = 37,
        Ch_EEG_CP4 = 38,
        Ch_EEG_FC4 = 39,
        Ch_EEG_TP8 = 40,
        Ch_EEG_Oz = 41,
        Ch_EEG_FT8 = 42,
        /// <summary>
        /// The values 225 and 240 are unused in this bipolar range. Ch_EEG_O1_O2 = 241 and
        /// Ch_EEG_O2_T6 = 242 are in the opposite order from their Ct_ partners, 1462 and 1461.
        /// </summary>
        Ch_EEG_FP1_F7 = 203,
        Ch_EEG_F7_T3 = 204,
        Ch_EEG_T3_T5 = 205,
        Ch_EEG_T5_O1 = 206,
        Ch_EEG_FP1_F3 = 207,
        Ch_EEG_F3_C3 = 208,
        Ch_EEG_C3_P3 = 209,
        Ch_EEG_P3_O1 = 210,
        Ch_EEG_FP1_Fz = 211,
        Ch_EEG_Fz_Cz = 212,
        Ch_EEG_Cz_Pz = 213,
        Ch_EEG_Pz_O1 = 214,
        Ch_EEG_Pz_O2 = 243,
        Ch_EEG_FP2_F4 = 215,
        Ch_EEG_F4_C4 = 216,
        Ch_EEG_C4_P4 = 217,
        Ch_EEG_P4_O2 = 218,
        Ch_EEG_FP2_F8 = 219,
        Ch_EEG_F8_T4 = 220,
        Ch_EEG_T4_T6 = 221,
        Ch_EEG_T6_O2 = 222,
        Ch_EEG_F7_FP1 = 223,
        Ch_EEG_FP1_FP2 = 224,
        Ch_EEG_F7_F3 = 226,
        Ch_EEG_F3_Fz = 227,
        Ch_EEG_Fz_F4 = 228,
        Ch_EEG_F4_F8 = 229,
        Ch_EEG_M1_T3 = 230,
        Ch_EEG_T3_C3 = 231,
        Ch_EEG_C3_Cz = 232,
        Ch_EEG_Cz_C4 = 233,
        Ch_EEG_C4_T4 = 234,
        Ch_EEG_T4_M2 = 235,
        Ch_EEG_T5_P3 = 236,
        Ch_EEG_P3_Pz = 237,
        Ch_EEG_Pz_P4 = 238,
        Ch_EEG_P4_T6 = 239,
        Ch_EEG_O1_O2 = 241,
        Ch_EEG_O2_T6 = 242,
        Ch_EEG_M1 = 63,
        Ch_EEG_M2 = 64,
        Ch_EEG_Nz = 66,
        Ch_EEG_Avg = 67,
        Ch_EEG_Av1 = 68,
        Ch_EEG_Av2 = 69,
        Ch_EEG_Ref = 65,
        Ch_EEG_Gnd = 70,
        Ch_EEG_CSD = 73,
        Ch_EEG_Laplacian = 74,
        Ch_EEG_RefAdjusted = 75,
        Ch_EEG_AF3 = 81,
        Ch_EEG_F1 = 82,
        Ch_EEG_F5 = 83,
        Ch_EEG_FC1 = 84,
        Ch_EEG_FC5 = 85,
        Ch_EEG_C1 = 86,
        Ch_EEG_C5 = 87,
        Ch_EEG_CP1 = 88,
        Ch_EEG_CP5 = 89,
        Ch_EEG_P1 = 90,
        Ch_EEG_P5 = 91,
        Ch_EEG_PO3 = 92,
        Ch_EEG_PO5 = 93,
        Ch_EEG_PO7 = 94,
        Ch_EEG_CB1 = 95,
        Ch_EEG_AF7 = 96,
        Ch_EEG_FT9 = 97,
        Ch_EEG_AFz = 72,
        Ch_EEG_POz = 71,
        Ch_EEG_AF4 = 101,
        Ch_EEG_F2 = 102,
        Ch_EEG_F6 = 103,
        Ch_EEG_FC2 = 104,
        Ch_EEG_FC6 = 105,
        Ch_EEG_C2 = 106,
        Ch_EEG_C6 = 107,
        Ch_EEG_CP2 = 108,
        Ch_EEG_CP6 = 109,
        Ch_EEG_P2 = 110,
        Ch_EEG_P6 = 111,
        Ch_EEG_PO6 = 112,
        Ch_EEG_PO4 = 113,
        Ch_EEG_PO8 = 114,
        Ch_EEG_CB2 = 115,
        Ch_EEG_AF8 = 116,
        Ch_EEG_FT10 = 117,
        Ch_EEG_Fz_raw = 120,
        Ch_EEG_Pz_raw = 136,

        /// <summary>
        /// Like most small groups, the position, EOG, effort, stage and video codes each restart at
        /// 1. Their first members all share a value with Ch_ECG.
        /// </summary>
        Ch_Position_Body = 1,
        Ch_Position_Sleep = 2,

        Ch_EOG_Unknown = 1,
        Ch_EOG_L = 2,
        Ch_EOG_R = 3,

        Ch_Effort = 1,
        Ch_Effort_Thorax = 2,
        Ch_Effort_Abdomen = 3,

        Ch_Stage = 1,
        Ch_Stage_Environment = 2,
        Ch_Stage_Sub = 3,
        Ch_Stage_Sleep = 4,

        Ch_Video_Video = 1,
        Ch_Video_Image = 2,

        Ch_ICG = 1,
        Ch_ICG_CardiacOutput = 2,
        Ch_ICG_ACI = 3,
        Ch_ICG_StrokeVolume = 4,
        Ch_ICG_TFC = 5,
        Ch_ICG_SVR = 6,
        Ch_ICG_VET = 7,
        Ch_ICG_PEP = 8,
        Ch_ICG_STR = 9,
        Ch_ICG_SVRI = 10,
        Ch_ICG_TFCI = 11,
        Ch_ICG_CardiacIndex = 12,

        /// <summary>
        /// Each of these single-member groups is value 1 and thus equal to every other Ch_ value of
        /// 1.
        /// </summary>
        Ch_Light = 1,
        Ch_MCG = 1,
        Ch_MEG = 1,
        Ch_ERG = 1,

        Ch_Angle = 1,
        Ch_Mass = 1,
        Ch_Duration = 1,
        Ch_Volume = 1,
        Ch_Area = 1,
        Ch_Distance = 1,
        Ch_Percentage = 1,

        /// <summary>
        /// The stimulation codes start at 2, so no Ch_Stimulation member uses 1.
        /// </summary>
        Ch_Stimulation_Type = 2,
        Ch_Stimulation_Frequency = 3,
        Ch_Stimulation_Intensity = 4,
    }
}
