/*
 * Holds the current user, patient, measurement and alert for one session, caching each object and
 * fetching it through the online data access only when the "Cloud" app setting is positive.
 * IsLogin and PatientID are stored in the app context's "REGKEY" properties, while the other IDs
 * live only in memory. Selecting a patient first clears the measurement and alert. Loading a
 * measurement or alert switches the patient to that item's owner, and a patient change drops a
 * measurement or alert that belongs to someone else. Failed loads set Error and return null.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.DB;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.Base
{
    /// <summary>
    /// DTPatientContext
    /// </summary>
    public class DTPatientContext : DTMeasurementContext
    {
        #region get/set Properties

        /// <summary>
        ///     IsLogin
        /// </summary>
        public bool isLogin;

        /// <summary>
        ///     IsLogin
        /// </summary>
        public bool IsLogin
        {
            // The stored flag can only turn the field on. Once isLogin is true, the getter returns
            // true even if the store later holds "0".
            get
            {
                if (DSConvert.ToInt(GetAppContext().GetPropString(
                        "REGKEY", "", "IsLogin")) == 1)
                {
                    isLogin = true;
                }

                return isLogin;
            }
            set
            {
                // Each assignment also writes "1" or "0" to the store, so the state outlives this
                // instance.
                isLogin = value;

                if (isLogin)
                {
                    GetAppContext().SetPropString("REGKEY", "", "IsLogin", "1");
                }
                else
                {
                    GetAppContext().SetPropString("REGKEY", "", "IsLogin", "0");
                }
            }
        }

        /// <summary>
        ///     UserID ( Database ID )
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        ///     GetUserObj
        /// </summary>
        public IDTUser UserObj { get; set; }

        /// <summary>
        ///     PatientID ( Database ID )
        /// </summary>
        public long PatientID
        {
            get
            {
                // The value is parsed from the stored string on every read, so every instance
                // sharing the app context sees the same PatientID.
                return DSConvert.ToInt64(GetAppContext().GetPropString(
                    "REGKEY", "", "PatientID"));
            }
            set
            {
                // Assigning 0, as Clear and SetPatientObj do, writes "0" to the store as well.
                GetAppContext().SetPropString("REGKEY", "", "PatientID",
                    value + "");
            }
        }

        /// <summary>
        ///     GetPatientObj
        /// </summary>
        public IDTPatient PatientObj { get; set; }

        /// <summary>
        ///     MeasurementID ( Database ID )
        /// </summary>
        public long MeasurementID { get; set; }

        /// <summary>
        ///     MeasurementObj
        /// </summary>
        public IDTMeasurement MeasurementObj { get; set; }

        /// <summary>
        ///     Measurement Values
        /// </summary>
        public DSArrayList<DTDBResultValue> MeasurementValues { get; set; }

        /// <summary>
        ///     Measurement Values1
        /// </summary>
        public DSArrayList<DTDBResultValue1> MeasurementValues1 { get; set; }

        /// <summary>
        ///     Alert ID (date_time)
        /// </summary>
        public long AlertID { get; set; }

        /// <summary>
        ///     GetAlertObj
        /// </summary>
        public IDTEvent AlertObj { get; set; }

        /// <summary>
        ///     G
        /// </summary>
        public DTPatientContext(IDSContext c, long patientID) : base(c)
        {
            // An ID of zero or less leaves whatever PatientID is already stored unchanged.
            if (patientID > 0)
            {
                PatientID = patientID;
            }
        }

        /// <summary>
        ///     G
        /// </summary>
        public DTPatientContext(IDSContext c) : base(c)
        {
        }

        /// <summary>
        ///     G
        /// </summary>
        public static DTPatientContext G(IDSContext c)
        {
            return new DTPatientContext(c);
        }

        #endregion

        #region Context Ops

        /// <summary>
        ///     GetMeasurementContextType
        /// </summary>
        public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.Patient;
        }

        /// <summary>
        ///     Init
        /// </summary>
        public override void InitContext()
        {
            base.InitContext();
        }

        /// <summary>
        ///     Clear
        /// </summary>
        public void Clear()
        {
            // Clears the selection and resets the stored PatientID to 0, but leaves IsLogin as it
            // is.
            Error = null;

            UserID = 0;
            UserObj = null;

            PatientID = 0;
            PatientObj = null;

            MeasurementID = 0;
            MeasurementObj = null;

            MeasurementValues = null;
            MeasurementValues1 = null;

            AlertID = 0;
            AlertObj = null;
        }

        /// <summary>
        ///     GetDataAccess
        /// </summary>
        public DTDBDataAccess GetOnlineDataAccess()
        {
            // When logged in without a username on the data access, this connects online
            // synchronously before returning. The same data access object is returned either way.
            DTDBDataAccess da = GetAppContext().GetOnlineDataAccess();

            if (IsLogin)
            {
                if (da.Username == null || da.Username == "")
                {
                    DSAsyncHelper.RunSyncNewThread(async () => await DTOnline.G(DSC).OnlineConnect());
                }
            }

            return da;
        }

        #endregion

        #region Operations: User/Patient

        /// <summary>
        ///     GetUserObj
        /// </summary>
        public virtual async Task<IDTUser> GetUserObj()
        {
            // UserID is reset to 0 first, so it stays 0 when no user comes back.
            UserObj = await GetOnlineDataAccess().GetUserAsync(false);
            UserID = 0;

            if (UserObj != null)
            {
                UserID = DSConvert.ToInt64(UserObj.DBID, 0);
            }

            return UserObj;
        }

        /// <summary>
        ///     GetPatientIDDefault
        /// </summary>
        public virtual async Task<long> GetPatientIDDefault()
        {
            long patientID = 0;

            // Organisation users get no default patient. A personal user who is not a distributor
            // gets the ID of the first patient in their list, and every other case gets 0.
            if (GetAppContext().CheckPermission(DTUG.UA_34_Organisation) > 0)
            {
                return 0;
            }

            if (GetAppContext().CheckPermission(DTUG.G_35_Personal) > 0
                && GetAppContext().CheckPermission(DTUG.UA_Admin_5_Distributor) <= 0)
            {
                DSArrayList alPats = await DSAsyncHelper.RunSyncNewThreadAsync<DSArrayList>(
                    async () => await DTUtils.G(DSC).GetPatientList(null));

                if (alPats != null && alPats.Count > 0 && alPats[0] != null)
                {
                    patientID = ((DTDBPatient) alPats[0]).ID;
                }
            }

            return patientID;
        }

        /// <summary>
        ///     SetPatientObj
        /// </summary>
        public virtual async Task<IDTPatient> SetPatientObj(long patientID)
        {
            // Measurement and alert are cleared first, because SetMeasurementObj(0) and
            // SetAlertObj(0) reset them and load nothing for ID 0. PatientID 0 is then stored
            // before the new patient is loaded.
            await SetMeasurementObj(0);
            await SetAlertObj(0);

            PatientObj = null;
            PatientID = 0;

            return await GetPatientObj(patientID);
        }

        /// <summary>
        ///     GetPatientObj
        /// </summary>
        public virtual async Task<IDTPatient> GetPatientObj(long patientID = 0)
        {
            Error = null;

            // With ID 0 the cached object is returned as it is. Without a cache, the stored
            // PatientID is used, so a PatientID saved in an earlier session can still be loaded.
            if (patientID == 0)
            {
                if (PatientObj != null)
                {
                    return PatientObj;
                }
            }

            if (patientID != 0)
            {
                if (PatientObj != null)
                {
                    // The cache is reused only when its DBID string matches the requested ID. For
                    // example, 5 matches "5".
                    if (PatientObj.DBID == patientID + "")
                    {
                        return PatientObj;
                    }
                }
            }

            // A nonzero ID is stored, which also updates the stored value, before anything is
            // fetched, so PatientID stays changed even when the fetch fails.
            if (patientID != 0)
            {
                PatientID = patientID;
            }

            // The cached object is always dropped here, so the block below reloads whenever the
            // earlier returns were not taken.
            PatientObj = null;

            if (PatientObj == null)
            {
                if (PatientID > 0)
                {
                    // Without the "Cloud" setting, nothing is fetched and the result is null even
                    // when PatientID is valid.
                    if (GetAppContext().GetAppSettingInt("Cloud") > 0)
                    {
                        DTDBDataAccess da = GetOnlineDataAccess();

                        PatientObj = await DSAsyncHelper.RunSyncNewThreadAsync<DTDBPatient>(
                            async () => await da.GetPatient(1, 2, PatientID));

                        // A null result, or one whose DBID parses to 0 or less, counts as a
                        // failure. Error gets the data access code and text, for example "404:
                        // ..." when da.Error is 404.
                        if (PatientObj == null || DSConvert.ToInt64(PatientObj.DBID, 0) <= 0)
                        {
                            int error = da.Error;

                            Error = new DSError(error, error + ": " + da.ErrorString);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            // A measurement owned by a different patient is cleared. For example, a measurement of
            // patient 3 is dropped when PatientID is now 5, while one whose patient_obj is null or
            // has ID 0 is kept.
            if (MeasurementObj is DTDBMeasurement mm && mm.patient_obj?.ID > 0)
            {
                if (mm.patient_obj?.ID != PatientID)
                {
                    await SetMeasurementObj(0);
                }
            }

            if (AlertObj is DTDBAlert aa && aa.patient_obj?.ID > 0)
            {
                if (aa.patient_obj?.ID != PatientID)
                {
                    await SetAlertObj(0);
                }
            }

            return PatientObj;
        }

        #endregion

        #region Operations: Measurement

        /// <summary>
        ///     SetMeasurementObj
        /// </summary>
        public virtual async Task<IDTMeasurement> SetMeasurementObj(long measurementID)
        {
            // Values are reset together with the object, because GetMeasurementValues and
            // GetMeasurementValues1 trust any cached list without checking its measurement ID.
            MeasurementObj = null;
            MeasurementID = 0;

            MeasurementValues = null;
            MeasurementValues1 = null;

            return await GetMeasurementObj(measurementID);
        }

        /// <summary>
        ///     GetMeasurementObj
        /// </summary>
        public virtual async Task<IDTMeasurement> GetMeasurementObj(long measurementID = 0)
        {
            Error = null;

            // This uses the same cache rules as GetPatientObj: ID 0 returns the cache, and a
            // nonzero ID is reused only if its DBID matches. Otherwise it is stored in
            // MeasurementID and loaded again.
            if (measurementID == 0)
            {
                if (MeasurementObj != null)
                {
                    return MeasurementObj;
                }
            }

            if (measurementID != 0)
            {
                if (MeasurementObj != null)
                {
                    if (MeasurementObj.DBID == measurementID + "")
                    {
                        return MeasurementObj;
                    }
                }
            }

            if (measurementID != 0)
            {
                MeasurementID = measurementID;
            }

            MeasurementObj = null;

            if (MeasurementObj == null)
            {
                // When MeasurementID is 0, no fetch is made and null is returned.
                if (MeasurementID > 0)
                {
                    if (GetAppContext().GetAppSettingInt("Cloud") > 0)
                    {
                        DTDBDataAccess da = GetOnlineDataAccess();

                        MeasurementObj = await DSAsyncHelper.RunSyncNewThreadAsync<DTDBMeasurement>(
                            async () => await da.GetMeasurement(1, 2, MeasurementID));

                        // A null result, or a DBID of 0 or less, sets Error from the data access
                        // and returns null, with MeasurementID keeping the new value.
                        if (MeasurementObj == null || DSConvert.ToInt64(MeasurementObj.DBID, 0) <= 0)
                        {
                            Error = new DSError(da.Error, da.Error + ": " + da.ErrorString);
                            return null;
                        }
                        
                        // Loading a measurement also switches the patient to the measurement's
                        // owner; a null patient_obj keeps the current patient.
                        PatientObj = await GetPatientObj(((DTDBMeasurement) MeasurementObj)?.patient_obj?.ID ?? 0);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return MeasurementObj;
        }

        /// <summary>
        ///     GetMeasurementValues
        /// </summary>
        public virtual async Task<DSArrayList> GetMeasurementValues()
        {
            // The cached list is returned whenever one exists, whatever MeasurementID is now.
            // SetMeasurementObj is what clears it.
            Error = null;

            if (MeasurementValues != null)
            {
                return MeasurementValues;
            }

            if (MeasurementValues == null)
            {
                // With no measurement selected or without the "Cloud" setting, null is returned
                // and Error stays null.
                if (MeasurementID > 0)
                {
                    if (GetAppContext().GetAppSettingInt("Cloud") > 0)
                    {
                        DTDBDataAccess da = GetOnlineDataAccess();

                        // A null list counts as a failure and sets Error. An empty list is cached
                        // and returned as it is.
                        MeasurementValues = await DSAsyncHelper.RunSyncNewThreadAsync(
                            async () => await da.GetResultValues(1, 3, MeasurementID));

                        if (MeasurementValues == null)
                        {
                            Error = new DSError(da.Error, da.Error + ": " + da.ErrorString);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return MeasurementValues;
        }

        /// <summary>
        ///     GetMeasurementValues1
        /// </summary>
        public virtual async Task<DSArrayList> GetMeasurementValues1()
        {
            // Works like GetMeasurementValues but fills MeasurementValues1 through
            // GetResultValues1, with its own separate cache.
            Error = null;

            if (MeasurementValues1 != null)
            {
                return MeasurementValues1;
            }

            if (MeasurementValues1 == null)
            {
                if (MeasurementID > 0)
                {
                    if (GetAppContext().GetAppSettingInt("Cloud") > 0)
                    {
                        DTDBDataAccess da = GetOnlineDataAccess();

                        MeasurementValues1 = await DSAsyncHelper.RunSyncNewThreadAsync(
                            async () => await da.GetResultValues1(1, 3, MeasurementID));

                        if (MeasurementValues1 == null)
                        {
                            Error = new DSError(da.Error, da.Error + ": " + da.ErrorString);
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return MeasurementValues1;
        }

        #endregion

        #region Operations: Alert

        /// <summary>
        ///     SetAlertObj
        /// </summary>
        public virtual async Task<IDTEvent> SetAlertObj(long alertID)
        {
            // Only the alert is reset here. The patient changes only if the newly loaded alert
            // belongs to someone else.
            AlertObj = null;
            AlertID = 0;

            return await GetAlertObj(alertID);
        }

        /// <summary>
        ///     GetAlertObj
        /// </summary>
        public virtual async Task<IDTEvent> GetAlertObj(long alertID = 0)
        {
            Error = null;

            // This uses the same cache rules as the patient and measurement loaders, matched
            // against AlertID.
            if (alertID == 0)
            {
                if (AlertObj != null)
                {
                    return AlertObj;
                }
            }

            if (alertID != 0)
            {
                if (AlertObj != null)
                {
                    if (AlertObj.DBID == alertID + "")
                    {
                        return AlertObj;
                    }
                }
            }

            if (alertID != 0)
            {
                AlertID = alertID;
            }

            AlertObj = null;

            if (AlertObj == null)
            {
                if (AlertID > 0)
                {
                    if (GetAppContext().GetAppSettingInt("Cloud") > 0)
                    {
                        DTDBDataAccess da = GetOnlineDataAccess();

                        AlertObj = await DSAsyncHelper.RunSyncNewThreadAsync<DTDBAlert>(
                            async () => await da.GetAlert(1, 2, AlertID));

                        // A null alert, or one whose DBID is 0 or less, sets Error from the data
                        // access and returns null.
                        if (AlertObj == null || DSConvert.ToInt64(AlertObj.DBID, 0) <= 0)
                        {
                            Error = new DSError(da.Error, da.Error + ": " + da.ErrorString);
                            return null;
                        }
                        
                        // Switches the patient to the alert's owner. A null owner calls
                        // GetPatientObj(0), which keeps the current patient.
                        PatientObj = await GetPatientObj(((DTDBAlert) AlertObj)?.patient_obj?.ID ?? 0);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return AlertObj;
        }

        #endregion

        #region Operations: Parameters

        /// <summary>
        ///     GetMeasurementParameter
        /// </summary>
        public async Task<DTDBResultValue> GetMeasurementParameter(long measurementID, int parameter)
        {
            // Values come from the measurement currently selected, through GetMeasurementValues,
            // which loads them when no list is cached.
            if (parameter <= 0)
            {
                return null;
            }

            DSArrayList alValues = await GetMeasurementValues();

            if (alValues == null || alValues.Count <= 0)
            {
                return null;
            }

            DTDBResultValue qValue = null;

            if (alValues != null && alValues.Count > 0)
            {
                // Returns the first value whose parameter number matches. If none matches, the
                // result is null, the same as for a non-positive parameter or an empty list.
                for (int i = 0; i < alValues.Count; i++)
                {
                    if (((DTDBResultValue) alValues[i]).parameter != parameter)
                    {
                        continue;
                    }

                    qValue = (DTDBResultValue) alValues[i];

                    break;
                }
            }

            return qValue;
        }

        /// <summary>
        ///     GetMeasurementParameter1
        /// </summary>
        public async Task<DTDBResultValue1> GetMeasurementParameter1(long measurementID, int parameter)
        {
            // This is the GetMeasurementParameter lookup applied to the list from
            // GetMeasurementValues1.
            if (parameter <= 0)
            {
                return null;
            }

            DSArrayList alValues = await GetMeasurementValues1();

            if (alValues == null || alValues.Count <= 0)
            {
                return null;
            }

            DTDBResultValue1 qValue = null;

            if (alValues != null && alValues.Count > 0)
            {
                // The first entry with a matching parameter number wins, and later duplicates are
                // ignored.
                for (int i = 0; i < alValues.Count; i++)
                {
                    if (((DTDBResultValue1) alValues[i]).parameter != parameter)
                    {
                        continue;
                    }

                    qValue = (DTDBResultValue1) alValues[i];

                    break;
                }
            }

            return qValue;
        }

        #endregion
    }
}
