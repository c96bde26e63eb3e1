/*
 * Reads and writes the acquisition hardware configuration, which is kept as string properties, and
 * turns it into typed option objects held as session attributes and back again. Load reads a
 * primary device under the key prefix HW_ and a secondary device under HW2_ through the mode-aware
 * LoadHardwareOptions overload. LoadHardwareOptions1 then builds the bike, photic, camera, GPS,
 * blood-pressure and doppler options. Save runs the same path in reverse: it takes the option
 * objects back out of the session and writes each field under the key it was read from. The
 * session attribute names and property key names are the contract between the two directions, so a
 * key renamed on one side must be renamed on the other.
 */
using System;

namespace GALRALIX.DT.Lib2.Base
{
    /// <summary>
    /// Settings object bound to the session context of the UI context it is built from. Every
    /// property read or write and every session attribute goes through GetAppContext(), which this
    /// class calls without defining, so it comes from DTObjectBase.
    /// </summary>
    public class DTSettings : DTObjectBase
    {
        /// <summary>
        /// A null context is passed to the base as null rather than handed to DSUIContextHelper, so
        /// the base receives either the session context derived from c or nothing.
        /// </summary>
        public DTSettings(GALRALIX.Lib.Ctrl.IDSContext c) : base((c != null) ? GALRALIX.Lib.Ctrl.DSUIContextHelper.GetDSSessionContext(c) : null)
        {
        }
        /// <summary>
        /// Holds no resources of its own and only forwards to DTObjectBase, so any disposal work
        /// happens in the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shorthand factory. Each call creates a new instance rather than returning a shared one.
        /// </summary>
        public static DTSettings G(GALRALIX.Lib.Ctrl.IDSContext c)
        {
            return new DTSettings(c);
        }


        /// <summary>
        /// Every setting in this class is written through this one method, under the fixed section
        /// REGKEY with an empty second argument, so the key k alone tells values apart; for
        /// example, the primary device type is stored under k = HW_TYPE.
        /// </summary>
        public void SetPropString(string k, string s)
        {
            GetAppContext().SetPropString("REGKEY", "", k, s, -1);
        }
        /// <summary>
        /// Read counterpart of SetPropString, using the same REGKEY section. Callers rely on
        /// default_value for first-run values, and several of them pass an empty string or null as
        /// that default.
        /// </summary>
        public string GetPropString(string k, string default_value)
        {
            return GetAppContext().GetPropString("REGKEY", "", k, default_value);
        }

        /// <summary>
        /// Alias for LoadHardwareOptions; every path through it returns 1.
        /// </summary>
        public int Load()
        {
            return LoadHardwareOptions();
        }
        /// <summary>
        /// Rebuilds the two collection options and all peripheral options from stored properties
        /// and publishes them as session attributes, which SaveHardwareOptions later reads back
        /// under the same names.
        /// </summary>
        public int LoadHardwareOptions()
        {
            // Passed as the connection-type default for both devices. Because it is not negative,
            // it also keeps the overload from falling back to 23.
            int lastConnectionTypeUsed = 4;
            // The type is first read from HW_TYPE, the key SaveHardwareOptions writes for mode 1
            // (the HW_ prefix plus TYPE). A missing key gives the default string 0, which
            // GetHWType casts straight to the enum.
            GALRALIX.DT.Lib1.DO.Collect.DTHWType hwType = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("HW_TYPE", "0"), 0));

            // Enum values compare by their underlying integers, so a stored code of zero or below
            // counts as not configured and triggers the fallback key.
            if (hwType <= 0)
            {
                // Fallback to the unprefixed HWTYPE key. Its default, 85, is the same literal that
                // the BluetoothLEBelt branch of SaveHardwareOptions writes as a type code.
                hwType = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("HWTYPE", "85"), 0));
            }

            // If both keys give a non-positive code, the primary device is forced to
            // BluetoothLEBelt, so the primary option is never built from a non-positive type.
            if (hwType <= 0)
            {
                hwType = GALRALIX.DT.Lib1.DO.Collect.DTHWType.BluetoothLEBelt;
            }

            // Starts as null so the overload creates a fresh object of the class the type needs.
            // For mode 1 the overload's last branch catches any type no earlier branch matched, so
            // the primary option returned here is never null.
            GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase collectOpt = null;
            collectOpt = LoadHardwareOptions(1, hwType, collectOpt, lastConnectionTypeUsed);
            // Stored under DTDOCollectOpt, the attribute SaveHardwareOptions reads for mode 1. It
            // replaces any object stored there before.
            GetAppContext().SetSessionAttribute("DTDOCollectOpt", collectOpt);

            // Unlike the primary type, this one gets no fallback key and no forced default, so
            // whatever code HW2_TYPE holds (0 when absent) goes straight to the overload.
            GALRALIX.DT.Lib1.DO.Collect.DTHWType hwType2 = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("HW2_TYPE", "0"), 0));

            // With mode 2, the overload builds an object only when hwType equals one of its device
            // types; otherwise the null passed in is returned, which leaves the secondary
            // attribute null.
            GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase collectOpt2 = null;
            collectOpt2 = LoadHardwareOptions(2, hwType2, collectOpt2, lastConnectionTypeUsed);
            // SaveHardwareOptions treats a null DTDOCollectOptSecondary as no secondary device and
            // writes HW2_TYPE = 0 for it.
            GetAppContext().SetSessionAttribute("DTDOCollectOptSecondary", collectOpt2);

            // Peripheral devices use their own unprefixed keys, such as BIKE_HWTYPE and
            // CAMERA_HWTYPE, and their own session attributes, separate from the two collection
            // options.
            LoadHardwareOptions1();

            // The result is fixed at 1. Nothing in this method maps a problem in the property or
            // session calls to another code.
            return 1;
        }


        /// <summary>
        /// Fills a device-specific option object for one device slot. A mode of 2 selects the HW2_
        /// key prefix and any other value selects HW_. opt is reused only when it already has the
        /// class the device type needs; otherwise it is replaced, and the possibly new object is
        /// returned. Every field is read as text and converted, so absent keys take the literal
        /// defaults written in each branch.
        /// </summary>
        public GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase LoadHardwareOptions(int mode, GALRALIX.DT.Lib1.DO.Collect.DTHWType hwType, GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase opt, int defaultConnectionType = -1)
        {
            // Any negative value, including the parameter default of -1, becomes 23. Load passes
            // 4, so this does not apply to calls from Load.
            if (defaultConnectionType < 0)
            {
                defaultConnectionType = 23;
            }

            // Key prefix for this slot: with mode 2, DURATION is read as HW2_DURATION, and with
            // mode 1 as HW_DURATION.
            String modeString = "HW_";
            if (mode == 2)
                modeString = "HW2_";

            // Moves a value from an older key to the current one. The concatenation gives
            // HW_HW_FILTERINGPOWER (or HW2_HW_FILTERINGPOWER); a non-empty value there is copied
            // to HW_POWERFILTER, and the old key is then blanked so later loads skip this block.
            // The ?? keeps the comparison valid when the read returns null.
            if ((GetPropString(modeString + "HW_FILTERINGPOWER", "") ?? "") != "")
            {
                // The copy has to come before the blanking write below; in the other order the
                // value would be lost before it was moved.
                SetPropString(modeString + "POWERFILTER", GetPropString(modeString + "HW_FILTERINGPOWER", "") ?? "");
                SetPropString(modeString + "HW_FILTERINGPOWER", "");
            }

            // Each branch checks the device type, makes sure opt has the matching class, and reads
            // that device's keys. Keys shared by all devices (TEST, DURATION, ECG_HPF,
            // POWERFILTER) carry no device name, while device keys embed it, for example
            // HW_HW5_COM for the HW5 port in mode 1.
            if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW5)
            {
                // The suffix is always empty for this device, so its keys read as
                // HW_HW5_CONNECTIONTYPE, HW_HW5_COM and so on, matching what the HW5 save branch
                // writes.
                String hwTypeKeySufix = ""; 
                // A null opt, or one of another class, is replaced by a new HW5 object, so a
                // change of device type drops the old object's field values instead of casting it.
                // The casts that follow therefore cannot fail.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5();

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).DataTransferType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DataTransferType", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_CONNECTIONTYPE", (defaultConnectionType).ToString()), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_COM", "1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_FREQUENCY", "200"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).channels = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_CHANNELS", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).SubDeviceType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_SUBDEVICETYPE", "1"), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).commPortDtrRts = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_COM_DTR_RTS", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).commPortHandshake = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_COM_HANDSHAKE", "0"), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).DataType = (GALRALIX.Lib.Utils.DSDataType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW5" + hwTypeKeySufix + "_DataType", "25"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).ECG_HPF = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "ECG_HPF", "2"), 0);

                // The stored POWERFILTER value always wins. The app setting PowerFilter60Hz only
                // picks the default used when the key is absent: 1 when the setting is above zero,
                // 0 otherwise. The HW9, HW10 and HW6 branches use the same rule.
                if (GetAppSettingInt("PowerFilter60Hz") > 0)
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "1"), 0);
                } else
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "0"), 0);
                }
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW7)
            {
                // HW7 sets DataTransferType to 0 instead of reading it, and reads its connection
                // type with its own default of 2 rather than defaultConnectionType.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7();

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).DataTransferType = 0;
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW7_CONNECTIONTYPE", "2"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW7_FREQUENCY", "200"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).DataType = (GALRALIX.Lib.Utils.DSDataType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW7_DataType", "25"), 0);
            } 
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW7T)
            {
                // HW7T reads the same fields as HW7 but from keys that carry HW7T, such as
                // HW_HW7T_FREQUENCY, so the two devices keep separate stored settings apart from
                // the shared TEST and DURATION.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T();

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).DataTransferType = 0;
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW7T_CONNECTIONTYPE", "2"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW7T_FREQUENCY", "200"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).DataType = (GALRALIX.Lib.Utils.DSDataType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW7T_DataType", "25"), 0);
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW3)
            {
                // HW3 reads only test, connection type, duration and COM port. It has no frequency
                // or data type keys.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3();

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3)opt).DataTransferType = 0;
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW3_CONNECTIONTYPE", "2"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW3_COM", "1"), 0);
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW4 || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW4T|| hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10T)
            {
                // The suffix stays empty for all three types handled here, so HW4, HW4T and HW10T
                // share the HW4 keys, except for the connection block that HW10T reads from
                // HW10-named keys.
                String hwTypeKeySufix = "";
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW4)
                {
                    // Each of the three types gets its own option class, but all fields are then
                    // set through a cast to the HW4 class, so HW4T and HW10T options have to be
                    // assignable to it or the casts throw.
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4();
                    hwTypeKeySufix = "";
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW4T)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4T)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4T();
                    hwTypeKeySufix = "";
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10T)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10T)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10T();
                    hwTypeKeySufix = "";
                }

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "61"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).DataTransferType = 0;
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);

                // HW10T reads its connection settings from HW10-named keys and defaults its
                // connection type to 0, unlike the default of 2 that HW4 and HW4T use.
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10T) { 
                    // keyPrefix equals modeString, so in mode 1 the HW10T keys read as
                    // HW_HW10_CONNECTIONTYPE and so on. The COM port falls back to the HW4 port:
                    // if HW_HW10_COM is missing and HW_HW4_COM is 3, commPort becomes 3; if both
                    // are missing, it becomes 1.
                    String keyPrefix = modeString;
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(keyPrefix + "HW10" + hwTypeKeySufix + "_CONNECTIONTYPE", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(keyPrefix + "HW10" + hwTypeKeySufix + "_COM", GetPropString(modeString + "HW4" + hwTypeKeySufix + "_COM", "1")), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_address = GetPropString(keyPrefix+"HW10" + hwTypeKeySufix + "_wifi_ip_address", "");
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_port = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(keyPrefix + "HW10" + hwTypeKeySufix + "_wifi_ip_port", "2226"), 0);
                } else
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW4" + hwTypeKeySufix + "_CONNECTIONTYPE", "2"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW4" + hwTypeKeySufix + "_COM", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_address = GetPropString(modeString + "HW4" + hwTypeKeySufix + "_wifi_ip_address", "");
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_port = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW4" + hwTypeKeySufix + "_wifi_ip_port", "2226"), 0);
                }

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).cbLowCurrent = GALRALIX.Lib.Utils.DSConvert.ToBool(GetPropString(modeString + "HW4" + hwTypeKeySufix + "_LowCurrent", "0"));                
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).cbForehead = GALRALIX.Lib.Utils.DSConvert.ToBool(GetPropString(modeString + "HW4" + hwTypeKeySufix + "_Forehead", "0"));                
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).cbBioimpedanceElectrodes = GALRALIX.Lib.Utils.DSConvert.ToBool(GetPropString(modeString + "HW4" + hwTypeKeySufix + "_BioimpedanceElectrodes", "0"));                
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).ModuleAvailability = GetPropString(modeString + "HW4" + hwTypeKeySufix + "_ModuleAvailability", "");
            }
            else if ((hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9A)
                || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket)
                || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9S2)
                || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9E)
                || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9S3)
                || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9N))
            {
                // One option class per HW9-family type, picked by separate if statements. Because
                // hwType holds one value and the enclosing test admits only these six, exactly one
                // of them runs. All later fields are set through DTDOCollectOptHW9Base, so every
                // one of these classes, ServerQSocket included, must be assignable to it.
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9A)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9A)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9A();
                }
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9S2)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S2();
                }
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9E)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9E();
                }
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9S3)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9S3();
                }
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9N)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9N();
                }
                // ServerQSocket is handled with the HW9 family because the common fields are set
                // through the HW9 base class; its own channel fields are read in the separate
                // block further down.
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket();
                }

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "62"), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).DataTransferType = 0;

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                
                // ServerQSocket reads a device serial and channel switches from HW9_ch keys. It
                // never reads connection type, COM port, frequency or module availability, which
                // the other HW9 types read in the else path.
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket)
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).DeviceSN = GetPropString(modeString + "HW9_DEVICESN", "");
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chPPG = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chPPG", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chSPO2 = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chSPO2", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chResp = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chRESP", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chTemperature = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chTEMPERATURE", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chHRCalc = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chHRCalc", "1"), 0);

                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chBP = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chBP", "19"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEWS = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chEWS", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chCoSv = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chCoSv", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chBattery = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chBATTERY", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chAccelerometer = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chACCELEROMETER", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chGPS = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chGPS", "1"), 0);
                    
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEventsCalc = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chEventsCalc", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chECGEvents = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chECGEVENTS", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chHRV = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chHRV", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chQRS = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chQRS", "0"), 0);

                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEEG = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chEEG", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEMG = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chEMG", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chSleep = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chSLEEP", "0"), 0);
                }
                else
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_CONNECTIONTYPE", (defaultConnectionType).ToString()), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_COM", "1"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).commPortDtrRts = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_COM_DTR_RTS", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).commPortHandshake = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_COM_HANDSHAKE", "0"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).chRespType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chRespType", "18"), 0);


                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_FREQUENCY", "200"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).soundLevel = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_SOUND_LEVEL", "2"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).wifi_ip_address = GetPropString(modeString + "HW9_wifi_ip_address", "");
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).wifi_ip_port = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_wifi_ip_port", "2226"), 0);


                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ModuleAvailability = GetPropString(modeString + "HW9_ModuleAvailability", "");

                    // HW9N reads HW9_FREQUENCY again with a default of 500. With no stored key its
                    // frequency ends at 500, while the other HW9 types get 200; with a stored
                    // value both reads give the same result.
                    if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9N)
                    {
                        ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_FREQUENCY", "500"), 0);
                        ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).chEEGType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW9_chEEGType", "0"), 0);
                        ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).IsWireless = 0;
                        ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).IsSDCard = 0;

                        // The wireless and SD-card flags come from substrings of
                        // ModuleAvailability: for example, WIFI,EEG64 sets IsWireless to 1,
                        // IsSDCard to 2 and, below, chEEG to 64. A null ModuleAvailability makes
                        // each ?. comparison false, so both flags stay 0. The match is
                        // case-sensitive and accepts the text anywhere in the string.
                        if ((((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ModuleAvailability?.IndexOf("WIFI") >= 0)
                            || (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ModuleAvailability?.IndexOf("GSM") >= 0)
                            || (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ModuleAvailability?.IndexOf("SDCard") >= 0))
                        { 
                            ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).IsWireless = 1;
                            ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).IsSDCard = 2;
                        }

                        ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).chEEG = 21;
                        // chEEG is always set for HW9N: 21 by default and 64 when EEG64 appears in
                        // ModuleAvailability. For this type no stored HW9_chEEG key is read.
                        if (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ModuleAvailability?.IndexOf("EEG64") >= 0)
                        { 
                            ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).chEEG = 64;
                        }
                    }
                }
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ECG_HPF = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "ECG_HPF", "2"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).EEG_HPF = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "EEG_HPF", "5"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).EEG_LPF = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "EEG_LPF", "2"), 0);
                // The filter settings just above, and this POWERFILTER read, run for every
                // HW9-family type, ServerQSocket included, after the type-specific block. The
                // power filter default follows PowerFilter60Hz as in the HW5 branch.
                if (GetAppSettingInt("PowerFilter60Hz") > 0)
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "1"), 0);
                }
                else
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "0"), 0);
                }
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW8)
            {
                // HW8 reads DataTransferType from storage, unlike most devices here. Its COM port
                // defaults to 0 and its data type to 21, both different from the defaults most
                // other devices use.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).DataTransferType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DataTransferType", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW8_COM", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).DataType = (GALRALIX.Lib.Utils.DSDataType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW8_DataType", "21"),
                    0);


                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW8_FREQUENCY", "200"), 0);
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerDB)
            {
                // ServerDB has no stored connection type; it is always set to DBServer. chRROnly
                // is true only when the stored text is exactly 1, so any other value, including an
                // empty one, gives false.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB)opt).DataTransferType = 0;
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB)opt).ConnectionType = GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType.DBServer;
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB)opt).chRROnly = ((GetPropString(modeString + "HWREMOTE_RRDATAONLY", "0") == "1") ? true : false);
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.MegaECG)
            {
                // MegaECG, Zephyr and BluetoothLEBelt read only test, duration and sub-device
                // type, plus a COM port for the first two, each from its own key name such as
                // HW_MEGA_COM.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG();

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "MEGA_COM", "1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG)opt).SubDeviceType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "MEGA_SUBDEVICETYPE", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Zephyr)
            {
                // Zephyr keeps its port and sub-device type under ZEPHYR_ keys, so its values are
                // independent of MegaECG even though the fields have the same names.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr();

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "ZEPHYR_COM", "1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr)opt).SubDeviceType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "ZEPHYR_SUBDEVICETYPE", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
            }
            else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.BluetoothLEBelt)
            {
                // BluetoothLEBelt is also the type Load forces for the primary device when both
                // type keys give a non-positive code, so a fresh store can end up in this branch.
                if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWBluetoothLEBelt)))
                    opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWBluetoothLEBelt();

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWBluetoothLEBelt)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWBluetoothLEBelt)opt).SubDeviceType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "BLUETOOTHLEHR_SUBDEVICETYPE", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWBluetoothLEBelt)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
            }
            else if ((hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10A)|| (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10C))
            {
                // HW10A and HW10C both use HW10 keys with an empty suffix. They differ only in
                // option class and in the connection-type default: 0 for HW10C, 2 for HW10A.
                String hwTypeKeySufix = "";
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10C)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10C();
                    hwTypeKeySufix = "";
                } else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10A)
                {
                    // HW10A gets the base HW10 class and HW10C its own. All fields are then set
                    // through the HW10 class, so HW10C options must be assignable to it.
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10();
                    hwTypeKeySufix = "";
                }

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).DataTransferType = 0;

                // Both paths read DEVICETYPE1 with a default of 3. UpdateDeviceTypeCh is called
                // only after DEVICETYPE1, sub-device type and the COM fields are set, and before
                // chRespType and ModuleAvailability are read, so it runs on an object that already
                // holds the stored device type.
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10C)
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).DeviceType1 = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_DEVICETYPE1", "3"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_CONNECTIONTYPE", "0"), 0);
                }
                else {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).DeviceType1 = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_DEVICETYPE1", "3"), 0);
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_CONNECTIONTYPE", "2"), 0);
                }

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_COM", "1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).wifi_ip_address = GetPropString(modeString + "HW10" + hwTypeKeySufix + "_wifi_ip_address", "");
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).wifi_ip_port = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_wifi_ip_port", "2226"), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_FREQUENCY", "200"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).channels = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_CHANNELS", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).DataType = (GALRALIX.Lib.Utils.DSDataType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_DataType", "25"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).ECG_HPF = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "ECG_HPF", "2"), 0);
                // Same POWERFILTER rule as the HW5 branch: the app setting only chooses the
                // default, and a stored value wins.
                if (GetAppSettingInt("PowerFilter60Hz") > 0)
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "1"), 0);
                }
                else
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "0"), 0);
                }

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).SubDeviceType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_SUBDEVICETYPE", "1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).soundLevel = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_SOUND_LEVEL", "2"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).commPortDtrRts = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_COM_DTR_RTS", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).commPortHandshake = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_COM_HANDSHAKE", "0"), 0);


                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).UpdateDeviceTypeCh();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).chRespType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW10" + hwTypeKeySufix + "_chRespType", "18"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).ModuleAvailability = GetPropString(modeString + "HW10" + hwTypeKeySufix + "_ModuleAvailability", "");
            }
            else if ((mode == 1) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6A) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6E) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6C) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6D) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6T))
            {
                // The last branch handles the HW6 family and, for mode 1, any type that no earlier
                // branch matched; such a type falls to the else below and gets an HW6A object. For
                // mode 2, an unmatched type skips every branch and opt is returned unchanged.
                String hwTypeKeySufix = "";
                // The suffix letter goes after HW6 in the key names: HW6E in mode 1 reads
                // HW_HW6E_COM, while HW6A reads HW_HW6_COM.
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6E)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6E)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6E();
                    hwTypeKeySufix = "E";
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6C)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6C)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6C();
                    hwTypeKeySufix = "C";
                }
                else if  (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6D)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6D)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6D();
                    hwTypeKeySufix = "D";
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6T)
                {
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6T)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6T();
                    hwTypeKeySufix = "T";
                }
                else
                {
                    // Reached for HW6A and, in mode 1, for any unmatched type, so an unrecognized
                    // primary type is loaded as an HW6A object with the unsuffixed HW6 keys.
                    if ((opt == null) || (!(opt is GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6A)))
                        opt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6A();
                    hwTypeKeySufix = "";
                }
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).test = (GALRALIX.DT.Lib1.DO.DTTestType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "TEST", "3"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).DataTransferType = 0;
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).duration = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "DURATION", "300"), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).ConnectionType = (GALRALIX.DT.Lib1.DO.Collect.DTHWConnectionType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_CONNECTIONTYPE", (defaultConnectionType).ToString()), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_COM", "1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).frequency = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_FREQUENCY", "200"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).channels = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_CHANNELS", "0"), 0);

                // Only HW6A uses the data type default of 31. An unmatched primary type builds an
                // HW6A object but still gets the default of 25, because this test checks hwType
                // and not the object's class.
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6A)
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).DataType = (GALRALIX.Lib.Utils.DSDataType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_DataType", "31"), 0);
                else
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).DataType = (GALRALIX.Lib.Utils.DSDataType)GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_DataType", "25"), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).ECG_HPF = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "ECG_HPF", "2"), 0);

                // Same POWERFILTER rule as the other branches: the app setting PowerFilter60Hz
                // only picks the default.
                if (GetAppSettingInt("PowerFilter60Hz") > 0)
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "1"), 0);
                }
                else
                {
                    ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).PowerFilter = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "POWERFILTER", "0"), 0);
                }

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).SubDeviceType = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_SUBDEVICETYPE", "1"), 0);

                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).commPortDtrRts = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_COM_DTR_RTS", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).commPortHandshake = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString(modeString + "HW6" + hwTypeKeySufix + "_COM_HANDSHAKE", "0"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).ModuleAvailability = GetPropString(modeString + "HW6" + hwTypeKeySufix + "_ModuleAvailability", "");
            }
            
            // For mode 2 with an unmatched type and a null argument, this returns null. In every
            // other case it returns an object whose class matches the branch taken.
            return opt;
        }

        /// <summary>
        /// Loads each peripheral device from its own unprefixed type key and stores one option
        /// object, or null, per session attribute. SaveHardwareOptions1 is the matching save half.
        /// </summary>
        public int LoadHardwareOptions1()
        {
            // Non-positive codes are replaced by Unknown; an option object is created only when
            // the code equals one of the bike types tested below.
            GALRALIX.DT.Lib1.DO.Collect.DTHWType bikeType = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BIKE_HWTYPE", "0"), 0));
            if (bikeType <= 0)
                bikeType = GALRALIX.DT.Lib1.DO.Collect.DTHWType.Unknown;

            GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptBase bikeOpt = null;
            // Each bike class carries only a COM port, read from the shared BIKE_COM key, so
            // switching bike model keeps the same port.
            if (bikeType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_Monark)
            {
                bikeOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptMonark();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptMonark)bikeOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BIKE_COM", "1"), 0);
            }
            else if (bikeType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_LodeBike)
            {
                bikeOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptLode();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptLode)bikeOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BIKE_COM", "1"), 0);
            }
            else if (bikeType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_LodeTreadmill)
            {
                bikeOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptLodeTreadmill();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptLodeTreadmill)bikeOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BIKE_COM", "1"), 0);
            }
            else if (bikeType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_Daum)
            {
                bikeOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptDaum();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptDaum)bikeOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BIKE_COM", "1"), 0);
            }
            // Null means no bike. SaveHardwareOptions1 then writes BIKE_HWTYPE = 0.
            GetAppContext().SetSessionAttribute("DTDOBikeCollectOpt", bikeOpt);


            // Photic devices follow the same pattern: the type comes from PHOTIC_HWTYPE and the
            // port from the shared PHOTIC_COM.
            GALRALIX.DT.Lib1.DO.Collect.DTHWType photicType = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("PHOTIC_HWTYPE", "0"), 0));
            if (photicType <= 0)
                photicType = GALRALIX.DT.Lib1.DO.Collect.DTHWType.Unknown;

            GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptBase photicOpt = null;
            if (photicType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Photic_PH22A)
            {
                photicOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptPH22A();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptPH22A)photicOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("PHOTIC_COM", "1"), 0);
            }
            // This is a separate if rather than an else-if, but photicType holds one value, so at
            // most one of the two photic checks assigns photicOpt.
            if (photicType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Photic_LifeLines)
            {
                photicOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptLifeLines();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptLifeLines)photicOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("PHOTIC_COM", "1"), 0);
            }
            // Null when the stored type matched neither photic device.
            GetAppContext().SetSessionAttribute("DTDOPhoticCollectOpt", photicOpt);


            // The camera option is created only for Camera_Generic; every other code leaves the
            // attribute null.
            GALRALIX.DT.Lib1.DO.Collect.DTHWType cameraType = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("CAMERA_HWTYPE", "0"), 0));
            if (cameraType <= 0)
                cameraType = GALRALIX.DT.Lib1.DO.Collect.DTHWType.Unknown;

            GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOptBase cameraOpt = null;
            if (cameraType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Camera_Generic)
            {
                // Numeric camera fields default to -1 and text fields to null.
                // SaveHardwareOptions1 writes null text fields as empty strings, so after a save
                // and load a missing device name reads back as an empty string rather than null.
                cameraOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).FrameRate = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("CAMERA_FrameRate", "-1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).Height = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("CAMERA_Height", "-1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).Width = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("CAMERA_Width", "-1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).KnownVideoProfileID = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("CAMERA_KnownVideoProfileID", "-1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).VideoEncodingQualityID = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("CAMERA_VideoEncodingQualityID", "-1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).AudioEncodingQualityID = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("CAMERA_AudioEncodingQualityID", "-1"), 0);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceName = GetPropString("CAMERA_DeviceName", null);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).VideoDeviceId = GetPropString("CAMERA_VideoDeviceId", null);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).AudioDeviceId = GetPropString("CAMERA_AudioDeviceId", null);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).AudioDeviceName = GetPropString("CAMERA_AudioDeviceName", null);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceUri = GetPropString("CAMERA_DeviceUri", null);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceUri_Username = GetPropString("CAMERA_DeviceUri_Username", null);
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceUri_Password = GetPropString("CAMERA_DeviceUri_Password", null);
            }
            // Null when no generic camera is configured.
            GetAppContext().SetSessionAttribute("DTDOCameraCollectOpt", cameraOpt);


            // The default 322 is the same literal SaveHardwareOptions1 writes for a GPS option, so
            // a store without this key is read exactly as if a GPS option had been saved.
            GALRALIX.DT.Lib1.DO.Collect.DTHWType gpsType = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("GPS_HWTYPE", "322"), 0));
            if (gpsType <= 0)
                gpsType = GALRALIX.DT.Lib1.DO.Collect.DTHWType.Unknown;

            GALRALIX.DT.Lib1.DO.Collect.DTDOGPSCollectOptBase gpsOpt = null;
            // The GPS option holds no fields beyond its type; a null attribute means no GPS.
            if (gpsType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.GPS)
            {
                gpsOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOGPSCollectOpt();
            }
            GetAppContext().SetSessionAttribute("DTDOGPSCollectOpt", gpsOpt);


            // Blood-pressure devices use BLOODPRESSURE_HWTYPE for the type and a shared
            // BLOODPRESSURE_COM key for the port, whichever model is chosen.
            GALRALIX.DT.Lib1.DO.Collect.DTHWType bpType = GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BLOODPRESSURE_HWTYPE", "0"), 0));
            if (bpType <= 0)
                bpType = GALRALIX.DT.Lib1.DO.Collect.DTHWType.Unknown;

            GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptBase bpOpt = null;
            // Only two models produce an option object; any other code leaves bpOpt null.
            if (bpType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.BP_AND)
            {
                bpOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptANDUA767();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptANDUA767)bpOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BLOODPRESSURE_COM", "1"), 0);
            }
            else if (bpType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.BP_Yahorng)
            {
                bpOpt = new GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptYahorng();
                ((GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptYahorng)bpOpt).commPort = GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("BLOODPRESSURE_COM", "1"), 0);
            }
            GetAppContext().SetSessionAttribute("DTDOBloodPressureCollectOpt", bpOpt);


            GetHWType(GALRALIX.Lib.Utils.DSConvert.ToInt(GetPropString("DOPPLER_HWTYPE", "0"), 0));
            GALRALIX.DT.Lib1.DO.Collect.DTDODopplerCollectOptBase dopplerOpt = null;
            GetAppContext().SetSessionAttribute("DTDODopplerCollectOpt", dopplerOpt);

            // Returns 1 on every path.
            return 1;
        }


        /// <summary>
        /// Alias for SaveHardwareOptions; it passes that method's result through unchanged.
        /// </summary>
        public int Save()
        {
            return SaveHardwareOptions();
        }
        /// <summary>
        /// Writes back the two collection options and then the peripherals. It returns -1 without
        /// writing anything, peripherals included, when both collection attributes are null;
        /// otherwise it returns 1.
        /// </summary>
        public int SaveHardwareOptions()
        {
            // The attributes are cast directly, so an object of another type stored under these
            // names throws InvalidCastException instead of being skipped. A null attribute casts
            // to null.
            GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase collectOpt = (GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOpt");
            GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase collectOpt2 = (GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCollectOptSecondary");

            // Only the case where both are missing stops the save; one missing option is handled
            // below.
            if ((collectOpt == null) && (collectOpt2 == null))
                return -1;


            // Called even when only the secondary option exists. The overload's null check then
            // makes this a no-op, so the stored primary settings stay as they were.
            SaveHardwareOptions(1, collectOpt);
            // A missing secondary option is saved as HW2_TYPE = 0, which Load reads back as type 0
            // and hands to the overload with mode 2.
            if (collectOpt2 != null)
                SaveHardwareOptions(2, collectOpt2);
            else
                SetPropString("HW2_TYPE", "0");

            // Peripherals are saved only when at least one collection option existed, because the
            // -1 return above skips this call.
            SaveHardwareOptions1();
            return 1;
        }


        /// <summary>
        /// Saves one option object under the HW_ or HW2_ prefix, picking the branch from
        /// opt.DeviceType rather than from the stored type. Each branch writes TYPE first and then
        /// the fields under the keys the load overload reads. A null opt, or a device type with no
        /// branch, writes nothing and still returns 1.
        /// </summary>
        public int SaveHardwareOptions(int mode, GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptBase opt)
        {
            if (opt != null)
            {
                String modeString = "HW_";
                if (mode == 2)
                    modeString = "HW2_";

                // The branch is chosen from the object's own DeviceType, and the casts below
                // assume opt's class matches that type; a mismatch throws InvalidCastException.
                GALRALIX.DT.Lib1.DO.Collect.DTHWType hwType = opt.DeviceType;
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW5)
                {
                    // Empty suffix, so the keys match the HW5 load branch: HW_HW5_COM,
                    // HW_HW5_FREQUENCY and so on.
                    String hwTypeKeySufix = ""; 


                    // TYPE is written from the enum's integer value, which Load casts back through
                    // GetHWType, so the device type round-trips as long as the enum values do not
                    // change.
                    SetPropString(modeString + "TYPE", ((int)hwType).ToString());
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());

                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", (opt.DataTransferType).ToString());
                    // POWERFILTER and ECG_HPF are device-neutral keys under the prefix, so their
                    // values carry over to whichever device type is loaded next.
                    SetPropString(modeString + "POWERFILTER", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).PowerFilter.ToString());
                    SetPropString(modeString + "ECG_HPF", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).ECG_HPF.ToString());

                    // Connection type is stored as its integer value, matching the integer cast
                    // used on load.
                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).commPort.ToString());
                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_FREQUENCY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).frequency.ToString());
                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_CHANNELS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).channels.ToString());
                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_DataType", ((int)((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).DataType).ToString());
                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_SUBDEVICETYPE", (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).SubDeviceType).ToString());

                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_COM_DTR_RTS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).commPortDtrRts.ToString());
                    SetPropString(modeString + "HW5" + hwTypeKeySufix + "_COM_HANDSHAKE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW5)opt).commPortHandshake.ToString());
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10A || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10C)
                {
                    // HW10A and HW10C share every key, so saving one overwrites the stored
                    // settings the other would read.
                    String hwTypeKeySufix = "";

                    SetPropString(modeString + "TYPE", ((int)hwType).ToString());
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    // DataTransferType is written as 0 whatever the object holds, matching the
                    // load branches that set it to 0 without reading it.
                    SetPropString(modeString + "DataTransferType", "0");

                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_DEVICETYPE1", (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).DeviceType1).ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).commPort.ToString());
                    // Null text is stored as an empty string, which is also the load default for
                    // this key.
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_wifi_ip_address", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).wifi_ip_address ?? "");
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_wifi_ip_port", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).wifi_ip_port.ToString());

                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_FREQUENCY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).frequency.ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_CHANNELS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).channels.ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_DataType", ((int)((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).DataType).ToString());
                    SetPropString(modeString + "POWERFILTER", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).PowerFilter.ToString());
                    SetPropString(modeString + "ECG_HPF", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).ECG_HPF.ToString());


                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_SUBDEVICETYPE", (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).SubDeviceType).ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_SOUND_LEVEL", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).soundLevel.ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_COM_DTR_RTS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).commPortDtrRts.ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_COM_HANDSHAKE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).commPortHandshake.ToString());

                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_chRespType", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW10)opt).chRespType.ToString());
                    SetPropString(modeString + "HW10" + hwTypeKeySufix + "_ModuleAvailability", opt.ModuleAvailability??"");
                }
                else if ((hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6A) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6C) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6D) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6E) || (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6T))
                {
                    // The suffix letters have to match those chosen in the HW6 load branch;
                    // otherwise a saved HW6E setting would land under keys that the load does not
                    // read.
                    String hwTypeKeySufix = "";
                    if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6E)
                    {
                        hwTypeKeySufix = "E";
                    } else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6C)
                    {
                        hwTypeKeySufix = "C";
                    } else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6D)
                    {
                        hwTypeKeySufix = "D";
                    } else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW6T) {
                        hwTypeKeySufix = "T";
                    }
                    else
                    {
                        hwTypeKeySufix = "";
                    }

                    // TYPE comes from the enum value, so an HW6 type leads back to the same load
                    // branch and suffix.
                    SetPropString(modeString + "TYPE", ((int)hwType).ToString());
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", "0");

                    // These two shared keys are written for HW6 as for HW5 and HW10, so switching
                    // among those devices keeps the filter choices.
                    SetPropString(modeString + "POWERFILTER", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).PowerFilter.ToString());
                    SetPropString(modeString + "ECG_HPF", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).ECG_HPF.ToString());

                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).commPort.ToString());
                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_FREQUENCY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).frequency.ToString());
                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_CHANNELS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).channels.ToString());
                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_DataType", ((int)((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).DataType).ToString());
                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_SUBDEVICETYPE", (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).SubDeviceType).ToString());

                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_COM_DTR_RTS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).commPortDtrRts.ToString());
                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_COM_HANDSHAKE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW6Base)opt).commPortHandshake.ToString());
                    SetPropString(modeString + "HW6" + hwTypeKeySufix + "_ModuleAvailability", opt.ModuleAvailability ?? "");
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW7)
                {
                    // HW7 writes its type as the literal 42, while the HW5, HW10, HW6, HW4 and HW9
                    // family branches write the enum value. The literals here and in the HW7T,
                    // HW3, HW8, ServerDB, MegaECG, Zephyr and BluetoothLEBelt branches must stay
                    // equal to the codes GetHWType casts back to those types.
                    SetPropString(modeString + "TYPE", "42");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", "0");

                    // Keys carry HW7, as on load, so HW7 and HW7T settings stay apart.
                    SetPropString(modeString + "HW7_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                    SetPropString(modeString + "HW7_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).commPort.ToString());
                    SetPropString(modeString + "HW7_FREQUENCY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).frequency.ToString());
                    SetPropString(modeString + "HW7_CHANNELS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).channels.ToString());
                    SetPropString(modeString + "HW7_DataType", ((int)((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7)opt).DataType).ToString());
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW7T)
                {
                    // Literal type code for HW7T; it has to equal the enum value that loads back
                    // as HW7T.
                    SetPropString(modeString + "TYPE", "105");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", "0");

                    SetPropString(modeString + "HW7T_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                    SetPropString(modeString + "HW7T_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).commPort.ToString());
                    SetPropString(modeString + "HW7T_FREQUENCY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).frequency.ToString());
                    SetPropString(modeString + "HW7T_CHANNELS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).channels.ToString());
                    SetPropString(modeString + "HW7T_DataType", ((int)((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW7T)opt).DataType).ToString());
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW3)
                {
                    // HW3 stores only type, duration, test, data transfer type, connection type
                    // and port, the same set its load branch reads.
                    SetPropString(modeString + "TYPE", "39");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", "0");

                    SetPropString(modeString + "HW3_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                    SetPropString(modeString + "HW3_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW3)opt).commPort.ToString());
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW4 || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW4T || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10T)
                {
                    // Empty suffix, so HW4 and HW4T write HW_HW4_ keys. HW10T writes its
                    // connection block under HW_HW10_ keys but its module availability and flags
                    // under HW4 keys, matching how the load branch reads them.
                    String hwTypeKeySufix = "";
                    

                    SetPropString(modeString + "TYPE", ((int)hwType).ToString());
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", "0");

                    // Only the connection, port and network fields are split by device; everything
                    // after this block is written under HW4 keys for all three types.
                    if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW10T)
                    {
                        SetPropString(modeString + "HW10" + hwTypeKeySufix + "_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                        SetPropString(modeString + "HW10" + hwTypeKeySufix + "_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).commPort.ToString());
                        SetPropString(modeString + "HW10" + hwTypeKeySufix + "_wifi_ip_address", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_address ?? "");
                        SetPropString(modeString + "HW10" + hwTypeKeySufix + "_wifi_ip_port", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_port.ToString());
                    } else { 
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).commPort.ToString());
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_wifi_ip_address", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_address ?? "");
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_wifi_ip_port", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).wifi_ip_port.ToString());
                    }

                    SetPropString(modeString + "HW4" + hwTypeKeySufix + "_ModuleAvailability", opt.ModuleAvailability ?? "");


                    // Booleans are stored as the text 1 or 0, which the load side parses back with
                    // DSConvert.ToBool.
                    if (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).cbLowCurrent)
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_LowCurrent", "1");
                    else
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_LowCurrent", "0");

                    if (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).cbForehead)
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_Forehead", "1");
                    else
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_Forehead", "0");

                    if (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW4)opt).cbBioimpedanceElectrodes)
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_BioimpedanceElectrodes", "1");
                    else
                        SetPropString(modeString + "HW4" + hwTypeKeySufix + "_BioimpedanceElectrodes", "0");
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9A || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9S2 || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9E || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9S3 || hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9N)
                {
                    // The whole HW9 family, ServerQSocket included, stores test, duration,
                    // connection type and filter settings under the shared HW9_ and prefix keys.
                    SetPropString(modeString + "TYPE", ((int)hwType).ToString());
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", "0");

                    // Written for ServerQSocket too, although its load path does not read
                    // HW9_CONNECTIONTYPE.
                    SetPropString(modeString + "HW9_CONNECTIONTYPE", ((int)opt.ConnectionType).ToString());
                    SetPropString(modeString + "POWERFILTER", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).PowerFilter.ToString());
                    SetPropString(modeString + "ECG_HPF", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).ECG_HPF.ToString());
                    SetPropString(modeString + "EEG_HPF", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).EEG_HPF.ToString());
                    SetPropString(modeString + "EEG_LPF", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).EEG_LPF.ToString());

                    // ServerQSocket writes its serial and channel switches. It does not write the
                    // COM, frequency or module keys the other HW9 types use, so those stored
                    // values are left as they were.
                    if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerQSocket)
                    {
                        SetPropString(modeString + "HW9_DEVICESN", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).DeviceSN ?? "");
                        SetPropString(modeString + "HW9_chPPG", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chPPG.ToString());
                        SetPropString(modeString + "HW9_chSPO2", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chSPO2.ToString());
                        SetPropString(modeString + "HW9_chRESP", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chResp.ToString());
                        SetPropString(modeString + "HW9_chBP", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chBP.ToString());
                        SetPropString(modeString + "HW9_chHRCalc", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chHRCalc.ToString());
                        SetPropString(modeString + "HW9_chEWS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEWS.ToString());
                        SetPropString(modeString + "HW9_chCoSv", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chCoSv.ToString());
                        SetPropString(modeString + "HW9_chTEMPERATURE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chTemperature.ToString());
                        SetPropString(modeString + "HW9_chBATTERY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chBattery.ToString());
                        SetPropString(modeString + "HW9_chACCELEROMETER", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chAccelerometer.ToString());
                        SetPropString(modeString + "HW9_chGPS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chGPS.ToString());
                        SetPropString(modeString + "HW9_chEventsCalc", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEventsCalc.ToString());
                        SetPropString(modeString + "HW9_chECGEVENTS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chECGEvents.ToString());
                        SetPropString(modeString + "HW9_chHRV", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chHRV.ToString());
                        SetPropString(modeString + "HW9_chQRS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chQRS.ToString());
                        SetPropString(modeString + "HW9_chEEG", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEEG.ToString());
                        SetPropString(modeString + "HW9_chEMG", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chEMG.ToString());
                        SetPropString(modeString + "HW9_chSLEEP", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerQSocket)opt).chSleep.ToString());
                    } else { 
                        // Non-socket HW9 types write port, handshake, network, response type,
                        // frequency, data type, sound level and module settings.
                        SetPropString(modeString + "HW9_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).commPort.ToString());
                        SetPropString(modeString + "HW9_COM_DTR_RTS", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).commPortDtrRts.ToString());
                        SetPropString(modeString + "HW9_COM_HANDSHAKE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).commPortHandshake.ToString());
                        SetPropString(modeString + "HW9_wifi_ip_address", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).wifi_ip_address ?? "");
                        SetPropString(modeString + "HW9_wifi_ip_port", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).wifi_ip_port.ToString());

                        SetPropString(modeString + "HW9_chRespType", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).chRespType.ToString());

                        SetPropString(modeString + "HW9_FREQUENCY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).frequency.ToString());
                        SetPropString(modeString + "HW9_DataType", ((int)((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).DataType).ToString());
                        SetPropString(modeString + "HW9_SOUND_LEVEL", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).soundLevel.ToString());

                        SetPropString(modeString + "HW9_ModuleAvailability", opt.ModuleAvailability ?? "");

                        // chEEGType is written only for HW9N, the only type whose load reads it.
                        if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW9N)
                        {
                            SetPropString(modeString + "HW9_chEEGType", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW9Base)opt).chEEGType.ToString());
                        }
                    }
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.HW8)
                {
                    // HW8 writes DataTransferType from the object, the one branch here besides HW5
                    // that does, matching its load branch, which reads the value back.
                    SetPropString(modeString + "TYPE", "43");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", (opt.DataTransferType).ToString());

                    SetPropString(modeString + "HW8_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).commPort.ToString());
                    SetPropString(modeString + "HW8_FREQUENCY", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).frequency.ToString());
                    SetPropString(modeString + "HW8_DataType", ((int)((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHW8)opt).DataType).ToString());
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.ServerDB)
                {
                    // ServerDB stores only the RR-only flag beyond the common fields; its
                    // connection type is fixed on load and is not saved.
                    SetPropString(modeString + "TYPE", "97");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());
                    SetPropString(modeString + "DataTransferType", "0");

                    // The flag is written as 1 or 0, and load treats only the exact text 1 as
                    // true.
                    if (((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptServerDB)opt).chRROnly)
                        SetPropString(modeString + "HWREMOTE_RRDATAONLY", "1"); 
                    else
                        SetPropString(modeString + "HWREMOTE_RRDATAONLY", "0"); 

                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.MegaECG)
                {
                    // MegaECG, Zephyr and BluetoothLEBelt write no DataTransferType key; their
                    // load branches do not read one.
                    SetPropString(modeString + "TYPE", "83");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());

                    SetPropString(modeString + "MEGA_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG)opt).commPort.ToString());
                    SetPropString(modeString + "MEGA_SUBDEVICETYPE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWMegaECG)opt).SubDeviceType.ToString());
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Zephyr)
                {
                    // Zephyr port and sub-device type go under ZEPHYR_ keys, separate from the
                    // MEGA_ keys.
                    SetPropString(modeString + "TYPE", "86");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());

                    SetPropString(modeString + "ZEPHYR_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr)opt).commPort.ToString());
                    SetPropString(modeString + "ZEPHYR_SUBDEVICETYPE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWZephyr)opt).SubDeviceType.ToString());
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.BluetoothLEBelt)
                {
                    // BluetoothLEBelt stores only type, duration, test and sub-device type.
                    SetPropString(modeString + "TYPE", "85");
                    SetPropString(modeString + "DURATION", (opt.duration).ToString());
                    SetPropString(modeString + "TEST", ((int)opt.test).ToString());

                    SetPropString(modeString + "BLUETOOTHLEHR_SUBDEVICETYPE", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCollectOptHWBluetoothLEBelt)opt).SubDeviceType.ToString());
                }
            }

            return 1;
        }
        /// <summary>
        /// Saves each peripheral option from its session attribute. A null attribute, or a device
        /// type not listed, writes 0 as that peripheral's type code; LoadHardwareOptions1 treats 0
        /// as non-positive and replaces it with Unknown.
        /// </summary>
        public int SaveHardwareOptions1()
        {
            // Cast directly like the collection options, so an object of another type under this
            // name throws rather than being skipped.
            GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptBase bikeOpt = (GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptBase)GetAppContext().GetSessionAttribute("DTDOBikeCollectOpt");
            if (bikeOpt != null)
            {
                GALRALIX.DT.Lib1.DO.Collect.DTHWType hwType = bikeOpt.DeviceType;
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_Monark)
                {
                    // The bike type codes are literals and must equal the values GetHWType casts
                    // back to the matching bike types on the next load.
                    SetPropString("BIKE_HWTYPE", "421"); 
                    // Only type and port are written; BIKE_COM is shared by all bike models.
                    SetPropString("BIKE_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptMonark)bikeOpt).commPort.ToString()); 
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_LodeBike)
                {
                    SetPropString("BIKE_HWTYPE", "423"); 
                    SetPropString("BIKE_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptLode)bikeOpt).commPort.ToString()); 
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_LodeTreadmill)
                {
                    SetPropString("BIKE_HWTYPE", "424"); 
                    SetPropString("BIKE_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptLodeTreadmill)bikeOpt).commPort.ToString()); 
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Bike_Daum)
                {
                    SetPropString("BIKE_HWTYPE", "425"); 
                    SetPropString("BIKE_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOBikeCollectOptDaum)bikeOpt).commPort.ToString()); 
                }
                else {
                    // A bike option whose DeviceType is none of the listed models is saved as type
                    // 0, so no bike option is built on the next load.
                    SetPropString("BIKE_HWTYPE", "0"); 
                }
            } else {
                    SetPropString("BIKE_HWTYPE", "0"); 
            }


            // Photic devices are saved the same way: type literal plus the shared PHOTIC_COM port,
            // or type 0.
            GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptBase photicOpt = (GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptBase)GetAppContext().GetSessionAttribute("DTDOPhoticCollectOpt");
            if (photicOpt != null)
            { 
                GALRALIX.DT.Lib1.DO.Collect.DTHWType hwType = photicOpt.DeviceType;
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Photic_PH22A)
                { 
                    SetPropString("PHOTIC_HWTYPE", "522"); 
                    SetPropString("PHOTIC_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptPH22A)photicOpt).commPort.ToString()); 
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Photic_LifeLines)
                { 
                    SetPropString("PHOTIC_HWTYPE", "521"); 
                    SetPropString("PHOTIC_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOPhoticCollectOptLifeLines)photicOpt).commPort.ToString()); 
                }
                else {
                    SetPropString("PHOTIC_HWTYPE", "0"); 
                }
            } else {
                    SetPropString("PHOTIC_HWTYPE", "0"); 
            }


            // The camera is saved only for Camera_Generic; any other DeviceType is stored as type
            // 0.
            GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOptBase cameraOpt = (GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOptBase)GetAppContext().GetSessionAttribute("DTDOCameraCollectOpt");
            if (cameraOpt != null)
            {
                if (cameraOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.Camera_Generic)
                {
                    SetPropString("CAMERA_HWTYPE", "520"); 
                    // Null text fields become empty strings here, while load falls back to null
                    // only when a key is absent, so a saved null comes back as empty.
                    SetPropString("CAMERA_DeviceName", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceName ?? "");
                    SetPropString("CAMERA_VideoDeviceId", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).VideoDeviceId ?? "");
                    SetPropString("CAMERA_AudioDeviceId", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).AudioDeviceId ?? ""); 
                    SetPropString("CAMERA_AudioDeviceName", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).AudioDeviceName ?? ""); 
                    SetPropString("CAMERA_DeviceUri", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceUri ?? ""); 
                    SetPropString("CAMERA_DeviceUri_Username", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceUri_Username ?? ""); 
                    SetPropString("CAMERA_DeviceUri_Password", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).DeviceUri_Password ?? ""); 
                    SetPropString("CAMERA_FrameRate", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).FrameRate.ToString()); 
                    SetPropString("CAMERA_Height", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).Height.ToString()); 
                    SetPropString("CAMERA_Width", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).Width.ToString()); 
                    SetPropString("CAMERA_KnownVideoProfileID", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).KnownVideoProfileID.ToString()); 
                    SetPropString("CAMERA_VideoEncodingQualityID", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).VideoEncodingQualityID.ToString()); 
                    SetPropString("CAMERA_AudioEncodingQualityID", ((GALRALIX.DT.Lib1.DO.Collect.DTDOCameraCollectOpt)cameraOpt).AudioEncodingQualityID.ToString()); 
                }
                else
                {
                    SetPropString("CAMERA_HWTYPE", "0"); 
                }
            } else {
                    SetPropString("CAMERA_HWTYPE", "0"); 
            }

            // GPS stores only its type code.
            GALRALIX.DT.Lib1.DO.Collect.DTDOGPSCollectOptBase gpsOpt = (GALRALIX.DT.Lib1.DO.Collect.DTDOGPSCollectOptBase)GetAppContext().GetSessionAttribute("DTDOGPSCollectOpt");
            if (gpsOpt != null)
            {
                if (gpsOpt.DeviceType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.GPS)
                {
                    SetPropString("GPS_HWTYPE", "322"); 
                }
                else {
                    // Writing 0 matters here: because the load default for GPS_HWTYPE is 322, only
                    // an explicit 0 keeps GPS off on later loads.
                    SetPropString("GPS_HWTYPE", "0"); 
                }
            } else {
                    SetPropString("GPS_HWTYPE", "0"); 
            }


            // Blood-pressure devices are saved like bikes: type literal plus the shared
            // BLOODPRESSURE_COM port, or type 0.
            GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptBase bpOpt = (GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptBase)GetAppContext().GetSessionAttribute("DTDOBloodPressureCollectOpt");
            if (bpOpt != null)
            {
                GALRALIX.DT.Lib1.DO.Collect.DTHWType hwType = bpOpt.DeviceType;
                if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.BP_AND)
                { 
                    SetPropString("BLOODPRESSURE_HWTYPE", "222"); 
                    SetPropString("BLOODPRESSURE_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptANDUA767)bpOpt).commPort.ToString()); 
                }
                else if (hwType == GALRALIX.DT.Lib1.DO.Collect.DTHWType.BP_Yahorng)
                { 
                    SetPropString("BLOODPRESSURE_HWTYPE", "221"); 
                    SetPropString("BLOODPRESSURE_COM", ((GALRALIX.DT.Lib1.DO.Collect.DTDOBloodPressureCollectOptYahorng)bpOpt).commPort.ToString()); 
                }
                else {
                    SetPropString("BLOODPRESSURE_HWTYPE", "0"); 
                }
            } else {
                    SetPropString("BLOODPRESSURE_HWTYPE", "0"); 
            }

            GALRALIX.DT.Lib1.DO.Collect.DTDODopplerCollectOptBase dopplerOpt = (GALRALIX.DT.Lib1.DO.Collect.DTDODopplerCollectOptBase)GetAppContext().GetSessionAttribute("DTDODopplerCollectOpt");
            if (dopplerOpt != null)
            {
                SetPropString("DOPPLER_HWTYPE", "0"); 
            } else {
                SetPropString("DOPPLER_HWTYPE", "0"); 
            }

            

            // Returns 1 on every path; no per-peripheral outcome is reported.
            return 1;
        }

        /// <summary>
        /// Plain cast of the stored integer to the enum. C# does not check that the value names a
        /// member, so an unknown code becomes an enum value equal to no named type; in the mode 1
        /// collection load, such a value is sent to the HW6A fallback.
        /// </summary>
        public GALRALIX.DT.Lib1.DO.Collect.DTHWType GetHWType(int htype)
        {
            return (GALRALIX.DT.Lib1.DO.Collect.DTHWType)htype; 
        }
    }
}
