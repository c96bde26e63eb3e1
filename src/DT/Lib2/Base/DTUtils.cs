/*
 * Gives a context-bound helper for measurement work. Channel, event, annotation and test naming is
 * passed straight to DTDefinitions. Other methods turn a signal's event channel and stored event
 * list into event objects, choose a test procedure, find a usable measurements folder and read or
 * append log files on a separate thread. It also builds export file names, re-saves a measurement
 * to its original file and picks support contact details. Text templates are handled two ways:
 * with the "Cloud" app setting on, each call goes to the data access layer; otherwise the whole
 * category list is loaded, changed in memory and written back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;

using GALRALIX.Lib.MLib;
using GALRALIX.Lib.Crypto;
using GALRALIX.Lib.Comm;
using GALRALIX.Lib.Account;


using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Proc.Neuro;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.CTRL;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Save;


namespace GALRALIX.DT.Lib2.Base 
{
    /// <summary>
    /// Keeps no state of its own beyond the context passed to the base class, so a short-lived
    /// instance per call is enough.
    /// </summary>
    public class DTUtils: DTObjectBase
    {
        public DTUtils(IDSContext c):base(c)
        {
        }

        /// <summary>
        /// Makes a new instance on every call; nothing is cached between calls.
        /// </summary>
        public static DTUtils G(IDSContext c)
        {
            return new DTUtils(c);
        }

        /// <summary>
        /// The overloads below only forward to the definitions object built for the same context,
        /// so naming and colour rules live there.
        /// </summary>
        public DSColor GetChannelColor(DTChannel ch, int mode)
        {
            return DTDefinitions.G(DSC).GetChannelColor(ch, mode);
        }
        public DSColor GetChannelColor(DTChCatType ch_cattype, long ch_type1, int mode)
        {
            return DTDefinitions.G(DSC).GetChannelColor(ch_cattype, ch_type1, mode);
        }

        public object GetChannelSetting(DTChCatType ch_cattype, long ch_type1, String field, int mode)
        {
            return DTDefinitions.G(DSC).GetChannelSetting(ch_cattype, ch_type1, field, mode);
        }

        public String GetECGEventName(int annotation_type)
        {
            return DTDefinitions.G(DSC).GetECGEventName(annotation_type);
        }
        public String GetEEGEventName(int annotation_type)
        {
            return DTDefinitions.G(DSC).GetEEGEventName(annotation_type);
        }

        public String GetSleepEventName(int annotation_type)
        {
            return DTDefinitions.G(DSC).GetSleepEventName(annotation_type);
        }

        public String GetAnnotationName(DTAnnotationType annotation_type)
        {
            return DTDefinitions.G(DSC).GetAnnotationName(annotation_type);
        }

        public string GetChannelName(DTChCatType ch_cattype, long ch_type1, out int channel_type, int mode = 1)
        {
            return DTDefinitions.G(DSC).GetChannelName(ch_cattype, ch_type1, out channel_type, mode);
        }

        /// <summary>
        /// Reverse lookup: a combined channel type number is split back into its category and
        /// sub-type through the out parameters.
        /// </summary>
        public string GetChannelName1(int channel_type, out DTChCatType ch_cattype, out int ch_type1, int mode = 1)
        {
            return  DTDefinitions.G(DSC).GetChannelName1(channel_type, out ch_cattype, out ch_type1, mode);
        }
        public string GetChannelName(DTChCatType ch_cattype, long ch_type1)
        {
            return DTDefinitions.G(DSC).GetChannelName(ch_cattype, ch_type1);
        }
        /// <summary>
        /// Same lookup as the overload above, with the category and sub-type outputs thrown away.
        /// </summary>
        public string GetChannelName1(int channel_type, int mode = 1)
        {
            DTChCatType ch_cattype;
            int ch_type1;
            return DTDefinitions.G(DSC).GetChannelName1(channel_type, out ch_cattype, out ch_type1, mode);
        }

        /// <summary>
        /// Uses the name lookup with mode 0 only for its out value; the returned name is discarded.
        /// </summary>
        public int GetChannelType(DTChCatType ch_cattype, long ch_type1)
        {
            int channel_type = 0;
            DTDefinitions.G(DSC).GetChannelName(ch_cattype, ch_type1, out channel_type, 0);
            return channel_type;
        }

        public string GetTestName(DTTestType test, int test1, int mode = 1)
        {
            return DTDefinitions.G(DSC).GetTestName(test, test1, mode);
        }

        public int GetWebViewMode()
        {
            return DTUtilsStatic.GetWebViewMode();
        }

        /// <summary>
        /// Returns null for a null or empty signal or one without measurement info. Otherwise the
        /// procedure comes from the neuro procedure helper or from the stored procedure text parsed
        /// through database access.
        /// </summary>
        public IDTTestProcedure GetTestProcedure(DTSignal signal)
        {
            if (signal == null)
                return null;

            if (signal?.measurementinfo == null || signal.Size <= 0) return null;

            IDTTestProcedure testprocedure = null;

            if (testprocedure == null)
            {
                var str = signal?.measurementinfo?.testprocedure;
                // These test types always use the neuro helper, whatever the stored procedure text
                // holds.
                switch (signal.measurementinfo.test)
                {
                    case DTTestType.NeuroReaction:
                    case DTTestType.EEG:
                    case DTTestType.ANS:
                    case DTTestType.ArterialVascular:
                    case DTTestType.NeuroFeedback:
                        testprocedure = DTnTestProcedureUtils.GetTestProcedure(signal);
                        break;

                    default:
                        // Other test types also use the neuro helper when the stored text holds
                        // the "ADuration" key. IndexOf must be above 0, so a key at the very first
                        // character does not count, and null text gives a false comparison.
                        if (str?.IndexOf("\"ADuration\":") > 0)
                        {
                            testprocedure = DTnTestProcedureUtils.GetTestProcedure(signal);
                            break;
                        }

                        var proc_str = signal?.measurementinfo?.testprocedure ?? "";
                        if (proc_str != "")
                        {
                            // The text is passed by ref, so the parse call may replace the string
                            // held in the measurement info.
                            DTDBTestProcedure testprocedure0 = DTDBDataAccess.GetTestProcedureByXML(null, ref signal.measurementinfo.testprocedure);
                            // A parsed procedure is kept only when it has a positive ID and a step
                            // list; otherwise the result stays null.
                            if (testprocedure0 != null && testprocedure0.ID > 0 && testprocedure0.Steps != null) testprocedure = testprocedure0;
                        }
                        break;
                }
            }

            return testprocedure;
        }
        /// <summary>
        /// Builds events from two sources: every non-zero sample of the signal's Events channel,
        /// then every non-null entry of the signal's own event list. Returns null when neither
        /// gives anything, so callers must check for null, not just an empty list.
        /// </summary>
        public DSArrayListEvent GetEvents(DTSignal signal, int type1 = -1)
        {
                if (signal == null) return null;

                DSArrayListEvent events = null;

                if (signal == null || signal.Size  <=  0)  return null;            

                // The default type1 of -1 is passed as-is to the channel lookup; a negative index
                // means no Events channel, so only the stored event list is used.
                int channel_index = signal.GetChannelIndexByType(DTChCatType.Events, type1);
                if (channel_index >= 0)
                {
                    

                    int cnt = 0;
                    DTChannel channel = signal.GetChannel(channel_index);

                    // First pass only counts non-zero samples, so the list is created only when at
                    // least one event will be added.
                    for (int i = 0; i < channel.GetSize(0); i++)
                    {
                        if (channel[i] > 0) cnt++;
                    }
                    
                    if (cnt > 0)
                    {
                        if (events == null) events = new DSArrayListEvent ();
                        cnt = 0;
                        for (int i = 0; i < channel.GetSize(0); i++)
                        {
                            if (channel[i] > 0)
                            {                                   


                                var ev = new DTEvent();
                                int value = (int)(channel[i]);


                                ev.Status = 1;
                                ev.AlertValue = 0;
                                ev.Type = 1;



                                ev.SeverityLevel = 1;


                                // For channels of type 1030 the sample value is kept as
                                // AlertValue. The annotation starts at 6 and is then refined by
                                // the value.
                                if (channel.ChannelType == 1030)
                                {
                                    ev.AlertValue = value;
                                    ev.AnnotationType = 6;
                                    // A value of 1 becomes annotation 211, and is dropped
                                    // completely for NeuroReaction tests.
                                    if (value == 1)
                                    {
                                        ev.AnnotationType = 211;
                                        if (signal.test == DTTestType.NeuroReaction) continue;                                       

                                    }
                                    else if (value >= 200 && value < 210)
                                    {
                                        // Values 200 to 209 are used directly as the annotation
                                        // type.
                                        ev.AnnotationType = value;                              
                                    }
                                    else if (signal.measurementinfo.hw == DTHWType.HW9N)
                                    {
                                        // On HW9N hardware, any other value is dropped for
                                        // NeuroReaction, EEG and NeuroFeedback tests; for other
                                        // tests it stays with annotation 6.
                                        if (signal.test == DTTestType.NeuroReaction ||signal.test == DTTestType.EEG || signal.test == DTTestType.NeuroFeedback) continue;
                                    }

                                
                             
                                }
                                else
                                {
                                    // Channels of any other type use the raw sample value as the
                                    // annotation type.
                                    ev.AnnotationType = value;
                                }
                                ev.Type1 = 4;
                                ev.Type2 = 1;
                                ev.ViewType = 1;
                                // Position in seconds is the sample index times the channel step.
                                // For example, sample 250 with an XStep of 0.004 gives Time 1.0,
                                // Duration 0.004, and a Date one second after the measurement
                                // start.
                                ev.Time = i * channel.XStep;
                                ev.Offset = 0;
                                ev.Duration = 1 * channel.XStep;
                                ev.Date = signal.measurementinfo.date.AddSeconds(ev.Time);
                                ev.DateTimeMode = signal.measurementinfo.DateTimeMode;          
                                // ChannelIndex holds the sample index within the channel, not the
                                // channel's index in the signal.
                                ev.ChannelIndex = i;
                                ev.ChannelDBID = channel.DBID;
                                ev.ChannelType = 1030;
                                ev.ChCatType = DTChCatType.Events;

                                    // The event's channel type starts at 1030 and is replaced
                                    // according to the source channel's sub-type 2, 3 or 4; other
                                    // sub-types keep 1030.
                                    if (channel.ch_type1 == 2) ev.ChannelType = 1096;
                                    if (channel.ch_type1 == 3) ev.ChannelType = 1149;
                                    if (channel.ch_type1 == 4) ev.ChannelType = 1150;
                                    
                                ev.AlertUnits = "";
                                ev.Comments = "";
                                ev.Parameters = "";
                                ev.AlertText = "";
                                    

                                events.Add(ev);
                                cnt++;
                            }

                        }
                    }
                }

               // Stored events are appended after the channel-derived ones, so list order is
               // channel events by time first, then stored events in their own order.
               if (signal.eventList != null && signal.eventList.Count > 0)
               {
                    if (events == null) events = new DSArrayListEvent();
                    for (int i =0; i < signal.eventList.Count; i++)
                    {
                        if (signal.eventList[i] == null) continue;
                        events.Add(signal.eventList[i]);
                    }
                }

                return events;            
        }

        /// <summary>
        /// Chooses an offline or online save back end and returns its patient list without null
        /// entries, or null when that list is null or empty.
        /// </summary>
        public async Task<DSArrayList<IDTPatient>> GetPatientList(DTPatientInfo srPatientInfo)
        {
            int result = 0;
            DTSave save = null;

            if (this.GetAppContext().GetAppSettingInt("Cloud") > 0)
            {            
                // With cloud enabled, connection is tried a second time only when the first
                // attempt returns 0.
                result = await DTOnline.G(DSC).OnlineConnect1(true, UICo);
                if (result == 0) result = await DTOnline.G(DSC).OnlineConnect1(true, UICo);

                // Only a result of -1 falls back to offline; any other result, including a second
                // 0, uses the online back end.
                if (result == -1)
                {
                    save = new DTSaveOffline(null);
                }
                else
                {
                    save = new DTSaveOnline(null);
                }
            }
            else
            {
                save = new DTSaveOffline(null); 
            }
            DSArrayList<IDTPatient> patients = await save.GetPatientList(null, null);
            if (patients != null && patients.Count > 0)
            {
                var foundPatientInfos = new DSArrayList<IDTPatient>();
                // Copies into a new list so that null slots from the back end are skipped.
                for (int i = 0; i < patients.Count; i++)
                {
                    if (patients[i] != null)
                    {
                        var pt = (IDTPatient)patients[i];
                        foundPatientInfos.Add(pt);
                    }
                }

                return foundPatientInfos;
            }
            return null;
        }
        /// <summary>
        /// Tries candidate folders in a fixed order and moves to the next whenever a candidate is
        /// null or does not exist. The order is the given path, the MYDATADIR registry value, "My
        /// Data" and "Measurements" in shared local storage, a new "Measurements" under the shared
        /// root, "Measurements" in local storage, and a new "Measurements" under the local root.
        /// </summary>
        public async Task< IDSStorageFolder> GetMeasurementsFolder(IDSStorageFolder path = null)
        {
            if (path != null && !await path.IsExists())
            {
                path = null;
            }

            if (path == null)
            {
                // An empty registry value is passed straight to the folder lookup; whatever comes
                // back is still checked for existence below.
                path = await DSStorageUtils.GetFolder(this.GetPropString("REGKEY", "", "MYDATADIR", ""));
            }
            if (path != null && !await path.IsExists())
            {
                path = null;
            }

            if (path == null)
            {
                path = await DSStorageUtils.GetFolder("My Data", DSStorageType.SharedLocalFolderStorage);
            }
            if (path != null && !await path.IsExists())
            {
                path = null;
            }

            if (path == null)
            {
                path = await DSStorageUtils.GetFolder("Measurements", DSStorageType.SharedLocalFolderStorage);
            }
            if (path != null && !await path.IsExists())
            {
                path = null;
            }

            // The shared storage root is used as a parent; if creating "Measurements" throws or
            // returns null, the root itself stays the result.
            if (path == null)
            {
                if (path == null)
                {
                    path = await DSStorageUtils.GetFolder(null, DSStorageType.SharedLocalFolderStorage);
                }
                if (path != null && !await path.IsExists())
                {
                    path = null;
                }
                if (path != null)
                {
                    try
                    {
                        // Errors from CreateFolder are swallowed, so a read-only root still counts
                        // as a valid result.
                        IDSStorageFolder folder = await path.CreateFolder("Measurements");
                        if (folder != null)
                        {
                            path = folder;
                        }
                    }
                    catch
                    {

                    }
                }
            }

            // Reached only when shared storage gave nothing, so per-user local storage is tried
            // the same way.
            if (path == null)
            {
                path = await DSStorageUtils.GetFolder("Measurements", DSStorageType.LocalFolderStorage);
            }
            if (path != null && !await path.IsExists())
            {
                path = null;
            }

            if (path == null)
            {
                if (path == null)
                {
                    path = await DSStorageUtils.GetFolder(null, DSStorageType.LocalFolderStorage);
                }
                if (path != null && !await path.IsExists())
                {
                    path = null;
                }
                if (path != null)
                {
                    try
                    {
                        IDSStorageFolder folder = await path.CreateFolder("Measurements");
                        if (folder != null)
                        {
                            path = folder;
                        }
                    }
                    catch
                    {

                    }
                }
            }
            // A final existence check, so the caller gets either an existing folder or null.
            if (path != null && !await path.IsExists())
            {
                path = null;
            }
            return path;
        }

        /// <summary>
        /// Writes one line to a log file in shared local storage on a separate thread. It returns 1
        /// on success and -1 when the file cannot be opened or writing throws.
        /// </summary>
        public async Task<int> SaveToLog(string log_file, string log_line, int mode)
        {
            
            return await DSAsyncHelper.RunSyncNewThreadAsync(async delegate ()
            {
                try
                {


                IDSStorageFolder folder = null;
                Stream fs = null;

                int error = 0;
                try
                {
                    // Both branches open the same shared local root, so the settings mode does not
                    // change where the log goes.
                    if (DTUtilsStatic.IsLocalSettingsMode() == 1)
                    {
                        folder = await DSStorageUtils.GetFolder(null, DSStorageType.SharedLocalFolderStorage);
                    }
                    else
                    {
                        folder = await DSStorageUtils.GetFolder(null, DSStorageType.SharedLocalFolderStorage);
                    }
                    IDSStorageFile file = await DSStorageFile.FromName(log_file, folder);
                    if (file != null)
                    {
                            // Mode 2 opens the file letting others only read; other modes also
                            // allow concurrent writers.
                            if (mode == 2)
                                fs = await file.OpenFile(FileAccess.ReadWrite, (int)FileShare.Read);
                            else
                                fs = await file.OpenFile(FileAccess.ReadWrite, (int)FileShare.ReadWrite);
                        }
                }
                catch
                {
                    error = 1;
                }
                // One more attempt with the same folder and file, made when the first open threw
                // or gave no stream.
                if (error > 0 || fs == null)
                {
                    error = 0;
                    try
                    {
                        folder = await DSStorageUtils.GetFolder(null, DSStorageType.SharedLocalFolderStorage);
                        IDSStorageFile file = await DSStorageFile.FromName(log_file, folder);
                        if (file != null)
                        {
                                if (mode == 2)
                                    fs = await file.OpenFile(FileAccess.ReadWrite, (int)FileShare.Read);
                                else
                                    fs = await file.OpenFile(FileAccess.ReadWrite, (int)FileShare.ReadWrite);
                            }
                    }
                    catch
                    {
                        error = 1;
                    }
                }
                if (error > 0 || fs == null)
                {
                    return -1;
                }


                    // Outside mode 2 the stream is moved to the end so the line is appended; in
                    // mode 2 writing starts at the first byte, over existing content.
                    if (mode != 2)
                    {
                        fs.Seek(0, SeekOrigin.End);
                    }

                    // ASCII encoding gives one byte per character, so the string length equals the
                    // byte count; non-ASCII characters are written as '?'.
                    fs.Write(Encoding.ASCII.GetBytes(log_line), 0, log_line.Length);

                    fs.Close();
                    fs.Dispose();

                }
                catch (Exception e)
                {
                    // Any failure after opening, including in Write or Close, gives -1.
                    return -1;
                    
                }


                return 1;
            });

        }

        /// <summary>
        /// Reads the whole log file from shared local storage on a separate thread; null when the
        /// file is not found or reading throws.
        /// </summary>
        public async Task<String> OpenLog(String log_file)
        {         
            String text = null;
            return await DSAsyncHelper.RunSyncNewThreadAsync(async delegate ()
            {

                try
                {

                    IDSStorageFolder folder = null;
                    if (DTUtilsStatic.IsLocalSettingsMode() == 1)
                    {
                        folder = await DSStorageUtils.GetFolder(null, DSStorageType.SharedLocalFolderStorage);
                    }
                    else
                    {
                        folder = await DSStorageUtils.GetFolder(null, DSStorageType.SharedLocalFolderStorage);
                    }
                    IDSStorageFile file = await DSStorageFile.FromName(log_file, folder);
                    if (file != null)
                    {
                        text = await DSStorageHelper.ReadAllTextAsync(file);
                    }

                }
                catch
                {
                    return null;
                }
               return text;
            });
        }


        /// <summary>
        /// Builds an export file name for a measurement and returns an empty string when the
        /// measurement, its patient or its measurement info is null. The endless loop is left by
        /// break on every path and works only as a jump to the return.
        /// </summary>
        public String GetDocumentName(DTMeasurement measurement)
        {
            String Result = "";
            for (; ; )
            {
                if (measurement != null && measurement.patientinfo != null && measurement.measurementinfo != null)
                {
                    // A non-empty DEFAULT_EXPORT_FILE_NAME setting is used as a template whose
                    // [%...%] placeholders are replaced. For example, "[%LastName%]_[%TestType%]"
                    // with last name "X" and test 5 becomes "X_5". A null replacement value
                    // removes the placeholder.
                    if (((GetPropString("REGKEY", "", "DEFAULT_EXPORT_FILE_NAME", "") ?? "")) != "")
                    {
                        Result = GetPropString("REGKEY", "", "DEFAULT_EXPORT_FILE_NAME", "");
                        Result = Result.Replace("[%FirstName%]", measurement.patientinfo.fname);
                        Result = Result.Replace("[%MiddleName%]", measurement.patientinfo.mname);
                        Result = Result.Replace("[%LastName%]", measurement.patientinfo.lname);
                        // The date goes through GetDate so that the measurement's datetime mode
                        // may shift it by the user's offset, then it is formatted as
                        // year-month-day hour:minute.
                        Result = Result.Replace("[%MeasurementDateTime%]", GetDate(measurement.measurementinfo.date, measurement.measurementinfo.datetime_mode)?.ToString("yyyy-MM-dd HH:mm"));
                        Result = Result.Replace("[%TestType%]", ((int)measurement.measurementinfo.test).ToString() ?? "");
                        // [%IDN%] takes the first non-empty of MRN, IDN and DBID, and is removed
                        // when all three are empty.
                        if (((measurement.patientinfo.mrn ?? "")) != "") Result = Result.Replace("[%IDN%]", measurement.patientinfo.mrn);
                        else if (((measurement.patientinfo.idn ?? "")) != "") Result = Result.Replace("[%IDN%]", measurement.patientinfo.idn);
                        else if (((measurement.patientinfo.DBID ?? "")) != "") Result = Result.Replace("[%IDN%]", measurement.patientinfo.DBID);
                        else Result = Result.Replace("[%IDN%]", "");

                        // [%PatientID%] uses a different priority: DBID, then MRN, then IDN.
                        if (((measurement.patientinfo.DBID ?? "")) != "") Result = Result.Replace("[%PatientID%]", measurement.patientinfo.DBID);
                        else if (((measurement.patientinfo.mrn ?? "")) != "") Result = Result.Replace("[%PatientID%]", measurement.patientinfo.mrn);
                        else if (((measurement.patientinfo.idn ?? "")) != "") Result = Result.Replace("[%PatientID%]", measurement.patientinfo.idn);
                        else Result = Result.Replace("[%PatientID%]", "");


                        Result = Result.Replace("[%ID%]", measurement.measurementinfo.DBID);

                        break;
                    }
                    else
                    {
                        // Without a template the name is first name, last name, unshifted date and
                        // numeric test type, separated by spaces. The first non-empty of DBID, MRN
                        // or IDN is put in front, or nothing is when all are empty.
                        Result = measurement.patientinfo.fname + " " + measurement.patientinfo.lname + " " + measurement.measurementinfo.date.ToString("yyyy-MM-dd HH:mm") + " " + ((int)measurement.measurementinfo.test).ToString();
                        
                        if (((measurement.patientinfo.DBID ?? "")) != "")
                        {
                            Result = (measurement.patientinfo.DBID + " " + Result);
                            break;
                        }
                        else if (((measurement.patientinfo.mrn ?? "")) != "")
                        {
                            Result = (measurement.patientinfo.mrn + " " + Result);
                            break;
                        }
                        else if (((measurement.patientinfo.idn ?? "")) != "")
                        {
                            Result = (measurement.patientinfo.idn + " " + Result);
                            break;
                        }
                        break;
                    }
                }
                break;
            }
            return Result;
        }
        /// <summary>
        /// Writes the measurement back to the file named in its measurement info, using a writer
        /// picked from the file extension. Returns the writer's result, -1 when the name or file is
        /// missing or a step fails, and 1 when the extension is neither .bmf nor .dsf, in which
        /// case nothing is written.
        /// </summary>
        public async Task<int> ReSaveMeasurement(DTMeasurement measurement)
        {
            String s;
            if ((measurement?.measurementinfo?.fileName ?? "") != "")
            {
                IDSStorageFile file = await DSStorageUtils.GetFile((measurement?.measurementinfo?.fileName));

                // The file counts as found only when its string form is non-empty.
                if ((file?.ToString() ?? "") != "") s = ((measurement?.measurementinfo?.fileName ?? ""));
                else s = "";

                if (s != "")
                {
                    IDSStorageFile f = file;
                    return await DSAsyncHelper.RunSyncNewThreadAsync(async delegate()
                    {
                        try
                        {
                
                            // IndexOf must be greater than 0, so the extension is matched anywhere
                            // after the first character of the name, not only at the end.
                            if (f?.Name.IndexOf(".bmf") >0)
                            {
                                DTFileWrite w  = new DTFileWrite(f);
                                return await w.WriteBMF(measurement);
                            }
                            else if (f?.Name.IndexOf(".dsf") > 0)
                            {
                                DTDSFWrite w = new DTDSFWrite(f);
                                // A null stream from OpenStream gives -1 without calling Write;
                                // otherwise the writer's own code is returned after the stream is
                                // closed.
                                if (await w.OpenStream() != null)
                                {
                                    int e = w.Write(measurement);
                                    w.CloseStream();
                                    return e;
                                }
                                else
                                {
                                    return -1;
                                }
                            }
                            
                        }
                        catch (Exception)
                        {
                            return -1;
                        }
                        return 1;
                    });
                
                }
            }
            return -1;
        }

        public async Task<int> ExportToExcel(String reportData, string file_name = null)
        {
            return -1;
        }
        /// <summary>
        /// Returns a tuple of contact name, e-mail, phone and display text. In cloud-online mode a
        /// logged-in user's account fields choose the contacts; offline, the CUSTOMER_CODE setting
        /// may choose a fixed set; every other case falls through to the default set.
        /// </summary>
        public (string who,string email, string phone, string text) GetSupportContacts()
        {
            String s;
            DTDBUser user;

            // When no user can be fetched, this branch also falls through to the default contacts.
            if (GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N"))
            {
                user = this.GetAppContext()?.GetOnlineDataAccess()?.GetUserSync();
                if (user != null && user != null)
                {
                    return GetCloudUserSupportContacts(user.muser, user.muser1);
                }
            }
            else
            {
                // Only the first code returns its own contacts; the other two codes have empty
                // branches and get the default.
                if (GetPropString("VAL", "", "CUSTOMER_CODE") == "4464583433")
                {
                    return ("Fabrikam Care", "inquire@fabrikam.example", "+1 (585) 555-0101", GetText("Please contact Contoso Health or your local sales representative 'Fabrikam Care' at +1 (585) 555-0101"));
                }
                else if (GetPropString("VAL", "", "CUSTOMER_CODE") == "5233666789")
                {

                }
                else if (GetPropString("VAL", "", "CUSTOMER_CODE") == "5667463447"){

                }
            }
            s = GetText("Please contact your local sales representative or Contoso Health at support@contoso.example");
            // The default text gets a phone number added when the USAMedical app setting is
            // positive; name, e-mail and phone in the tuple stay the same.
            if (GetAppSettingInt("USAMedical") > 0) s = GetText("Please contact your local sales representative or Contoso Health at +1-800-555-0100 or support@contoso.example");
            return ("Contoso Health", "info@contoso.example", "+1-800-555-0100", s);
        }

        /// <summary>
        /// Static, so it uses the global context for text lookup. One muser value gets partner
        /// contacts with untranslated text, and any other value gets the default contacts with
        /// translated text. muser1 is not used.
        /// </summary>
        public static (String who, String email, String phone, String text) GetCloudUserSupportContacts(long muser, long muser1)
        {
            if (muser == 5525)
            {
                return ("Litware Partners", "info@litware.example", "+1 (210) 555-0102", "Please contact Contoso Health or your local sales representative 'Litware' at +1 (210) 555-0102");
            }

            String s = MivoNexContext.Global.GetText("Please contact your local sales representative or Contoso Health at +1-800-555-0100 or support@contoso.example");

            // Replaces the text assigned on the line above, so only this translated prefix plus
            // phone number is returned.
            s = MivoNexContext.Global.GetText("For more information, please contact your local sales representative or Contoso Health at") + " +1 (800) 555-0100";
            return ("Contoso Health", "info@contoso.example", "+1 (800) 555-0100",s);
        }

        /// <summary>
        /// Datetime modes 0 and 1 and a null date return the date unchanged. Any other mode adds
        /// the logged-in database user's server time offset in minutes; for example, an offset of
        /// 120 moves 10:00 to 12:00. With no such user the date is returned unchanged.
        /// </summary>
        public override DSDateTime GetDate(DSDateTime date, int datetime_mode = 1)
        {
            if (date == (DSDateTime)null || datetime_mode == 1 || datetime_mode == 0)
            {
                return date;
            }
            IDTUser user = this.GetAppContext().GetUserSync();
            if (user == null || !(user is DTDBUser))
            {
                return date;
            }
            DTDBUser dbUser = (DTDBUser)user;
            return date.AddMinutes(dbUser.timeregion_server_offset);
        }

        public void ExecuteURICmd(String uri)
        {
          if ((uri ?? "") == "") return;
        }

        /// <summary>
        /// True when a cached remote command deactivates this device by matching either stored
        /// hardware serial number; false when no command matches or none are returned.
        /// </summary>
        public async Task<bool> IsDeactivatedOffline()
        {
            String hw_sn = this.GetPropString("REGKEY", "", "HW_SN", "");
            String hw_sn2 = this.GetPropString("REGKEY", "", "HW_SN2", "");
            // Caching is switched on only for this query and switched off again after it.
            DTDBDataAccess dbAccess = this.GetAppContext().GetOnlineDataAccess();     
            dbAccess.EnableCaching = true;       
            DSArrayList<DTDBQmsMeCmd> mc = (DSArrayList<DTDBQmsMeCmd>) await dbAccess.GetQmsMeCmds(0, 0, 1, 1, 2, 0, null);
            dbAccess.EnableCaching = false;
            if (mc != null)
            {
                for (int i =0; i < mc.Count; i++)
                {
                    DTDBQmsMeCmd cmd = mc[i];
                    // Only match types 3 and 5 are checked, and commands with an empty match code
                    // are skipped, so an empty serial setting cannot match them.
                    if (cmd?.match_type == 3 || cmd?.match_type == 5)
                    {
                        if (((cmd?.match_code ?? "")) == "") continue;
                        if (cmd.match_code != hw_sn && cmd.match_code != hw_sn2) continue;
                        // Type 3 deactivates on any match. Type 5 deactivates only when the
                        // OPT_DEMO_ONLY permission check returns 0 or less.
                        if (cmd.match_type == 3 || (cmd.match_type == 5 && CheckPermission("OPT_DEMO_ONLY") <= 0))
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Builds a template in memory with fixed defaults and the given category and title;
        /// nothing is stored until TextTemplatesSave is called. The ID is left at its default,
        /// which is what makes Save treat it as new.
        /// </summary>
        public async Task< DTDBTextTemplate> TextTemplatesCreateEmpty(long TemplateCatID, String title)
        {
            DTDBTextTemplate template;

            template = new DTDBTextTemplate();
            template.type = 3;
            template.type1 = 1;
            template.status = 3;
            template.cat = TemplateCatID;
            template.cat1 = 0;
            template.name = title;
            template.title = title;
            template.code = null;
            template.description = null;


            template.content = null;


            template.test = 0;
            template.test1 = 0;
            template.language = 1;
            template.nb = 1;
            template.view_type = 1;
            template.read_only = false;

            template.params0 = null;
            template.params1 = null;
            return template;
        }
        /// <summary>
        /// The editable text is kept in params0; TextTemplatesData reads it back from the same
        /// field. The category argument is not used, and nothing is persisted here.
        /// </summary>
        public async Task<DTDBTextTemplate> TextTemplatesUpdate(long TemplateCatID, DTDBTextTemplate template, String data_text)
        {
            if (template == null) return null;


            template.params0 = data_text;
            return template;
        }

        public async Task<string> TextTemplatesData(long TemplateCatID, DTDBTextTemplate template)
        {
            if (template == null) return null;
            return template.params0;           
        }
        /// <summary>
        /// Returns null for IDs of 0 or less. In cloud mode the template is fetched directly;
        /// otherwise the category list is scanned for the first entry with that id.
        /// </summary>
        public async Task<DTDBTextTemplate> TextTemplatesGet(long TemplateCatID, long template_id)
        {
            if (template_id <= 0) return null;

            DTDBDataAccess dataAccess = this.GetAppContext().GetOnlineDataAccess();
            if (this.GetAppSettingInt("Cloud") > 0)
            {
                return await dataAccess.GetTextTemplate(1, 1, template_id);
            }

            // A null list from TextTemplatesList, which also covers tolerated-error cases, becomes
            // an empty list, so the scan finds nothing and null is returned.
            IList<DTDBTextTemplate> lst = (await this.TextTemplatesList(TemplateCatID)) ?? new DSArrayList<DTDBTextTemplate>();

            for (int i = 0; i < lst?.Count; i++)
            {
                DTDBTextTemplate t = (DTDBTextTemplate)lst[i];
                if (t == null) continue;

                if (t.id == template_id)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Offline, the whole category list is rewritten. A new template (ID 0) gets a random ID
        /// from 100 to 255, stepped upward past any ID already in the list.
        /// </summary>
        public async Task<DTDBTextTemplate> TextTemplatesSave(long TemplateCatID, DTDBTextTemplate template)
        {
            if (template == null) return null;

            DTDBDataAccess dataAccess = this.GetAppContext().GetOnlineDataAccess();
            if (this.GetAppSettingInt("Cloud") > 0)
            {
                template = await dataAccess.EditTextTemplate(template);
            }
            else
            {
                IList<DTDBTextTemplate> lst = await this.TextTemplatesList(TemplateCatID);
                if (lst == null) lst = new DSArrayList<DTDBTextTemplate>();

                // A zero ID marks a new template; it is appended after a free ID is chosen.
                if (template.ID == 0)
                {
                    template.ID = DSConvert.Random(100,255);
                    while (TextTemplateIdUsed(lst, template)) template.ID++;
                    lst.Add(template);
                }
                else
                {
                    // An existing template replaces the list entry with the same id and is
                    // appended at the end. When the list already holds this same object, the list
                    // is left as is and is still written back.
                    for (int i = 0; i < lst?.Count; i++)
                    {
                        DTDBTextTemplate t = (DTDBTextTemplate)lst[i];
                        if (t == null) continue;

                        if (t.id == template.id)
                        {
                            if (t == template) break;

                            lst.Remove(t);
                            lst.Add(template);
                        }
                    }
                }
                // The whole category list is written back, so saving one template rewrites every
                // template in the category.
                dataAccess.EnableCaching = true;
                await dataAccess.SetTextTemplates(lst, 0, 3, 3, 3, TemplateCatID);
                dataAccess.EnableCaching = false;
            }

            return template;
        }
        /// <summary>
        /// True when another non-null entry in the list, other than this object, has the same id.
        /// </summary>
        private static bool TextTemplateIdUsed(IList<DTDBTextTemplate> lst, DTDBTextTemplate template)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                DTDBTextTemplate t = (DTDBTextTemplate)lst[i];
                if (t != null && t != template && t.id == template.id) return true;
            }
            return false;
        }

        /// <summary>
        /// In cloud mode the list comes straight from the server; otherwise the same query runs
        /// with caching switched on around it. Data access error codes 1 and 102 are treated as
        /// success; any other positive code gives null.
        /// </summary>
        public async Task<IList<DTDBTextTemplate>> TextTemplatesList(long TemplateCatID)
        {
            DTDBDataAccess dataAccess = this.GetAppContext().GetOnlineDataAccess();
            IList<DTDBTextTemplate> lst = null;


            if (this.GetAppSettingInt("Cloud") > 0)
            {
                lst = await dataAccess.GetTextTemplates(0, 3, 3, 3, cat: TemplateCatID);
            }
            else
            {        
                dataAccess.EnableCaching = true;
                lst = await dataAccess.GetTextTemplates(0, 3, 3, 3, cat: TemplateCatID);
                dataAccess.EnableCaching = false;
            }
            if (dataAccess.Error > 0 && dataAccess.Error != 102 && dataAccess.Error != 1)
            {
                this.GetText("Error");
                return null;
            }
            return lst;
        }


        /// <summary>
        /// Cloud mode deletes by id on the server. Offline mode removes the first list entry with
        /// that id and rewrites the category only when one was found.
        /// </summary>
        public async Task<int> TextTemplatesDelete(long TemplateCatID,DTDBTextTemplate template)
        {
            if (template == null) return -1;
            DTDBDataAccess dataAccess = this.GetAppContext().GetOnlineDataAccess();
            if (this.GetAppSettingInt("Cloud") > 0)
            {
              await dataAccess.DeleteTextTemplates(template.id);
            }
            else
            {        
                IList<DTDBTextTemplate> lst = await this.TextTemplatesList(TemplateCatID);

                int found = 0;
                if (lst !=null)
                {
                    for (int i = 0; i < lst?.Count; i++)
                    {
                        DTDBTextTemplate t = (DTDBTextTemplate)lst[i];
                        if (t == null) continue;

                        if (t.id == template.id)
                        {
                            lst.Remove(t);
                            found++;
                            break;
                        }
                    }
                    dataAccess.EnableCaching = true;

                    if (found > 0) await dataAccess.SetTextTemplates(lst, 0, 3, 3, 3, TemplateCatID);
                    

                    dataAccess.EnableCaching = false;
                }
                
            }
            

            // Returns 1 whether or not a template was found or deleted; only a null template gives
            // -1.
            return 1;
        }

    }
}
