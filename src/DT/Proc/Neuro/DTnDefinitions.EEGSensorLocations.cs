/*
 * Maps integer EEG channel codes to 3-D sensor positions and to 2-D drawing positions.
 * GetEEGSensorLocations builds a keyed table of head coordinates on its first call and caches it
 * in EEGSensorLocations, so every later call shares that table. GetEEGSensorLocation normalises
 * the code with DTDefinitions.CheckChType1. For a code that has a table entry, or that falls in
 * the 203–243 block, it folds the code onto a table key and scales that entry into a DSPointValue.
 * For any other code it falls back to the pixel layout from GetEEGSensorPixLocation and converts
 * it with GetEEGSensorPixToMetersPoint.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Proc.Neuro {
  /// <summary>
  /// DataTools Neuro Definitions  with  couple of functions working with Sensor Locations.
  /// </summary>
  public static partial class DTnDefinitions {
    #region Sensors Locations
    /// <summary>
    /// Returns All EEG Sensor Locations.
    /// </summary>
    /// <returns></returns>
    public static DSHashtable<double[]> GetEEGSensorLocations() {
      // The table is built only once and then reused. Every caller gets the same DSHashtable and
      // the same double arrays. Changing an array through one caller therefore moves that sensor
      // for all later lookups, including the scaled points made by GetEEGSensorLocation.
      if(EEGSensorLocations != null)
        return EEGSensorLocations;

      // Keys are the decimal strings of the channel codes, because lookups use
      // ch_type1.ToString(). Each value is a three-element {x, y, z} array, and
      // GetEEGSensorLocation reads indexes 0 to 2 only. Some codes share coordinates: 65 repeats
      // 21 exactly. Codes 63 and 64 differ from 10 and 11 only in y, at -25 instead of -45.
      EEGSensorLocations = new DSHashtable<double[]> {
        [10.ToString()] = new double[] { -86.1, -45, -68 },
        [11.ToString()] = new double[] { 85.8, -45, -68 },
        [12.ToString()] = new double[] { -29.4, 83.9, -7 },
        [13.ToString()] = new double[] { -50.2, 53.1, 42.2 },
        [14.ToString()] = new double[] { -65.4, -11.6, 64.4 },
        [15.ToString()] = new double[] { -53, -78.8, 55.9 },
        [16.ToString()] = new double[] { -29.4, -112.4, 8.8 },
        [17.ToString()] = new double[] { -70.3, 42.5, -11.4 },
        [18.ToString()] = new double[] { -84.2, -16, -9.3 },
        [19.ToString()] = new double[] { -72.4, -73.5, -2.5 },
        [20.ToString()] = new double[] { 0.3, 58.5, 66.5 },
        [21.ToString()] = new double[] { 0.4, 27.4, 88.7 },
        [22.ToString()] = new double[] { -63.6, -47, 65.6 },
        [23.ToString()] = new double[] { -60.2, 22.7, 55.5 },
        [24.ToString()] = new double[] { -84.8, -46, -7.1 },
        [25.ToString()] = new double[] { 0.1, 88.2, -1.7 },
        [26.ToString()] = new double[] { -80.8, 14.1, -11.1 },
        [27.ToString()] = new double[] { 29.9, 84.9, -7.1 },
        [28.ToString()] = new double[] { 51.8, 54.3, 40.8 },
        [29.ToString()] = new double[] { 67.1, -10.9, 63.6 },
        [30.ToString()] = new double[] { 55.7, -78.6, 56.6 },
        [31.ToString()] = new double[] { 29.8, -112.2, 8.8 },
        [32.ToString()] = new double[] { 73, 44.4, -12 },
        [33.ToString()] = new double[] { 85.1, -15, -9.5 },
        [34.ToString()] = new double[] { 73.1, -73.1, -2.5 },
        [35.ToString()] = new double[] { 0.4, -9.2, 100.2 },
        [36.ToString()] = new double[] { 0.3, -81.1, 82.6 },
        [37.ToString()] = new double[] { 0.4, -47.3, 99.4 },
        [38.ToString()] = new double[] { 66.6, -46.6, 65.6 },
        [39.ToString()] = new double[] { 62.3, 23.7, 55.6 },
        [40.ToString()] = new double[] { 85.5, -45.5, -7.1 },
        [41.ToString()] = new double[] { 0.1, -114.9, 14.7 },
        [42.ToString()] = new double[] { 81.8, 15.4, -11.3 },

        [65.ToString()] = new double[] { 0.4, 27.4, 88.7 },
        [66.ToString()] = new double[] { 0, 86.8, -40 },
        [63.ToString()] = new double[] { -86.1, -25, -68 },
        [64.ToString()] = new double[] { 85.8, -25, -68 },

        [96.ToString()] = new double[] { -54.8, 68.6, -10.6 },
        [81.ToString()] = new double[] { -33.7, 76.8, 21.2 },
        [72.ToString()] = new double[] { 0.2, 80.8, 35.4 },
        [101.ToString()] = new double[] { 35.7, 77.7, 22 },
        [116.ToString()] = new double[] { 55.7, 69.7, -10.8 },
        [83.ToString()] = new double[] { -64.5, 48, 16.9 },
        [82.ToString()] = new double[] { -27.5, 56.9, 60.3 },
        [102.ToString()] = new double[] { 29.5, 57.6, 59.5 },
        [103.ToString()] = new double[] { 67.9, 49.8, 16.4 },
        [97.ToString()] = new double[] { -84.1, 14.6, -50.4 },
        [85.ToString()] = new double[] { -77.2, 18.6, 24.5 },
        [84.ToString()] = new double[] { -34.1, 26, 80 },
        [104.ToString()] = new double[] { 34.8, 26.4, 78.8 },
        [105.ToString()] = new double[] { 79.5, 19.9, 24.4 },
        [117.ToString()] = new double[] { 84.1, 14.4, -50.5 },
        [87.ToString()] = new double[] { -80.3, -13.8, 29.2 },
        [86.ToString()] = new double[] { -36.2, -10, 89.8 },
        [106.ToString()] = new double[] { 37.7, -9.6, 88.4 },
        [107.ToString()] = new double[] { 83.5, -12.8, 29.2 },
        [89.ToString()] = new double[] { -79.6, -46.6, 30.9 },
        [88.ToString()] = new double[] { -35.5, -47.3, 91.3 },
        [108.ToString()] = new double[] { 38.4, -47.1, 90.7 },
        [109.ToString()] = new double[] { 83.3, -46.1, 31.2 },
        [91.ToString()] = new double[] { -67.3, -76.3, 28.4 },
        [90.ToString()] = new double[] { -28.6, -80.5, 75.4 },
        [110.ToString()] = new double[] { 31.9, -80.5, 76.7 },
        [111.ToString()] = new double[] { 67.9, -75.9, 28.1 },
        [95.ToString()] = new double[] { -54.9, -98, -35.5 },
        [94.ToString()] = new double[] { -54.8, -97.5, 2.8 },
        [93.ToString()] = new double[] { -48.4, -99.3, 21.6 },
        [92.ToString()] = new double[] { -36.5, -100.9, 37.2 },
        [71.ToString()] = new double[] { 0.2, -102.2, 50.6 },
        [113.ToString()] = new double[] { 36.8, -100.8, 36.4 },
        [112.ToString()] = new double[] { 49.8, -99.4, 21.7 },
        [114.ToString()] = new double[] { 55.7, -97.6, 2.7 },
        [115.ToString()] = new double[] { 55, -98.1, -35.5 }

      };

      // The freshly filled table is stored in the field and also returned, so the first call and
      // later calls give back the same object.
      return EEGSensorLocations;
    }

    /// <summary>
    /// Returns Sensor Location. 
    /// </summary>
    /// <param name="ch_type1"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static DSPointValue GetEEGSensorLocation(int ch_type1, double value = 0) {
      // From here on, the table lookup, the range test and the remap chain all work on the code
      // returned by CheckChType1, not on the caller's original argument.
      ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);

      // The shared cached table is fetched here, and the first call builds it.
      var locs = GetEEGSensorLocations();
      // The lookup uses the code returned by CheckChType1, before the remapping below. The remap
      // chain runs for codes that already have an entry in the table and for the remapped codes.
      if(locs[ch_type1.ToString()] != null
         || (ch_type1 >= 203 && ch_type1 <= 243 && ch_type1 != 225 && ch_type1 != 240)) {
        // Each code from 203 to 243 except 225 and 240 has its own branch that replaces it with a
        // key present in the table. Several codes fold onto the same key: 203, 223 and 226 all
        // become 17, and 206, 214 and 241 all become 16. Code 230 becomes 63. A code that already
        // has a table entry matches no branch and keeps its value, since every table key is below
        // 203.
        if(ch_type1 == 203)
          ch_type1 = 17;
        else if(ch_type1 == 204)
          ch_type1 = 18;
        else if(ch_type1 == 205)
          ch_type1 = 19;
        else if(ch_type1 == 206)
          ch_type1 = 16;
        else if(ch_type1 == 207)
          ch_type1 = 12;
        else if(ch_type1 == 208)
          ch_type1 = 13;
        else if(ch_type1 == 209)
          ch_type1 = 14;
        else if(ch_type1 == 210)
          ch_type1 = 15;
        else if(ch_type1 == 211)
          ch_type1 = 20;
        else if(ch_type1 == 212)
          ch_type1 = 35;

        else if(ch_type1 == 213)
          ch_type1 = 36;
        else if(ch_type1 == 214)
          ch_type1 = 16;
        else if(ch_type1 == 243)
          ch_type1 = 31;
        else if(ch_type1 == 215)
          ch_type1 = 27;
        else if(ch_type1 == 216)
          ch_type1 = 28;

        else if(ch_type1 == 217)
          ch_type1 = 29;
        else if(ch_type1 == 218)
          ch_type1 = 30;
        else if(ch_type1 == 219)
          ch_type1 = 32;
        else if(ch_type1 == 220)
          ch_type1 = 33;
        else if(ch_type1 == 221)
          ch_type1 = 34;
        else if(ch_type1 == 222)
          ch_type1 = 31;

        else if(ch_type1 == 223)
          ch_type1 = 17;
        else if(ch_type1 == 224)
          ch_type1 = 12;
        else if(ch_type1 == 226)
          ch_type1 = 17;
        else if(ch_type1 == 227)
          ch_type1 = 13;
        else if(ch_type1 == 228)
          ch_type1 = 20;

        else if(ch_type1 == 229)
          ch_type1 = 28;
        else if(ch_type1 == 230)
          ch_type1 = 63;
        else if(ch_type1 == 231)
          ch_type1 = 18;
        else if(ch_type1 == 232)
          ch_type1 = 14;
        else if(ch_type1 == 233)
          ch_type1 = 35;

        else if(ch_type1 == 234)
          ch_type1 = 29;
        else if(ch_type1 == 235)
          ch_type1 = 33;
        else if(ch_type1 == 236)
          ch_type1 = 19;
        else if(ch_type1 == 237)
          ch_type1 = 15;
        else if(ch_type1 == 238)
          ch_type1 = 36;

        else if(ch_type1 == 239)
          ch_type1 = 30;
        else if(ch_type1 == 241)
          ch_type1 = 16;
        else if(ch_type1 == 242)
          ch_type1 = 31;

        // After the remap, every code reaching this line names an existing key: either it had an
        // entry already, or the chain above turned it into one. So loc holds a three-element array
        // here.
        var loc = locs[ch_type1.ToString()];
        // Each axis is scaled separately, y and z are shifted by 10, and all three are divided by
        // 1000. The caller's value becomes the fourth component. Example: 203 maps to 17, which
        // holds {-70.3, 42.5, -11.4}. That gives x = -70.3·0.88/1000 = -0.061864, y = (37.825 +
        // 10)/1000 = 0.047825 and z = (-9.462 + 10)/1000 = 0.000538.
        return new DSPointValue((loc[0] * 0.88 - 0) / 1000.0,
                                (loc[1] * 0.89 + 10) / 1000.0,
                                (loc[2] * 0.83 + 10) / 1000.0, value);
      }
      else {
        // This path handles codes with no table entry that are outside the remapped block, such as
        // 2, 225 or 240. GetEEGSensorPixLocation returns null for codes it does not place, for
        // example 3 to 9, 67 and any unlisted code. Whatever comes back is passed on as is, so the
        // result for those codes depends on GetEEGSensorPixToMetersPoint.
        return GetEEGSensorPixToMetersPoint(GetEEGSensorPixLocation(ch_type1, value));
      }
    }

    /// <summary>
    /// Returns Sensor Pixel Location from Standard Sensor Pixel Locations.
    /// </summary>
    /// <param name="ch_type1"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static DSPointValue GetEEGSensorPixLocation(int ch_type1, double value = 0) {
      // This normalises the code through CheckChType1 the same way GetEEGSensorLocation does. When
      // GetEEGSensorLocation falls back to this method, the code it passes in has already been
      // through CheckChType1 once.
      ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);
      // NOTE: LOCATIONS OF SENSORS RELATED TO TOP LEFT CORNER OF THE PLAYFIELD.
      DSPointValue a = null;
      // The chain gives each known code a fixed point, with the third argument becoming Z. Codes 3
      // to 9 and 67 are set to null explicitly, and any code not listed also leaves a as null. The
      // remapped 2xx codes often reuse the point of the code they fold onto in
      // GetEEGSensorLocation; 224 and 12, for instance, both sit at (70, 28, 90). Codes 63, 64 and
      // 66 get Z = 110 + 50 = 160.
      if(ch_type1 == 2)
        a = new DSPointValue(100, 120, 0);
      else if(ch_type1 == 3)
        a = null;
      else if(ch_type1 == 4)
        a = null;
      else if(ch_type1 == 5)
        a = null;
      else if(ch_type1 == 6)
        a = null;
      else if(ch_type1 == 7)
        a = null;
      else if(ch_type1 == 8)
        a = null;
      else if(ch_type1 == 9)
        a = null;

      else if(ch_type1 == 10)
        a = new DSPointValue(20, 120, 120);
      else if(ch_type1 == 11)
        a = new DSPointValue(180, 120, 120);
      else if(ch_type1 == 12)
        a = new DSPointValue(70, 28, 90);
      else if(ch_type1 == 13)
        a = new DSPointValue(62, 70, 50);
      else if(ch_type1 == 14)
        a = new DSPointValue(60, 120, 45);
      else if(ch_type1 == 15)
        a = new DSPointValue(62, 170, 55);
      else if(ch_type1 == 16)
        a = new DSPointValue(80, 215, 100);
      else if(ch_type1 == 17)
        a = new DSPointValue(33, 60, 100);
      else if(ch_type1 == 18)
        a = new DSPointValue(25, 120, 110);
      else if(ch_type1 == 19)
        a = new DSPointValue(30, 180, 100);

      else if(ch_type1 == 20)
        a = new DSPointValue(100, 70, 38);
      else if(ch_type1 == 21)
        a = new DSPointValue(100, 100, 30);
      else if(ch_type1 == 22)
        a = new DSPointValue(70, 150, 50);
      else if(ch_type1 == 23)
        a = new DSPointValue(70, 100, 45);
      else if(ch_type1 == 24)
        a = new DSPointValue(27, 155, 105);
      else if(ch_type1 == 25)
        a = new DSPointValue(100, 26, 90);
      else if(ch_type1 == 26)
        a = new DSPointValue(27, 95, 105);
      else if(ch_type1 == 27)
        a = new DSPointValue(130, 28, 90);
      else if(ch_type1 == 28)
        a = new DSPointValue(138, 70, 50);
      else if(ch_type1 == 29)
        a = new DSPointValue(140, 120, 45);

      else if(ch_type1 == 30)
        a = new DSPointValue(138, 170, 55);
      else if(ch_type1 == 31)
        a = new DSPointValue(120, 215, 100);
      else if(ch_type1 == 32)
        a = new DSPointValue(167, 60, 100);
      else if(ch_type1 == 33)
        a = new DSPointValue(175, 120, 110);
      else if(ch_type1 == 34)
        a = new DSPointValue(170, 180, 100);
      else if(ch_type1 == 35)
        a = new DSPointValue(100, 120, 30);
      else if(ch_type1 == 36)
        a = new DSPointValue(100, 170, 40);
      else if(ch_type1 == 37)
        a = new DSPointValue(100, 150, 33);
      else if(ch_type1 == 38)
        a = new DSPointValue(130, 150, 50);
      else if(ch_type1 == 39)
        a = new DSPointValue(130, 100, 45);

      else if(ch_type1 == 40)
        a = new DSPointValue(173, 155, 105);
      else if(ch_type1 == 41)
        a = new DSPointValue(100, 215, 110);
      else if(ch_type1 == 42)
        a = new DSPointValue(173, 95, 105);

      else if(ch_type1 == 203)
        a = new DSPointValue(55, 45, 95);
      else if(ch_type1 == 204)
        a = new DSPointValue(30, 100, 100);
      else if(ch_type1 == 205)
        a = new DSPointValue(30, 150, 100);
      else if(ch_type1 == 206)
        a = new DSPointValue(55, 190, 100);
      else if(ch_type1 == 207)
        a = new DSPointValue(62, 45, 70);
      else if(ch_type1 == 208)
        a = new DSPointValue(62, 100, 50);
      else if(ch_type1 == 209)
        a = new DSPointValue(62, 150, 50);
      else if(ch_type1 == 210)
        a = new DSPointValue(62, 190, 55);
      else if(ch_type1 == 211)
        a = new DSPointValue(100, 45, 60);
      else if(ch_type1 == 212)
        a = new DSPointValue(100, 100, 30);

      else if(ch_type1 == 213)
        a = new DSPointValue(100, 150, 20);
      else if(ch_type1 == 214)
        a = new DSPointValue(100, 190, 75);
      else if(ch_type1 == 243)
        a = new DSPointValue(100, 190, 75);
      else if(ch_type1 == 215)
        a = new DSPointValue(138, 45, 70);
      else if(ch_type1 == 216)
        a = new DSPointValue(138, 100, 50);

      else if(ch_type1 == 217)
        a = new DSPointValue(138, 150, 50);
      else if(ch_type1 == 218)
        a = new DSPointValue(138, 190, 55);
      else if(ch_type1 == 219)
        a = new DSPointValue(145, 45, 95);
      else if(ch_type1 == 220)
        a = new DSPointValue(170, 100, 100);
      else if(ch_type1 == 221)
        a = new DSPointValue(170, 150, 100);
      else if(ch_type1 == 222)
        a = new DSPointValue(145, 190, 100);

      else if(ch_type1 == 223)
        a = new DSPointValue(33, 60, 100);
      else if(ch_type1 == 224)
        a = new DSPointValue(70, 28, 90);
      else if(ch_type1 == 226)
        a = new DSPointValue(33, 60, 100);
      else if(ch_type1 == 227)
        a = new DSPointValue(62, 70, 50);
      else if(ch_type1 == 228)
        a = new DSPointValue(100, 70, 38);

      else if(ch_type1 == 229)
        a = new DSPointValue(138, 70, 50);
      else if(ch_type1 == 230)
        a = new DSPointValue(20, 120, 160);
      else if(ch_type1 == 231)
        a = new DSPointValue(25, 120, 110);
      else if(ch_type1 == 232)
        a = new DSPointValue(60, 120, 45);
      else if(ch_type1 == 233)
        a = new DSPointValue(100, 120, 30);

      else if(ch_type1 == 234)
        a = new DSPointValue(140, 120, 45);
      else if(ch_type1 == 235)
        a = new DSPointValue(175, 120, 110);
      else if(ch_type1 == 236)
        a = new DSPointValue(30, 180, 100);
      else if(ch_type1 == 237)
        a = new DSPointValue(62, 170, 55);
      else if(ch_type1 == 238)
        a = new DSPointValue(100, 170, 40);

      else if(ch_type1 == 239)
        a = new DSPointValue(138, 170, 55);
      else if(ch_type1 == 241)
        a = new DSPointValue(80, 215, 100);
      else if(ch_type1 == 242)
        a = new DSPointValue(120, 215, 100);

      else if(ch_type1 == 63)
        a = new DSPointValue(20, 120, 110 + 50.0);
      else if(ch_type1 == 64)
        a = new DSPointValue(180, 120, 110 + 50.0);

      else if(ch_type1 == 65)
        a = new DSPointValue(100, 150, 33);
      else if(ch_type1 == 66)
        a = new DSPointValue(100, 20, 110.0 + 50.0);
      else if(ch_type1 == 67)
        a = null;
      else if(ch_type1 == 68)
        a = new DSPointValue(60, 120, 45);
      else if(ch_type1 == 69)
        a = new DSPointValue(140, 120, 45);

      else if(ch_type1 == 96)
        a = new DSPointValue(53, 35, 90);
      else if(ch_type1 == 81)
        a = new DSPointValue(83, 43, 80);
      else if(ch_type1 == 72)
        a = new DSPointValue(100, 45, 70);
      else if(ch_type1 == 101)
        a = new DSPointValue(117, 43, 80);
      else if(ch_type1 == 116)
        a = new DSPointValue(147, 35, 90);
      else if(ch_type1 == 83)
        a = new DSPointValue(50, 64, 75);
      else if(ch_type1 == 82)
        a = new DSPointValue(82, 68, 45);
      else if(ch_type1 == 102)
        a = new DSPointValue(118, 68, 45);
      else if(ch_type1 == 103)
        a = new DSPointValue(150, 64, 75);

      else if(ch_type1 == 85)
        a = new DSPointValue(40, 89, 75);
      else if(ch_type1 == 84)
        a = new DSPointValue(78, 93, 45);
      else if(ch_type1 == 104)
        a = new DSPointValue(122, 93, 45);
      else if(ch_type1 == 105)
        a = new DSPointValue(160, 89, 75);

      else if(ch_type1 == 87)
        a = new DSPointValue(38, 120, 75);
      else if(ch_type1 == 86)
        a = new DSPointValue(78, 120, 45);
      else if(ch_type1 == 106)
        a = new DSPointValue(122, 120, 45);
      else if(ch_type1 == 107)
        a = new DSPointValue(162, 120, 75);

      else if(ch_type1 == 89)
        a = new DSPointValue(40, 145, 75);
      else if(ch_type1 == 88)
        a = new DSPointValue(78, 143, 45);

      else if(ch_type1 == 108)
        a = new DSPointValue(122, 143, 45);
      else if(ch_type1 == 109)
        a = new DSPointValue(160, 145, 75);

      else if(ch_type1 == 91)
        a = new DSPointValue(50, 175, 80);
      else if(ch_type1 == 90)
        a = new DSPointValue(82, 170, 45);

      else if(ch_type1 == 110)
        a = new DSPointValue(118, 170, 45);
      else if(ch_type1 == 111)
        a = new DSPointValue(150, 175, 80);

      else if(ch_type1 == 95)
        a = new DSPointValue(63, 229, 160);
      else if(ch_type1 == 94)
        a = new DSPointValue(53, 196, 100);
      else if(ch_type1 == 93)
        a = new DSPointValue(68, 191, 100);
      else if(ch_type1 == 92)
        a = new DSPointValue(83, 191, 100);
      else if(ch_type1 == 71)
        a = new DSPointValue(100, 190, 100);

      else if(ch_type1 == 113)
        a = new DSPointValue(117, 191, 100);
      else if(ch_type1 == 112)
        a = new DSPointValue(132, 191, 100);
      else if(ch_type1 == 114)
        a = new DSPointValue(147, 196, 100);
      else if(ch_type1 == 115)
        a = new DSPointValue(137, 229, 160);

      // Only a point that was found gets the value and the Z fallback. An unknown code skips this
      // block and returns null.
      if(a != null) {
        // The caller's value is written into V of the new point, and it defaults to 0.
        a.V = value;
        // When Z is 0, Z is derived from the squared distance to (100, 120), scaled so that a
        // distance of 100 gives 80. For example, a point at (0, 120) gives 80 · (10000 / 10000) =
        // 80. Of the listed points, only code 2 has Z 0, and it sits exactly at (100, 120), so the
        // formula leaves its Z at 0.
        if(a.Z == 0)
          a.Z = 80 * (((100 - a.X) * (100 - a.X) + (120 - a.Y) * (120 - a.Y)) / 10000);
      }
      // A new DSPointValue is created on each call, so callers may change the returned point
      // freely. The result is null for any code without a pixel entry.
      return a;
    }
    #endregion

  }
}
