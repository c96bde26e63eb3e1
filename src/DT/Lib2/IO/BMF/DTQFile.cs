/*
 * Converts measurements between DTMeasurement objects and the nested key/value container that
 * DSQJson parses and builds, and also builds a measurement from a device-frame container.
 * MeasurementFromBMF01 checks header bytes, parses the container and copies known keys into
 * patient, measurement, signal, channel and event objects. It fills each channel's samples by
 * calling SetUpChannelData and then SetChannelData. MeasurementToBMF01 walks the same objects in
 * reverse, writing fields through the AddQJson helpers and encoding sample ranges, whole or in
 * chunks, with GetChannelData. MeasurementFromQHW decodes profile, header and data frames with
 * DTQHWProtocol and feeds them through a DTHWMultiQSocketConnect session.
 */
namespace GALRALIX.DT.Lib2.IO.BMF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using GALRALIX.DT.Lib1;
    using GALRALIX.DT.Lib1.DO;
    using GALRALIX.DT.Lib1.DO.Signal;

    using GALRALIX.Lib;
    using GALRALIX.Lib.Ctrl;
    using GALRALIX.Lib.Drawing;
    using GALRALIX.Lib.Net;
    using GALRALIX.Lib.Utils;

    using GALRALIX.DT.Lib2.Base;
    using GALRALIX.DT.Lib2.UI;
    using GALRALIX.DT.Lib2.DB;
    using GALRALIX.DT.Lib1.DO.Collect;
    using GALRALIX.DT.Lib2.Collect;

    /// <summary>
    /// Holds no fields: each method works only on its arguments and the objects it creates, so
    /// nothing carries over from one call to the next through this class.
    /// </summary>
    public class DTQFile
    {
        /// <summary>
        /// Takes no arguments and sets nothing, so every method can be called on a freshly created
        /// instance without prior setup.
        /// </summary>
        public DTQFile()
        {
        }

        // Conversion functions

        //BMF: Binary measurement file
        public async Task<DTMeasurement> MeasurementFromBMF(byte[] data)
        {
            // The async wrapper awaits nothing, so the parse runs synchronously on the calling
            // thread and the returned task is already complete; a rejected input yields a
            // completed task holding null.
            return this.MeasurementFromBMF01(data);
        }

        // BMF with Json Version
        public DTMeasurement MeasurementFromBMF01(byte[] data)
        {
            // Rejects null and anything shorter than 20 bytes; this bound also keeps the fixed
            // header checks and the 20-byte scan below inside the array.
            if (data == null || data.Length < 20)
            {
                return null;
            }
            // Compares fixed signature bytes at offsets 0, 1, 2, 5, 6 and 7; offsets 3 and 4 are
            // not checked, so any values there pass. A mismatch returns null instead of throwing.
            if (data[0] != 66 || data[1] != 77 || data[2] != 70 || data[5] != 58 || data[6] != 54 || data[7] != 58)
            {
                return null;
            }
            // The container is parsed from just after the first 0x7B byte found in the first 20
            // bytes. Example: a match at index 8 gives start_type 9. With no match start_type
            // stays 0 and parsing is attempted from the very first byte.
            int start_type = 0;
            for (int i = 0; i < 20; i++)
            {
                if(data[i] == 0x7B)
                {
                    start_type = i + 1;
                    break;
                }
            }
            // Parses the container into nested hashtables and lists; every later read goes through
            // ht_global and the collections it holds. A null result from the parser leads to the
            // null return just below.
            DSHashtableWithMetadata ht_global = DSQJson.GetQJsonHashtable(data, start_type);
            // Clears only this method's reference to the input array; the caller's array is
            // untouched, and the parsed tree does not need the raw bytes any more.
            data = null;
            // FileHeader, PatientInfo and MeasurementInfo are required; Signals and Events are
            // optional and are simply skipped when absent.
            if (ht_global == null || ht_global["FileHeader"] == null || ht_global["PatientInfo"] == null || ht_global["MeasurementInfo"] == null)
            {
                return null;
            }
            // The same patientinfo and measurementinfo instances are attached here and later to
            // every signal, so they are shared rather than copied per signal.
            DTMeasurement measurement = new DTMeasurement();
            DTPatientInfo patientinfo = new DTPatientInfo();
            DTMeasurementInfo measurementinfo = new DTMeasurementInfo();
            measurement.patientinfo = patientinfo;
            measurement.measurementinfo = measurementinfo;

            // Beyond being present, each required section must be a hashtable; a section of any
            // other kind rejects the whole file, even though the object graph above was already
            // created.
            if (ht_global["FileHeader"] == null || !(ht_global["FileHeader"] is IDSHashtable))
            {
                return null;
            }
            if (ht_global["FileHeader"] != null)
            {
                IDSHashtable ht = (IDSHashtable)ht_global["FileHeader"];
                string version = DSConvert.GetString((object)ht["FileVersion"]);
                if (ht["FileVersion"] == null)
                {
                    version = DSConvert.GetString((object)ht["Version"]);
                }
            }

            if (ht_global["PatientInfo"] == null || !(ht_global["PatientInfo"] is IDSHashtable))
            {
                return null;
            }
            if (ht_global["PatientInfo"] != null)
            {
                DTPatientInfo pinfo = patientinfo;
                // Every PatientInfo key is optional: a property is assigned only when its key is
                // present, so missing keys keep the DTPatientInfo defaults. Values are converted
                // with DSConvert or DSDateTime instead of being cast directly from the parsed
                // objects.
                IDSHashtable ht = (IDSHashtable)ht_global["PatientInfo"];
                string version = DSConvert.GetString((object)ht["Version"]);
                if (ht["id"] != null)
                {
                    pinfo.DBID = DSConvert.GetString((object)ht["id"]);
                }
                if (ht["type"] != null)
                {
                    pinfo.type = DSConvert.ToInt((object)ht["type"]);
                }
                if (ht["status"] != null)
                {
                    pinfo.status = DSConvert.ToInt((object)ht["status"]);
                }
                if (ht["fname"] != null)
                {
                    pinfo.fname = DSConvert.GetString((object)ht["fname"]);
                }
                if (ht["lname"] != null)
                {
                    pinfo.lname = DSConvert.GetString((object)ht["lname"]);
                }
                if (ht["mname"] != null)
                {
                    pinfo.mname = DSConvert.GetString((object)ht["mname"]);
                }
                if (ht["salutation"] != null)
                {
                    pinfo.salutation = DSConvert.GetString((object)ht["salutation"]);
                }
                if (ht["gender"] != null)
                {
                    // The integer gender is narrowed to byte with a cast that is unchecked in the
                    // default context, so a stored 256 would become 0.
                    pinfo.sex = (byte)DSConvert.ToInt((object)ht["gender"]);
                }
                if (ht["birthday"] != null)
                {
                    // Dates go through DSDateTime.FromObject; the birthday set here is what the
                    // age calculation after the MeasurementInfo block relies on.
                    pinfo.BirthDay = DSDateTime.FromObject((object)ht["birthday"]);
                }
                if (ht["race"] != null)
                {
                    pinfo.race = DSConvert.ToInt((object)ht["race"]);
                }
                if (ht["patient_status"] != null)
                {
                    pinfo.patient_status = DSConvert.ToInt((object)ht["patient_status"]);
                }
                if (ht["patient_status1"] != null)
                {
                    pinfo.patient_status1 = DSConvert.ToInt((object)ht["patient_status1"]);
                }

                // weight and height are read as doubles; the writer always emits them in
                // PatientInfo, zero included, while FileSummary repeats them only when nonzero.
                if (ht["weight"] != null)
                {
                    pinfo.weight = DSConvert.ToDouble((object)ht["weight"]);
                }
                if (ht["height"] != null)
                {
                    pinfo.height = DSConvert.ToDouble((object)ht["height"]);
                }

                if (ht["profession_name"] != null)
                {
                    // Several file keys differ from the property names (profession_name to
                    // profession, organization_name to organization, department_name to
                    // department, comment to patientcomment1); MeasurementToBMF01 writes the same
                    // key for each property, so these fields round-trip.
                    pinfo.profession = DSConvert.GetString((object)ht["profession_name"]);
                }
                if (ht["organization_name"] != null)
                {
                    pinfo.organization = DSConvert.GetString((object)ht["organization_name"]);
                }
                if (ht["department_name"] != null)
                {
                    pinfo.department = DSConvert.GetString((object)ht["department_name"]);
                }
                if (ht["usercode"] != null)
                {
                    pinfo.usercode = DSConvert.GetString((object)ht["usercode"]);
                }
                if (ht["userprofile"] != null)
                {
                    pinfo.userprofile = DSConvert.GetString((object)ht["userprofile"]);
                }

                if (ht["idn"] != null)
                {
                    pinfo.idn = DSConvert.GetString((object)ht["idn"]);
                }
                if (ht["mrn"] != null)
                {
                    pinfo.mrn = DSConvert.GetString((object)ht["mrn"]);
                }
                if (ht["mrn1"] != null)
                {
                    pinfo.mrn1 = DSConvert.GetString((object)ht["mrn1"]);
                }
                if (ht["mrn2"] != null)
                {
                    pinfo.mrn2 = DSConvert.GetString((object)ht["mrn2"]);
                }
                if (ht["mrn3"] != null)
                {
                    pinfo.mrn3 = DSConvert.GetString((object)ht["mrn3"]);
                }
                if (ht["address"] != null)
                {
                    pinfo.address = DSConvert.GetString((object)ht["address"]);
                }
                if (ht["city"] != null)
                {
                    pinfo.city = DSConvert.GetString((object)ht["city"]);
                }
                if (ht["zipcode"] != null)
                {
                    pinfo.zipcode = DSConvert.GetString((object)ht["zipcode"]);
                }
                if (ht["state"] != null)
                {
                    pinfo.state = DSConvert.GetString((object)ht["state"]);
                }
                if (ht["country"] != null)
                {
                    pinfo.country = DSConvert.GetString((object)ht["country"]);
                }
                if (ht["phone"] != null)
                {
                    pinfo.phone = DSConvert.GetString((object)ht["phone"]);
                }
                if (ht["phone1"] != null)
                {
                    pinfo.phone1 = DSConvert.GetString((object)ht["phone1"]);
                }

                if (ht["email"] != null)
                {
                    pinfo.email = DSConvert.GetString((object)ht["email"]);
                }
                if (ht["skype"] != null)
                {
                    pinfo.skype = DSConvert.GetString((object)ht["skype"]);
                }
                if (ht["comment"] != null)
                {
                    pinfo.patientcomment1 = DSConvert.GetString((object)ht["comment"]);
                }
                if (ht["medicaments"] != null)
                {
                    pinfo.medicaments = DSConvert.GetString((object)ht["medicaments"]);
                }
                if (ht["symptoms"] != null)
                {
                    pinfo.symptoms = DSConvert.GetString((object)ht["symptoms"]);
                }

                if (ht["physician"] != null)
                {
                    pinfo.physician = DSConvert.GetString((object)ht["physician"]);
                }
                if (ht["physician1"] != null)
                {
                    pinfo.physician1 = DSConvert.GetString((object)ht["physician1"]);
                }
                if (ht["technician"] != null)
                {
                    pinfo.technician = DSConvert.GetString((object)ht["technician"]);
                }
                if (ht["nurse"] != null)
                {
                    pinfo.nurse = DSConvert.GetString((object)ht["nurse"]);
                }
                if (ht["room"] != null)
                {
                    pinfo.room = DSConvert.GetString((object)ht["room"]);
                }
                if (ht["color_tag"] != null)
                {
                    pinfo.color_tag = DSConvert.GetString((object)ht["color_tag"]);
                }
                if (ht["tag"] != null)
                {
                    pinfo.tag = DSConvert.GetString((object)ht["tag"]);
                }

                // The settings and options values are copied as opaque text; their inner format is
                // not interpreted anywhere in this method.
                if (ht["settings"] != null)
                {
                    pinfo.settings = DSConvert.GetString((object)ht["settings"]);
                }

                if (ht["options"] != null)
                {
                    pinfo.options = DSConvert.GetString((object)ht["options"]);
                }


                if (ht["channels_settings"] != null)
                {
                    pinfo.channels_settings = DSConvert.GetString((object)ht["channels_settings"]);
                }

                if (ht["device_settings"] != null)
                {
                    pinfo.device_settings = DSConvert.GetString((object)ht["device_settings"]);
                }

                if (ht["patient_settings"] != null)
                {
                    pinfo.patient_settings = DSConvert.GetString((object)ht["patient_settings"]);
                }

                if (ht["view_settings"] != null)
                {
                    pinfo.view_settings = DSConvert.GetString((object)ht["view_settings"]);
                }

                if (ht["filter_settings"] != null)
                {
                    pinfo.filter_settings = DSConvert.GetString((object)ht["filter_settings"]);
                }

                if (ht["analysis_settings"] != null)
                {
                    pinfo.analysis_settings = DSConvert.GetString((object)ht["analysis_settings"]);
                }

                // Training values are integers except vo2max, which is a double; the writer always
                // emits all of them, zero included, so files it produces normally carry these
                // keys.
                if (ht["traininglevel"] != null)
                {
                    pinfo.traininglevel = DSConvert.ToInt((object)ht["traininglevel"]);
                }
                if (ht["hr_rest"] != null)
                {
                    pinfo.hr_rest = DSConvert.ToInt((object)ht["hr_rest"]);
                }
                if (ht["hr_max"] != null)
                {
                    pinfo.hr_max = DSConvert.ToInt((object)ht["hr_max"]);
                }
                if (ht["hr_max_ae"] != null)
                {
                    pinfo.hr_max_ae = DSConvert.ToInt((object)ht["hr_max_ae"]);
                }
                if (ht["vo2max"] != null)
                {
                    pinfo.vo2max = DSConvert.ToDouble((object)ht["vo2max"]);
                }
                if (ht["sport"] != null)
                {
                    pinfo.sport = DSConvert.ToInt((object)ht["sport"]);
                }
            }

            if (ht_global["MeasurementInfo"] == null || !(ht_global["MeasurementInfo"] is IDSHashtable))
            {
                return null;
            }
            if (ht_global["MeasurementInfo"] != null)
            {
                DTMeasurementInfo minfo = measurementinfo;
                // MeasurementInfo follows the same optional-key rule as PatientInfo: missing keys
                // keep the DTMeasurementInfo defaults.
                IDSHashtable ht = (IDSHashtable)ht_global["MeasurementInfo"];
                string version = DSConvert.GetString((object)ht["Version"]);
                if (ht["id"] != null)
                {
                    minfo.DBID = DSConvert.GetString((object)ht["id"]);
                }
                if (ht["type"] != null)
                {
                    minfo.type = DSConvert.ToInt((object)ht["type"]);
                }

                if (ht["status"] != null)
                {
                    minfo.status = DSConvert.ToInt((object)ht["status"]);
                }
                if (ht["test"] != null)
                {
                    // Both test and mtest feed the same property; because mtest is read second, it
                    // wins when a file holds both.
                    minfo.test = (DTTestType)DSConvert.ToInt((object)ht["test"]);
                }
                if (ht["mtest"] != null)
                {
                    minfo.test = (DTTestType)DSConvert.ToInt((object)ht["mtest"]);
                }
                if (ht["test1"] != null)
                {
                    minfo.test1 = DSConvert.ToInt((object)ht["test1"]);
                }
                if (ht["test2"] != null)
                {
                    minfo.test2 = DSConvert.ToInt((object)ht["test2"]);
                }

                // comment1 to comment5 map to resultcomment1 to resultcomment5; the writer uses
                // the same pairs, so the five comments keep their order.
                if (ht["comment1"] != null)
                {
                    minfo.resultcomment1 = DSConvert.GetString((object)ht["comment1"]);
                }
                if (ht["comment2"] != null)
                {
                    minfo.resultcomment2 = DSConvert.GetString((object)ht["comment2"]);
                }
                if (ht["comment3"] != null)
                {
                    minfo.resultcomment3 = DSConvert.GetString((object)ht["comment3"]);
                }
                if (ht["comment4"] != null)
                {
                    minfo.resultcomment4 = DSConvert.GetString((object)ht["comment4"]);
                }
                if (ht["comment5"] != null)
                {
                    minfo.resultcomment5 = DSConvert.GetString((object)ht["comment5"]);
                }

                if (ht["symptoms"] != null)
                {
                    minfo.symptoms = DSConvert.GetString((object)ht["symptoms"]);
                }
                if (ht["medicaments"] != null)
                {
                    minfo.medicaments = DSConvert.GetString((object)ht["medicaments"]);
                }
                if (ht["doctorcomments"] != null)
                {
                    minfo.doctorcomments = DSConvert.GetString((object)ht["doctorcomments"]);
                }
                if (ht["whenisdone"] != null)
                {
                    minfo.whenisdone = DSConvert.GetString((object)ht["whenisdone"]);
                }
                if (ht["patientcondition"] != null)
                {
                    minfo.patientcondition = DSConvert.GetString((object)ht["patientcondition"]);
                }
                if (ht["patientcondition1"] != null)
                {
                    minfo.patientcondition1 = DSConvert.GetString((object)ht["patientcondition1"]);
                }

                // resdate fills minfo.date, which later serves as the reference date for the age
                // calculation and as the fallback date for signals that carry none.
                if (ht["resdate"] != null)
                {
                    minfo.date = DSDateTime.FromObject((object)ht["resdate"]);
                }

                // date_type and datetime_mode are alternative keys for one property; datetime_mode
                // is read second and therefore takes precedence. The writer emits only
                // datetime_mode.
                if (ht["date_type"] != null)
                {
                    minfo.datetime_mode = DSConvert.ToInt((object)ht["date_type"]);
                }
                if (ht["datetime_mode"] != null)
                {
                    minfo.datetime_mode = DSConvert.ToInt((object)ht["datetime_mode"]);
                }
                if (ht["summary"] != null)
                {
                    minfo.summary = DSConvert.GetString((object)ht["summary"]);
                }
                if (ht["duration"] != null)
                {
                    minfo.duration = DSConvert.ToDouble((object)ht["duration"]);
                }

                if (ht["dt_session"] != null)
                {
                    // dt_session maps to sessioncode, another key whose name differs from the
                    // property it fills.
                    minfo.sessioncode = DSConvert.GetString((object)ht["dt_session"]);
                }

                if (ht["reporting_type"] != null)
                {
                    minfo.reporting_type = DSConvert.ToInt((object)ht["reporting_type"]);
                }

                if (ht["hw_name"] != null)
                {
                    minfo.hw_name = DSConvert.GetString((object)ht["hw_name"]);
                }
                // The integer is cast to the DTHWType enum without a range check, so any stored
                // number becomes an enum value even if it names no defined member.
                if (ht["hw"] != null)
                {
                    minfo.hw = (DTHWType)DSConvert.ToInt((object)ht["hw"]);
                }
                if (ht["hw1"] != null)
                {
                    minfo.hw1 = DSConvert.ToInt((object)ht["hw1"]);
                }

                if (ht["hw_sn"] != null)
                {
                    minfo.hw_sn = DSConvert.GetString((object)ht["hw_sn"]);
                }
                // Serial numbers, system info and the option strings are copied as opaque text
                // when present.
                if (ht["sw_sn"] != null)
                {
                    minfo.sw_sn = DSConvert.GetString((object)ht["sw_sn"]);
                }
                if (ht["systeminfo"] != null)
                {
                    minfo.systeminfo = DSConvert.GetString((object)ht["systeminfo"]);
                }

                if (ht["collectoptions"] != null)
                {
                    minfo.collectoptions = DSConvert.GetString((object)ht["collectoptions"]);
                }

                if (ht["hwoptions"] != null)
                {
                    minfo.hwoptions = DSConvert.GetString((object)ht["hwoptions"]);
                }

                if (ht["testprocedure"] != null)
                {
                    minfo.testprocedure = DSConvert.GetString((object)ht["testprocedure"]);
                }

                if (ht["options"] != null)
                {
                    minfo.options = DSConvert.GetString((object)ht["options"]);
                }

                if (ht["collectdata"] != null)
                {
                    minfo.collectdata = DSConvert.GetString((object)ht["collectdata"]);
                }


                // Review, send and signature dates each go through DSDateTime.FromObject and are
                // optional like every other key.
                if (ht["reviewed_date"] != null)
                {
                    minfo.reviewed_date = DSDateTime.FromObject((object)ht["reviewed_date"]);
                }
                if (ht["send_date"] != null)
                {
                    minfo.send_date = DSDateTime.FromObject((object)ht["send_date"]);
                }
                if (ht["signature_date"] != null)
                {
                    minfo.signature_date = DSDateTime.FromObject((object)ht["signature_date"]);
                }
                if (ht["signature"] != null)
                {
                    minfo.signature = DSConvert.GetString((object)ht["signature"]);
                }

                // statdata maps to other1, and devicecode is read as a 64-bit integer; the writer
                // stores it through AddQJsonInt64, keeping the full range.
                if (ht["statdata"] != null)
                {
                    minfo.other1 = DSConvert.GetString((object)ht["statdata"]);
                }
                if (ht["devicecode"] != null)
                {
                    minfo.devicecode = DSConvert.ToInt64((object)ht["devicecode"]);
                }
            }
            // Age is derived only when it is zero or below and a birthday later than
            // DateTime.MinValue exists. The reference is the measurement date when its year lies
            // in 2001 to 2040, otherwise the current time. Example: 12,000 days between birthday
            // and reference gives 12000 / 365.0 = 32.88, which the byte cast truncates to 32.
            if (patientinfo.age <= 0)
            {
                if (patientinfo.BirthDay?.DateTime > DateTime.MinValue)
                {
                    // A missing measurement date takes the same fallback as an out-of-range year,
                    // so the age is then computed against the current time.
                    if (measurementinfo.date == null || measurementinfo.date.Year < 2001 || measurementinfo.date.Year > 2040)
                    {
                        patientinfo.age = (byte)(patientinfo.BirthDay.GetTotalDaysDifference(DSDateTime.Now) / 365.0);
                    }
                    else
                    {
                        patientinfo.age = (byte)(patientinfo.BirthDay.GetTotalDaysDifference(measurementinfo.date) / 365.0);
                    }
                }
            }
            // Signals must be a list; entries that are null or not hashtables are skipped and add
            // no signal.
            if (ht_global["Signals"] != null && ht_global["Signals"] is DSArrayList)
            {
                DSArrayList arrList = (DSArrayList)ht_global["Signals"];
                for (int i = 0; i < arrList.Count; i++)
                {
                    if (arrList[i] != null && arrList[i] is IDSHashtable)
                    {
                        // Each signal hashtable becomes one DTSignal with its own new
                        // DTSignalInfo, created before any field is read so duration, date and
                        // datetime_mode have somewhere to go.
                        DTSignal signal = new DTSignal();
                        IDSHashtable ht = (IDSHashtable)arrList[i];
                        string version = DSConvert.GetString((object)ht["Version"]);

                        signal.signalinfo = new DTSignalInfo();
                        if (ht["id"] != null)
                        {
                            signal.DBID = DSConvert.GetString((object)ht["id"]);
                        }
                        // The signal id goes to DBID; the index key the writer stores is not read
                        // here, so signals are added in the order of the file list.
                        if (ht["name"] != null)
                        {
                            signal.name = DSConvert.GetString((object)ht["name"]);
                        }

                        if (ht["type"] != null)
                        {
                            signal.type = DSConvert.ToInt((object)ht["type"]);
                        }
                        if (ht["status"] != null)
                        {
                            signal.status = DSConvert.ToInt((object)ht["status"]);
                        }
                        // Signal duration and date are kept on signalinfo, not on the signal
                        // object itself.
                        if (ht["duration"] != null)
                        {
                            signal.signalinfo.duration = DSConvert.ToDouble((object)ht["duration"]);
                        }
                        if (ht["date"] != null)
                        {
                            signal.signalinfo.date = DSDateTime.FromObject((object)ht["date"]);
                        }
                        if (ht["date_type"] != null)
                        {
                            signal.signalinfo.datetime_mode = DSConvert.ToInt((object)ht["date_type"]);
                        }
                        if (ht["datetime_mode"] != null)
                        {
                            signal.signalinfo.datetime_mode = DSConvert.ToInt((object)ht["datetime_mode"]);
                        }
                        // Every signal points at the same patientinfo and measurementinfo objects,
                        // so a change made through one signal is seen through all of them.
                        signal.patientinfo = patientinfo;
                        signal.measurementinfo = measurementinfo;
                        // A signal without its own date inherits both the measurement date and the
                        // measurement datetime_mode; the mode is replaced even if the signal had
                        // set one.
                        if (signal.signalinfo.date == null)
                        {
                            signal.signalinfo.date = measurementinfo.date;
                            signal.signalinfo.datetime_mode = measurementinfo.datetime_mode;
                        }

                        // Signal-level test values are read here, but whether they survive depends
                        // on the Unknown check just below.
                        if (ht["test"] != null)
                        {
                            signal.test = (DTTestType)DSConvert.ToInt((object)ht["test"]);
                        }
                        if (ht["test1"] != null)
                        {
                            signal.test1 = DSConvert.ToInt((object)ht["test1"]);
                        }
                        if (ht["test2"] != null)
                        {
                            signal.test2 = DSConvert.ToInt((object)ht["test2"]);
                        }
                        // data_chunk_duration and data_mode1 are read without a presence check;
                        // data_mode1 passes 0 explicitly as the default. They describe the
                        // signal-level package layout that MeasurementToBMF01 emits for data_mode1
                        // 4.
                        double data_chunk_duration = DSConvert.ToDouble((object)ht["data_chunk_duration"]);
                        signal.signalinfo.data_chunk_duration = data_chunk_duration;
                        int data_mode1 = DSConvert.ToInt((object)ht["data_mode1"], 0);
                        signal.signalinfo.data_mode1 = data_mode1;
                        //If TEST Info is missing from signal, set it from measurement
                        if (signal.test == DTTestType.Unknown)
                        {
                            // All three test fields are taken from the measurement together, so a
                            // test1 or test2 read from the signal is discarded whenever test
                            // itself was missing or Unknown.
                            signal.test = measurementinfo.test;
                            signal.test1 = measurementinfo.test1;
                            signal.test2 = measurementinfo.test2;
                        }

                        int channels_count = DSConvert.ToInt((object)ht["channels_count"]);
                        // Channels must be a list; null and non-hashtable entries are skipped
                        // without creating a channel.
                        if (ht["Channels"] != null && ht["Channels"] is DSArrayList)
                        {
                            DSArrayList chList = (DSArrayList)ht["Channels"];
                            for (int ch_nb = 0; ch_nb < chList.Count; ch_nb++)
                            {
                                if (chList[ch_nb] != null && chList[ch_nb] is IDSHashtable)
                                {
                                    DTChannel channel = new DTChannel();

                                    // Channel keys are optional like the others, except that size,
                                    // is_signed, the axis sizes, data_mode, data_mode1 and
                                    // data_chunk_size are read unconditionally further down.
                                    IDSHashtable ht_ch = (IDSHashtable)chList[ch_nb];
                                    string ch_version = DSConvert.GetString((object)ht_ch["Version"]);
                                    if (ht_ch["id"] != null)
                                    {
                                        channel.DBID = DSConvert.GetString((object)ht_ch["id"]);
                                    }
                                    if (ht_ch["name"] != null)
                                    {
                                        channel.name = DSConvert.GetString((object)ht_ch["name"]);
                                    }
                                    // The channel date goes to StartDate; date_type and
                                    // datetime_mode are alternatives as elsewhere, with
                                    // datetime_mode winning because it is read second.
                                    if (ht_ch["date"] != null)
                                    {
                                        channel.StartDate = DSDateTime.FromObject((object)ht_ch["date"]);
                                    }
                                    if (ht_ch["date_type"] != null)
                                    {
                                        channel.datetime_mode = DSConvert.ToInt((object)ht_ch["date_type"]);
                                    }
                                    if (ht_ch["datetime_mode"] != null)
                                    {
                                        channel.datetime_mode = DSConvert.ToInt((object)ht_ch["datetime_mode"]);
                                    }
                                    if (ht_ch["index"] != null)
                                    {
                                        // The file key index maps to channel.pos.
                                        channel.pos = DSConvert.ToInt((object)ht_ch["index"]);
                                    }
                                    if (ht_ch["bit"] != null)
                                    {
                                        channel.bit = DSConvert.ToInt((object)ht_ch["bit"]);
                                    }
                                    if (ht_ch["frequency"] != null)
                                    {
                                        channel.frequency = DSConvert.ToDouble((object)ht_ch["frequency"]);
                                    }
                                    // ch_cattype is preferred and type is used only when
                                    // ch_cattype is absent; the same preference applies to
                                    // ch_type1 over type1 and ch_type2 over type2.
                                    if (ht_ch["ch_cattype"] != null)
                                    {
                                        channel.ch_cattype = (DTChCatType)DSConvert.ToInt((object)ht_ch["ch_cattype"]);
                                    }
                                    else if (ht_ch["type"] != null)
                                    {
                                        channel.ch_cattype = (DTChCatType)DSConvert.ToInt((object)ht_ch["type"]);
                                    }
                                    if (ht_ch["ch_type1"] != null)
                                    {
                                        channel.ch_type1 = DSConvert.ToInt((object)ht_ch["ch_type1"]);
                                    }
                                    else if (ht_ch["type1"] != null)
                                    {
                                        channel.ch_type1 = DSConvert.ToInt((object)ht_ch["type1"]);
                                    }
                                    // CheckChType1 receives the category, so ch_cattype must be
                                    // assigned before this call; the writer runs the same
                                    // normalization before saving.
                                    channel.ch_type1 = DTDefinitions.CheckChType1(channel.ch_cattype, channel.ch_type1);
                                    if (ht_ch["ch_type2"] != null)
                                    {
                                        channel.ch_type2 = DSConvert.ToInt((object)ht_ch["ch_type2"]);
                                    }
                                    else if (ht_ch["type2"] != null)
                                    {
                                        channel.ch_type2 = DSConvert.ToInt((object)ht_ch["type2"]);
                                    }

                                    if (ht_ch["channel_type_ref1"] != null)
                                    {
                                        channel.channel_type_ref1 = DSConvert.ToInt((object)ht_ch["channel_type_ref1"]);
                                    }
                                    if (ht_ch["channel_type_ref2"] != null)
                                    {
                                        channel.channel_type_ref2 = DSConvert.ToInt((object)ht_ch["channel_type_ref2"]);
                                    }

                                    if (ht_ch["view_type"] != null)
                                    {
                                        channel.view_type = DSConvert.ToInt((object)ht_ch["view_type"]);
                                    }
                                    if (ht_ch["view_type1"] != null)
                                    {
                                        channel.view_type1 = DSConvert.ToInt((object)ht_ch["view_type1"]);
                                    }


                                    if (ht_ch["param"] != null)
                                    {
                                        channel.param = DSConvert.GetString((object)ht_ch["param"]);
                                    }
                                    if (ht_ch["name_code"] != null)
                                    {
                                        channel.name_code = DSConvert.GetString((object)ht_ch["name_code"]);
                                    }


                                    // Axis start and step values; for files without their own
                                    // vstep, the Y and Z values read here feed the V-axis copy
                                    // further down.
                                    if (ht_ch["ystep"] != null)
                                    {
                                        channel.YStep = DSConvert.ToDouble((object)ht_ch["ystep"]);
                                    }
                                    if (ht_ch["ystart"] != null)
                                    {
                                        channel.YStart = DSConvert.ToDouble((object)ht_ch["ystart"]);
                                    }
                                    if (ht_ch["xstart"] != null)
                                    {
                                        channel.XStart = DSConvert.ToDouble((object)ht_ch["xstart"]);
                                    }

                                    if (ht_ch["xstep"] != null)
                                    {
                                        channel.XStep = DSConvert.ToDouble((object)ht_ch["xstep"]);
                                    }

                                    if (ht_ch["xlabel"] != null)
                                    {
                                        channel.XLabel = DSConvert.GetString((object)ht_ch["xlabel"]);
                                    }
                                    if (ht_ch["ylabel"] != null)
                                    {
                                        channel.YLabel = DSConvert.GetString((object)ht_ch["ylabel"]);
                                    }
                                    if (ht_ch["zlabel"] != null)
                                    {
                                        channel.XLabel = DSConvert.GetString((object)ht_ch["zlabel"]);
                                    }
                                    if (ht_ch["tlabel"] != null)
                                    {
                                        channel.TLabel = DSConvert.GetString((object)ht_ch["tlabel"]);
                                    }
                                    if (ht_ch["vlabel"] != null)
                                    {
                                        channel.VLabel = DSConvert.GetString((object)ht_ch["vlabel"]);
                                    }

                                    // Unit types are stored as integers and cast to DSUnitType
                                    // without validation.
                                    if (ht_ch["xlabel_type"] != null)
                                    {
                                        channel.xlabel_type = (DSUnitType)DSConvert.ToInt((object)ht_ch["xlabel_type"]);
                                    }
                                    if (ht_ch["ylabel_type"] != null)
                                    {
                                        channel.ylabel_type = (DSUnitType)DSConvert.ToInt((object)ht_ch["ylabel_type"]);
                                    }
                                    if (ht_ch["zlabel_type"] != null)
                                    {
                                        channel.zlabel_type = (DSUnitType)DSConvert.ToInt((object)ht_ch["zlabel_type"]);
                                    }
                                    if (ht_ch["tlabel_type"] != null)
                                    {
                                        channel.tlabel_type = (DSUnitType)DSConvert.ToInt((object)ht_ch["tlabel_type"]);
                                    }
                                    if (ht_ch["vlabel_type"] != null)
                                    {
                                        channel.vlabel_type = (DSUnitType)DSConvert.ToInt((object)ht_ch["vlabel_type"]);
                                    }

                                    if (ht_ch["zstart"] != null)
                                    {
                                        channel.ZStart = DSConvert.ToDouble((object)ht_ch["zstart"]);
                                    }
                                    if (ht_ch["zstep"] != null)
                                    {
                                        channel.ZStep = DSConvert.ToDouble((object)ht_ch["zstep"]);
                                    }

                                    if (ht_ch["tstart"] != null)
                                    {
                                        channel.TStart = DSConvert.ToDouble((object)ht_ch["tstart"]);
                                    }
                                    if (ht_ch["tstep"] != null)
                                    {
                                        channel.TStep = DSConvert.ToDouble((object)ht_ch["tstep"]);
                                    }

                                    if (ht_ch["vstart"] != null)
                                    {
                                        channel.VStart = DSConvert.ToDouble((object)ht_ch["vstart"]);
                                    }
                                    if (ht_ch["vstep"] != null)
                                    {
                                        channel.VStep = DSConvert.ToDouble((object)ht_ch["vstep"]);
                                    }

                                    // DSColor.FromObject parses the stored colour; the writer
                                    // saves graph_color as the colour's ToString text.
                                    if (ht_ch["graph_color"] != null)
                                    {
                                        channel.graph_color = DSColor.FromObject((object)ht_ch["graph_color"]);
                                    }

                                    // invalid_min and invalid_max are read only when invalid_value
                                    // is present, and all three go to SetInvalidValue together.
                                    // SetUpChannelData later reads them back for chunked storage
                                    // and for pre-filling.
                                    if (ht_ch["invalid_value"] != null)
                                    {
                                        channel.SetInvalidValue(DSConvert.ToDouble((object)ht_ch["invalid_value"]), DSConvert.ToDouble((object)ht_ch["invalid_min"]), DSConvert.ToDouble((object)ht_ch["invalid_max"]));
                                    }

                                    // Filter cut-offs are doubles and filter types integers; the
                                    // filter settings strings are opaque text.
                                    if (ht_ch["filters_high_pass"] != null)
                                    {
                                        channel.filters_high_pass = DSConvert.ToDouble((object)ht_ch["filters_high_pass"]);
                                    }
                                    if (ht_ch["filters_low_pass"] != null)
                                    {
                                        channel.filters_low_pass = DSConvert.ToDouble((object)ht_ch["filters_low_pass"]);
                                    }
                                    if (ht_ch["filters_notch"] != null)
                                    {
                                        channel.filters_notch = DSConvert.ToDouble((object)ht_ch["filters_notch"]);
                                    }
                                    if (ht_ch["filter1_type"] != null)
                                    {
                                        channel.filter1_type = DSConvert.ToInt((object)ht_ch["filter1_type"]);
                                    }
                                    if (ht_ch["filter2_type"] != null)
                                    {
                                        channel.filter2_type = DSConvert.ToInt((object)ht_ch["filter2_type"]);
                                    }

                                    if (ht_ch["view_filter_type"] != null)
                                    {
                                        channel.view_filter_type = DSConvert.ToInt((object)ht_ch["view_filter_type"]);
                                    }

                                    if (ht_ch["filter1_settings"] != null)
                                    {
                                        channel.filter1_settings = DSConvert.GetString((object)ht_ch["filter1_settings"]);
                                    }
                                    if (ht_ch["filter2_settings"] != null)
                                    {
                                        channel.filter2_settings = DSConvert.GetString((object)ht_ch["filter2_settings"]);
                                    }
                                    if (ht_ch["view_filter_settings"] != null)
                                    {
                                        channel.view_filter_settings = DSConvert.GetString((object)ht_ch["view_filter_settings"]);
                                    }

                                    // Sensor, source and filter descriptors are copied as read;
                                    // none of them affects how samples are stored.
                                    if (ht_ch["sensor_name"] != null)
                                    {
                                        channel.sensor_name = DSConvert.GetString((object)ht_ch["sensor_name"]);
                                    }
                                    if (ht_ch["source_name"] != null)
                                    {
                                        channel.source_name = DSConvert.GetString((object)ht_ch["source_name"]);
                                    }
                                    if (ht_ch["filter_name"] != null)
                                    {
                                        channel.filter_name = DSConvert.GetString((object)ht_ch["filter_name"]);
                                    }
                                    if (ht_ch["sensor_type"] != null)
                                    {
                                        channel.sensor_type = DSConvert.ToInt((object)ht_ch["sensor_type"]);
                                    }
                                    if (ht_ch["sensor_type1"] != null)
                                    {
                                        channel.sensor_type1 = DSConvert.ToInt((object)ht_ch["sensor_type1"]);
                                    }

                                    if (ht_ch["source_type"] != null)
                                    {
                                        channel.source_type = DSConvert.ToInt((object)ht_ch["source_type"]);
                                    }
                                    if (ht_ch["amplification"] != null)
                                    {
                                        channel.amplification = DSConvert.ToDouble((object)ht_ch["amplification"]);
                                    }
                                    // min and max set the channel's Min and Max, which
                                    // SetUpChannelData copies into the running extremes for modes
                                    // 2 and 3.
                                    if (ht_ch["min"] != null)
                                    {
                                        channel.Min = DSConvert.ToDouble((object)ht_ch["min"]);
                                    }
                                    if (ht_ch["max"] != null)
                                    {
                                        channel.Max = DSConvert.ToDouble((object)ht_ch["max"]);
                                    }

                                    // data_type selects the decoder family in SetChannelData and
                                    // the encoder family in GetChannelData; data_type1 and
                                    // data_type2 are passed along for byte size and DSData
                                    // handling.
                                    if (ht_ch["data_type"] != null)
                                    {
                                        channel.data_type = (DSDataType)DSConvert.ToInt((object)ht_ch["data_type"]);
                                    }
                                    if (ht_ch["data_type1"] != null)
                                    {
                                        channel.data_type1 = (int)DSConvert.ToInt((object)ht_ch["data_type1"]);
                                    }
                                    if (ht_ch["data_type2"] != null)
                                    {
                                        channel.data_type2 = (int)DSConvert.ToInt((object)ht_ch["data_type2"]);
                                    }

                                    // is_signed is read even when not needed; it matters only when
                                    // data_type is still Unknown, in which case the type comes
                                    // from the bit depth and a signed flag of exactly 1 through
                                    // GetDataTypeOld.
                                    int is_signed = DSConvert.ToInt((object)ht_ch["is_signed"]);
                                    if (channel.data_type == DSDataType.Unknown)
                                    {
                                        channel.data_type = DSConvert.GetDataTypeOld((int)channel.bit, is_signed == 1);
                                    }

                                    // mode selects the storage layout used below: 0, 1 and 4 hold
                                    // one value per sample (mode 4 adds min and max tracks at
                                    // indexes 1 and 2), mode 2 holds YSize values per sample, and
                                    // mode 3 holds YSize by ZSize values.
                                    if (ht_ch["mode"] != null)
                                    {
                                        channel.mode = DSConvert.ToInt((object)ht_ch["mode"]);
                                    }

                                    // A negative size is clamped to 0, so storage is created empty
                                    // instead of failing.
                                    long size = DSConvert.ToInt64((object)ht_ch["size"]);
                                    if (size < 0)
                                    {
                                        size = 0;
                                    }
                                    // ysize, zsize and tsize are passed, truncated to int, as the
                                    // shape for channel-level data; chunks from the signal-level
                                    // list use the channel's own YSize, ZSize and TSize instead.
                                    double xsize = DSConvert.ToDouble((object)ht_ch["xsize"]);
                                    double ysize = DSConvert.ToDouble((object)ht_ch["ysize"]);
                                    double zsize = DSConvert.ToDouble((object)ht_ch["zsize"]);
                                    double tsize = DSConvert.ToDouble((object)ht_ch["tsize"]);
                                    double vsize = DSConvert.ToDouble((object)ht_ch["vsize"]);

                                    // Only when the file has no vstep: modes 1 and 4 copy V start,
                                    // step and label from the Y axis, mode 2 copies them from the
                                    // Z axis, and other modes keep their defaults.
                                    if (ht_ch["vstep"] == null)
                                    {
                                        if (channel.mode == 1 || channel.mode == 4)
                                        {
                                            channel.VStart = channel.YStart;
                                            channel.VStep = channel.YStep;
                                            channel.VLabel = channel.YLabel;
                                        }
                                        if (channel.mode == 2)
                                        {
                                            channel.VStart = channel.ZStart;
                                            channel.VStep = channel.ZStep;
                                            channel.VLabel = channel.ZLabel;
                                        }
                                    }

                                    // This local data_mode describes how the file encoded the
                                    // samples: 0 or 1 for comma-separated text, 2 for Base64 text,
                                    // 3 or 4 for raw byte arrays, with 4 also forcing the DSData
                                    // decoder. Chunk entries may replace it with their own value.
                                    int data_mode = DSConvert.ToInt((object)ht_ch["data_mode"]);

                                    // The channel's own data_mode property is separate from the
                                    // local value above and is set from data_type only, whatever
                                    // the file says.
                                    channel.data_mode = 3; //by default data mode is Base64
                                    if (channel.data_type == DSDataType.DSData)
                                    {
                                        channel.data_mode = 4; //by default data mode is DSData
                                    }

                                    // data_mode1 decides where the samples sit: 1 means inline
                                    // data keys on the channel, 2 or 3 a chunk list on the
                                    // channel, and any other value leaves filling to the
                                    // signal-level data_list handled after the channel loop. It
                                    // and data_chunk_size must be set before SetUpChannelData,
                                    // which reads them.
                                    channel.data_mode1 = DSConvert.ToInt((object)ht_ch["data_mode1"]);
                                    channel.data_chunk_size = DSConvert.ToInt((object)ht_ch["data_chunk_size"]);

                                    // Running extremes shared across all of this channel's
                                    // SetChannelData calls; SetUpChannelData resets them and each
                                    // fill only widens them.
                                    double min = double.MaxValue;
                                    double max = double.MinValue;

                                    // Storage must be allocated before any SetChannelData call
                                    // writes into it, and this call depends on mode, data types,
                                    // data_mode1, data_chunk_size and the invalid values already
                                    // assigned above.
                                    SetUpChannelData(channel, size, ref min, ref max);

                                    // Inline data fills the whole channel from position 0 with
                                    // size samples in one call.
                                    if (channel.data_mode1 == 1)
                                    {
                                        object data_obj = ht_ch["data"];
                                        object data_min_obj = ht_ch["data_min"];
                                        object data_max_obj = ht_ch["data_max"];
                                        SetChannelData(channel, 0, (long)size, (int)ysize, (int)zsize, (int)tsize, data_mode, data_obj, data_min_obj, data_max_obj, ref min, ref max);
                                        // Clearing the parsed payload entries after copying drops
                                        // references to what may be large strings or arrays before
                                        // the next channel is read.
                                        ht_ch["data"] = null;
                                        ht_ch["data_min"] = null;
                                        ht_ch["data_max"] = null;
                                    }
                                    else if (channel.data_mode1 == 2 || channel.data_mode1 == 3)
                                    {
                                        // Chunked data: each list entry carries its own size,
                                        // start_nb and data_mode. Entries without any of data,
                                        // data_min and data_max, with size 0 or below, or with a
                                        // negative start_nb are skipped, leaving that range as
                                        // SetUpChannelData prepared it.
                                        if (ht_ch["data_list"] != null && ht_ch["data_list"] is DSArrayList)
                                        {
                                            DSArrayList dList = (DSArrayList)ht_ch["data_list"];

                                            for (int dList_ch = 0; dList_ch < dList.Count; dList_ch++)
                                            {
                                                if (dList[dList_ch] != null && dList[dList_ch] is IDSHashtable)
                                                {
                                                    IDSHashtable ht_data = (IDSHashtable)dList[dList_ch];
                                                    if (ht_data["data"] != null || ht_data["data_min"] != null || ht_data["data_max"] != null)
                                                    {
                                                        long chunkSize = DSConvert.ToInt64((object)ht_data["size"]);
                                                        long start_nb = DSConvert.ToInt64((object)ht_data["start_nb"]);
                                                        if (chunkSize > 0 && start_nb >= 0)
                                                        {
                                                            // The chunk's data_mode replaces the channel-level
                                                            // value, so chunks of one channel may be encoded
                                                            // differently. Example: an entry with start_nb 5000
                                                            // and size 2500 fills samples 5000 to 7499.
                                                            data_mode = DSConvert.ToInt((object)ht_data["data_mode"]);
                                                            object data_obj = ht_data["data"];
                                                            object data_min_obj = ht_data["data_min"];
                                                            object data_max_obj = ht_data["data_max"];
                                                            SetChannelData(channel, start_nb, (long)chunkSize, (int)ysize, (int)zsize, (int)tsize, data_mode, data_obj, data_min_obj, data_max_obj, ref min, ref max);
                                                            // Each consumed chunk entry is nulled in the list to
                                                            // release its payload early.
                                                            dList[dList_ch] = null;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The parsed channel entry is released, and the channel is
                                    // added to the signal only once its samples are filled.
                                    chList[ch_nb] = null;
                                    ht_ch = null;
                                    signal.AddChannel(channel, false);

                                }
                            }
                        }

                        //ht["data_list"] START 
                        if (ht["data_list"] != null && ht["data_list"] is DSArrayList)
                        {
                            // Signal-level packages, each holding a start time and per-channel
                            // chunks addressed by channel_index; this is the layout
                            // MeasurementToBMF01 writes for data_mode1 4. It is processed whenever
                            // present, after all channels of the signal exist.
                            DSArrayList temp_data_list = (DSArrayList)ht["data_list"];
                            for (int pos = 0; pos < temp_data_list.Count; pos++)
                            {
                                if (temp_data_list[pos] != null && temp_data_list[pos] is IDSHashtable)
                                {
                                    IDSHashtable ht_pos = (IDSHashtable)temp_data_list[pos];

                                    // start_sec is the package start time in seconds; it is used
                                    // only when a channel entry lacks start_nb.
                                    double pck_start_sec = DSConvert.ToDouble((object)ht_pos["start_sec"]);
                                    double pck_start_nb = DSConvert.ToDouble((object)ht_pos["start_sec"]);
                                    int package_nb = DSConvert.ToInt((object)ht_pos["package_nb"]);

                                    if (ht_pos["Channels"] != null && ht_pos["Channels"] is DSArrayList)
                                    {
                                        DSArrayList chList = (DSArrayList)ht_pos["Channels"];
                                        for (int ch_nb = 0; ch_nb < chList.Count; ch_nb++)
                                        {
                                            if (chList[ch_nb] != null && chList[ch_nb] is IDSHashtable)
                                            {
                                                IDSHashtable ht_ch = (IDSHashtable)chList[ch_nb];
                                                int channel_index = DSConvert.ToInt((object)ht_ch["channel_index"]);
                                                // channel_index is checked against the signal's
                                                // current size, so it can only address channels
                                                // added above; anything outside that range is
                                                // skipped.
                                                if (channel_index < 0 || channel_index >= signal.Size)
                                                {
                                                    continue;
                                                }
                                                DTChannel channel = signal[channel_index];
                                                if (channel == null)
                                                {
                                                    continue;
                                                }

                                                if (ht_ch["data"] != null || ht_ch["data_min"] != null || ht_ch["data_max"] != null)
                                                {
                                                    long chunkSize = DSConvert.ToInt64((object)ht_ch["size"]);
                                                    if (chunkSize > 0)
                                                    {
                                                        long start_nb = DSConvert.ToInt64((object)ht_ch["start_nb"]);
                                                        // Without start_nb the start sample is derived from
                                                        // the package start time. Example: start_sec 30 with
                                                        // frequency 250 gives start_nb 7500; a fractional
                                                        // product is truncated by the long cast.
                                                        if (ht_ch["start_nb"] == null)
                                                        {
                                                            start_nb = (long)(pck_start_sec * channel.frequency);
                                                        }
                                                        // A negative start skips this chunk only; other
                                                        // channels of the same package are still processed.
                                                        if (start_nb < 0)
                                                        {
                                                            continue;
                                                        }

                                                        // Fresh extremes per chunk, since this path has no
                                                        // per-channel running values.
                                                        double min = double.MaxValue;
                                                        double max = double.MinValue;


                                                        int data_mode = DSConvert.ToInt((object)ht_ch["data_mode"]);
                                                        object data_obj = ht_ch["data"];
                                                        object data_min_obj = ht_ch["data_min"];
                                                        object data_max_obj = ht_ch["data_max"];
                                                        // The shape comes from the channel itself here, not
                                                        // from the file's ysize, zsize and tsize.
                                                        SetChannelData(channel, start_nb, (long)chunkSize, (int)channel.YSize, (int)channel.ZSize, (int)channel.TSize, data_mode, data_obj, data_min_obj, data_max_obj, ref min, ref max);

                                                    }

                                                }

                                            }
                                        }

                                    }
                                    // Each package and, after the loop, the whole list are nulled
                                    // so their payloads can be collected before the next signal is
                                    // parsed.
                                    temp_data_list[pos] = null;
                                }
                            }
                            ht["data_list"] = null;
                        }
                        //ht["data_list"] END

                        measurement.AddSignal(signal);
                    }
                }


            }

            // Events must be a list of hashtables; each is attached to a signal by signal_index,
            // which needs all signals added first and is why events are read last.
            if (ht_global["Events"] != null && ht_global["Events"] is DSArrayList)
            {
                DSArrayList arrList = (DSArrayList)ht_global["Events"];
                for (int i = 0; i < arrList.Count; i++)
                {
                    if (arrList[i] != null && arrList[i] is IDSHashtable)
                    {
                        // Each event hashtable becomes a DTEvent; as in the other sections, every
                        // key except signal_index is optional.
                        DTEvent ev = new DTEvent();
                        IDSHashtable ht = (IDSHashtable)arrList[i];
                        string version = DSConvert.GetString((object)ht["Version"]);

                        if (ht["id"] != null)
                        {
                            ev.DBID = DSConvert.GetString((object)ht["id"]);
                        }

                        // signal_index is read without a presence check and decides below which
                        // signal receives the event.
                        int signal_index = DSConvert.ToInt((object)ht["signal_index"]);

                        if (ht["channel_id"] != null)
                        {
                            ev.ChannelDBID = DSConvert.GetString((object)ht["channel_id"]);
                        }
                        if (ht["channel_index"] != null)
                        {
                            ev.ChannelIndex = DSConvert.ToInt((object)ht["channel_index"]);
                        }
                        if (ht["channel_type"] != null)
                        {
                            ev.ChannelType = DSConvert.ToInt((object)ht["channel_type"]);
                        }
                        // parameter_id maps to DTParameter, and alert_setting is read as a 64-bit
                        // value.
                        if (ht["parameter_id"] != null)
                        {
                            ev.DTParameter = DSConvert.ToInt((object)ht["parameter_id"]);
                        }

                        if (ht["alert_setting"] != null)
                        {
                            ev.AlertSetting = DSConvert.ToInt64((object)ht["alert_setting"]);
                        }
                        if (ht["mode"] != null)
                        {
                            ev.Mode = DSConvert.ToInt((object)ht["mode"]);
                        }
                        if (ht["ch_cattype"] != null)
                        {
                            ev.ChCatType = (DTChCatType)DSConvert.ToInt((object)ht["ch_cattype"]);
                        }

                        // channel_index is read again here as a 64-bit value; this later
                        // assignment is the one that remains.
                        if (ht["channel_index"] != null)
                        {
                            ev.ChannelIndex = DSConvert.ToInt64((object)ht["channel_index"]);
                        }
                        if (ht["date"] != null)
                        {
                            ev.Date = DSDateTime.FromObject((object)ht["date"]);
                        }
                        // As with signals, datetime_mode takes precedence over date_type because
                        // it is read second.
                        if (ht["date_type"] != null)
                        {
                            ev.DateTimeMode = DSConvert.ToInt((object)ht["date_type"]);
                        }
                        if (ht["datetime_mode"] != null)
                        {
                            ev.DateTimeMode = DSConvert.ToInt((object)ht["datetime_mode"]);
                        }
                        if (ht["status"] != null)
                        {
                            ev.Status = DSConvert.ToInt((object)ht["status"]);
                        }
                        if (ht["type"] != null)
                        {
                            ev.Type = DSConvert.ToInt((object)ht["type"]);
                        }
                        if (ht["type1"] != null)
                        {
                            ev.Type1 = DSConvert.ToInt((object)ht["type1"]);
                        }
                        if (ht["type2"] != null)
                        {
                            ev.Type2 = DSConvert.ToInt((object)ht["type2"]);
                        }
                        if (ht["severity_level"] != null)
                        {
                            ev.SeverityLevel = DSConvert.ToInt((object)ht["severity_level"]);
                        }
                        if (ht["annotation_type"] != null)
                        {
                            ev.AnnotationType = DSConvert.ToInt((object)ht["annotation_type"]);
                        }
                        if (ht["view_type"] != null)
                        {
                            ev.ViewType = DSConvert.ToInt((object)ht["view_type"]);
                        }
                        if (ht["duration"] != null)
                        {
                            ev.Duration = DSConvert.ToDouble((object)ht["duration"]);
                        }
                        if (ht["offset"] != null)
                        {
                            ev.Offset = DSConvert.ToDouble((object)ht["offset"]);
                        }

                        if (ht["time"] != null)
                        {
                            ev.Time = DSConvert.ToDouble((object)ht["time"]);
                        }

                        if (ht["alert_value"] != null)
                        {
                            ev.AlertValue = DSConvert.ToDouble((object)ht["alert_value"]);
                        }
                        if (ht["alert_text"] != null)
                        {
                            ev.AlertText = DSConvert.GetString((object)ht["alert_text"]);
                        }
                        if (ht["alert_units"] != null)
                        {
                            ev.AlertUnits = DSConvert.GetString((object)ht["alert_units"]);
                        }

                        if (ht["comments"] != null)
                        {
                            ev.Comments = DSConvert.GetString((object)ht["comments"]);
                        }

                        if (ht["parameters"] != null)
                        {
                            ev.Parameters = DSConvert.GetString((object)ht["parameters"]);
                        }

                        // An event whose signal_index is not below the signal count, or that
                        // points at a null signal, is dropped without error.
                        if (measurement.Size > signal_index && measurement.GetSignal(signal_index) != null)
                        {
                            DTSignal signal = (DTSignal)measurement.GetSignal(signal_index);
                            // The event list is created on first use, so signals that receive no
                            // events keep a null eventList.
                            if (signal.eventList == null)
                            {
                                signal.eventList = new DSArrayListEvent();
                            }
                            signal.eventList.Add(ev);
                        }
                    }
                }
            }
            return measurement;
        }

        /// <summary>
        /// Allocates a channel's sample storage for XSize samples before SetChannelData writes into
        /// it. Each mode branch gets a container from DTChannel.GetChannelData, enables empty
        /// chunks for data_mode1 3 or 4 when data_chunk_size is positive, sets Y and Z sizes where
        /// the layout needs them, and initializes storage. For data_mode1 2 with a nonzero invalid
        /// value every slot is pre-filled with it, so ranges no chunk covers read as invalid.
        /// Returns the same channel, or null for a null channel.
        /// </summary>
        public static DTChannel SetUpChannelData(DTChannel ch, long XSize, ref double min, ref double max)
        {

            if (ch == null)
            {
                return null;
            }

            // min and max are reset to the widest sentinels; modes 2 and 3 then replace them with
            // the channel's Min and Max, while modes 0, 1 and 4 leave the sentinels in place.
            min = double.MaxValue;
            max = double.MinValue;
            int byteSize = DSConvert.GetDataTypeBytes(ch.data_type, ch.data_type1, ch.data_type2);


            long size = XSize;
            int data_mode1 = ch.data_mode1;
            if (ch.mode == 0 || ch.mode == 1 || ch.mode == 4)
            {
                // A default container is created only when none exists, then GetChannelData
                // returns the container to use for this mode and data type, which replaces
                // ch.data.
                if (ch.data == null)
                {
                    ch.data = new DTChannelData();
                }

                ch.data = DTChannel.GetChannelData(ch.data, ch.mode, ch.data_type, ch.data_type1, ch.data_type2, 0, -1, -1);

                // For chunked storage, empty chunks are enabled and the chunk size set, and
                // SetInvalidValue is called again after those settings with the channel's current
                // invalid value and range.
                if (data_mode1 == 3 || data_mode1 == 4)
                {
                    if (ch.data_chunk_size > 0 && ch.data != null)
                    {
                        ch.data.EnableEmptyChunks = true;
                        ch.data.DataChunkSize = ch.data_chunk_size;
                        ch.SetInvalidValue(ch.invalid_value, ch.invalid_min, ch.invalid_max);
                    }
                }

                // Above 60000 samples, unless data_mode1 is 3, storage is set up with
                // initDataWithOffset(size - 60000, size) instead of initData. Example: 100000
                // samples gives initDataWithOffset(40000, 100000); 50000 samples, or any count
                // with data_mode1 3, gives initData(size).
                if (size > 60000 && data_mode1 != 3)
                {
                    ch.initDataWithOffset(size - 60000, size);
                }
                else
                {
                    ch.initData(size);
                }

                // Pre-filling happens only for data_mode1 2 and a nonzero invalid value; it writes
                // each of the size samples so gaps between chunks read back as invalid. With
                // invalid value 0 the fill is skipped.
                if (ch.invalid_value != 0 && data_mode1 == 2)
                {
                    for (int j = 0; j < size; j++)
                    {
                        ch[j] = ch.invalid_value;
                    }
                }
            }
            else if (ch.mode == 2)
            {
                // Mode 2 uses a 2D container and sets the Y size before storage is initialized;
                // unlike mode 3, the chunk settings come after SetSizeY here.
                if (ch.data == null)
                {
                    ch.data = new DTChannelData2D();
                }
                ch.data = DTChannel.GetChannelData(ch.data, ch.mode, ch.data_type, ch.data_type1, ch.data_type2, 0, -1, -1);

                ch.SetSizeY((int)ch.YSize);
                if (data_mode1 == 3 || data_mode1 == 4)
                {
                    if (ch.data_chunk_size > 0 && ch.data != null)
                    {
                        ch.data.EnableEmptyChunks = true;
                        ch.data.DataChunkSize = ch.data_chunk_size;
                        ch.SetInvalidValue(ch.invalid_value, ch.invalid_min, ch.invalid_max);
                    }
                }

                if (size > 60000 && data_mode1 != 3)
                {
                    ch.initDataWithOffset(size - 60000, size);
                }
                else
                {
                    ch.initData(size);
                }
                min = ch.Min;
                max = ch.Max;
                // The pre-fill covers every Y slot of every sample, size times YSize writes in
                // all.
                if (ch.invalid_value != 0 && data_mode1 == 2)
                {
                    for (int j = 0; j < size; j++)
                    {
                        for (int z = 0; z < ch.YSize; z++)
                        {
                            ch[j, z, 0, 0] = ch.invalid_value;
                        }
                    }
                }
            }
            else if (ch.mode == 3)
            {
                // Mode 3 applies the chunk settings first, then sets both Y and Z sizes before
                // initializing storage.
                if (ch.data == null)
                {
                    ch.data = new DTChannelData2D();
                }
                ch.data = DTChannel.GetChannelData(ch.data, ch.mode, ch.data_type, ch.data_type1, ch.data_type2, 0, -1, -1);

                if (data_mode1 == 3 || data_mode1 == 4)
                {
                    if (ch.data_chunk_size > 0 && ch.data != null)
                    {
                        ch.data.EnableEmptyChunks = true;
                        ch.data.DataChunkSize = ch.data_chunk_size;
                        ch.SetInvalidValue(ch.invalid_value, ch.invalid_min, ch.invalid_max);
                    }
                }

                ch.SetSizeY((int)ch.YSize);
                ch.SetSizeZ((int)ch.ZSize);

                if (size > 60000 && data_mode1 != 3)
                {
                    ch.initDataWithOffset(size - 60000, size);
                }
                else
                {
                    ch.initData(size);
                }
                min = ch.Min;
                max = ch.Max;
                // The pre-fill here covers size times YSize times ZSize slots; z runs over YSize
                // and t over ZSize.
                if (ch.invalid_value != 0 && data_mode1 == 2)
                {
                    for (int j = 0; j < size; j++)
                    {
                        for (int z = 0; z < ch.YSize; z++)
                        {
                            for (int t = 0; t < ch.ZSize; t++)
                            {
                                ch[j, z, t, 0] = ch.invalid_value;
                            }
                        }
                    }
                }
            }
            // The channel is changed in place; the return value is the same object.
            return ch;
        }


        /// <summary>
        /// Writes XSize samples starting at sample XStart into a channel whose storage
        /// SetUpChannelData prepared. data_mode picks the input form: comma-separated text for 0 or
        /// 1, Base64 text for 2, byte arrays for 3 or 4. In modes 0, 1 and 4 every valid value
        /// widens min and max; modes 2 and 3 store values without touching them. Returns the
        /// channel, or null when the channel is null or Base64 decoding fails, in which case
        /// nothing of this chunk is written.
        /// </summary>
        public static DTChannel SetChannelData(DTChannel ch, long XStart, long XSize, int YSize, int ZSize, int TSize, int data_mode, object data_obj, object data_min_obj, object data_max_obj, ref double min, ref double max)
        {
            if (ch == null)
            {
                return null;
            }

            double value = 0;
            int byteSize = DSConvert.GetDataTypeBytes(ch.data_type, ch.data_type1, ch.data_type2);


            long size = XSize;
            long start = XStart;
            int data_mode1 = ch.data_mode1;
            if (ch.mode == 0 || ch.mode == 1 || ch.mode == 4)
            {

                // Text input: data is always read, while data_min and data_max are read only for
                // mode 4 and otherwise stay empty strings.
                if (data_mode == 1 || data_mode == 0)
                {

                    string data = DSConvert.GetString(data_obj);
                    string data_min = "";
                    string data_max = "";
                    if (ch.mode == 4)
                    {
                        data_min = DSConvert.GetString(data_min_obj);
                        data_max = DSConvert.GetString(data_max_obj);
                    }

                    // A trailing comma is appended when missing, so Split yields one extra empty
                    // element after the last value. Example: "1,2,3" becomes "1,2,3," and splits
                    // into four elements, the last empty.
                    if (data.CompareTo("") != 0)
                    {
                        if (data.Substring(data.Length - 1, 1).CompareTo(",") != 0)
                        {
                            data = data + ",";
                        }
                    }
                    if (ch.mode == 4)
                    {
                        if (data_min.CompareTo("") != 0)
                        {
                            if (data_min.Substring(data_min.Length - 1, 1).CompareTo(",") != 0)
                            {
                                data_min = data_min + ",";
                            }
                        }
                        if (data_max.CompareTo("") != 0)
                        {
                            if (data_max.Substring(data_max.Length - 1, 1).CompareTo(",") != 0)
                            {
                                data_max = data_max + ",";
                            }
                        }
                    }

                    string[] arr_data = null;
                    string[] arr_data_min = null;
                    string[] arr_data_max = null;
                    if (data != null)
                    {
                        arr_data = data.Split(',');
                    }
                    if (ch.mode == 4)
                    {
                        if (data_min != null)
                        {
                            arr_data_min = data_min.Split(',');
                        }
                        if (data_max != null)
                        {
                            arr_data_max = data_max.Split(',');
                        }
                    }

                    // Writes up to size samples; positions beyond the split array are left
                    // untouched. Example: three values (four elements after the trailing comma)
                    // and size 5 write positions start to start + 3, the last from the empty
                    // element, and skip start + 4.
                    for (int j = 0; j < size; j++)
                    {
                        if (arr_data != null && arr_data.Length > j)
                        {
                            value = DSConvert.ToDouble(arr_data[j], ch.invalid_value);
                            ch[(long)start + j, 0] = value;

                            if (!ch.IsInvalidValue(value))
                            {
                                if (min > value) min = value;
                                if (max < value) max = value;
                            }
                        }
                        // Mode 4 stores the min track at index 1 and the max track at index 2 of
                        // the same sample, each bounded by its own array length.
                        if (ch.mode == 4)
                        {
                            if (arr_data_min != null && arr_data_min.Length > j)
                            {
                                value = DSConvert.ToDouble(arr_data_min[j], ch.invalid_value);
                                ch[start + j, 1] = value;
                                if (!ch.IsInvalidValue(value))
                                {
                                    if (min > value) min = value;
                                    if (max < value) max = value;
                                }
                            }
                            if (arr_data_max != null && arr_data_max.Length > j)
                            {
                                value = DSConvert.ToDouble(arr_data_max[j], ch.invalid_value);
                                ch[start + j, 2] = value;
                                if (!ch.IsInvalidValue(value))
                                {
                                    if (min > value) min = value;
                                    if (max < value) max = value;
                                }
                            }
                        }
                    }
                    //end for j
                }
                else if (data_mode == 2 || data_mode == 3 || data_mode == 4)
                {
                    byte[] data_bytes_main = null;
                    byte[] data_bytes_min = null;
                    byte[] data_bytes_max = null;

                    // Base64 input: spaces are turned back into '+' before decoding, and all three
                    // strings are decoded whatever the channel mode. Any exception from the three
                    // decodes returns null before anything is written.
                    if (data_mode == 2)
                    {
                        try
                        {
                            data_bytes_main = System.Convert.FromBase64String(DSConvert.GetString(data_obj)?.Replace(" ", "+"));
                            data_bytes_min = System.Convert.FromBase64String(DSConvert.GetString(data_min_obj)?.Replace(" ", "+"));
                            data_bytes_max = System.Convert.FromBase64String(DSConvert.GetString(data_max_obj)?.Replace(" ", "+"));
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // Byte input: the objects are cast to byte[] directly; a payload of
                        // another type throws InvalidCastException, which this method does not
                        // catch.
                        data_bytes_main = (byte[])data_obj;
                        data_bytes_min = (byte[])data_min_obj;
                        data_bytes_max = (byte[])data_max_obj;
                    }
                    // Typed result arrays for the main, min and max tracks; only the family
                    // matching the data type is ever assigned, the rest stay null.
                    byte[,,] dataMain_byte = null;
                    UInt16[,,] dataMain_int16u = null;
                    int[,,] dataMain_int = null;
                    double[,,] dataMain_double = null;
                    IDSData[,,] dataMain_dataObj = null;

                    byte[,,] dataMin_byte = null;
                    UInt16[,,] dataMin_int16u = null;
                    int[,,] dataMin_int = null;
                    double[,,] dataMin_double = null;
                    IDSData[,,] dataMin_dataObj = null;

                    byte[,,] dataMax_byte = null;
                    UInt16[,,] dataMax_int16u = null;
                    int[,,] dataMax_int = null;
                    double[,,] dataMax_double = null;
                    IDSData[,,] dataMax_dataObj = null;

                    int arr_length_main = 0;
                    int arr_length_min = 0;
                    int arr_length_max = 0;
                    // Exactly one decoder family is used: DSData when data_mode is 4 or the type
                    // is DSData, byte for Byte, UInt16 for UInt16, UInt12 and UInt10, int for
                    // Int16 and Int32, and double for every other type. Each decoder is given
                    // size, YSize and ZSize.
                    if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                    {
                        dataMain_dataObj = DSConvert.DecodeArray3DSData(data_bytes_main, ch.data_type, ch.data_type1, ch.mode, (int)size, YSize, ZSize);
                        dataMin_dataObj = DSConvert.DecodeArray3DSData(data_bytes_min, ch.data_type, ch.data_type1, ch.mode, (int)size, YSize, ZSize);
                        dataMax_dataObj = DSConvert.DecodeArray3DSData(data_bytes_max, ch.data_type, ch.data_type1, ch.mode, (int)size, YSize, ZSize);

                        // Only the first dimension is used as the usable sample count; a null
                        // result leaves the count at 0, so that track writes nothing.
                        if (dataMain_dataObj != null)
                        {
                            arr_length_main = dataMain_dataObj.GetLength(0);
                        }
                        if (dataMin_dataObj != null)
                        {
                            arr_length_min = dataMin_dataObj.GetLength(0);
                        }
                        if (dataMax_dataObj != null)
                        {
                            arr_length_max = dataMax_dataObj.GetLength(0);
                        }
                    }
                    else if (ch.data_type == DSDataType.Byte)
                    {
                        dataMain_byte = DSConvert.DecodeArray3Byte(data_bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMin_byte = DSConvert.DecodeArray3Byte(data_bytes_min, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMax_byte = DSConvert.DecodeArray3Byte(data_bytes_max, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        if (dataMain_byte != null)
                        {
                            arr_length_main = dataMain_byte.GetLength(0);
                        }
                        if (dataMin_byte != null)
                        {
                            arr_length_min = dataMin_byte.GetLength(0);
                        }
                        if (dataMax_byte != null)
                        {
                            arr_length_max = dataMax_byte.GetLength(0);
                        }
                    }
                    else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                    {
                        dataMain_int16u = DSConvert.DecodeArray3UInt16(data_bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMin_int16u = DSConvert.DecodeArray3UInt16(data_bytes_min, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMax_int16u = DSConvert.DecodeArray3UInt16(data_bytes_max, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        if (dataMain_int16u != null)
                        {
                            arr_length_main = dataMain_int16u.GetLength(0);
                        }
                        if (dataMin_int16u != null)
                        {
                            arr_length_min = dataMin_int16u.GetLength(0);
                        }
                        if (dataMax_int16u != null)
                        {
                            arr_length_max = dataMax_int16u.GetLength(0);
                        }
                    }
                    else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                    {
                        dataMain_int = DSConvert.DecodeArray3Int(data_bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMin_int = DSConvert.DecodeArray3Int(data_bytes_min, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMax_int = DSConvert.DecodeArray3Int(data_bytes_max, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        if (dataMain_int != null)
                        {
                            arr_length_main = dataMain_int.GetLength(0);
                        }
                        if (dataMin_int != null)
                        {
                            arr_length_min = dataMin_int.GetLength(0);
                        }
                        if (dataMax_int != null)
                        {
                            arr_length_max = dataMax_int.GetLength(0);
                        }
                    }
                    else
                    {
                        dataMain_double = DSConvert.DecodeArray3Double(data_bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMin_double = DSConvert.DecodeArray3Double(data_bytes_min, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        dataMax_double = DSConvert.DecodeArray3Double(data_bytes_max, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                        if (dataMain_double != null)
                        {
                            arr_length_main = dataMain_double.GetLength(0);
                        }
                        if (dataMin_double != null)
                        {
                            arr_length_min = dataMin_double.GetLength(0);
                        }
                        if (dataMax_double != null)
                        {
                            arr_length_max = dataMax_double.GetLength(0);
                        }
                    }
                    // The loop always runs size times, but each track writes only where j is below
                    // its own decoded length, so a short payload fills just a prefix of the range.
                    for (long j = 0; j < size; j++)
                    {


                        if (j >= 0 && j < arr_length_main)
                        {
                            // DSData samples are stored as objects with SetObj, and only the main
                            // object's GetValue(0, 0) feeds min and max. For mode 4 the min and
                            // max objects go to indexes 1 and 2, and continue skips the numeric
                            // tracks below for this j.
                            if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                            {
                                IDSData dataValue = dataMain_dataObj[j, 0, 0];
                                ch.SetObj(dataValue, start + j);
                                if (dataValue != null)
                                {
                                    value = dataValue.GetValue(0, 0);
                                    if (!ch.IsInvalidValue(value))
                                    {
                                        if (min > value)
                                        {
                                            min = value;
                                        }
                                        if (max < value)
                                        {
                                            max = value;
                                        }
                                    }
                                }
                                if (ch.mode == 4)
                                {
                                    if (j < arr_length_min)
                                    {
                                        ch.SetObj(dataMin_dataObj[j, 0, 0], start + j, 1);
                                    }
                                    if (j < arr_length_max)
                                    {
                                        ch.SetObj(dataMax_dataObj[j, 0, 0], start + j, 2);
                                    }
                                }
                                continue;
                            }
                            else if (ch.data_type == DSDataType.Byte)
                            {
                                value = dataMain_byte[j, 0, 0];
                            }
                            else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                            {
                                value = dataMain_int16u[j, 0, 0];
                            }
                            else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                            {
                                value = dataMain_int[j, 0, 0];
                            }
                            else
                            {
                                value = dataMain_double[j, 0, 0];
                            }

                            // Values from any integer array are widened to double before being
                            // stored at index 0.
                            ch[(long)start + j, 0] = value;

                            if (!ch.IsInvalidValue(value))
                            {
                                if (min > value) min = value;
                                if (max < value) max = value;
                            }
                        }

                        // The numeric min and max tracks for mode 4 are handled here. Because the
                        // DSData branch above ends with continue, the DSData branches below run
                        // only for j at or beyond the main array's length.
                        if (ch.mode == 4)
                        {
                            if (j >= 0 && j < arr_length_min)
                            {
                                if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                                {
                                    IDSData dataValue = dataMin_dataObj[j, 0, 0];
                                    ch.SetObj(dataValue, start + j, 1);
                                    if (j < arr_length_max)
                                    {
                                        ch.SetObj(dataMax_dataObj[j, 0, 0], start + j, 2);
                                    }
                                    continue;
                                }
                                if (ch.data_type == DSDataType.Byte)
                                {
                                    value = dataMin_byte[j, 0, 0];
                                }
                                else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                                {
                                    value = dataMin_int16u[j, 0, 0];
                                }
                                else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                                {
                                    value = dataMin_int[j, 0, 0];
                                }
                                else
                                {
                                    value = dataMin_double[j, 0, 0];
                                }
                                ch[start + j, 1] = value;
                                if (!ch.IsInvalidValue(value))
                                {
                                    if (min > value) min = value;
                                    if (max < value) max = value;
                                }
                            }
                            if (j >= 0 && j < arr_length_max)
                            {
                                if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                                {
                                    IDSData dataValue = dataMax_dataObj[j, 0, 0];
                                    ch.SetObj(dataValue, start + j, 2);
                                    continue;
                                }
                                if (ch.data_type == DSDataType.Byte)
                                {
                                    value = dataMax_byte[j, 0, 0];
                                }
                                else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                                {
                                    value = dataMax_int16u[j, 0, 0];
                                }
                                else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                                {
                                    value = dataMax_int[j, 0, 0];
                                }
                                else
                                {
                                    value = dataMax_double[j, 0, 0];
                                }
                                ch[start + j, 2] = value;
                                if (!ch.IsInvalidValue(value))
                                {
                                    if (min > value) min = value;
                                    if (max < value) max = value;
                                }
                            }
                        }
                    }
                }
            }
            else if (ch.mode == 2)
            {
                // Mode 2 text: '|' and '&' separators are turned into commas, flattening rows into
                // one list read row by row, element index j × YSize + z. Example: YSize 4, j 2, z
                // 1 reads element 9.
                if (data_mode == 1 || data_mode == 0)
                {
                    string data = DSConvert.GetString(data_obj) ?? "";
                    data = data.Replace("|", ",").Replace("&", ",");
                    string[] arr_data = data.Split(',');

                    for (long j = 0; j < size; j++)
                    {
                        for (long z = 0; z < ch.YSize; z++)
                        {
                            long iii = (long)(j * ch.YSize + z);
                            value = 0;
                            // Positions past the end of the text get 0 rather than being left
                            // untouched, and this layout does no min or max tracking.
                            if (arr_data.Length > iii)
                            {
                                value = DSConvert.ToDouble(arr_data[iii], ch.invalid_value);
                            }
                            ch[(long)start + j, z] = value;
                        }
                    }
                }
                else if (data_mode == 2 || data_mode == 3 || data_mode == 4)
                {
                    // Mode 2 binary input decodes only the main payload; the min and max objects
                    // are not used for this layout.
                    byte[] bytes_main = null;

                    if (data_mode == 2)
                    {
                        try
                        {
                            bytes_main = System.Convert.FromBase64String(DSConvert.GetString(data_obj)?.Replace(" ", "+"));
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        bytes_main = (byte[])data_obj;
                    }
                    byte[,,] data_byte = null;
                    UInt16[,,] data_int16u = null;
                    int[,,] data_int = null;
                    double[,,] data_double = null;
                    IDSData[,,] data_dataObj = null;

                    if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                    {
                        data_dataObj = DSConvert.DecodeArray3DSData(bytes_main, ch.data_type, ch.data_type1, ch.mode, (int)size, YSize, ZSize);
                    }
                    else if (ch.data_type == DSDataType.Byte)
                    {
                        data_byte = DSConvert.DecodeArray3Byte(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                    {
                        data_int16u = DSConvert.DecodeArray3UInt16(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                    {
                        data_int = DSConvert.DecodeArray3Int(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    else
                    {
                        data_double = DSConvert.DecodeArray3Double(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    // The decoded arrays are indexed directly for every j and z, so they must hold
                    // at least size rows and YSize columns; unlike the 1D branch there is no
                    // per-track length bound.
                    for (long j = 0; j < size; j++)
                    {
                        for (long z = 0; z < ch.YSize; z++)
                        {
                            if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                            {
                                // DSData objects are stored per Y slot with SetObj and skip the
                                // numeric store below.
                                IDSData dataValue = data_dataObj[j, z, 0];
                                ch.SetObj(dataValue, start + j, z);
                                continue;
                            }

                            else if (ch.data_type == DSDataType.Byte)
                            {
                                value = data_byte[j, z, 0];
                            }
                            else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                            {
                                value = data_int16u[j, z, 0];
                            }
                            else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                            {
                                value = data_int[j, z, 0];
                            }
                            else
                            {
                                value = data_double[j, z, 0];
                            }
                            ch[(long)start + j, (long)z, 0, 0] = value;
                        }
                    }
                }
            }
            else if (ch.mode == 3)
            {
                // Mode 3 text uses the same flattening with index j × YSize × ZSize + z × ZSize +
                // t. Example: YSize 2, ZSize 3, j 1, z 1, t 2 reads element 6 + 3 + 2 = 11.
                if (data_mode == 1 || data_mode == 0)
                {
                    string data = DSConvert.GetString(data_obj) ?? "";
                    data = data.Replace("|", ",").Replace("&", ",");
                    string[] arr_data = data.Split(',');

                    for (long j = 0; j < size; j++)
                    {
                        for (long z = 0; z < ch.YSize; z++)
                        {
                            for (long t = 0; t < ch.ZSize; t++)
                            {
                                long iii = (long)(j * ch.YSize * ch.ZSize + z * ch.ZSize + t);
                                value = 0;
                                if (arr_data.Length > iii)
                                {
                                    value = DSConvert.ToDouble(arr_data[iii], ch.invalid_value);
                                }
                                ch[(long)start + j, (long)z, (long)t, 0] = value;
                            }
                        }
                    }
                }
                else if (data_mode == 2 || data_mode == 3 || data_mode == 4)
                {
                    // Mode 3 binary input mirrors mode 2 but keeps the third dimension, writing
                    // each [j, z, t] value or DSData object.
                    byte[] bytes_main = null;

                    if (data_mode == 2)
                    {
                        try
                        {
                            bytes_main = System.Convert.FromBase64String(DSConvert.GetString(data_obj)?.Replace(" ", "+"));
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        bytes_main = (byte[])data_obj;
                    }
                    byte[,,] data_byte = null;
                    UInt16[,,] data_int16u = null;
                    int[,,] data_int = null;
                    double[,,] data_double = null;
                    IDSData[,,] data_dataObj = null;

                    if(data_mode == 4 || ch.data_type == DSDataType.DSData)
                    {
                        data_dataObj = DSConvert.DecodeArray3DSData(bytes_main, ch.data_type, ch.data_type1,ch.mode, (int)size, YSize, ZSize);
                    }
                    else if (ch.data_type == DSDataType.Byte)
                    {
                        data_byte = DSConvert.DecodeArray3Byte(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                    {
                        data_int16u = DSConvert.DecodeArray3UInt16(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                    {
                        data_int = DSConvert.DecodeArray3Int(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    else
                    {
                        data_double = DSConvert.DecodeArray3Double(bytes_main, ch.data_type, ch.mode, (int)size, YSize, ZSize);
                    }
                    for (long j = 0; j < size; j++)
                    {
                        for (long z = 0; z < ch.YSize; z++)
                        {
                            for (long t = 0; t < ch.ZSize; t++)
                            {
                                if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                                {
                                    IDSData dataValue = data_dataObj[j, z, t];
                                    ch.SetObj(dataValue, start + j, z, t);
                                    continue;
                                }
                                else if (ch.data_type == DSDataType.Byte)
                                {
                                    value = data_byte[j, z, t];
                                }
                                else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                                {
                                    value = data_int16u[j, z, t];
                                }
                                else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                                {
                                    value = data_int[j, z, t];
                                }
                                else
                                {
                                    value = data_double[j, z, t];
                                }
                                ch[(long)start + j, (long)z, (long)t, 0] = value;
                            }
                        }
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Encodes samples start to start + size - 1 of a channel into the out objects in the form
        /// data_mode asks for: comma-joined text for 0 or 1, Base64 text for 2, byte arrays for 3
        /// or 4. min and max outputs are filled only for mode 4 channels. Returns true when at
        /// least one sample is nonzero and not invalid, which MeasurementToBMF01 uses to omit empty
        /// chunks; any other data_mode leaves every output null and returns false.
        /// </summary>
        public static bool GetChannelData(DTChannel ch, int data_mode, long start, long size, out object data_obj, out object data_min_obj, out object data_max_obj)
        {
            // Outputs start as null so the early return and any unsupported data_mode leave them
            // null.
            data_obj = null;
            data_min_obj = null;
            data_max_obj = null;

            if (ch == null)
            {
                return false;
            }



            long chunkSize = size;
            int byteSize = DSConvert.GetDataTypeBytes(ch.data_type, ch.data_type1, ch.data_type2);


            string[] array_data = null;
            string[] array_data_min = null;
            string[] array_data_max = null;

            double[,,] dataMain_double = null;
            double[,,] dataMin_double = null;
            double[,,] dataMax_double = null;

            int[,,] dataMain_int = null;
            int[,,] dataMin_int = null;
            int[,,] dataMax_int = null;

            UInt16[,,] dataMain_int16u = null;
            UInt16[,,] dataMin_int16u = null;
            UInt16[,,] dataMax_int16u = null;

            byte[,,] dataMain_byte = null;
            byte[,,] dataMin_byte = null;
            byte[,,] dataMax_byte = null;


            IDSData[,,] dataMain_dataObj = null;
            IDSData[,,] dataMin_dataObj = null;
            IDSData[,,] dataMax_dataObj = null;

            // Text modes collect one string per sample; mode 4 adds parallel min and max string
            // arrays.
            if (data_mode == 1 || data_mode == 0)
            {
                array_data = new string[chunkSize];
                if (ch.mode == 4)
                {
                    array_data_min = new string[chunkSize];
                    array_data_max = new string[chunkSize];
                }
            }
            else if (data_mode == 2 || data_mode == 3 || data_mode == 4)
            {
                // Binary modes allocate [size, YSize, ZSize] arrays of the element type the
                // matching decoder family uses, with min and max arrays only for mode 4. 1D
                // layouts fill only the [j, 0, 0] slots.
                if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                {
                    dataMain_dataObj = new IDSData[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    if (ch.mode == 4)
                    {
                        dataMin_dataObj = new IDSData[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                        dataMax_dataObj = new IDSData[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    }
                }
                else if (ch.data_type == DSDataType.Byte)
                {
                    dataMain_byte = new byte[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    if (ch.mode == 4)
                    {
                        dataMin_byte = new byte[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                        dataMax_byte = new byte[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    }
                }
                else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                {
                    dataMain_int16u = new UInt16[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    if (ch.mode == 4)
                    {
                        dataMin_int16u = new UInt16[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                        dataMax_int16u = new UInt16[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    }
                }
                else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                {
                    dataMain_int = new int[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    if (ch.mode == 4)
                    {
                        dataMin_int = new int[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                        dataMax_int = new int[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    }
                }
                else
                {
                    dataMain_double = new double[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    if (ch.mode == 4)
                    {
                        dataMin_double = new double[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                        dataMax_double = new double[chunkSize, (int)ch.YSize, (int)ch.ZSize];
                    }
                }

            }
            // The loop ends early once the chunk offset j reaches the channel's Size; slots after
            // that stay null or zero, and String.Join writes null slots as empty text.
            long chSize = ch.Size;
            string str = "";
            double value = 0;
            double valueMin = 0;
            double valueMax = 0;
            bool noValue = true;
            for (int j = 0; j < (int)chunkSize; j++)
            {
                if (ch == null || j >= chSize)
                {
                    break;
                }
                if (data_mode == 1 || data_mode == 0)
                {
                    if (ch.mode == 0 || ch.mode == 1 || ch.mode == 4)
                    {
                        value = ch[(long)start + j, 0, 0, 0];
                        array_data[j] = DSConvert.GetString(value);
                        // A sample counts as data when nonzero and not invalid. For channels that
                        // IsChInvalid32768 flags, the value 32768 in the main track also counts as
                        // empty; example: such a mode 0 or 1 channel holding only 0 and 32768
                        // returns false. The min and max tracks have no such exception.
                        if (value != 0 && !ch.IsInvalidValue(value))
                        {
                            if (!DTChannelTools.IsChInvalid32768(ch.ch_cattype, ch.ch_type1) || value != 32768)
                            {
                                noValue = false;
                            }
                        }
                        if (ch.mode == 4)
                        {
                            value = ch[(long)start + j, 1, 0, 0];
                            array_data_min[j] = DSConvert.GetString(value);
                            if (value != 0 && !ch.IsInvalidValue(value))
                            {
                                noValue = false;
                            }
                            value = ch[(long)start + j, 2, 0, 0];
                            array_data_max[j] = DSConvert.GetString(value);
                            if (value != 0 && !ch.IsInvalidValue(value))
                            {
                                noValue = false;
                            }
                        }
                    }
                    else if (ch.mode == 2)
                    {
                        // Mode 2 joins a sample's Y values with '|', and mode 3 joins Z values
                        // with '&' inside each Y group and the groups with '|'. Example: YSize 2,
                        // ZSize 2 gives "1&2|3&4". SetChannelData turns both separators back into
                        // commas.
                        str = "";
                        for (int z = 0; z < ch.YSize; z++)
                        {
                            value = ch[(long)start + j, z, 0, 0];
                            if (value != 0 && !ch.IsInvalidValue(value))
                            {
                                noValue = false;
                            }
                            if (z > 0)
                            {
                                str = str + '|';
                            }
                            str = str + DSConvert.GetString(value);
                        }
                        array_data[j] = str;
                    }
                    else if (ch.mode == 3)
                    {
                        str = "";
                        for (int z = 0; z < ch.YSize; z++)
                        {
                            string zText = "";
                            for (int t = 0; t < ch.ZSize; t++)
                            {
                                value = ch[(long)start + j, z, t, 0];
                                if (value != 0 && !ch.IsInvalidValue(value))
                                {
                                    noValue = false;
                                }
                                if (t > 0)
                                {
                                    zText = zText + '&';
                                }
                                zText = zText + DSConvert.GetString(value);
                            }
                            if (z > 0)
                            {
                                str = str + '|';
                            }
                            str = str + zText;
                        }
                        array_data[j] = str;
                    }
                }
                else if (data_mode == 2 || data_mode == 3 || data_mode == 4)
                {
                    // Values are narrowed to the element type with casts from double, which drop
                    // fractional parts; example: 3.7 is stored as 3 in an int array. DSData
                    // channels instead store the object from GetObj.
                    if (ch.mode == 0 || ch.mode == 1 || ch.mode == 4)
                    {
                        value = ch[start + j, 0, 0, 0];
                        if (value != 0 && !ch.IsInvalidValue(value))
                        {
                            if (!DTChannelTools.IsChInvalid32768(ch.ch_cattype, ch.ch_type1) || value != 32768)
                            {
                                noValue = false;
                            }
                        }
                        if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                        {
                            dataMain_dataObj[j, 0, 0] = ch.GetObj(start + j);
                        }
                        else if (ch.data_type == DSDataType.Byte)
                        {
                            dataMain_byte[j, 0, 0] = (byte)value;
                        }
                        else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                        {
                            dataMain_int16u[j, 0, 0] = (UInt16)value;
                        }
                        else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                        {
                            dataMain_int[j, 0, 0] = (int)value;
                        }
                        else
                        {
                            dataMain_double[j, 0, 0] = value;
                        }
                        if (ch.mode == 4)
                        {
                            valueMin = ch[start + j, 1, 0, 0];
                            if (valueMin != 0 && !ch.IsInvalidValue(valueMin))
                            {
                                noValue = false;
                            }
                            valueMax = ch[start + j, 2, 0, 0];
                            if (valueMax != 0 && !ch.IsInvalidValue(valueMax))
                            {
                                noValue = false;
                            }
                            if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                            {
                                // For mode 4 DSData channels, the min and max objects come from
                                // indexes 1 and 2 of the same sample.
                                dataMin_dataObj[j, 0, 0] = ch.GetObj(start + j, 1, 0);
                                dataMax_dataObj[j, 0, 0] = ch.GetObj(start + j, 2, 0);
                            }
                            else if (ch.data_type == DSDataType.Byte)
                            {
                                dataMin_byte[j, 0, 0] = (byte)valueMin;
                                dataMax_byte[j, 0, 0] = (byte)valueMax;
                            }
                            else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                            {
                                dataMin_int16u[j, 0, 0] = (UInt16)valueMin;
                                dataMax_int16u[j, 0, 0] = (UInt16)valueMax;
                            }
                            else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                            {
                                dataMin_int[j, 0, 0] = (int)valueMin;
                                dataMax_int[j, 0, 0] = (int)valueMax;
                            }
                            else
                            {
                                dataMin_double[j, 0, 0] = valueMin;
                                dataMax_double[j, 0, 0] = valueMax;
                            }
                        }
                    }
                    else if (ch.mode == 2)
                    {
                        for (int z = 0; z < ch.YSize; z++)
                        {
                            value = ch[start + j, z, 0, 0];
                            if (value != 0 && !ch.IsInvalidValue(value))
                            {
                                noValue = false;
                            }

                            if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                            {
                                dataMain_dataObj[j, z, 0] = ch.GetObj(start + j, z, 0);
                            }
                            else if (ch.data_type == DSDataType.Byte)
                            {
                                dataMain_byte[j, z, 0] = (byte)value;
                            }
                            else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                            {
                                dataMain_int16u[j, z, 0] = (UInt16)value;
                            }
                            else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                            {
                                dataMain_int[j, z, 0] = (int)value;
                            }
                            else
                            {
                                dataMain_double[j, z, 0] = value;
                            }
                        }
                    }
                    else if (ch.mode == 3)
                    {
                        for (int z = 0; z < ch.YSize; z++)
                        {
                            for (int t = 0; t < ch.ZSize; t++)
                            {
                                value = ch[start + j, z, t, 0];
                                if (value != 0 && !ch.IsInvalidValue(value))
                                {
                                    noValue = false;
                                }

                                if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                                {
                                    dataMain_dataObj[j, z, t] = ch.GetObj(start + j, z, t);
                                }
                                else if (ch.data_type == DSDataType.Byte)
                                {
                                    dataMain_byte[j, z, t] = (byte)value;
                                }
                                else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                                {
                                    dataMain_int16u[j, z, t] = (UInt16)value;
                                }
                                else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                                {
                                    dataMain_int[j, z, t] = (int)value;
                                }
                                else
                                {
                                    dataMain_double[j, z, t] = value;
                                }
                            }
                        }
                    }
                }
            }
            if (data_mode == 1 || data_mode == 0)
            {
                string data_out = null;
                string data_min_out = null;
                string data_max_out = null;
                // String.Join uses chunkSize cast to int as its count, covering every slot
                // including ones the loop did not reach.
                data_out = String.Join(",", array_data, 0, (int)chunkSize);
                data_obj = data_out;
                if (ch.mode == 4)
                {
                    data_min_out = String.Join(",", array_data_min, 0, (int)chunkSize);
                    data_max_out = String.Join(",", array_data_max, 0, (int)chunkSize);
                    data_min_obj = data_min_out;
                    data_max_obj = data_max_out;
                }

                array_data = null;
                array_data_min = null;
                array_data_max = null;
            }
            else if (data_mode == 2 || data_mode == 3 || data_mode == 4)
            {
                // The typed arrays go through the encoder chosen by the same conditions
                // SetChannelData uses to choose its decoder, so a chunk written here reads back
                // through the same family.
                byte[] bytes_out = null;
                byte[] bytes_min_out = null;
                byte[] bytes_max_out = null;
                if (data_mode == 4 || ch.data_type == DSDataType.DSData)
                {
                    bytes_out = DSConvert.EncodeArray3DSData(dataMain_dataObj, ch.data_type, ch.data_type1, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    if (ch.mode == 4)
                    {
                        bytes_min_out = DSConvert.EncodeArray3DSData(dataMin_dataObj, ch.data_type, ch.data_type1, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                        bytes_max_out = DSConvert.EncodeArray3DSData(dataMax_dataObj, ch.data_type, ch.data_type1, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    }
                }
                else if (ch.data_type == DSDataType.Byte)
                {
                    bytes_out = DSConvert.EncodeArray3Byte(dataMain_byte, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    if (ch.mode == 4)
                    {
                        bytes_min_out = DSConvert.EncodeArray3Byte(dataMin_byte, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                        bytes_max_out = DSConvert.EncodeArray3Byte(dataMax_byte, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    }
                }
                else if (ch.data_type == DSDataType.UInt16 || ch.data_type == DSDataType.UInt12 || ch.data_type == DSDataType.UInt10)
                {
                    bytes_out = DSConvert.EncodeArray3UInt16(dataMain_int16u, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    if (ch.mode == 4)
                    {
                        bytes_min_out = DSConvert.EncodeArray3UInt16(dataMin_int16u, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                        bytes_max_out = DSConvert.EncodeArray3UInt16(dataMax_int16u, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    }
                }
                else if (ch.data_type == DSDataType.Int16 || ch.data_type == DSDataType.Int32)
                {
                    bytes_out = DSConvert.EncodeArray3Int(dataMain_int, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    if (ch.mode == 4)
                    {
                        bytes_min_out = DSConvert.EncodeArray3Int(dataMin_int, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                        bytes_max_out = DSConvert.EncodeArray3Int(dataMax_int, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    }
                }
                else
                {
                    bytes_out = DSConvert.EncodeArray3Double(dataMain_double, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    if (ch.mode == 4)
                    {
                        bytes_min_out = DSConvert.EncodeArray3Double(dataMin_double, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                        bytes_max_out = DSConvert.EncodeArray3Double(dataMax_double, ch.data_type, ch.mode, (int)chunkSize, (int)ch.YSize, (int)ch.ZSize);
                    }
                }

                // Typed arrays are released once encoded, before Base64 conversion may allocate
                // more.
                dataMain_double = null;
                dataMin_double = null;
                dataMax_double = null;

                dataMain_int = null;
                dataMin_int = null;
                dataMax_int = null;

                dataMain_int16u = null;
                dataMin_int16u = null;
                dataMax_int16u = null;

                dataMain_dataObj = null;
                dataMin_dataObj = null;
                dataMax_dataObj = null;

                dataMain_byte = null;
                dataMin_byte = null;
                dataMax_byte = null;

                // For data_mode 2 the bytes become Base64 text; any exception is swallowed,
                // leaving each output not yet assigned as null. Example: if the main encode
                // produced null, data_obj stays null and no min or max output is set.
                if (data_mode == 2)
                {
                    string data_out = null;
                    string data_min_out = null;
                    string data_max_out = null;
                    try
                    {
                        data_out = Convert.ToBase64String(bytes_out);
                        data_obj = data_out;
                        if (ch.mode == 4)
                        {
                            data_min_out = Convert.ToBase64String(bytes_min_out);
                            data_max_out = Convert.ToBase64String(bytes_max_out);
                            data_min_obj = data_min_out;
                            data_max_obj = data_max_out;
                        }
                    }
                    catch
                    {
                    }

                    bytes_out = null;
                    bytes_min_out = null;
                    bytes_max_out = null;
                }
                else
                {
                    // For data modes 3 and 4 the raw byte arrays are returned unchanged.
                    data_obj = bytes_out;
                    if (ch.mode == 4)
                    {
                        data_min_obj = bytes_min_out;
                        data_max_obj = bytes_max_out;
                    }
                }
            }

            // The result reports whether any real data was seen, not whether encoding succeeded.
            return !noValue;

        }

        /// <summary>
        /// Adds a string entry only when it has at least one character, so null and empty strings
        /// leave no key in the file and the reader keeps the property default. The hashtable is
        /// changed in place and also returned for chaining.
        /// </summary>
        public static DSHashtable<DSQJsonData> AddQJsonString(DSHashtable<DSQJsonData> ht, string key, string data, int data_encoding = 0, DSHashtable meta_data = null)
        {
            if (data == null || data.Length <= 0)
            {
                return ht;
            }
            ht[key] = DSQJson.CreateQJsonString(key, data, data_encoding, null, meta_data);
            return ht;
        }

        /// <summary>
        /// The numeric helpers always add their entry, so zero values are written explicitly and
        /// are present on reading.
        /// </summary>
        public static DSHashtable<DSQJsonData> AddQJsonDouble(DSHashtable<DSQJsonData> ht, string key, double data, DSHashtable meta_data = null)
        {
            ht[key] = DSQJson.CreateQJsonDouble(key, data, null, meta_data);
            return ht;
        }

        /// <summary>
        /// int values are widened and stored through the same Int64 constructor that AddQJsonInt64
        /// uses.
        /// </summary>
        public static DSHashtable<DSQJsonData> AddQJsonInt(DSHashtable<DSQJsonData> ht, string key, int data, DSHashtable meta_data = null)
        {
            ht[key] = DSQJson.CreateQJsonInt64(key, data, null, meta_data);
            return ht;
        }
        public static DSHashtable<DSQJsonData> AddQJsonInt64(DSHashtable<DSQJsonData> ht, string key, long data, DSHashtable meta_data = null)
        {
            ht[key] = DSQJson.CreateQJsonInt64(key, data, null, meta_data);
            return ht;
        }
        /// <summary>
        /// A null date is omitted, matching the reader, which assigns dates only when their key is
        /// present.
        /// </summary>
        public static DSHashtable<DSQJsonData> AddQJsonDateTime(DSHashtable<DSQJsonData> ht, string key, DSDateTime data, DSHashtable meta_data = null)
        {
            if (data == null)
            {
                return ht;
            }
            ht[key] = DSQJson.CreateQJsonDateTime(key, data, null, meta_data);
            return ht;
        }

        // CONVERT TO

        //BMF: Binary measurement file
        public async Task<byte[]> MeasurementToBMF(DTMeasurement measurement)
        {

            // The async wrapper awaits nothing; serialization runs synchronously and the returned
            // task is already complete.
            return this.MeasurementToBMF01(measurement);
        }

        // BMF with Json Version
        public byte[] MeasurementToBMF01(DTMeasurement measurement)
        {
            // Both info objects are required; without them nothing is written and null is
            // returned.
            if (measurement == null || measurement.patientinfo == null || measurement.measurementinfo == null)
            {
                return null;
            }
            DTPatientInfo patientinfo = measurement.patientinfo;
            DTMeasurementInfo measurementinfo = measurement.measurementinfo;

            // Top-level sections are appended in order: FileHeader, FileSummary, UserInfo,
            // PatientInfo, MeasurementInfo, then Signals and Events when present.
            DSArrayList<DSQJsonData> list_maintag = new DSArrayList<DSQJsonData>();

            //FileInformation
            DSHashtable<DSQJsonData> ht = new DSHashtable<DSQJsonData>();
            // FileVersion is written as 1; the DateTime entry is omitted when ResDate is null.
            ht = AddQJsonInt(ht, "FileVersion", 1);
            ht = AddQJsonDateTime(ht, "DateTime", measurement.measurementinfo.ResDate);
            list_maintag.Add(DSQJson.CreateQJsonHashtable("FileHeader", ht));


            //FileSummary
            DSHashtable ht_short_version = new DSHashtable();
            // FileSummary is a plain hashtable of selected patient and measurement values stored
            // through CreateQJsonHashtableString. MeasurementFromBMF01 reads no FileSummary
            // section; the full values live in PatientInfo and MeasurementInfo.
            ht_short_version["fname"] = patientinfo.fname;
            ht_short_version["mname"] = patientinfo.mname;
            ht_short_version["lname"] = patientinfo.lname;
            ht_short_version["gender"] = patientinfo.sex;
            ht_short_version["birthday"] = patientinfo.BirthDay;
            // Optional summary values are added only when non-empty or nonzero, while names,
            // gender, birthday, traininglevel and the measurement fields are always set, even to
            // null.
            if (patientinfo.patient_code?.IsNotEmpty() == true)
            {
                ht_short_version["patient_code"] = patientinfo.patient_code;
            }
            if(patientinfo.race != 0)
            {
                ht_short_version["race"] = patientinfo.race;
            }
            if (patientinfo.weight != 0)
            {
                ht_short_version["weight"] = patientinfo.weight;
            }
            if (patientinfo.height != 0)
            {
                ht_short_version["height"] = patientinfo.height;
            }
            if (patientinfo.idn?.IsNotEmpty() == true)
            {
                ht_short_version["idn"] = patientinfo.idn;
            }
            if (patientinfo.mrn?.IsNotEmpty() == true)
            {
                ht_short_version["mrn"] = patientinfo.mrn;
            }
            if (patientinfo.mrn1?.IsNotEmpty() == true)
            {
                ht_short_version["mrn1"] = patientinfo.mrn1;
            }
            if (patientinfo.mrn2?.IsNotEmpty() == true)
            {
                ht_short_version["mrn2"] = patientinfo.mrn2;
            }
            if (patientinfo.mrn3?.IsNotEmpty() == true)
            {
                ht_short_version["mrn3"] = patientinfo.mrn3;
            }

            if (patientinfo.organization?.IsNotEmpty() == true)
            {
                ht_short_version["organization_name"] = patientinfo.organization;
            }

            if (patientinfo.department?.IsNotEmpty() == true)
            {
                ht_short_version["department_name"] = patientinfo.department;
            }
            ht_short_version["traininglevel"] = patientinfo.traininglevel;
            if (patientinfo.vo2max != 0)
            {
                ht_short_version["vo2max"] = patientinfo.vo2max;
            }

            // The summary takes the measurement date from measurementinfo.date, whereas FileHeader
            // above used ResDate.
            ht_short_version["measurement_date"] = measurementinfo.date;
            ht_short_version["measurement_datetime_mode"] = measurementinfo.datetime_mode;

            ht_short_version["test"] = (int)measurementinfo.test;
            ht_short_version["test1"] = measurementinfo.test1;
            ht_short_version["test2"] = measurementinfo.test2;


            ht_short_version["comment"] = measurementinfo.resultcomment1;
            ht_short_version["summary"] = measurementinfo.summary;
            ht_short_version["duration"] = measurementinfo.duration;

            list_maintag.Add(DSQJson.CreateQJsonHashtableString("FileSummary", ht_short_version));


            DSHashtable<DSQJsonData> ht_b = new DSHashtable<DSQJsonData>();
            ht_b = AddQJsonInt(ht_b, "Version", 1);
            // UserInfo carries only its Version entry.
            list_maintag.Add(DSQJson.CreateQJsonHashtable("UserInfo", ht_b, 4));


            if (patientinfo != null)
            {
                // PatientInfo keys mirror the ones MeasurementFromBMF01 reads, including the
                // renamed ones, so each property written here is restored on reading.
                DTPatientInfo data = patientinfo;
                ht_b = new DSHashtable<DSQJsonData>();
                ht_b = AddQJsonInt(ht_b, "Version", 1);
                ht_b = AddQJsonString(ht_b, "id", data.DBID);
                ht_b = AddQJsonInt(ht_b, "type", data.type);
                ht_b = AddQJsonInt(ht_b, "status", data.status);

                ht_b = AddQJsonString(ht_b, "fname", data.fname);
                ht_b = AddQJsonString(ht_b, "lname", data.lname);
                ht_b = AddQJsonString(ht_b, "mname", data.mname);
                ht_b = AddQJsonString(ht_b, "salutation", data.salutation);

                // sex is written as an int under gender and read back through the byte cast.
                ht_b = AddQJsonInt(ht_b, "gender", data.sex);
                ht_b = AddQJsonDateTime(ht_b, "birthday", data.BirthDay);
                ht_b = AddQJsonInt(ht_b, "race", data.race);

                ht_b = AddQJsonInt(ht_b, "patient_status", data.patient_status);
                ht_b = AddQJsonInt(ht_b, "patient_status1", data.patient_status1);

                ht_b = AddQJsonDouble(ht_b, "weight", data.weight);
                ht_b = AddQJsonDouble(ht_b, "height", data.height);

                ht_b = AddQJsonString(ht_b, "profession_name", data.profession);
                ht_b = AddQJsonString(ht_b, "organization_name", data.organization);
                ht_b = AddQJsonString(ht_b, "department_name", data.department);
                ht_b = AddQJsonString(ht_b, "usercode", data.usercode);
                ht_b = AddQJsonString(ht_b, "userprofile", data.userprofile);

                ht_b = AddQJsonString(ht_b, "idn", data.idn);
                ht_b = AddQJsonString(ht_b, "mrn", data.mrn);
                ht_b = AddQJsonString(ht_b, "mrn1", data.mrn1);
                ht_b = AddQJsonString(ht_b, "mrn2", data.mrn2);
                ht_b = AddQJsonString(ht_b, "mrn3", data.mrn3);

                ht_b = AddQJsonString(ht_b, "address", data.address);
                ht_b = AddQJsonString(ht_b, "city", data.city);
                ht_b = AddQJsonString(ht_b, "zipcode", data.zipcode);
                ht_b = AddQJsonString(ht_b, "state", data.state);
                ht_b = AddQJsonString(ht_b, "country", data.country);

                ht_b = AddQJsonString(ht_b, "phone", data.phone);
                ht_b = AddQJsonString(ht_b, "phone1", data.phone1);

                ht_b = AddQJsonString(ht_b, "email", data.email);
                ht_b = AddQJsonString(ht_b, "skype", data.skype);

                ht_b = AddQJsonString(ht_b, "comment", data.patientcomment1);
                ht_b = AddQJsonString(ht_b, "medicaments", data.medicaments);
                ht_b = AddQJsonString(ht_b, "symptoms", data.symptoms);

                ht_b = AddQJsonString(ht_b, "physician", data.physician);
                ht_b = AddQJsonString(ht_b, "physician1", data.physician1);
                ht_b = AddQJsonString(ht_b, "technician", data.technician);
                ht_b = AddQJsonString(ht_b, "nurse", data.nurse);
                ht_b = AddQJsonString(ht_b, "room", data.room);
                ht_b = AddQJsonString(ht_b, "color_tag", data.color_tag);
                ht_b = AddQJsonString(ht_b, "tag", data.tag);

                ht_b = AddQJsonString(ht_b, "settings", data.settings);
                ht_b = AddQJsonString(ht_b, "options", data.options);

                ht_b = AddQJsonString(ht_b, "channels_settings", data.channels_settings);

                ht_b = AddQJsonString(ht_b, "device_settings", data.device_settings);

                ht_b = AddQJsonString(ht_b, "patient_settings", data.patient_settings);

                ht_b = AddQJsonString(ht_b, "view_settings", data.view_settings);

                ht_b = AddQJsonString(ht_b, "filter_settings", data.filter_settings);

                ht_b = AddQJsonString(ht_b, "analysis_settings", data.analysis_settings);

                ht_b = AddQJsonInt(ht_b, "traininglevel", data.traininglevel);
                ht_b = AddQJsonInt(ht_b, "hr_rest", data.hr_rest);
                ht_b = AddQJsonInt(ht_b, "hr_max", data.hr_max);
                ht_b = AddQJsonInt(ht_b, "hr_max_ae", data.hr_max_ae);
                ht_b = AddQJsonDouble(ht_b, "vo2max", data.vo2max);
                ht_b = AddQJsonInt(ht_b, "sport", data.sport);

                list_maintag.Add(DSQJson.CreateQJsonHashtable("PatientInfo", ht_b, 5));
            }

            if (measurementinfo != null)
            {
                // MeasurementInfo keys also mirror the reader; the date goes under resdate and the
                // mode only under datetime_mode.
                DTMeasurementInfo data = measurementinfo;
                ht_b = new DSHashtable<DSQJsonData>();
                ht_b = AddQJsonInt(ht_b, "Version", 1);
                ht_b = AddQJsonString(ht_b, "id", data.DBID);
                ht_b = AddQJsonInt(ht_b, "type", data.type);
                ht_b = AddQJsonInt(ht_b, "status", data.status);

                ht_b = AddQJsonInt(ht_b, "test", (int)data.test);
                ht_b = AddQJsonInt(ht_b, "test1", (int)data.test1);
                ht_b = AddQJsonInt(ht_b, "test2", (int)data.test2);

                ht_b = AddQJsonString(ht_b, "comment1", data.resultcomment1);
                ht_b = AddQJsonString(ht_b, "comment2", data.resultcomment2);
                ht_b = AddQJsonString(ht_b, "comment3", data.resultcomment3);
                ht_b = AddQJsonString(ht_b, "comment4", data.resultcomment4);
                ht_b = AddQJsonString(ht_b, "comment5", data.resultcomment5);
                ht_b = AddQJsonString(ht_b, "symptoms", data.symptoms);
                ht_b = AddQJsonString(ht_b, "medicaments", data.medicaments);

                ht_b = AddQJsonString(ht_b, "doctorcomments", data.doctorcomments);
                ht_b = AddQJsonString(ht_b, "whenisdone", data.whenisdone);
                ht_b = AddQJsonString(ht_b, "patientcondition", data.patientcondition);
                ht_b = AddQJsonString(ht_b, "patientcondition1", data.patientcondition1);

                ht_b = AddQJsonDateTime(ht_b, "resdate", data.date);
                ht_b = AddQJsonInt(ht_b, "datetime_mode", data.datetime_mode);
                ht_b = AddQJsonDouble(ht_b, "duration", data.duration);

                ht_b = AddQJsonString(ht_b, "summary", data.summary);
                ht_b = AddQJsonString(ht_b, "dt_session", data.sessioncode);

                ht_b = AddQJsonInt(ht_b, "reporting_type", data.reporting_type);

                ht_b = AddQJsonString(ht_b, "hw_name", data.hw_name);
                ht_b = AddQJsonInt(ht_b, "hw", (int)data.hw);
                ht_b = AddQJsonInt(ht_b, "hw1", data.hw1);

                ht_b = AddQJsonString(ht_b, "hw_sn", data.hw_sn);
                ht_b = AddQJsonString(ht_b, "sw_sn", data.sw_sn);
                ht_b = AddQJsonString(ht_b, "systeminfo", data.systeminfo);

                ht_b = AddQJsonString(ht_b, "collectoptions", data.collectoptions);

                ht_b = AddQJsonString(ht_b, "hwoptions", data.hwoptions);

                ht_b = AddQJsonString(ht_b, "testprocedure", data.testprocedure);
                ht_b = AddQJsonString(ht_b, "options", data.options);
                ht_b = AddQJsonString(ht_b, "collectdata", data.collectdata);

                ht_b = AddQJsonDateTime(ht_b, "reviewed_date", data.reviewed_date);
                ht_b = AddQJsonDateTime(ht_b, "send_date", data.send_date);
                ht_b = AddQJsonDateTime(ht_b, "signature_date", data.signature_date);
                ht_b = AddQJsonString(ht_b, "signature", data.signature);

                ht_b = AddQJsonString(ht_b, "statdata", data.other1);

                ht_b = AddQJsonInt64(ht_b, "devicecode", data.devicecode);

                list_maintag.Add(DSQJson.CreateQJsonHashtable("MeasurementInfo", ht_b, 5));
            }


            //Signals
            if (measurement.Size > 0)
            {
                // Each non-null signal becomes one hashtable keyed by its position ii, so null
                // signals leave gaps in the written index numbers.
                DSArrayList<DSQJsonData> list_signals = new DSArrayList<DSQJsonData>();
                for (int ii = 0; ii < measurement.Size; ii++)
                {
                    DTSignal signal = measurement[ii];
                    if (signal != null)
                    {
                        DSHashtable<DSQJsonData> ht_signal = new DSHashtable<DSQJsonData>();
                        ht_signal = AddQJsonInt(ht_signal, "Version", 1);
                        ht_signal = AddQJsonString(ht_signal, "id", signal.DBID);
                        ht_signal = AddQJsonInt(ht_signal, "index", ii);
                        ht_signal = AddQJsonString(ht_signal, "name", signal.name);
                        ht_signal = AddQJsonInt(ht_signal, "type", signal.type);
                        ht_signal = AddQJsonInt(ht_signal, "status", signal.status);

                        // Signal date and mode come from signalinfo; a null date is omitted, which
                        // makes the reader fall back to the measurement date and mode.
                        ht_signal = AddQJsonDateTime(ht_signal, "date", signal.signalinfo.date);
                        ht_signal = AddQJsonInt(ht_signal, "datetime_mode", signal.signalinfo.datetime_mode);
                        ht_signal = AddQJsonDouble(ht_signal, "duration", signal.signalinfo.duration);

                        // Test values come from TestType, Test1 and Test2, which the reader
                        // restores into test, test1 and test2.
                        ht_signal = AddQJsonInt(ht_signal, "test", (int)signal.TestType);
                        ht_signal = AddQJsonInt(ht_signal, "test1", signal.Test1);
                        ht_signal = AddQJsonInt(ht_signal, "test2", signal.Test2);


                        // sigDur starts as the signal duration and grows to the longest channel
                        // extent Size × XStep. Example: duration 60 with a channel of 16000
                        // samples at XStep 0.004 gives 64, which sets the package count for
                        // data_mode1 4.
                        double sigDur = signal.signalinfo.duration;
                        double chunkDuration = signal.signalinfo.data_chunk_duration;
                        // Signal-level data_mode1 and chunk duration are written as stored, even
                        // when no channel ends up in the signal-level layout.
                        int data_mode1 = signal.signalinfo.data_mode1;
                        ht_signal = AddQJsonDouble(ht_signal, "data_chunk_duration", chunkDuration);
                        ht_signal = AddQJsonInt(ht_signal, "data_mode1", data_mode1);
                        // channels_count records the signal size, which includes any null channels
                        // that are not written.
                        ht_signal = AddQJsonInt(ht_signal, "channels_count", (int)signal.Size);

                        //Channels
                        if (signal.Size > 0)
                        {
                            DSArrayList<DSQJsonData> list_channels = new DSArrayList<DSQJsonData>();
                            for (int j = 0; j < signal.Size; j++)
                            {
                                DTChannel channel = signal[j];
                                if (channel != null)
                                {
                                    if ((channel.Size * channel.XStep) > sigDur)
                                    {
                                        sigDur = (channel.Size * channel.XStep);
                                    }

                                    // Samples are written as byte arrays, 4 for DSData channels
                                    // and 3 otherwise; GetChannelData returns raw bytes for both.
                                    int data_mode = 3; //Base64
                                    if (channel.data_type == DSDataType.DSData)
                                    {
                                        data_mode = 4;
                                    }
                                    // data_mode_sf is the per-channel data_mode1 written to the
                                    // file: 1 (inline) by default, 3 when the channel itself is in
                                    // mode 3 with a positive chunk size, and 4 when the signal
                                    // uses data_mode1 4 with a positive chunk duration, which
                                    // overrides the channel's value. Example: 10 s chunks at 250
                                    // Hz give chunkSize 2500.
                                    int data_mode_sf = 1;

                                    int chunkSize = channel.data_chunk_size;
                                    if (channel.data_mode1 == 3 && chunkSize > 0)
                                    {
                                        data_mode_sf = channel.data_mode1;
                                    }
                                    if (data_mode1 == 4 && chunkDuration > 0)
                                    {
                                        data_mode_sf = data_mode1;
                                        chunkSize = (int)(chunkDuration * channel.frequency);
                                    }

                                    ht_b = new DSHashtable<DSQJsonData>();
                                    ht_b = AddQJsonInt(ht_b, "Version", 1);
                                    ht_b = AddQJsonString(ht_b, "id", channel.DBID);
                                    ht_b = AddQJsonString(ht_b, "name", channel.name);
                                    ht_b = AddQJsonDateTime(ht_b, "date", channel.StartDate);
                                    ht_b = AddQJsonInt(ht_b, "datetime_mode", channel.datetime_mode);
                                    ht_b = AddQJsonInt(ht_b, "index", channel.pos);
                                    ht_b = AddQJsonInt(ht_b, "bit", channel.bit);
                                    ht_b = AddQJsonDouble(ht_b, "frequency", channel.frequency);
                                    // The normalized ch_type1 is written back onto the channel, so
                                    // saving changes the in-memory object as well.
                                    channel.ch_type1 = DTDefinitions.CheckChType1(channel.ch_cattype, channel.ch_type1);
                                    ht_b = AddQJsonInt(ht_b, "ch_cattype", (int)channel.ch_cattype);
                                    ht_b = AddQJsonInt(ht_b, "ch_type1", channel.ch_type1);
                                    ht_b = AddQJsonInt(ht_b, "ch_type2", channel.ch_type2);
                                    ht_b = AddQJsonInt(ht_b, "channel_type", channel.ChannelType);
                                    ht_b = AddQJsonInt(ht_b, "channel_type_ref1", channel.channel_type_ref1);
                                    ht_b = AddQJsonInt(ht_b, "channel_type_ref2", channel.channel_type_ref2);

                                    ht_b = AddQJsonInt(ht_b, "view_type", channel.view_type);
                                    ht_b = AddQJsonInt(ht_b, "view_type1", channel.view_type1);

                                    ht_b = AddQJsonString(ht_b, "param", channel.param);
                                    ht_b = AddQJsonString(ht_b, "name_code", channel.name_code);
                                    ht_b = AddQJsonDouble(ht_b, "ystep", channel.YStep);
                                    ht_b = AddQJsonDouble(ht_b, "ystart", channel.YStart);
                                    ht_b = AddQJsonDouble(ht_b, "xstart", channel.XStart);
                                    ht_b = AddQJsonDouble(ht_b, "xstep", channel.XStep);

                                    ht_b = AddQJsonString(ht_b, "xlabel", channel.XLabel);
                                    ht_b = AddQJsonString(ht_b, "ylabel", channel.YLabel);
                                    ht_b = AddQJsonString(ht_b, "zlabel", channel.XLabel);
                                    ht_b = AddQJsonString(ht_b, "tlabel", channel.TLabel);
                                    ht_b = AddQJsonString(ht_b, "vlabel", channel.VLabel);

                                    ht_b = AddQJsonInt(ht_b, "xlabel_type", (int)channel.xlabel_type);
                                    ht_b = AddQJsonInt(ht_b, "ylabel_type", (int)channel.ylabel_type);
                                    ht_b = AddQJsonInt(ht_b, "zlabel_type", (int)channel.zlabel_type);
                                    ht_b = AddQJsonInt(ht_b, "tlabel_type", (int)channel.tlabel_type);
                                    ht_b = AddQJsonInt(ht_b, "vlabel_type", (int)channel.vlabel_type);

                                    ht_b = AddQJsonDouble(ht_b, "zstart", channel.ZStart);
                                    ht_b = AddQJsonDouble(ht_b, "zstep", channel.ZStep);
                                    ht_b = AddQJsonDouble(ht_b, "tstart", channel.TStart);
                                    ht_b = AddQJsonDouble(ht_b, "tstep", channel.TStep);
                                    ht_b = AddQJsonDouble(ht_b, "vstart", channel.VStart);
                                    ht_b = AddQJsonDouble(ht_b, "vstep", channel.VStep);
                                    // A null colour produces null text, which AddQJsonString
                                    // omits.
                                    ht_b = AddQJsonString(ht_b, "graph_color", channel.graph_color?.ToString());

                                    // The invalid value and its range are always written, so the
                                    // reader's presence check on invalid_value passes for every
                                    // channel this method saves.
                                    ht_b = AddQJsonDouble(ht_b, "invalid_value", channel.invalid_value);
                                    ht_b = AddQJsonDouble(ht_b, "invalid_min", channel.invalid_min);
                                    ht_b = AddQJsonDouble(ht_b, "invalid_max", channel.invalid_max);

                                    ht_b = AddQJsonDouble(ht_b, "filters_high_pass", channel.filters_high_pass);
                                    ht_b = AddQJsonDouble(ht_b, "filters_low_pass", channel.filters_low_pass);
                                    ht_b = AddQJsonDouble(ht_b, "filters_notch", channel.filters_notch);
                                    ht_b = AddQJsonInt(ht_b, "filter1_type", channel.filter1_type);
                                    ht_b = AddQJsonInt(ht_b, "filter2_type", channel.filter2_type);

                                    ht_b = AddQJsonInt(ht_b, "view_filter_type", channel.view_filter_type);

                                    ht_b = AddQJsonString(ht_b, "filter1_settings", channel.filter1_settings);
                                    ht_b = AddQJsonString(ht_b, "filter2_settings", channel.filter2_settings);
                                    ht_b = AddQJsonString(ht_b, "view_filter_settings", channel.view_filter_settings);

                                    ht_b = AddQJsonInt(ht_b, "sensor_type", channel.sensor_type);
                                    ht_b = AddQJsonInt(ht_b, "sensor_type1", channel.sensor_type1);
                                    ht_b = AddQJsonInt(ht_b, "source_type", channel.source_type);

                                    ht_b = AddQJsonDouble(ht_b, "amplification", channel.amplification);

                                    ht_b = AddQJsonString(ht_b, "sensor_name", channel.sensor_name);
                                    ht_b = AddQJsonString(ht_b, "source_name", channel.source_name);
                                    ht_b = AddQJsonString(ht_b, "filter_name", channel.filter_name);

                                    ht_b = AddQJsonDouble(ht_b, "min", channel.Min);
                                    ht_b = AddQJsonDouble(ht_b, "max", channel.Max);

                                    ht_b = AddQJsonInt(ht_b, "data_type", (int)channel.data_type);
                                    ht_b = AddQJsonInt(ht_b, "data_type1", channel.data_type1);
                                    ht_b = AddQJsonInt(ht_b, "data_type2", channel.data_type2);
                                    ht_b = AddQJsonInt(ht_b, "mode", channel.mode);

                                    // size, the axis sizes and the data fields below are what
                                    // SetUpChannelData and SetChannelData need to rebuild the
                                    // storage on reading.
                                    ht_b = AddQJsonInt64(ht_b, "size", channel.Size);
                                    ht_b = AddQJsonDouble(ht_b, "xsize", channel.XSize);
                                    ht_b = AddQJsonDouble(ht_b, "ysize", channel.YSize);
                                    ht_b = AddQJsonDouble(ht_b, "zsize", channel.ZSize);
                                    ht_b = AddQJsonDouble(ht_b, "tsize", channel.TSize);
                                    ht_b = AddQJsonDouble(ht_b, "vsize", channel.VSize);


                                    ht_b = AddQJsonInt(ht_b, "data_mode", data_mode);
                                    ht_b = AddQJsonInt(ht_b, "data_mode1", data_mode_sf);
                                    ht_b = AddQJsonInt(ht_b, "data_chunk_size", chunkSize);

                                    // Inline mode encodes the whole channel in one call. The
                                    // return value is ignored, so even an all-zero channel gets
                                    // its data entries.
                                    if (data_mode_sf == 1)
                                    {
                                        object data_obj = null;
                                        object data_min_obj = null;
                                        object data_max_obj = null;
                                        GetChannelData(channel, data_mode, 0, channel.Size, out data_obj, out data_min_obj, out data_max_obj);

                                        if (data_obj != null)
                                        {
                                            ht_b["data"] = DSQJson.CreateQJsonByteArray("data", (byte[])data_obj);
                                        }
                                        if (data_min_obj != null)
                                        {
                                            ht_b["data_min"] = DSQJson.CreateQJsonByteArray("data_min", (byte[])data_min_obj);

                                        }
                                        if (data_max_obj != null)
                                        {

                                            ht_b["data_max"] = DSQJson.CreateQJsonByteArray("data_max", (byte[])data_max_obj);

                                        }
                                        data_obj = null;
                                        data_min_obj = null;
                                        data_max_obj = null;

                                    }
                                    else if (data_mode_sf == 2 || data_mode_sf == 3)
                                    {
                                        // The chunk count is Size divided by chunkSize, rounded
                                        // up. Example: 10001 samples in chunks of 2500 give 4 full
                                        // chunks plus one of 1 sample, 5 in all. chunkSize is
                                        // positive here because mode 3 is chosen only when it is.
                                        long nb = (long)(channel.Size / chunkSize);
                                        if ((double)(channel.Size) / chunkSize != (long)(channel.Size / chunkSize))
                                        {
                                            nb = nb + 1;
                                        }

                                        DSArrayList<DSQJsonData> list_block = new DSArrayList<DSQJsonData>();
                                        for (long jj = 0; jj < nb; jj++)
                                        {

                                            // Each chunk records its own data_mode, package
                                            // number, start sample and size, the keys the reader's
                                            // channel-level chunk path expects.
                                            DSHashtable<DSQJsonData> ht_block = new DSHashtable<DSQJsonData>();
                                            ht_block = AddQJsonInt(ht_block, "data_mode", data_mode);
                                            ht_block = AddQJsonInt(ht_block, "package_nb", (int)jj);
                                            ht_block = AddQJsonInt64(ht_block, "start_nb", (long)jj * (long)chunkSize);

                                            long chunkSize1 = chunkSize;
                                            // The last chunk takes whatever remains, so the chunk
                                            // sizes add up to Size exactly.
                                            if (jj == (nb - 1))
                                            {
                                                chunkSize1 = (int)(channel.Size - jj * chunkSize);
                                            }
                                            ht_block = AddQJsonInt64(ht_block, "size", chunkSize1);

                                            object data_obj = null;
                                            object data_min_obj = null;
                                            object data_max_obj = null;
                                            // A chunk is written only when GetChannelData finds
                                            // real data, so empty stretches are left out and the
                                            // reader leaves those ranges as SetUpChannelData
                                            // prepared them.
                                            if (GetChannelData(channel, data_mode, ((long)jj) * (long)chunkSize, chunkSize1, out data_obj, out data_min_obj, out data_max_obj))
                                            {
                                                if (data_obj != null)
                                                {
                                                    ht_block["data"] = DSQJson.CreateQJsonByteArray("data", (byte[])data_obj);
                                                }
                                                if (data_min_obj != null)
                                                {
                                                    ht_block["data_min"] = DSQJson.CreateQJsonByteArray("data_min", (byte[])data_min_obj);

                                                }
                                                if (data_max_obj != null)
                                                {
                                                    ht_block["data_max"] = DSQJson.CreateQJsonByteArray("data_max", (byte[])data_max_obj);

                                                }
                                                data_obj = null;
                                                data_min_obj = null;
                                                data_max_obj = null;

                                                list_block.Add(DSQJson.CreateQJsonHashtable(jj.ToString(), ht_block));
                                                ht_block = null;

                                            }
                                        }
                                        // The data_list key is set even when every chunk was
                                        // empty, giving an empty list.
                                        ht_b["data_list"] = DSQJson.CreateQJsonArray("data_list", list_block);
                                        list_block = null;
                                    }


                                    // Channel entries are keyed by channel position j; the
                                    // signal-level packages below refer to channels by the same j.
                                    list_channels.Add(DSQJson.CreateQJsonHashtable(j.ToString(), ht_b, 2));
                                    ht_b = null;

                                }
                            }
                            ht_signal["Channels"] = DSQJson.CreateQJsonArray("Channels", list_channels);

                            list_channels = null;

                        }


                        // For data_mode1 4, samples are written in packages of chunkDuration
                        // seconds across all channels. The count is sigDur / chunkDuration rounded
                        // up. Example: 64 s in 10 s packages gives 7.
                        if (data_mode1 == 4)
                        {
                            long nb1 = (long)(sigDur / chunkDuration);
                            if (sigDur / chunkDuration != (long)(sigDur / chunkDuration))
                            {
                                nb1 = nb1 + 1;
                            }

                            DSArrayList<DSQJsonData> list_blocks = new DSArrayList<DSQJsonData>();
                            for (long jj = 0; jj < nb1; jj++)
                            {
                                DSHashtable<DSQJsonData> ht_block = new DSHashtable<DSQJsonData>();
                                ht_block = AddQJsonInt(ht_block, "package_nb", (int)jj);
                                // start_sec is the package start time; the reader derives a start
                                // sample from it only when a channel entry has no start_nb.
                                ht_block = AddQJsonDouble(ht_block, "start_sec", jj * chunkDuration);

                                if (signal.Size > 0)
                                {
                                    DSArrayList<DSQJsonData> list_channels = new DSArrayList<DSQJsonData>();
                                    for (int j = 0; j < signal.Size; j++)
                                    {
                                        DTChannel channel = signal[j];
                                        if (channel != null)
                                        {
                                            int data_mode = 3; //Base64
                                            if (channel.data_type == DSDataType.DSData)
                                            {
                                                data_mode = 4;
                                            }

                                            // Each channel's chunk length and start follow from
                                            // its own frequency. Example: package 3 with 10 s
                                            // chunks at 250 Hz starts at sample 7500 and spans
                                            // 2500 samples.
                                            long chunkSize = (long)(chunkDuration * channel.frequency);

                                            DSHashtable<DSQJsonData> ht_block_channel = new DSHashtable<DSQJsonData>();
                                            // Package channel entries carry channel_index,
                                            // data_mode, start_nb and size, matching what the
                                            // reader's signal-level path looks up.
                                            ht_block_channel = AddQJsonInt(ht_block_channel, "channel_index", j);
                                            ht_block_channel = AddQJsonInt(ht_block_channel, "data_mode", data_mode);
                                            ht_block_channel = AddQJsonInt64(ht_block_channel, "start_nb", (long)(jj * chunkDuration * channel.frequency));

                                            long chunkSize1 = chunkSize;
                                            // The last package takes the remaining samples,
                                            // clamped to 0 when the channel is shorter than the
                                            // earlier packages already cover.
                                            if (jj == (nb1 - 1))
                                            {
                                                chunkSize1 = (int)(channel.Size - (long)(jj * chunkDuration * channel.frequency));
                                                if (chunkSize1 < 0)
                                                {
                                                    chunkSize1 = 0;
                                                }
                                            }
                                            ht_block_channel = AddQJsonInt64(ht_block_channel, "size", chunkSize1);

                                            object data_obj = null;
                                            object data_min_obj = null;
                                            object data_max_obj = null;
                                            // A channel's entry is added to the package only when
                                            // its chunk holds real data; channel_index keeps the
                                            // link to position j even when entries are left out.
                                            if (GetChannelData(channel, data_mode, (jj) * (long)chunkSize, chunkSize1, out data_obj, out data_min_obj, out data_max_obj))
                                            {
                                                if (data_obj != null)
                                                {
                                                    ht_block_channel["data"] = DSQJson.CreateQJsonByteArray("data", (byte[])data_obj);
                                                }
                                                if (data_min_obj != null)
                                                {
                                                    ht_block_channel["data_min"] = DSQJson.CreateQJsonByteArray("data_min", (byte[])data_min_obj);

                                                }
                                                if (data_max_obj != null)
                                                {
                                                    ht_block_channel["data_max"] = DSQJson.CreateQJsonByteArray("data_max", (byte[])data_max_obj);

                                                }
                                                data_obj = null;
                                                data_min_obj = null;
                                                data_max_obj = null;

                                                list_channels.Add(DSQJson.CreateQJsonHashtable(j.ToString(), ht_block_channel, 2));
                                                ht_block_channel = null;

                                            }
                                        }
                                    }
                                    // The Channels list is set on every package, even when it is
                                    // empty.
                                    ht_block["Channels"] = DSQJson.CreateQJsonArray("Channels", list_channels);
                                    list_channels = null;
                                }
                                list_blocks.Add(DSQJson.CreateQJsonHashtable(jj.ToString(), ht_block));
                                ht_block = null;
                            }
                            ht_signal["data_list"] = DSQJson.CreateQJsonArray("data_list", list_blocks);
                            list_blocks = null;
                        }


                        list_signals.Add(DSQJson.CreateQJsonHashtable(ii.ToString(), ht_signal));
                        ht_signal = null;
                    }
                }
                list_maintag.Add(DSQJson.CreateQJsonArray("Signals", list_signals));
                list_signals = null;
            }

            //Events
            if (measurement.Size > 0 && measurement.GetSignal(0) != null &&  measurement.GetSignal(0).eventList != null)
            {
                // Only the first signal's eventList is written; events stored on other signals are
                // not included in the file.
                DSArrayList<DSQJsonData> list_events = new DSArrayList<DSQJsonData>();

                DSArrayListEvent events = measurement.GetSignal(0).eventList;
                for (int ii = 0; ii < events.Count; ii++)
                {
                    if (events[ii] != null)
                    {
                        // Event keys mirror the ones MeasurementFromBMF01 reads for events.
                        IDTEvent ev = events[ii];

                        ht_b = new DSHashtable<DSQJsonData>();
                        ht_b = AddQJsonInt(ht_b, "Version", 1);
                        ht_b = AddQJsonString(ht_b, "id", ev.DBID);
                        ht_b = AddQJsonString(ht_b, "channel_id", ev.ChannelDBID);
                        ht_b = AddQJsonInt64(ht_b, "channel_index", ev.ChannelIndex);
                        ht_b = AddQJsonInt(ht_b, "channel_type", ev.ChannelType);
                        ht_b = AddQJsonInt(ht_b, "parameter_id", ev.DTParameter);

                        ht_b = AddQJsonInt64(ht_b, "alert_setting", ev.AlertSetting);
                        ht_b = AddQJsonInt(ht_b, "mode", ev.Mode);
                        ht_b = AddQJsonInt(ht_b, "ch_cattype", (int)ev.ChCatType);

                        ht_b = AddQJsonInt64(ht_b, "channel_index", ev.ChannelIndex);
                        ht_b = AddQJsonDateTime(ht_b, "date", ev.Date);
                        ht_b = AddQJsonInt(ht_b, "datetime_mode", ev.DateTimeMode);
                        ht_b = AddQJsonInt(ht_b, "status", ev.Status);

                        ht_b = AddQJsonInt(ht_b, "type", ev.Type);
                        ht_b = AddQJsonInt(ht_b, "type1", ev.Type1);
                        ht_b = AddQJsonInt(ht_b, "type2", ev.Type2);
                        ht_b = AddQJsonInt(ht_b, "severity_level", ev.SeverityLevel);
                        ht_b = AddQJsonInt(ht_b, "annotation_type", ev.AnnotationType);
                        ht_b = AddQJsonInt(ht_b, "view_type", ev.ViewType);

                        ht_b = AddQJsonDouble(ht_b, "duration", ev.Duration);
                        ht_b = AddQJsonDouble(ht_b, "offset", ev.Offset);

                        ht_b = AddQJsonDouble(ht_b, "time", ev.Time);

                        ht_b = AddQJsonDouble(ht_b, "alert_value", ev.AlertValue);
                        ht_b = AddQJsonString(ht_b, "alert_text", ev.AlertText);
                        ht_b = AddQJsonString(ht_b, "alert_units", ev.AlertUnits);

                        ht_b = AddQJsonString(ht_b, "comments", ev.Comments);

                        ht_b = AddQJsonString(ht_b, "parameters", ev.Parameters);

                        list_events.Add(DSQJson.CreateQJsonHashtable(ii.ToString(), ht_b, 5));
                    }
                }
                list_maintag.Add(DSQJson.CreateQJsonArray("Events", list_events));
                list_events = null;
            }

            // All sections are combined into the final bytes under the name BMF01, and the list is
            // then released.
            byte[] data_out = DSQJson.CreateQJsonHashtable(list_maintag, "BMF01", true);
            list_maintag = null;
            return data_out;

        }




        /// <summary>
        /// Builds a measurement from a device-frame container. After a 10-byte signature check it
        /// parses the container and takes serial number, date and protocol version from FileHeader,
        /// a patient profile from Profile and channel-group settings from DataHeader. It then needs
        /// a device record, built from the serial number offline or fetched online, configures a
        /// DTHWMultiQSocketConnect session to create the signal, and feeds every command-9 frame in
        /// DataPackages to its package decoder. Returns null whenever a required section or the
        /// device record is missing or no signal is created.
        /// </summary>
        public async Task<DTMeasurement> MeasurementFromQHW(IDSContext DSC, byte[] data)
        {
            // Anything under 12 bytes is rejected before the 10 signature bytes are compared.
            if (data == null || data.Length < 12)
            {
                return null;
            }
            // All ten leading bytes must match; the parser then starts at offset 10, right after
            // them.
            if (data[0] != 0x51 || data[1] != 0x48 || data[2] != 0x57 || data[3] != 0x3A || data[4] != 0x36 || data[5] != 0x3A || data[6] != 0x2D || data[7] != 0x31 || data[8] != 0x3D || data[9] != 0x7B)
            {
                return null;
            }
            DSHashtableWithMetadata ht_global = DSQJson.GetQJsonHashtable(data, 10);
            // FileHeader, Profile, DataHeader and DataPackages are all required; DeviceSettings is
            // optional.
            if (ht_global == null || ht_global["FileHeader"] == null || ht_global["Profile"] == null || ht_global["DataHeader"] == null || ht_global["DataPackages"] == null)
            {
                return null;
            }

            DTPatientInfo patientinfo = new DTPatientInfo();
            DTMeasurementInfo measurementinfo = new DTMeasurementInfo();
            // Defaults used when FileHeader has no DateTime: the current time with datetime mode
            // 1. These values are stamped on the signal and measurement at the end when a signal
            // is created.
            DSDateTime res_date_time = DSDateTime.Now;
            int res_datetime_mode = 1;
            // One DTQHWProtocol instance decodes the profile, headers and frames, so its
            // ProtocolVersion is set from FileHeader before any of those are decoded.
            DTQHWProtocol qhwConn = new DTQHWProtocol();

            if (ht_global["FileHeader"] == null || !(ht_global["FileHeader"] is IDSHashtable))
            {
                return null;
            }
            if (ht_global["FileHeader"] != null)
            {
                IDSHashtable ht = (IDSHashtable)ht_global["FileHeader"];
                string version = DSConvert.GetString((object)ht["FileVersion"]);
                if (ht["FileVersion"] == null)
                {
                    // The version text is trimmed only in this fallback path; FileVersion is
                    // compared as read.
                    version = DSConvert.GetString((object)ht["Version"])?.Trim();
                }
                // The three listed file versions select protocol 1.1; any other value, including a
                // missing version, selects 1.4.
                if (version == "1.0.0" || version == "1.0.3" || version == "1.0.4")
                {
                    qhwConn.ProtocolVersion = "1.1";
                }
                else
                {
                    qhwConn.ProtocolVersion = "1.4";
                }

                // A DateTime in FileHeader sets ResDate and replaces the default start date, with
                // datetime mode 1.
                if (ht["DateTime"] != null)
                {
                    measurementinfo.ResDate = DSDateTime.FromObject((object)ht["DateTime"]);
                    res_date_time = measurementinfo.ResDate;
                    measurementinfo.DateTimeMode = 1;
                    res_datetime_mode = 1;
                }
                // HWSerialNumber is preferred over SerialNumber; either is trimmed.
                if (ht["HWSerialNumber"] != null)
                {
                    measurementinfo.hw_sn = DSConvert.GetString((object)ht["HWSerialNumber"])?.Trim();
                }
                else if (ht["SerialNumber"] != null)
                {
                    measurementinfo.hw_sn = DSConvert.GetString((object)ht["SerialNumber"])?.Trim();
                }
                // Hardware type, hw1 and the new flag are fixed for this source regardless of the
                // file contents.
                measurementinfo.hw = DTHWType.ServerQSocket;
                measurementinfo.hw1 = 1;
                measurementinfo.IsNew = true;

                // The test type follows from the serial number, checked in order: containing "09S"
                // gives Sleep, else "09N" gives EEG, else VitalSign, which is also used when there
                // is no serial number.
                if (measurementinfo.hw_sn?.IndexOf("09S") >= 0)
                {
                    measurementinfo.test = DTTestType.Sleep;
                }
                else if (measurementinfo.hw_sn?.IndexOf("09N") >= 0)
                {
                    measurementinfo.test = DTTestType.EEG;
                }
                else
                {
                    measurementinfo.test = DTTestType.VitalSign;
                }
                // test1 and test2 are fixed at 1 for every test type.
                measurementinfo.test1 = 1;
                measurementinfo.test2 = 1;
            }
            if (ht_global["Profile"] == null || !(ht_global["Profile"] is IDSHashtable))
            {
                return null;
            }
            if (ht_global["Profile"] != null)
            {
                IDSHashtable ht = (IDSHashtable)ht_global["Profile"];
                int version = DSConvert.ToInt((object)ht["ProfileVersion"]);
                if (ht["ProfileVersion"] == null)
                {
                    version = DSConvert.ToInt((object)ht["Version"], 0);
                }

                // The profile is applied only when ProfileLevel0 is a byte array, decodes with a
                // positive status and has a first or last name; otherwise patientinfo stays empty.
                if (ht["ProfileLevel0"] != null && ht["ProfileLevel0"] is byte[])
                {
                    var profile_level0 = qhwConn.cmGetProfileLevel0((byte[])ht["ProfileLevel0"]);
                    if (profile_level0.status > 0)
                    {
                        if ((profile_level0.fname ?? "") != "" || (profile_level0.lname ?? "") != "")
                        {
                            patientinfo.FirstName = profile_level0.fname;
                            patientinfo.MiddleName = profile_level0.mname;
                            patientinfo.LastName = profile_level0.lname;
                            // DBID takes the text form of profile_code.
                            patientinfo.DBID = profile_level0.profile_code.ToString() ?? "";
                            // The birthday is set only for a year after 1920 with positive month
                            // and day; otherwise it keeps its default.
                            if (profile_level0.b_year > 1920 && profile_level0.b_month > 0 && profile_level0.b_day > 0)
                            {
                                patientinfo.BirthDay = new DSDateTime(profile_level0.b_year, profile_level0.b_month, profile_level0.b_day);
                            }

                            // Sex, weight and height are copied only together with the names,
                            // inside the same checks.
                            patientinfo.Sex = profile_level0.sex;

                            patientinfo.Weight = profile_level0.weight;
                            patientinfo.Height = profile_level0.height;
                        }
                    }
                }
            }

            MivoNexContext mivoNexContext = MivoNexContext.G(DSC);


            DTDBDevice db_device = null;
            var dataAccess = mivoNexContext.GetOnlineDataAccess();
            // With the CLOUD_ONLINE_MODE property false (default "N"), a fresh DTDBDevice is built
            // from the file. The hardware type comes from serial substrings checked most specific
            // first, so "09S3" is tested before "09S2" and the bare "09" last, since it matches
            // them all. Example: a serial containing "09E" gives HW9E; one with "09" but none of
            // the longer patterns gives HW9A.
            if (!mivoNexContext.GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N"))
            {
                db_device = new DTDBDevice();
                if (measurementinfo.hw_sn?.IndexOf("09S3") >= 0)
                {
                    db_device.hardware = (int)DTHWType.HW9S3;
                }
                else if (measurementinfo.hw_sn?.IndexOf("09S2") >= 0)
                {
                    db_device.hardware = (int)DTHWType.HW9S2;
                }
                else if (measurementinfo.hw_sn?.IndexOf("09N") >= 0)
                {
                    db_device.hardware = (int)DTHWType.HW9N;
                }
                else if (measurementinfo.hw_sn?.IndexOf("09E") >= 0)
                {
                    db_device.hardware = (int)DTHWType.HW9E;
                }
                else if (measurementinfo.hw_sn?.IndexOf("09A") >= 0)
                {
                    db_device.hardware = (int)DTHWType.HW9A;
                }
                else if (measurementinfo.hw_sn?.IndexOf("09") >= 0)
                {
                    db_device.hardware = (int)DTHWType.HW9A;
                }
                // The serial number and the derived test type are copied onto the built device
                // record.
                db_device.hw_sn = measurementinfo.hw_sn;
                db_device.test = (int)measurementinfo.test;
                // The firmware version, when present in FileHeader, becomes the device's
                // hw_version.
                if (ht_global["FileHeader"] != null && ht_global["FileHeader"] is IDSHashtable)
                {
                    IDSHashtable ht = (IDSHashtable)ht_global["FileHeader"];
                    if (ht["FirmwareVersion"] != null)
                    {
                        db_device.hw_version = DSConvert.GetString((object)ht["FirmwareVersion"]);
                    }
                }
            }
            else
            {

                // Online mode looks the device up by serial number and, when it is linked to a
                // patient, replaces patientinfo with a copy of that database patient, overriding
                // the profile read from the file.
                if (dataAccess != null)
                {
                    if ((measurementinfo.hw_sn ?? "") != "")
                    {
                        db_device = await dataAccess.GetDevice((int)DTHWLockType.Device, (int)DTLockStatus.Locked, measurementinfo.hw_sn, -9, 0);
                        if (db_device != null && db_device.patient_obj?.ID > 0)
                        {
                            DTDBPatient patient = await dataAccess.GetPatient((int)DTHWLockType.Device, (int)DTLockStatus.Locked, db_device.patient_obj.ID);
                            if (patient != null && patient.ID > 0)
                            {
                                db_device.patient_obj = patient;
                                if (patientinfo == null)
                                {
                                    patientinfo = new DTPatientInfo();
                                }
                                // DoCopyTo returns the object to use, which replaces patientinfo.
                                patientinfo = db_device.patient_obj.DoCopyTo(patientinfo);
                            }
                        }
                    }
                }
                // Online mode without a matching device returns null; offline mode always has the
                // built device, so db_device is non-null past this point.
                if (db_device == null)
                {
                    return null;
                }
            }

            if (ht_global["DataHeader"] == null || !(ht_global["DataHeader"] is IDSHashtable))
            {
                return null;
            }

            // Four channel groups start with default values; a group whose header is absent or
            // decodes with a status of 0 or below keeps them, and its zero frequency later yields
            // a refresh rate of 1.
            DTQHWChannelGroup qHWProtocol_CG0 = new DTQHWChannelGroup();
            DTQHWChannelGroup qHWProtocol_CG1 = new DTQHWChannelGroup();
            DTQHWChannelGroup qHWProtocol_CG2 = new DTQHWChannelGroup();
            DTQHWChannelGroup qHWProtocol_CG3 = new DTQHWChannelGroup();
            if (ht_global["DataHeader"] == null || !(ht_global["DataHeader"] is IDSHashtable))
            {
                return null;
            }
            if (ht_global["DataHeader"] != null)
            {
                IDSHashtable ht = (IDSHashtable)ht_global["DataHeader"];
                int version = DSConvert.ToInt((object)ht["DataHeaderVersion"]);
                if (ht["DataHeaderVersion"] == null)
                {
                    version = DSConvert.ToInt((object)ht["Version"]);
                }

                // Channel group 0: bits and frequency are decoded from their type codes, then
                // GetChannelGroupInfo fills the derived fields through out parameters. record_size
                // is set to 1 first but is replaced by that call.
                if (ht["DataHeaderG0L0"] != null && ht["DataHeaderG0L0"] is byte[])
                {
                    var data_headerG0L0 = qhwConn.cmGetCollectPropertiesLevel0((byte[])ht["DataHeaderG0L0"]);
                    if (data_headerG0L0.status > 0)
                    {
                        qHWProtocol_CG0.channelgroup_id = 0;
                        qHWProtocol_CG0.acknowledge_awaiting = data_headerG0L0.acknowledge_awaiting;
                        qHWProtocol_CG0.record_size = 1;
                        qHWProtocol_CG0.bits_type = data_headerG0L0.bitsType;
                        qHWProtocol_CG0.bits = DTQHWProtocol.GetBitsValueFromType(qHWProtocol_CG0.bits_type, out qHWProtocol_CG0.data_type);
                        qHWProtocol_CG0.frequency_type = data_headerG0L0.frequencyType;
                        qHWProtocol_CG0.frequency = DTQHWProtocol.GetFrequencyValueFromType(qHWProtocol_CG0.frequency_type);

                        qHWProtocol_CG0.channelgroup_type = data_headerG0L0.channelGroupType;
                        DTQHWProtocol.GetChannelGroupInfo((int)qHWProtocol_CG0.channelgroup_type, qHWProtocol_CG0.frequency, (byte)qHWProtocol_CG0.bits, qHWProtocol_CG0.data_type, measurementinfo.hw, out qHWProtocol_CG0.nb_channels, out qHWProtocol_CG0.channelgroup_type, out qHWProtocol_CG0.acknowledge_awaiting, out qHWProtocol_CG0.package_size, out qHWProtocol_CG0.package_type, out qHWProtocol_CG0.records_per_package, out qHWProtocol_CG0.record_size);

                        // Package size, type and records per package from the header override the
                        // values GetChannelGroupInfo just produced, so these assignments must stay
                        // after that call.
                        qHWProtocol_CG0.package_size = data_headerG0L0.pck_size;
                        qHWProtocol_CG0.package_type = data_headerG0L0.pck_type;
                        qHWProtocol_CG0.records_per_package = data_headerG0L0.records_per_pck;
                    }

                }

                // Group 0 level-1 header: single bytes are read at fixed offsets from index 2.
                // Each is read only when the array is longer than the index checked, and a shorter
                // array leaves the value 0. The first three bytes share one check, so all three
                // need at least five bytes.
                if (ht["DataHeaderG0L1"] != null && ht["DataHeaderG0L1"] is byte[])
                {
                    IList<byte> data_headerG0L1 = (byte[])ht["DataHeaderG0L1"];
                    int start = 2;

                    //ECG
                    byte cg0_ECG_HPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 2))
                    {
                        cg0_ECG_HPF = data_headerG0L1[start + 0];
                    }

                    byte cg0_ECG_LPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 2))
                    {
                        cg0_ECG_LPF = data_headerG0L1[start + 1];
                    }

                    byte cg0_ECG_PF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 2))
                    {
                        cg0_ECG_PF = data_headerG0L1[start + 2];
                    }

                    //PPG
                    byte cg0_PPG_HPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 3))
                    {
                        cg0_PPG_HPF = data_headerG0L1[start + 3];
                    }

                    byte cg0_PPG_LPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 4))
                    {
                        cg0_PPG_LPF = data_headerG0L1[start + 4];
                    }

                    byte cg0_PPG_SensorType = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 8))
                    {
                        cg0_PPG_SensorType = data_headerG0L1[start + 8];
                    }

                    //RespImp
                    byte cg0_RespImp_HPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 9))
                    {
                        cg0_RespImp_HPF = data_headerG0L1[start + 9];
                    }

                    byte cg0_RespImp_LPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 10))
                    {
                        cg0_RespImp_LPF = data_headerG0L1[start + 10];
                    }

                    //EEG
                    byte cg0_EEG_HPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 11))
                    {
                        cg0_EEG_HPF = data_headerG0L1[start + 11];
                    }

                    byte cg0_EEG_LPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 12))
                    {
                        cg0_EEG_LPF = data_headerG0L1[start + 12];
                    }

                    byte cg0_EEG_PF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 13))
                    {
                        cg0_EEG_PF = data_headerG0L1[start + 13];
                    }

                    byte cg0_EEG_SensorType = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 15))
                    {
                        cg0_EEG_SensorType = data_headerG0L1[start + 15];
                    }

                    //EMG
                    byte cg0_EMG_HPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 16))
                    {
                        cg0_EMG_HPF = data_headerG0L1[start + 16];
                    }

                    byte cg0_EMG_LPF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 17))
                    {
                        cg0_EMG_LPF = data_headerG0L1[start + 17];
                    }

                    byte cg0_EMG_PF = 0;
                    if (data_headerG0L1 != null && data_headerG0L1.Count > (start + 18))
                    {
                        cg0_EMG_PF = data_headerG0L1[start + 18];
                    }

                    // The values are merged into the device configuration, parsed from and written
                    // back as '&'-separated key=value pairs: other keys are kept, the listed keys
                    // overwritten, and latitude and longitude reset to 0.
                    DSHashtable device_ht = null;
                    if ((db_device?.configuration ?? "") != "")
                    {
                        device_ht = DSHashtable.FromString(db_device.configuration, "&", "=");
                    }
                    if (device_ht == null)
                    {
                        device_ht = new DSHashtable();
                    }
                    device_ht["cg0_ECG_HPF"] = cg0_ECG_HPF;
                    device_ht["cg0_ECG_LPF"] = cg0_ECG_LPF;
                    device_ht["cg0_ECG_PF"] = cg0_ECG_PF;
                    device_ht["cg0_RespImp_HPF"] = cg0_RespImp_HPF;
                    device_ht["cg0_RespImp_LPF"] = cg0_RespImp_LPF;

                    device_ht["cg0_PPG_HPF"] = cg0_PPG_HPF;
                    device_ht["cg0_PPG_LPF"] = cg0_PPG_LPF;
                    device_ht["cg0_PPG_PF"] = cg0_ECG_PF;
                    device_ht["cg0_PPG_SensorType"] = cg0_PPG_SensorType;
                    device_ht["cg0_EEG_HPF"] = cg0_EEG_HPF;
                    device_ht["cg0_EEG_LPF"] = cg0_EEG_LPF;
                    device_ht["cg0_EEG_PF"] = cg0_EEG_PF;
                    device_ht["cg0_EEG_SensorType"] = cg0_EEG_SensorType;

                    device_ht["cg0_EMG_HPF"] = cg0_EMG_HPF;
                    device_ht["cg0_EMG_LPF"] = cg0_EMG_LPF;
                    device_ht["cg0_EMG_PF"] = cg0_EMG_PF;

                    device_ht["latitude"] = 0;
                    device_ht["longitude"] = 0;

                    if (db_device != null)
                    {
                        db_device.configuration = DSEnumerableExtension.ToString(device_ht, "&", "=");
                    }
                }

                // Groups 1 to 3 follow the same pattern as group 0 with their own ids, header
                // values again overriding the computed package fields.
                if (ht["DataHeaderG1L0"] != null && ht["DataHeaderG1L0"] is byte[])
                {
                    var data_headerG1L0 = qhwConn.cmGetCollectPropertiesLevel0((byte[])ht["DataHeaderG1L0"]);
                    if (data_headerG1L0.status > 0)
                    {
                        qHWProtocol_CG1.channelgroup_id = 1;
                        qHWProtocol_CG1.acknowledge_awaiting = data_headerG1L0.acknowledge_awaiting;
                        qHWProtocol_CG1.record_size = 1;
                        qHWProtocol_CG1.bits_type = data_headerG1L0.bitsType;
                        qHWProtocol_CG1.bits = DTQHWProtocol.GetBitsValueFromType(qHWProtocol_CG1.bits_type, out qHWProtocol_CG1.data_type);
                        qHWProtocol_CG1.frequency_type = data_headerG1L0.frequencyType;
                        qHWProtocol_CG1.frequency = DTQHWProtocol.GetFrequencyValueFromType(qHWProtocol_CG1.frequency_type);

                        qHWProtocol_CG1.channelgroup_type = data_headerG1L0.channelGroupType;
                        DTQHWProtocol.GetChannelGroupInfo((int)qHWProtocol_CG1.channelgroup_type, qHWProtocol_CG1.frequency, (byte)qHWProtocol_CG1.bits, qHWProtocol_CG1.data_type, measurementinfo.hw, out qHWProtocol_CG1.nb_channels, out qHWProtocol_CG1.channelgroup_type, out qHWProtocol_CG1.acknowledge_awaiting, out qHWProtocol_CG1.package_size, out qHWProtocol_CG1.package_type, out qHWProtocol_CG1.records_per_package, out qHWProtocol_CG1.record_size);

                        qHWProtocol_CG1.package_size = data_headerG1L0.pck_size;
                        qHWProtocol_CG1.package_type = data_headerG1L0.pck_type;
                        qHWProtocol_CG1.records_per_package = data_headerG1L0.records_per_pck;
                    }
                }

                if (ht["DataHeaderG2L0"] != null && ht["DataHeaderG2L0"] is byte[])
                {
                    var data_headerG2L0 = qhwConn.cmGetCollectPropertiesLevel0((byte[])ht["DataHeaderG2L0"]);
                    if (data_headerG2L0.status > 0)
                    {
                        qHWProtocol_CG2.channelgroup_id = 2;
                        qHWProtocol_CG2.acknowledge_awaiting = data_headerG2L0.acknowledge_awaiting;
                        qHWProtocol_CG2.record_size = 1;
                        qHWProtocol_CG2.bits_type = data_headerG2L0.bitsType;
                        qHWProtocol_CG2.bits = DTQHWProtocol.GetBitsValueFromType(qHWProtocol_CG2.bits_type, out qHWProtocol_CG2.data_type);
                        qHWProtocol_CG2.frequency_type = data_headerG2L0.frequencyType;
                        qHWProtocol_CG2.frequency = DTQHWProtocol.GetFrequencyValueFromType(qHWProtocol_CG2.frequency_type);

                        qHWProtocol_CG2.channelgroup_type = data_headerG2L0.channelGroupType;
                        DTQHWProtocol.GetChannelGroupInfo((int)qHWProtocol_CG2.channelgroup_type, qHWProtocol_CG2.frequency, (byte)qHWProtocol_CG2.bits, qHWProtocol_CG2.data_type, measurementinfo.hw, out qHWProtocol_CG2.nb_channels, out qHWProtocol_CG2.channelgroup_type, out qHWProtocol_CG2.acknowledge_awaiting, out qHWProtocol_CG2.package_size, out qHWProtocol_CG2.package_type, out qHWProtocol_CG2.records_per_package, out qHWProtocol_CG2.record_size);

                        qHWProtocol_CG2.package_size = data_headerG2L0.pck_size;
                        qHWProtocol_CG2.package_type = data_headerG2L0.pck_type;
                        qHWProtocol_CG2.records_per_package = data_headerG2L0.records_per_pck;
                    }
                }

                if (ht["DataHeaderG3L0"] != null && ht["DataHeaderG3L0"] is byte[])
                {
                    var data_headerG3L0 = qhwConn.cmGetCollectPropertiesLevel0((byte[])ht["DataHeaderG3L0"]);
                    if (data_headerG3L0.status > 0)
                    {
                        qHWProtocol_CG3.channelgroup_id = 3;
                        qHWProtocol_CG3.acknowledge_awaiting = data_headerG3L0.acknowledge_awaiting;
                        qHWProtocol_CG3.record_size = 1;
                        qHWProtocol_CG3.bits_type = data_headerG3L0.bitsType;
                        qHWProtocol_CG3.bits = DTQHWProtocol.GetBitsValueFromType(qHWProtocol_CG3.bits_type, out qHWProtocol_CG3.data_type);
                        qHWProtocol_CG3.frequency_type = data_headerG3L0.frequencyType;
                        qHWProtocol_CG3.frequency = DTQHWProtocol.GetFrequencyValueFromType(qHWProtocol_CG3.frequency_type);

                        qHWProtocol_CG3.channelgroup_type = data_headerG3L0.channelGroupType;
                        DTQHWProtocol.GetChannelGroupInfo((int)qHWProtocol_CG3.channelgroup_type, qHWProtocol_CG3.frequency, (byte)qHWProtocol_CG3.bits, qHWProtocol_CG3.data_type, measurementinfo.hw, out qHWProtocol_CG3.nb_channels, out qHWProtocol_CG3.channelgroup_type, out qHWProtocol_CG3.acknowledge_awaiting, out qHWProtocol_CG3.package_size, out qHWProtocol_CG3.package_type, out qHWProtocol_CG3.records_per_package, out qHWProtocol_CG3.record_size);

                        qHWProtocol_CG3.package_size = data_headerG3L0.pck_size;
                        qHWProtocol_CG3.package_type = data_headerG3L0.pck_type;
                        qHWProtocol_CG3.records_per_package = data_headerG3L0.records_per_pck;
                    }
                }
            }

            // DeviceSettings frames update the same configuration string. Entries whose metadata
            // data_type is above 0 and not 0xE are skipped; when the list has no metadata every
            // byte-array entry is decoded.
            if (ht_global["DeviceSettings"] != null && ht_global["DataPackages"] is DSArrayList)
            {
                DSHashtable device_ht = null;
                if ((db_device?.configuration ?? "") != "")
                {
                    device_ht = DSHashtable.FromString(db_device.configuration, "&", "=");
                }
                if (device_ht == null)
                {
                    device_ht = new DSHashtable();
                }
                DSArrayList df_list = (DSArrayList)ht_global["DeviceSettings"];
                for (int ii = 0; ii < df_list.Count; ii++)
                {
                    // Only byte-array entries are considered; anything else in the list is
                    // ignored.
                    if (df_list[ii] != null && df_list[ii] is byte[])
                    {
                        if (df_list is DSArrayListWithMetadata)
                        {
                            String key = DSConvert.GetString(((DSArrayListWithMetadata)df_list).GetMetadata(ii, "key"));
                            int data_type = DSConvert.ToInt(((DSArrayListWithMetadata)df_list).GetMetadata(ii, "data_type"));
                            if (data_type > 0 && data_type != 0xE)
                            {
                                continue;
                            }
                        }

                        (int result, DTQHWDataFrame qHWFrame) = qhwConn.cmReceiveFrame1((byte[])df_list[ii]);
                        // Only frames that cmReceiveFrame1 reports with a positive result are
                        // examined.
                        if (result > 0)
                        {
                            DTQHWDataFrame qhwFrame = qHWFrame;
                            if (qhwFrame.dataSize > 2)
                            {
                                if (qhwFrame.cmd == 38)
                                {
                                    // For command 38, when the first two payload bytes read as the
                                    // 16-bit value 0x10 through BitConverter, the third byte is
                                    // stored as cg0_Resp_SensorType.
                                    if (BitConverter.ToUInt16((byte[])new byte[] { qhwFrame[0], qhwFrame[1] }, 0) == 0x10)
                                    {
                                        device_ht["cg0_Resp_SensorType"] = qhwFrame[2];
                                    }
                                }

                                if (qhwFrame.cmd == 5)
                                {
                                    UInt16 channelTypes = BitConverter.ToUInt16((byte[])new byte[] { qhwFrame[0], qhwFrame[1] }, 0);

                                }
                                if (qhwFrame.cmd == 33)
                                {
                                    UInt16 nbCycles = BitConverter.ToUInt16((byte[])new byte[] { qhwFrame[0], qhwFrame[1] }, 0);

                                }
                            }
                        }
                    }
                }
                // The updated configuration is written back once, after all frames were examined.
                if (db_device != null)
                {
                    db_device.configuration = DSEnumerableExtension.ToString(device_ht, "&", "=");
                }
            }

            // The four group types become the online modes, and each refresh rate is the sampling
            // period 1 / frequency, or 1 when the frequency is 0. Example: 250 Hz gives 0.004.
            db_device.online_mode = (int)qHWProtocol_CG0.channelgroup_type;
            db_device.online_mode1 = (int)qHWProtocol_CG1.channelgroup_type;
            db_device.online_mode2 = (int)qHWProtocol_CG2.channelgroup_type;
            db_device.online_mode3 = (int)qHWProtocol_CG3.channelgroup_type;

            db_device.refresh_rate = 1;
            if (qHWProtocol_CG0.frequency != 0)
            {
                db_device.refresh_rate = 1 / qHWProtocol_CG0.frequency;
            }


            db_device.refresh_rate1 = 1;
            if (qHWProtocol_CG1.frequency != 0)
            {
                db_device.refresh_rate1 = 1 / qHWProtocol_CG1.frequency;
            }

            db_device.refresh_rate2 = 1;
            if (qHWProtocol_CG2.frequency != 0)
            {
                db_device.refresh_rate2 = 1 / qHWProtocol_CG2.frequency;
            }

            db_device.refresh_rate3 = 1;
            if (qHWProtocol_CG3.frequency != 0)
            {
                db_device.refresh_rate3 = 1 / qHWProtocol_CG3.frequency;
            }


            // DataPackages must be a list; this check comes before any connection is opened, so a
            // bad list returns null without touching the session.
            if (ht_global["DataPackages"] == null || !(ht_global["DataPackages"] is DSArrayList))
            {
                return null;
            }

            // Collect options are loaded for this device type through the context's Settings, then
            // the test fields are copied from measurementinfo and chEventsCalc is set to -1.
            DTDOCollectOptServerQSocket collectOpt = new DTDOCollectOptServerQSocket();
            MivoNexContext.G(DSC).Settings.LoadHardwareOptions(1, collectOpt.DeviceType, collectOpt, -1);
            collectOpt.chEventsCalc = -1;
            collectOpt.test = measurementinfo.test;
            collectOpt.test1 = measurementinfo.test1;
            collectOpt.test2 = measurementinfo.test2;

            DTHWMultiQSocketConnect qConn = new DTHWMultiQSocketConnect();
            // The session context is handed over only when DSC is an IDSSessionContext; otherwise
            // qConn keeps its default.
            if (DSC is IDSSessionContext)
            {
                qConn.DSC = (IDSSessionContext)DSC;
            }

            // Initialize runs before Connect; online mode connects through the same data access
            // object used for the device lookup.
            await qConn.Initialize();
            if (!mivoNexContext.GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N"))
            {
                await qConn.Connect();
            }
            else
            {
                await qConn.Connect(dataAccess);
            }
            // The device object is keyed by the database ID as text; a record built offline
            // supplies whatever ID a new DTDBDevice has.
            long db_device_id = (long)db_device.ID;
            DTHWMultiQSocketDevice device = new DTHWMultiQSocketDevice(db_device_id.ToString())
            {
                HW = db_device,
                ConnectionStatus = DTHWConnectionStatus.Connected
            };
            // ConfigureDevice receives the patient, the measurement info and the collect options,
            // and its result is stored in device.S; a null result ends with a null measurement.
            device.S = await qConn.ConfigureDevice(null, device, collectOpt.param, patientinfo, measurementinfo, collectOpt, true);
            // The file's start date and mode are stamped on the signal info, the measurement info
            // and every non-null channel, replacing whatever ConfigureDevice set.
            if (device.S != null)
            {
                device.S.signalinfo.date = res_date_time;
                device.S.signalinfo.datetime_mode = res_datetime_mode;
                measurementinfo.date = res_date_time;
                measurementinfo.datetime_mode = res_datetime_mode;
                for (int j = 0; j < device.S.Size; j++)
                {
                    if (device.S[j] != null)
                    {
                        device.S[j].StartDate = res_date_time;
                        device.S[j].datetime_mode = res_datetime_mode;
                    }
                }

            }

            if (device.S != null && ht_global["DataPackages"] != null)
            {
                // DataPackages entries use the same metadata filter as DeviceSettings, and each
                // decoded frame is handed to DecodePackages together with device.S.
                DSArrayList qHWFrame_list = (DSArrayList)ht_global["DataPackages"];
                for (int ii = 0; ii < qHWFrame_list.Count; ii++)
                {
                    if (qHWFrame_list[ii] != null && qHWFrame_list[ii] is byte[])
                    {
                        if (qHWFrame_list is DSArrayListWithMetadata)
                        {
                            String key = DSConvert.GetString(((DSArrayListWithMetadata)qHWFrame_list).GetMetadata(ii, "key"));
                            int data_type = DSConvert.ToInt(((DSArrayListWithMetadata)qHWFrame_list).GetMetadata(ii, "data_type"));
                            if (data_type > 0 && data_type != 0xE)
                            {
                                continue;
                            }
                        }

                        (int result, DTQHWDataFrame qHWFrame) = qhwConn.cmReceiveFrame1((byte[])qHWFrame_list[ii]);
                        if (result > 0)
                        {
                            DTQHWDataFrame qhwFrame = qHWFrame;
                            switch (qhwFrame.cmd)
                            {
                                // Only command 9 frames carry data here; frames with any other
                                // command are ignored.
                                case 9:
                                    DTQHWProtocol.DTQHWProtocol_CollectAutoDataTake data2 = qhwConn.cmCollectAutoDataTake(qhwFrame);
                                    if (data2.status > 0)
                                    {
                                        long getTimeSample = -1;
                                        byte channelGroupID = data2.channelGroupID;
                                        double dFreq = DTQHWProtocol.GetFrequencyValueFromType(data2.frequencyType);
                                        // Frequency and bit depth come from the frame's own type
                                        // codes, not from the DataHeader groups.
                                        byte dBits = (byte)DTQHWProtocol.GetBitsValueFromType(data2.bitsType, out DSDataType data_type);
                                        qConn.DecodePackages(device, device.S, out getTimeSample, channelGroupID, data2.channelGroupID, data2.channelGroupType, data2.pck_type, dFreq, dBits, data_type, data2.pck_size, data2.timestamp, data2.pck_id, data2.pck_data);
                                    }
                                    break;
                            }
                        }
                    }
                }

            }



            // The session is disconnected and uninitialized before the result is checked, so this
            // happens whether or not a signal was produced, as long as nothing threw earlier.
            await qConn.Disconnect();
            await qConn.UnInitialize();

            if (device.S == null)
            {
                return null;
            }

            // The measurement wraps the configured signal; the second constructor argument is
            // passed as null.
            DTMeasurement measurement = new DTMeasurement(device.S, null);
            return measurement;
        }

    }
}
