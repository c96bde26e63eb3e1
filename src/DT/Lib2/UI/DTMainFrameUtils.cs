/*
 * Opens measurements into the session, saves or uploads the session measurement, and handles the
 * server's reply at startup. Pending uploads are files ending in "_onl.bmf". Each is read,
 * optionally confirmed by the user, uploaded, then renamed to plain ".bmf" so later scans skip it.
 * Opening from a database result ID or from a file both end in DoOpen(DTMeasurement). That method
 * replaces the session's contents but can put earlier contexts of the same patient and day back
 * into secondary slots 1 to 5. Most methods return integer codes, where a positive value means
 * success and a negative value marks the step that stopped the work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Result;

using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Ctrl.Collect;

using GALRALIX.DT.Lib2.UI.Review;
using GALRALIX.DT.Lib2.UI.Collect;
using GALRALIX.DT.Lib2.UI.Collect.Save;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Base.Data;

using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.IO;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.DT.Lib2.Utils.Registration;
using GALRALIX.DT.Lib2.Utils.ANS;

namespace GALRALIX.DT.Lib2.UI
{
    /// <summary>
    /// Has no state of its own beyond the progress form field; every method works through the UI
    /// and application contexts supplied by the base class.
    /// </summary>
    public class DTMainFrameUtils : DTObjectBase
    {
        /// <summary>
        /// Progress form that is stopped, when set, after a database open completes or is rejected.
        /// </summary>
        DTProcessForm stProcessForm = null;

        public DTMainFrameUtils(IDSUIContext c)
            : base(c)
        {
        }

        /// <summary>
        /// Returns null rather than an empty list when the measurements folder is missing or does
        /// not exist on disk, so callers must handle both null and an empty result.
        /// </summary>
        public async Task<IList<IDSStorageFile>> GetOnlineOfflinePendingFiles()
        {
            GALRALIX.Lib.Utils.IDSStorageFolder folder = await GetDTUtils().GetMeasurementsFolder();

            if (folder == null || !await folder.IsExists())
            {
                return await Task.FromResult((IList<IDSStorageFile>)null);
            }

            // Only files whose names end in "_onl.bmf" are pending; once renamed they no longer
            // match this pattern.
            return await folder.GetFiles(new string[] { "*_onl.bmf" });
        }

        /// <summary>
        /// Scans the measurements folder and processes every pending file, showing the patient
        /// confirmation dialog for each one.
        /// </summary>
        public async Task<int> ProcessOnlineOfflinePendingFiles()
        {
            IList<IDSStorageFile> onlineOfflinePendingFiles = await this.GetOnlineOfflinePendingFiles();

            return await this.ProcessOnlineOfflinePendingFiles(onlineOfflinePendingFiles, true);
        }

        /// <summary>
        /// Uploads each pending file in order and skips null entries. The result is always 1,
        /// whether or not individual uploads succeeded; per-file results only decide whether a file
        /// is renamed.
        /// </summary>
        public async Task<int> ProcessOnlineOfflinePendingFiles(IList<IDSStorageFile> filesEntries, bool show_info)
        {
            // A null or empty list is not an error: there is simply nothing to upload, and 1 is
            // returned.
            if (filesEntries == null || filesEntries.Count <= 0)
            {
                return await Task.FromResult(1);
            }

            int rc = 1;
            for (int i = 0; i < filesEntries.Count; i++)
            {
                if (filesEntries[i] != null)
                {
                    rc = await this.UploadOfflineMeasurementFile(filesEntries[i], show_info);
                    // Only a positive upload result renames the file. A failed read (-1), a
                    // cancelled dialog (-3) or a failed save leaves the "_onl.bmf" name, so the
                    // file is picked up again on the next scan.
                    if (rc > 0)
                    {
                        try
                        {
                            // IndexOf must be greater than zero, so a path that starts with the
                            // marker is not renamed. For example, "C:\data\m1_onl.bmf" becomes
                            // "C:\data\m1.bmf".
                            if (filesEntries[i]?.FullPath?.IndexOf("_onl.bmf") > 0)
                            {
                                // Move errors, such as a target that already exists, are
                                // swallowed. The file then keeps its pending name and is retried
                                // later.
                                System.IO.File.Move(filesEntries[i].FullPath, filesEntries[i].FullPath.Replace("_onl.bmf", ".bmf"));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return await Task.FromResult(1);
        }

        /// <summary>
        /// Reads one BMF file, optionally shows the patient details and asks for confirmation, then
        /// uploads it through DTSaveOnline. Returns -1 when the file cannot be read, -3 when the
        /// user does not press OK, otherwise the first item of the save result.
        /// </summary>
        public async Task<int> UploadOfflineMeasurementFile(IDSStorageFile file, bool show_info)
        {
            DTMeasurement measurement = null;
            // The read runs through RunSyncNewThread, which returns its result directly, so the
            // calling method blocks until the file is parsed. Any exception while reading becomes
            // a null measurement.
            measurement = DSAsyncHelper.RunSyncNewThread<DTMeasurement>(async () =>
            {
                DTMeasurement fileMeasurement = null;
                try
                {
                    DTFileRead fileRead = new DTFileRead(file);
                    fileMeasurement = await fileRead.ReadBMF();
                }
                catch (Exception)
                {
                    return null;
                }
                return await Task.FromResult(fileMeasurement);
            });

            // Null covers both a reader exception and a reader that returned no measurement.
            if (measurement == null)
            {
                return await Task.FromResult(-1);
            }

            if (show_info)
            {
                DTPatientInfo patientInfo = measurement.patientinfo;
                DTMeasurementInfo measurement_info = measurement.measurementinfo;

                // The message is built line by line: file name, then name and gender, then age or
                // birth date plus measurement date, then body and ID details, then organisation
                // and address. Each line is only filled when data is present.
                string strMessage = GetText("File") + ": " + measurement_info.fileName;
                strMessage += "\n";
                strMessage += GetText("Name") + ": " + patientInfo.lname;
                // The first name is appended after a comma only when it is non-empty. A null first
                // name is treated as empty.
                if ((patientInfo.fname ?? "") != "")
                {
                    strMessage += ", " + patientInfo.fname;
                }
                strMessage += "\n";
                strMessage += GetText("Gender") + ": ";
                // Sex codes 1 and 2 map to the male and female texts; any other value leaves the
                // gender empty.
                if (patientInfo.sex == 1)
                {
                    strMessage += GetText("KEY_Male");
                }
                else if (patientInfo.sex == 2)
                {
                    strMessage += GetText("KEY_Female");
                }
                else
                {
                    strMessage = strMessage ?? "";
                }
                // When no birth date is present the stored age is shown instead.
                if (patientInfo.birhtDate == null)
                {
                    strMessage += "    " + GetText("Age") + ": " + patientInfo.age.ToString();
                }
                else
                {
                    strMessage += "    " + GetText("DOB") + ": " + patientInfo.birhtDate.ToShortDateString();
                }

                if (measurement_info.date != null)
                {
                    strMessage += "    " + GetText("Date") + ": " + measurement_info.date.ToShortDateString();
                }

                strMessage += "\n";
                // This line is written only when at least one of weight, height, MRN or IDN is
                // present. Zero or negative weight and height count as missing.
                if (patientInfo.weight > 0.0 || patientInfo.height > 0.0 || (patientInfo.mrn != null && patientInfo.mrn != "") || (patientInfo.idn != null && patientInfo.idn != ""))
                {
                    if (patientInfo.weight > 0.0)
                    {
                        string strWeight = patientInfo.weight.ToString() + "kg";
                        // Units setting 1 switches weight and height to imperial display; any
                        // other value keeps kg and cm.
                        if (GetAppContext().Properties.GetUnits() == 1)
                        {
                            // Converts kg to pounds and rounds to a whole number, e.g. 70 kg ×
                            // 2.20462262 = 154.32, shown as "154Lbs".
                            strWeight = ((int)Math.Round(patientInfo.weight * 2.20462262)).ToString() + "Lbs";
                        }
                        strMessage += GetText("Weight") + ": " + strWeight;
                    }
                    if (patientInfo.height > 0.0)
                    {
                        string strHeight = patientInfo.height.ToString() + "cm";
                        if (GetAppContext().Properties.GetUnits() == 1)
                        {
                            // Whole feet come from truncating height / 30.48. The remaining
                            // centimetres are divided by 2.54 and rounded to inches. For example,
                            // 180 cm gives 5 ft (180 / 30.48 = 5.9), then (180 − 152.4) / 2.54 =
                            // 10.87, which rounds to "5ft 11in".
                            strHeight = ((int)(patientInfo.height / 30.48)).ToString() + "ft ";
                            // The rounded inch part can reach 12 when the remainder is close to a
                            // full foot, e.g. 182.5 cm gives "5ft 12in".
                            strHeight += ((int)Math.Round((patientInfo.height - (int)(patientInfo.height / 30.48) * 30.48) / 2.54)).ToString() + "in";
                        }
                        strMessage += "    " + GetText("Height") + ": " + strHeight;
                    }

                    if (patientInfo.mrn != null && patientInfo.mrn != "")
                    {
                        strMessage += "    " + GetText("MRN") + ": " + patientInfo.mrn;
                    }
                    if (patientInfo.idn != null && patientInfo.idn != "")
                    {
                        strMessage += "    " + GetText("IDN") + ": " + patientInfo.idn;
                    }
                }

                strMessage += "\n";
                if ((patientInfo.organization != null && patientInfo.organization != "") || (patientInfo.department != null && patientInfo.department != ""))
                {
                    if (patientInfo.organization != null && patientInfo.organization != "")
                    {
                        strMessage += GetText("Organization") + ": " + patientInfo.organization;
                    }
                    if (patientInfo.department != null && patientInfo.department != "")
                    {
                        strMessage += "    " + GetText("Department") + ": " + patientInfo.department;
                    }
                }

                // The address is added straight after the organisation line with no separating
                // newline. Embedded CR and LF characters are turned into spaces so the address
                // stays on one line.
                if (patientInfo.address != null && patientInfo.address != "")
                {
                    strMessage += GetText("Address") + ": " + patientInfo.address.Replace("\n", " ").Replace("\r", " ");
                }
                // Any button other than OK, including closing the dialog, cancels this upload
                // without touching the file.
                DSDialogBoxResult rc3 = await DSMessageBox.Show(this.UICo, strMessage, GetText("Patient File Info."), DSDialogBoxButtons.OKCancel);
                if (rc3 != DSDialogBoxResult.OK)
                {
                    return await Task.FromResult(-3);
                }
            }

            DTSaveOnline save = new DTSaveOnline(this.UICo);
            // Marks the save as an upload, so the measurement goes to the online store.
            save.isUpload = true;

            return (await save.Save(measurement)).Item1;
        }

        /// <summary>
        /// Saves the current session measurement either online or offline. The tuple's url is only
        /// set for the online case with param 1. Returns (-1) when the software is unregistered and
        /// lacks export permission, (-2) when the session is empty, (-4) or (-5) when no database
        /// patient is attached, otherwise the save result.
        /// </summary>
        public async Task<(int rc, string url)> doSave(bool online, int param)
        {
            // Offline saving by an unregistered installation is still allowed when the
            // OPT_EXPORT_DATA permission level is 2 or higher; online saving skips this check.
            if (!online && (await GetAppContext().IsRegistered()) <= 0)
            {
                if (this.CheckPermission("OPT_EXPORT_DATA") < 2)
                {
                    await DSMessageBox.Show(this.UICo, GetText("Software has not been registered."));
                    return (-1, null);
                }
            }

            DTMeasurement measurement = GetAppSessionContext().GetSessionMeasurement();
            if (measurement == null || measurement.GetSize() <= 0)
            {
                return (-2, null);
            }

            DTSave save = null;
            if (online)
            {
                // With param 1, online mode does not save anything. It builds the patient edit
                // address from the DBWebServer setting and the patient's database ID and returns
                // it with code 1.
                if (param == 1)
                {
                    // The patient edit address needs a patient object loaded from the database.
                    // Measurements read from files, which lack one, return -4.
                    if (measurement == null || measurement.patientinfo == null || measurement.measurementinfo == null || measurement.patientinfo.patient_obj == null || !(measurement.patientinfo.patient_obj is DTDBPatient))
                    {
                        return (-4, null);
                    }
                    long patient_id = ((DTDBPatient)measurement.patientinfo.patient_obj).ID;
                    if (patient_id <= 0)
                    {
                        return (-5, null);
                    }
                    // The DBWebServer setting is expected to end with a slash, because the page
                    // name is appended directly.
                    string strURL = GetPropString("VAL", "", "DBWebServer", "https://portal.example/") + "u_patient_edit.dhtml?view_mode=2&id=" + patient_id.ToString();

                    return (1, strURL);
                }

                save = new DTSaveOnline(this.UICo);

                (save as DTSaveOnline).isUpload = true;
            }
            else
            {
                save = new DTSaveOffline(this.UICo);

                // Auto-save only changes the mode when the offline save starts in LOCAL mode and
                // COLLECT_AUTO_SAVE is on, which is the default "Y". Param 1 then selects
                // AUTO_LOCAL_SERVER and any other value selects AUTO_LOCAL.
                if (save.SaveMode == DTSave.SAVE_MODE.LOCAL)
                {
                    if (GetPropBool("REGKEY", "", "COLLECT_AUTO_SAVE", "Y") == true)
                    {
                        if (param == 1)
                        {
                            save.SaveMode = DTSave.SAVE_MODE.AUTO_LOCAL_SERVER;
                        }
                        else
                        {
                            save.SaveMode = DTSave.SAVE_MODE.AUTO_LOCAL;
                        }
                    }
                }
            }

            // Both branches share this call; the offline branch may have switched the save mode
            // first.
            int rc = await save.Save(measurement, null, false);

            return (rc, null);
        }

        /// <summary>
        /// Asks for credentials, connects online, then uploads the session measurement through
        /// doSave(true, 0). Does nothing when cloud online mode is already on.
        /// </summary>
        public async Task doUpload()
        {
            if (GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N") == true)
            {
                return;
            }

            DTLoginForm login = new DTLoginForm();
            // When an access code is configured, the login form starts with blank credentials;
            // otherwise the saved username and password are filled in.
            if ((GetPropString("VAL", "", "LOGIN_ACCESSCODE") ?? "").Length > 0)
            {
                login.LoginUsername = "";
                login.LoginPassword = "";
            }
            else
            {
                login.LoginUsername = GetPropString("VAL", "", "LOGIN_USERNAME") ?? "";
                login.LoginPassword = GetPropString("VAL", "", "LOGIN_PASSWORD") ?? "";
            }

            // The owning control is disabled while the modal login is shown, so the user cannot
            // start another action behind it, and is enabled again afterwards.
            if ((object)(this.UIC) is DSControl)
                ((DSControl)(object)this.UIC).Enabled = false;
            DSDialogBoxResult rc = await login.ShowModalAsync(this.UICo, null, null, true, false, true);
            if ((object)(this.UIC) is DSControl)
                ((DSControl)(object)this.UIC).Enabled = true;

            if (rc == DSDialogBoxResult.OK)
            {
                // Credentials confirmed with OK are stored in the properties before the connection
                // is tried, so they are saved even if the connection then fails.
                GetAppContext().SetPropString("VAL", "", "LOGIN_USERNAME", login.LoginUsername ?? "", DSConvert.ToInt(-1));
                GetAppContext().SetPropString("VAL", "", "LOGIN_PASSWORD", login.LoginPassword ?? "", DSConvert.ToInt(-1));

                DTOnline online = DTOnline.G(DSC);

                int connect_rc = (await online.OnlineConnect(login.LoginUsername, login.LoginPassword));
                // A non-positive connect result is reported as a credentials problem and ends the
                // upload without saving.
                if (connect_rc <= 0)
                {
                    string caption = GetText("Error Message");
                    string strMessage = GetText("Please check your username and password.");

                    await DSMessageBox.Show(this.UICo, strMessage, caption, DSDialogBoxButtons.OK);
                    return;
                }

                if ((object)(this.UICo) is DSControl)
                    ((DSControl)(object)this.UICo).Enabled = false;
                // Param 0 makes doSave perform a real online upload instead of returning a patient
                // address.
                await this.doSave(true, 0);
                if ((object)(this.UICo) is DSControl)
                    ((DSControl)(object)this.UICo).Enabled = true;
            }

            login.Dispose();
        }

        /// <summary>
        /// Loads a stored result by ID from the online database and opens it into the session.
        /// Questionnaire results are refused with -1. Otherwise the result of DoOpen(DTMeasurement)
        /// is returned, which is -1 when nothing was loaded.
        /// </summary>
        public async Task<int> DoOpen(long resultID)
        {
            DTDBDataAccess dataAccess = GetAppContext().GetOnlineDataAccess();

            // The progress handlers are attached before loading and detached on both exit paths;
            // removing either detach would leave this object subscribed to the data access events.
            dataAccess.STCurrentChanged += this.STProcessChange;
            dataAccess.STTotalChanged += this.STProcessChange;

            int compress = 0;
            // COMPRESS_DATA defaults to "Y", so data is requested compressed unless that setting
            // is turned off.
            if (GetPropBool("REGKEY", "", "COMPRESS_DATA", "Y"))
            {
                compress = 1;
            }

            DTDBMeasurement db_measurement = await dataAccess.GetMeasurement(1, 1, resultID);
            // The test-type check needs a valid record. When the record is missing or has ID 0 or
            // less, the code still goes on to OpenMeasurement, which may return null.
            if (db_measurement != null && db_measurement.ID > 0)
            {
                if (DTDefinitions.G(DSC).IsTestQuestionnaire(db_measurement.Test) == true)
                {
                    //Questionnaire test results can't be opened here
                    dataAccess.STCurrentChanged -= this.STProcessChange;
                    dataAccess.STTotalChanged -= this.STProcessChange;
                    if (stProcessForm != null)
                    {
                        await stProcessForm.Stop();
                    }

                    return -1;
                }
            }

            DTMeasurement db_measurement1 = await dataAccess.OpenMeasurement(resultID, 1, compress, false);

            dataAccess.STCurrentChanged -= this.STProcessChange;
            dataAccess.STTotalChanged -= this.STProcessChange;
            if (stProcessForm != null)
            {
                await stProcessForm.Stop();
            }

            return await DoOpen(db_measurement1);
        }

        /// <summary>
        /// Progress handler for the data access events; it takes no action.
        /// </summary>
        public void STProcessChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens a measurement file, choosing the reader by the extension text in the path. Returns
        /// -1, -2 or -3 for a missing file, a file that cannot be loaded or any other exception,
        /// reader result minus 1000 (e.g. -1001) when a reader fails, and -1 when the statistics
        /// check rejects an imported format or the result is empty.
        /// </summary>
        public async Task<int> DoOpen(IDSStorageFile file)
        {
            DTMeasurement measurement = null;
            string stringError = "";
            string fileType = ".bmf";
            // A null file gives a null name. The first IndexOf call then throws inside the try,
            // and the method returns -3.
            string fileName = file?.FullPath;

            // The reader lambda assigns measurement and fileType, which the code after it reads.
            // It runs to completion through RunSyncNewThread before those values are used.
            int rc = GALRALIX.Lib.Utils.DSAsyncHelper.RunSyncNewThread<int>(async () =>
            {
                try
                {
                    int res = 0;

                    // These are substring tests, not suffix tests, and a later match overrides an
                    // earlier one. With import permission, "a.bmf.edf" is read as EDF; any path
                    // without a known marker falls back to the ".bmf" default.
                    if (fileName.IndexOf(".dsf") > 0)
                    {
                        fileType = ".dsf";
                    }

                    if (fileName.IndexOf(".bmf") > 0)
                    {
                        fileType = ".bmf";
                    }

                    // Formats other than BMF and DSF are only recognised when OPT_IMPORT_DATA is 1
                    // or higher. Without it, such a file keeps the ".bmf" default and is sent to
                    // the BMF reader.
                    if (CheckPermission("OPT_IMPORT_DATA") >= 1)
                    {
                        if (fileName.IndexOf(".edf") > 0)
                        {
                            fileType = ".edf";
                        }
                        if (fileName.IndexOf(".scp") > 0)
                        {
                            fileType = ".scp";
                        }
                        if (fileName.IndexOf(".wav") > 0)
                        {
                            fileType = ".wav";
                        }
                        if (fileName.IndexOf(".hea") > 0)
                        {
                            fileType = ".hea";
                        }
                        if (fileName.IndexOf(".qhw") > 0)
                        {
                            fileType = ".qhw";
                        }
                    }

                    if (fileType == ".bmf")
                    {
                        DTFileRead fileRead = new DTFileRead(file);
                        measurement = await fileRead.ReadBMF();
                        if (measurement == null)
                        {
                            res = -1;
                        }
                    }
                    else if (fileType == ".dsf")
                    {
                        DTDSFRead fileRead = new DTDSFRead(file);
                        if ((await fileRead.OpenStream()) != null)
                        {
                            // DSF reading fills the measurement by reference and returns its own
                            // status; the stream is closed only after a successful open.
                            res = fileRead.Read(ref measurement);
                            fileRead.CloseStream();
                        }
                        else
                        {
                            res = -1;
                        }
                    }
                    else if (fileType == ".edf")
                    {
                        DTFileRead fileRead = new DTFileRead(file);
                        measurement = await fileRead.ReadEDFPlus();
                        if (measurement == null)
                        {
                            res = -1;
                        }
                    }
                    else if (fileType == ".wav")
                    {
                        DTFileRead fileRead = new DTFileRead(file);
                        measurement = await fileRead.ReadWAV();
                        if (measurement == null)
                        {
                            res = -1;
                        }
                    }
                    else if (fileType == ".scp")
                    {
                        DTFileRead fileRead = new DTFileRead(file);
                        measurement = await fileRead.ReadSCP();
                        if (measurement == null)
                        {
                            res = -1;
                        }
                    }
                    else if (fileType == ".hea")
                    {
                        DTFileRead fileRead = new DTFileRead(file);
                        measurement = await fileRead.ReadWFDB();
                        if (measurement == null)
                        {
                            res = -1;
                        }
                    }
                    else if (fileType == ".qhw")
                    {
                        DTFileRead fileRead = new DTFileRead(file);
                        measurement = await fileRead.ReadQHW(DSC);
                        if (measurement == null)
                        {
                            res = -1;
                        }
                    }

                    // Reader failures are shifted by 1000 so they cannot be confused with the
                    // exception codes -1 to -3.
                    if (res < 0)
                    {
                        return res - 1000;
                    }
                }
                catch (System.IO.FileNotFoundException e)
                {
                    stringError = GetText("File Not Found") + ".\n" + e.ToString();

                    return -1;
                }
                catch (System.IO.FileLoadException e)
                {
                    stringError = GetText("File cannot be loaded") + ".\n" + e.ToString();

                    return -2;
                }
                catch (Exception e)
                {
                    stringError = "Exception:\n" + e.ToString();
                    return -3;
                }
                return 1;
            });

            if (rc <= 0)
            {
                return rc;
            }

            // Builds a query-style description of the opened file and patient, which is logged and
            // sent as an open-file statistic. Values are concatenated without encoding, and the
            // whole string is URL-encoded once when sent.
            String sDBContent = "file_name=" + fileName;

            if (measurement != null && measurement.patientinfo != null && measurement.measurementinfo != null)
            {
                sDBContent = sDBContent + "&fname=" + measurement.patientinfo.fname;
                sDBContent = sDBContent + "&lname=" + measurement.patientinfo.lname;
                sDBContent = sDBContent + "&sex=" + measurement.patientinfo.sex.ToString();
                sDBContent = sDBContent + "&age=" + measurement.patientinfo.age.ToString();
                sDBContent = sDBContent + "&date=" + measurement.measurementinfo.date;
                sDBContent = sDBContent + "&test=" + ((int)measurement.measurementinfo.test).ToString();
                sDBContent = sDBContent + "&test1=" + measurement.measurementinfo.test1.ToString();
                sDBContent = sDBContent + "&test2=" + measurement.measurementinfo.test2.ToString();
                sDBContent = sDBContent + "&statdata=" + measurement.measurementinfo.other1;
            }
            // The statistic is skipped for the configured product and customer codes. In that case
            // imported formats open without a server check.
            if (GetAppSettingInt("PRODUCT_CODE") != 16 && GetPropString("VAL", "", "CUSTOMER_CODE") != "5233666789")
            {
                DSLog.Log(DSLogType.INFORMATION, "GALRALIX.DT.UI.DTMainFrameUtils", "Open", sDBContent);
                string ret_string = await DTOnline.G(DSC).SendAppStat(DTOnline.STATUS_REQUST_TYPE.OPEN_OFFLINE_FILE, "&param=" + DSConvert.UrlEncode(sDBContent));

                // For the imported formats EDF, SCP, WFDB and QHW, any server reply other than
                // exactly "OK", including no reply, stops the open with -1.
                if (fileType == ".edf" || fileType == ".scp" || fileType == ".hea" || fileType == ".qhw")
                {
                    if (ret_string != "OK")
                    {
                        return -1;
                    }
                }
            }

            // A measurement must hold at least one element, and its first element must be
            // non-null, to be opened.
            if (measurement != null && measurement.GetSize() > 0 && measurement[0] != null)
            {
                return await DoOpen(measurement);
            }

            return -1;
        }

        /// <summary>
        /// Replaces the session with the given measurement. Earlier contexts of the same patient
        /// and day can then be reattached as secondary views. Returns -1 for an empty measurement,
        /// -2 when the session cannot open it, otherwise 1.
        /// </summary>
        public async Task<int> DoOpen(DTMeasurement measurement)
        {
            if (measurement == null || measurement.GetSize() <= 0)
            {
                return -1;
            }

            MivoNexSessionContext appContext = GetAppSessionContext();

            DTHRVSignalContext hrvContext = null;
            DTVitalitySignalContext vitalityContext = null;
            DTANSSignalContext ansContext = null;
            DTBioImpedanceSignalContext bioimpedanceContext = null;
            DTArterialVascularSignalContext arterialVascularContext = null;
            DTNeuroSignalContext neuroContext = null;

            // Scans session slots 0 to 14 and remembers the first context of each of the six
            // kinds. Both the class and the reported context type must agree for a context to
            // count.
            for (int i = 0; i < 15; i++)
            {
                DTMeasurementContext result_context = appContext.GetSignalContext(i);
                if (result_context != null)
                {
                    int match = 0;
                    if (result_context != null && hrvContext == null && result_context is DTHRVSignalContext && result_context.GetMeasurementContextType() == DTMeasurementContextType.HRV)
                    {
                        hrvContext = (DTHRVSignalContext)result_context;
                        match++;
                    }
                    if (result_context != null && vitalityContext == null && result_context is DTVitalitySignalContext && result_context.GetMeasurementContextType() == DTMeasurementContextType.VitalityTest)
                    {
                        vitalityContext = (DTVitalitySignalContext)result_context;
                        match++;
                    }
                    if (result_context != null && ansContext == null && result_context is DTANSSignalContext && result_context.GetMeasurementContextType() == DTMeasurementContextType.ANS)
                    {
                        ansContext = (DTANSSignalContext)result_context;
                        match++;
                    }
                    if (result_context != null && bioimpedanceContext == null && result_context is DTBioImpedanceSignalContext && result_context.GetMeasurementContextType() == DTMeasurementContextType.BioImpedance)
                    {
                        bioimpedanceContext = (DTBioImpedanceSignalContext)result_context;
                        match++;
                    }
                    if (result_context != null && arterialVascularContext == null && result_context is DTArterialVascularSignalContext && result_context.GetMeasurementContextType() == DTMeasurementContextType.ArterialVascular)
                    {
                        arterialVascularContext = (DTArterialVascularSignalContext)result_context;
                        match++;
                    }
                    if (result_context != null && neuroContext == null && result_context is DTNeuroSignalContext && result_context.GetMeasurementContextType() == DTMeasurementContextType.Neuro)
                    {
                        neuroContext = (DTNeuroSignalContext)result_context;
                        match++;
                    }

                    // Same-patient contexts that matched a kind are detached from their slot
                    // before Clear runs. The local variables still hold them, so they can be
                    // reattached after the new measurement is opened.
                    if (match > 0 && result_context is DTSignalContext && IfSamePatient(measurement.patientinfo, ((DTSignalContext)result_context).PatientInfo) > 0)
                    {
                        appContext.SetResultContext(i, null);
                    }
                }
            }

            // Clear and OpenMeasurement run only after the old contexts have been captured; doing
            // them first would lose the contexts to reattach.
            appContext.Clear();

            if (appContext.OpenMeasurement(measurement) < 0)
            {
                return -2;
            }

            bool cloud_online = (GetPropBool("VAL", "", "CLOUD_ONLINE_MODE", "N"));

            // Reattaching is on by default ("Y"). Each candidate is checked again by
            // DoOpenSeconsaryContextIfSamePatient, so contexts of a different patient or day are
            // not placed.
            if (GetPropBool("REGKEY", "", "AutoOpenOtherPatientMeasurements", "Y"))
            {
                DTMeasurementContext primaryContext = appContext?.GetSignalContext(0);

                if (primaryContext != null)
                {
                    DTMeasurementContextType primaryContextType = primaryContext.GetMeasurementContextType();

                    // HRV and vitality pair with each other in slot 1. Neither of these primaries
                    // reaches the block below, which only handles ANS, bio-impedance, arterial
                    // vascular and neuro primaries.
                    if (vitalityContext != null && primaryContext is DTHRVSignalContext && primaryContextType == DTMeasurementContextType.HRV && vitalityContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                    {
                        await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, vitalityContext, 1);
                    }
                    else if (hrvContext != null && primaryContext is DTVitalitySignalContext && primaryContextType == DTMeasurementContextType.VitalityTest && hrvContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                    {
                        await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, hrvContext, 1);
                    }

                    if (primaryContextType == DTMeasurementContextType.ANS || primaryContextType == DTMeasurementContextType.BioImpedance || primaryContextType == DTMeasurementContextType.ArterialVascular || primaryContextType == DTMeasurementContextType.Neuro)
                    {
                        // For a non-ANS primary, the ANS context goes into slot 1. For an ANS
                        // primary, the else branch offers the HRV context for slot 1 instead.
                        if (primaryContextType != DTMeasurementContextType.ANS && ansContext != null && ansContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                        {
                            await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, ansContext, 1);
                        }
                        else if (primaryContextType != DTMeasurementContextType.HRV)
                        {
                            if (hrvContext != null && hrvContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                            {
                                await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, hrvContext, 1);
                            }
                        }

                        // Vitality goes into slot 2 unless the primary is ANS. Bio-impedance,
                        // arterial vascular and neuro go into slots 3, 4 and 5, each skipped when
                        // the primary is the same kind.
                        if (primaryContextType != DTMeasurementContextType.VitalityTest && primaryContextType != DTMeasurementContextType.ANS)
                        {
                            if (vitalityContext != null && vitalityContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                            {
                                await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, vitalityContext, 2);
                            }
                        }

                        if (primaryContextType != DTMeasurementContextType.BioImpedance)
                        {
                            if (bioimpedanceContext != null && bioimpedanceContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                            {
                                await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, bioimpedanceContext, 3);
                            }
                        }

                        if (primaryContextType != DTMeasurementContextType.ArterialVascular)
                        {
                            if (arterialVascularContext != null && arterialVascularContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                            {
                                await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, arterialVascularContext, 4);
                            }
                        }

                        if (primaryContextType != DTMeasurementContextType.Neuro)
                        {
                            if (neuroContext != null && neuroContext.Signal != null && ((DTSignalContext)primaryContext).Signal != null)
                            {
                                await DoOpenSeconsaryContextIfSamePatient((DTSignalContext)primaryContext, neuroContext, 5);
                            }
                        }
                    }
                }
            }

            return await Task.FromResult(1);
        }

        /// <summary>
        /// Puts the secondary context into the given session slot only when both contexts have
        /// patient and measurement info and describe the same patient on the same calendar day.
        /// Returns 1 when placed, -1 otherwise. Both context arguments must be non-null.
        /// </summary>
        public async Task<int> DoOpenSeconsaryContextIfSamePatient(DTSignalContext primaryContext, DTSignalContext secondaryContext, int context_index)
        {
            DTSignalContext primaryContextCheck = primaryContext;
            DTSignalContext secondaryContextCheck = secondaryContext;

            if (primaryContextCheck.PatientInfo != null && primaryContextCheck.MeasurementInfo != null && secondaryContextCheck.PatientInfo != null && secondaryContextCheck.MeasurementInfo != null)
            {
                if (primaryContextCheck.PatientInfo.age == secondaryContextCheck.PatientInfo.age)
                {
                    // Names are compared upper-cased in three forms: full name against full name,
                    // or either full name against the other's last name alone. For example, fname
                    // "Ann" and lname "Lee" gives "ANN LEE", which matches a record whose lname is
                    // "ann lee". A null first name yields " LEE" with a leading space.
                    if ((primaryContextCheck.PatientInfo.fname?.ToUpper() + " " + primaryContextCheck.PatientInfo.lname?.ToUpper()).CompareTo(secondaryContextCheck.PatientInfo.fname?.ToUpper() + " " + secondaryContextCheck.PatientInfo.lname?.ToUpper()) == 0 || (primaryContextCheck.PatientInfo.fname?.ToUpper() + " " + primaryContextCheck.PatientInfo.lname?.ToUpper()).CompareTo(secondaryContextCheck.PatientInfo.lname?.ToUpper()) == 0 || (secondaryContextCheck.PatientInfo.fname?.ToUpper() + " " + secondaryContextCheck.PatientInfo.lname?.ToUpper()).CompareTo(primaryContextCheck.PatientInfo.lname?.ToUpper()) == 0)
                    {
                        if (primaryContextCheck.PatientInfo.sex == secondaryContextCheck.PatientInfo.sex)
                        {
                            // Year, month and day are compared separately, so time of day is
                            // ignored. When both dates are null, the lifted comparisons are equal
                            // and the check passes.
                            if (primaryContextCheck.MeasurementInfo.date?.Year == secondaryContextCheck.MeasurementInfo.date?.Year)
                            {
                                if (primaryContextCheck.MeasurementInfo.date?.Month == secondaryContextCheck.MeasurementInfo.date?.Month)
                                {
                                    if (primaryContextCheck.MeasurementInfo.date?.Day == secondaryContextCheck.MeasurementInfo.date?.Day)
                                    {
                                        GetAppSessionContext().SetResultContext(context_index, secondaryContextCheck);

                                        return await Task.FromResult(1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return await Task.FromResult(-1);
        }

        /// <summary>
        /// Same patient test as DoOpenSeconsaryContextIfSamePatient but without the date: age, one
        /// of the three upper-cased name forms, and sex must all match. Returns 1 for a match and
        /// -1 otherwise, including when either argument is null.
        /// </summary>
        public int IfSamePatient(DTPatientInfo patientInfo, DTPatientInfo patientInfo1)
        {
            if (patientInfo != null && patientInfo1 != null)
            {
                if (patientInfo.age == patientInfo1.age)
                {
                    if ((patientInfo.fname?.ToUpper() + " " + patientInfo.lname?.ToUpper()).CompareTo(patientInfo1.fname?.ToUpper() + " " + patientInfo1.lname?.ToUpper()) == 0 || (patientInfo.fname?.ToUpper() + " " + patientInfo.lname?.ToUpper()).CompareTo(patientInfo1.lname?.ToUpper()) == 0 || (patientInfo1.fname?.ToUpper() + " " + patientInfo1.lname?.ToUpper()).CompareTo(patientInfo.lname?.ToUpper()) == 0)
                    {
                        if (patientInfo.sex == patientInfo1.sex)
                        {
                            return 1;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Reports a completed run to the server and acts on the reply, which is read as a
        /// two-letter code followed by an optional payload. Returns -1 when the app is blocked or
        /// the reply says "NO" or is required but missing; any exception is swallowed and gives 1.
        /// </summary>
        public async Task<int> OnLoad()
        {
            try
            {
                int rc = await GetAppContext().IsRegistered();
                var gProxy = GetAppContext().GlobalProxy;
                string rStr = await DTOnline.G(DSC).SendAppStat(DTOnline.STATUS_REQUST_TYPE.COMPLETE_APP_RUN, "");

                if (rStr?.Length > 0)
                {
                    // Replies shorter than two characters are handled like "OK". "NO" and "RE" are
                    // only acted on when the installation reports itself registered (rc > 0).
                    if (rStr.Length < 2 || (rStr[0] == 'O' && rStr[1] == 'K'))
                    {
                        //"OK"
                    }
                    else if (rc > 0 && rStr.Length >= 2 && rStr[0] == 'N' && rStr[1] == 'O') //"NO"
                    {
                        //Not registered
                        await GetAppContext().BlockApp();
                    }
                    else if (rc > 0 && rStr.Length >= 2 && rStr[0] == 'R' && rStr[1] == 'E') //"RE"
                    {
                        //Need re-register
                        await DTRegUtils.G(DSC).DoReRegister();
                    }
                    else if (rStr.Length > 2 && rStr[0] == 'M' && (rStr[1] == 'E' || rStr[1] == 'F')) //"ME"
                    {
                        //Show message
                        if (rStr.IndexOf('}') > 0)
                        {
                            // A payload containing '}' after its first character is treated as
                            // JSON for ShowUserMessage; otherwise the text after the two-letter
                            // code is shown as a plain message box. For example, a reply of ME
                            // followed by {"msg":"Hi","msg_type":3} shows "Hi".
                            await ShowUserMessage(rStr.Substring(2));
                        }
                        else
                        {
                            await DSMessageBox.Show(this.UICo, rStr.Substring(2));
                        }

                        // An "MF" reply shows its message like "ME" and then blocks the app.
                        if (rStr[1] == 'F')
                        {
                            await GetAppContext().BlockApp();

                            return await Task.FromResult(-1);
                        }
                    }
                    else if (rStr.Length > 2 && rStr[0] == 'J' && rStr[1] == 'E') //"JE"
                    {
                        //Jumping Evaluation Message Server
                        await ShowUserMessage(rStr.Substring(2));
                    }
                    else if (rStr.Length > 2 && rStr[0] == 'M' && (rStr[1] == 'B' || rStr[1] == 'C') && rStr[1] == 'C') //"MC"
                    {
                        //Block
                        await GetAppContext().BlockApp();

                        return await Task.FromResult(-1);
                    }
                }
                else
                {
                    // With no reply at all, the local deactivation state decides whether to block.
                    if (await DTUtils.G(DSC).IsDeactivatedOffline())
                    {
                        await GetAppContext().BlockApp();
                    }
                }

                // These checks look at the full reply, so only an exact "ON" turns on cloud online
                // mode. An exact "NO" returns -1 even when the app was not blocked above.
                if (rStr != null && rStr.Length == 2 && rStr[0] == 'O' && rStr[1] == 'N') //"ON"
                {
                    //Cloud online
                    GetAppContext().Properties.SetPropString("ATTR", "", "CLOUD_ONLINE_MODE", "Y");
                }
                else if (rStr != null && rStr.Length == 2 && rStr[0] == 'N' && rStr[1] == 'O') //"NO"
                {
                    //Mobile not able to connect to DB or some other errors
                    return await Task.FromResult(-1);
                }

                // Installations with OPT_CHECK_IF_CLIENTCODE_ACTIVE treat a missing or too-short
                // reply as a connection error and stop with -1.
                if (CheckPermission("OPT_CHECK_IF_CLIENTCODE_ACTIVE") > 0)
                {
                    if (rStr == null || rStr == "" || rStr.Length < 2)
                    {
                        await DSMessageBox.Show(this.UICo, GetText("Internet Connection Error"));

                        return await Task.FromResult(-1);
                    }
                }
            }
            catch
            {

            }

            return await Task.FromResult(1);
        }

        public async Task<int> ShowUserMessage(DTDBUser dbUser)
        {
            // A null user or a null or empty JSON message shows nothing and returns 1.
            if ((dbUser == null) || ((dbUser?.json_message == null) || ((dbUser?.json_message ?? "") == "")))
            {
                return await Task.FromResult(1);
            }

            return await ShowUserMessage(dbUser?.json_message);
        }

        /// <summary>
        /// Shows the "msg" text from a JSON object only when it is non-empty and "msg_type" is 3; a
        /// missing type defaults to 0. Non-object JSON and other types are ignored, and 1 is always
        /// returned.
        /// </summary>
        public async Task<int> ShowUserMessage(string json_message)
        {
            object obj = DSJson.FromJsonString(json_message);

            if (obj is IDSHashtable)
            {
                IDSHashtable hShow = (IDSHashtable)obj;

                string message = DSConvert.GetString(hShow["msg"]);
                int message_type = ToInt(hShow["msg_type"], 0);

                if ((message ?? "") != "" && message_type == 3)
                {
                    await DSMessageBox.Show(this.UICo, message);
                }
            }

            return await Task.FromResult(1);
        }
    }
}
