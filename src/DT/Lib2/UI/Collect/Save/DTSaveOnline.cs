/*
 * Uploads a measurement to the online database and can then show its report. Save(measurement,
 * collect, doPatientInfo) first attaches patient data through SetPersonInfo, then calls
 * Save(measurement). That method runs DoSave on a new thread while a modal progress form is shown;
 * data access progress events feed the form, and STProcessFinish stops it so the modal wait ends.
 * On failure the user may retry, which repeats the upload, or decline, which writes a local BMF
 * backup. GetPatientListOnline loads up to 500 patients, filters them by the search data and
 * merges duplicates.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib2.Collect;

using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;

using DT.Lib.UI.Home;
using GALRALIX.DT.Lib2.UI.Patient;
using GALRALIX.DT.Lib2.IO.BMF;







namespace GALRALIX.DT.Lib2.UI.Collect.Save
{
	/// <summary>
	/// DTSaveOnline
	/// 
	/// Saves signals to online SQL database 
	/// </summary>
	public class DTSaveOnline : DTSave
	{
		/// <summary>
		/// Passed unchanged to AddMeasurement1.
		/// </summary>
		public bool isUpload = false;
		/// <summary>
		/// When true, SaveMode is 1 and a report URL came back, the report is opened unless the
		/// USAMedical setting is positive.
		/// </summary>
		public bool ShowReport = false;

		/// <summary>
		/// Progress form for the running upload; it exists only inside Save(measurement), and the
		/// progress handlers do nothing to it while it is null.
		/// </summary>
		private DTProcessForm stProcessForm;

		/// <summary>
		/// DTSaveOnline
		/// 
		/// Constructor
		/// </summary>
		/// <param name="c"></param>
		public DTSaveOnline(IDSUIContext c) : base(c)
		{
		}



		/// <summary>
		/// SetPersonInfo 
		/// </summary>
		/// <param name="measurement"  ></param>
		public async override Task<int> SetPersonInfo(DTMeasurement measurement)
		{
			DTDBDataAccess dbDataAccess = GetAppContext().GetOnlineDataAccess();
			DTDBPatient personInfo = null;
			DTDBUser dbUser = (await dbDataAccess.GetUserAsync(false));
			// Users of type 9 or 7 skip patient selection. For other users, a patient is chosen
			// from a list when SaveMode is 1 or the local patient has no database ID; otherwise
			// the local patient is added online.
			if ((dbUser == null) || ((dbUser.type != 9) && (dbUser.type != 7)))
			{
				DTDBPatient localPI = new DTDBPatient(measurement.patientinfo);
				if ((SaveMode == 1) || (localPI.ID <= 0))
				{
					DSHashtable p1 = new DSHashtable();
					p1["OnItemSelectMode"] = 2;
					DTFrPatientList pt = new DTFrPatientList();
					pt.SetParams(p1);
					// If the list is not confirmed, personInfo stays null and the final
					// SetPersonInfo call returns -1.
					DSDialogBoxResult result = (await pt.ShowModalAsync(UICo, null, null, true, false, true));
					if (result == DSDialogBoxResult.OK)
					{
						await SetProgressBar1(true, true);
						personInfo = await dbDataAccess.GetPatient(0, 2, pt.SelectedID);
						await SetProgressBar1(true, false);
					}
					pt.Dispose();
				}
				else
				{
					personInfo = await GetOrCreatePerson(dbDataAccess, localPI);
				}
			}
			else
			{
				if (dbUser != null)
				{
					// Type 7 users, or users whose table is 59, get the patient loaded by their
					// tid. A type 9 user with another table gets no patient, so the save fails
					// with -1.
					if ((dbUser.type == 7) || (dbUser.table == 59))
					{
						await SetProgressBar1(true, true);
						personInfo = await dbDataAccess.GetPatient(0, 2, dbUser.tid);
						await SetProgressBar1(true, false);
						if ((personInfo == null) || (dbDataAccess.Error > 0))
						{
							String title = GetText("Error Message");
							// The error is shown but the method goes on; a null patient makes the
							// final call return -1.
							await DSMessageBox.Show(UICo, dbDataAccess.Error + ": " + dbDataAccess.ErrorString, title);
						}
					}
				}
			}
			return await SetPersonInfo(measurement, personInfo);
		}


        /// <summary>
        /// GetOrCreatePerson
        /// </summary>
        public async Task<DTDBPatient> GetOrCreatePerson(DTDBDataAccess dataAccess, DTDBPatient inf)
		{
			// Returns whatever AddPatient returns; no search for an existing record is made in
			// this method.
			return await dataAccess.AddPatient(inf);
		}


		/// <summary>
		/// SetPersonInfo 
		/// </summary>
		/// <param name="measurement"  >  </param>
		/// <param name="personInfo"  >   </param>
		public virtual async Task<int> SetPersonInfo(DTMeasurement measurement, DTDBPatient personInfo)
		{

			// Returns -1 for a null or empty measurement or a missing patient, and 1 once the
			// patient data has been copied in.
			if ((measurement == null) || (measurement.GetSize() <= 0) || (measurement == null))
			{
				return -1;
			}

			if (measurement.patientinfo == null)
			{
				measurement.patientinfo = new DTPatientInfo();
			}
			if (measurement.measurementinfo == null)
			{
				measurement.measurementinfo = new DTMeasurementInfo();
			}

			if (personInfo != null)
			{
				// Every signal then shares the same patient object; a signal's measurement info is
				// filled only where it is missing.
				measurement.patientinfo = personInfo.DoCopyTo(measurement.patientinfo);

				for (int i = 0; i < measurement.Size; i++)
				{
					DTSignal s = measurement[i];
					if (s != null)
					{
						s.patientinfo = measurement.patientinfo;
						if (s.measurementinfo == null)
						{
							s.measurementinfo = measurement.measurementinfo;
						}
					}
				}
			}
			else
			{
				return -1;
			}

			return 1;
		}



		/// <summary>
		/// Save in SQL
		/// </summary>
		public async override Task<int> Save(DTMeasurement measurement, DTCollectBase collect, bool doPatientInfo)
		{
			// When doPatientInfo is false, patient assignment is skipped and the upload runs at
			// once.
			bool ok = !doPatientInfo;
			if (!ok)
			{
				ok = (await SetPersonInfo(measurement)) > 0;
			}

			if (ok)
			{
				if ((doPatientInfo) && (collect != null) && (collect is DTCollectQHW))
				{
					try
					{
						// Errors from setting QHW record info are swallowed so the upload still
						// runs.
						await ((DTCollectQHW)collect).SetRecordDataInfo(measurement);
					}
					catch { }
				}

				String url = "";
				(int result, String url1) = await Save(measurement);
				url = url1;
				// Non-positive upload results are returned as they are.
				if (result <= 0)
				{
					return result;
				}

				if ((SaveMode == 1) && (url != null) && (url.Length > 0) && (ShowReport == true))
				{
					var U = GetAppSettingInt("USAMedical");
					if (U <= 0)
					{
						int resSM = await ShowReportForm(url);
						if (resSM <= 0)
						{
							return resSM;
						}
					}
				}

				return 1;
			}

			return -1;
		}







		/// <summary>
		/// Save in SQL
		/// </summary>
		public async Task<(int, String)> Save(DTMeasurement measurement)
		{

			DTDBDataAccess dataAccess;

			// A missing measurement, measurement info or patient info returns (-1, null).
			if ((measurement == null) || (measurement.measurementinfo == null) || (measurement.patientinfo == null))
			{
				return (-1, null);
			}


			DTTestType test = measurement.measurementinfo.test;
			// A test type of 0 or less is not uploaded and counts as success with an empty URL.
			if ((int)test <= 0)
			{
				return (1, "");
			}


			dataAccess = GetAppContext().GetOnlineDataAccess();
			// Progress events from data access update the form; they are unsubscribed after the
			// form closes, including before a retry.
			dataAccess.STCurrentChanged += STProcessChange;
			dataAccess.STTotalChanged += STProcessChange;


			int processError = 0;




			String reportURL = "";

			stProcessForm = new DTProcessForm();
			// With AutoStop off and cancel disabled, the form stays open until STProcessFinish
			// stops it after DoSave ends.
			stProcessForm.AutoStop = false;
			stProcessForm.DisableCancel = true;

			// The upload runs on a new thread with en-US culture. An exception is reported and
			// leaves the URL empty, and STProcessFinish is still called after the try block.
			DSAsyncHelper.RunAsyncNewThreadCultureAware(async delegate ()
			{
				DSAsyncHelper.SetCurrentCulture("en-US");
				try
				{
					(int res1, String url1) = await DoSave(measurement, test, dataAccess);
					reportURL = url1;
					processError = res1;
				}
				catch (Exception e)
				{
					DTUtilsStatic.SendExceptionError("DTSaveOnline.DoSave()", "", e);
				}

				await STProcessFinish(this, EventArgs.Empty);
			});



			// Waits here until the form is stopped; reportURL and processError are read only after
			// this returns.
			await stProcessForm.ShowModalAsync(UICo, null, null, true, false, true);

			stProcessForm.Dispose();
			stProcessForm = null;

			dataAccess.STCurrentChanged -= STProcessChange;
			dataAccess.STTotalChanged -= STProcessChange;



			//HANDLING ERROR ****************
			if ((reportURL == null) || (reportURL == ""))
			{
				// An empty URL counts as failure. Example: DoSave returning (-2, null) for a
				// missing permission gives a message ending "(<error> : -2). Retry?".
				String detailedErrCode = " : " + processError.ToString();

				String message = dataAccess.ErrorString + " (" + dataAccess.Error + detailedErrCode + "). " + GetText("Retry") + "?";
				String title = GetText("Error");

				reportURL = null;
				DSDialogBoxResult dialogResult = await DSMessageBox.Show(UICo, message, title, DSDialogBoxButtons.YesNo);

				if ((dialogResult == DSDialogBoxResult.OK) || (dialogResult == DSDialogBoxResult.Yes) || (dialogResult == DSDialogBoxResult.Retry))// yes
				{
					// A retry runs the whole upload again recursively, with a new progress form
					// and new event subscriptions.
					return await Save(measurement);
				}
				else //no
				{
					//backup
					try
					{
						// The backup name is last name and first name, then the date parts from
						// year to minute and the test number joined by underscores, then _onl.bmf.
						// Write errors are ignored and the result is still (-1, null).
						String fileName = measurement.patientinfo.lname + measurement.patientinfo.fname + "_" + measurement.measurementinfo.date.Year + "_" + measurement.measurementinfo.date.Month + "_" + measurement.measurementinfo.date.Day + "_" + measurement.measurementinfo.date.Hour + "_" + measurement.measurementinfo.date.Minute + "_" + ((int)test);
						fileName = fileName + "_onl.bmf";
						IDSStorageFile file = await DSStorageFile.FromName(fileName, await GetDTUtils().GetMeasurementsFolder(null));
						DTFileWrite bweWr = new DTFileWrite(file);
						await bweWr.WriteBMF(measurement);

					}
					catch (Exception)
					{
					}

					return (-1, null);
				}

			}



			return (1, reportURL);
		}






		/// <summary>
		/// returns processError
		/// </summary>
		private async Task<(int, String)> DoSave(DTMeasurement measurement, DTTestType test, DTDBDataAccess dataAccess)
		{
			DTDBMeasurement dbMeasurement = null;



			int compress = 0;
			compress = 0;

			String log_resultcode = "";
			// A previous DBID is kept so that record's status can be updated after the new upload.
			if ((measurement.measurementinfo.DBID ?? "") != "")
			{
				log_resultcode = measurement.measurementinfo.DBID;
			}




			DTDBUser user = await dataAccess.GetUserAsync(true);
			// Returns -2 when there is no user or the user lacks the single-measurement upload
			// permission.
			if ((user == null) || (user.CheckPermission(((int)DTUG.NM_HRV_15_HRVSingleMeasurementUpload).ToString(), 0) <= 0))
			{
				return (-2, null);
			}






			dbMeasurement = await dataAccess.AddMeasurement1(
					measurement.patientinfo.DBID,
					measurement.measurementinfo.sessioncode,
					"",
					measurement,
					"D",
					isUpload,
					GetPropString("VAL", "", "REGISTER_CODE", ""),
					GetPropString("VAL", "", "CUSTOMER_CODE", ""),
					measurement.measurementinfo.other1 == null ? "" : measurement.measurementinfo.other1,
					compress
				);


			// The checks run in order: -3 for no record, then -4 for no report object even if an
			// error is set, then -(100 + error). Example: error 5 alone gives -105.
			if ((dbMeasurement == null) || (dataAccess.Error > 0) || (dbMeasurement.report_obj == null))
			{
				if (dbMeasurement == null)
				{
					return (-3, null);
				}
				if (dbMeasurement?.report_obj == null)
				{
					return (-4, null);
				}
				if (dataAccess.Error > 0)
				{
					return (-(100 + dataAccess.Error), null);
				}
				return (-5,null);
			}
			String reportURL = dbMeasurement.report_obj.url;


			//patient ID may be changed thus pass down through signals
			for (int i = 0; i < measurement.GetSize(); i++)
			{
				DTSignal sg = measurement[i];
				if (sg != null)
				{
					((DTSignal)sg).measurementinfo.measurement_obj = dbMeasurement;
					((DTSignal)sg).measurementinfo.fileName = dbMeasurement.code;
					((DTSignal)sg).measurementinfo.DBID = dbMeasurement.ID+"";
				}
			}

			// The measurement itself gets the same record, its code as file name and its ID as
			// DBID.
			measurement.measurementinfo.measurement_obj = dbMeasurement;
			measurement.measurementinfo.fileName = dbMeasurement.code;
			measurement.measurementinfo.DBID = dbMeasurement.ID + "";

			if (log_resultcode != "")
			{
				// Only a record that is found, has a positive ID and has status 11 is changed.
				DTDBMeasurement log_result = await dataAccess.GetMeasurement(1, 1, DSConvert.ToInt64(log_resultcode, 0));
				if ((log_result != null) && (log_result.ID > 0) && (log_result.status == 11))
				{ //NOT_UPLOADED

					await dataAccess.SetStatus((int)log_result.ID, 61, 2); //logresult to remoteProcessed
				}
			}



			return (1, reportURL);
		}



		/// <summary>
		/// STProcessChange 
		/// </summary>
		/// <param name="sender">  </param>
		/// <param name="e"  >  </param>
		protected void STProcessChange(Object sender, EventArgs e)
		{
			// Progress events come from the upload thread, so the handler calls itself again on
			// the UI thread before touching the form.
			if (!DSAsyncHelper.IsUIThread(stProcessForm))
			{
				DSAsyncHelper.RunOnUIThread(delegate ()
				{
					STProcessChange(sender, e);
				});
				return;
			}

			// Copies the current and total step counts from the data access object into the form.
			if ((stProcessForm != null) && (sender != null) && (sender is DTDBDataAccess))
			{
				((DTProcessForm)stProcessForm).STCurrent = ((DTDBDataAccess)sender).STCurrent;
				((DTProcessForm)stProcessForm).STTotal = ((DTDBDataAccess)sender).STTotal;
			}
		}


		/// <summary>
		/// STProcessFinish 
		/// </summary>
		/// <param name="sender">  </param>
		/// <param name="e"  >  </param>
		protected async Task STProcessFinish(Object sender, EventArgs e)
		{
			// Also moved to the UI thread; stopping the form ends the modal wait in
			// Save(measurement).
			if (!DSAsyncHelper.IsUIThread(stProcessForm))
			{
				DSAsyncHelper.RunOnUIThread(async delegate ()
				{
					await STProcessFinish(sender, e);
				});
				return;
			}
			if (stProcessForm != null)
			{
				await stProcessForm.Stop();
			}
		}


		public async Task<int> ShowReportForm(String reportURL)
		{
			// Returns -1 for a missing URL; otherwise it shows the report in a modal web view and
			// returns 1 after the view closes.
			if ((reportURL == null) || (reportURL.Length <= 0))
			{
				return -1;
			}


			DTFrWebView frame = new DTFrWebView();
			frame.Url = reportURL;
			await frame.ShowModalAsync(UICo, null, null, true, false, true);
			frame.Dispose();

			return 1;
		}







		//*******************************************
		public async override Task<DSArrayList<IDTPatient>> GetPatientList(DTPatientInfo srPatientInfo, DTMeasurementInfo srMeasurementInfo)
		{
			return await GetPatientListOnline(0, srPatientInfo, srMeasurementInfo);
		}

		public static async Task<DSArrayList<IDTPatient>> GetPatientListOnline(long organization_id, DTPatientInfo srPatientInfo, DTMeasurementInfo srMeasurementInfo)
		{
			DSArrayList<IDTPatient> lPatients = new DSArrayList<IDTPatient>();

			DTDBDataAccess dataAccess = GetAppContextS().GetOnlineDataAccess();
			// Loads at most 500 patients ordered by descending ID. Error 102 is not treated as
			// failure; any other error shows a message and returns null.
			DSArrayList<DTDBPatient> list = await dataAccess.GetPatients(0, 0, 0, 1, 0, organization_id, 0, 0, 0, 0, "", 500, "iddesc");
			if ((dataAccess.Error > 0) && (dataAccess.Error != 102))
			{
				String message = dataAccess.ErrorString + " (" + dataAccess.Error + ")";
				String title = GetTextS("Error");
				await DSMessageBox.Show(null, message, title);
				return null;
			}
			if (list != null && list.Count > 0)
			{
				for (int i = 0; i < list.Count; i++)
				{
					if ((list[i] != null) && (list[i] != null))
					{
						/*Check if patient matches with srchPatientInfo */
						DTPatientInfo tempPT = list[i].DoCopyTo(new DTPatientInfo());
						// When both search names are given, a record passes if "FIRST LAST" equals
						// its full name or its last name alone, or if its full name equals the
						// search last name. All of these are compared in upper case.
						if (srPatientInfo != null && srPatientInfo.fname != null && srPatientInfo.lname != null && !(
							 (srPatientInfo.fname?.ToUpper() + " " + srPatientInfo.lname?.ToUpper()).CompareTo(tempPT.fname?.ToUpper() + " " + tempPT.lname?.ToUpper()) == 0
							|| (srPatientInfo.fname?.ToUpper() + " " + srPatientInfo.lname?.ToUpper()).CompareTo(tempPT.lname?.ToUpper()) == 0
							|| (tempPT.fname?.ToUpper() + " " + tempPT.lname?.ToUpper()).CompareTo(srPatientInfo.lname?.ToUpper()) == 0))
							continue;
						// Sex and age filter only when they are positive in the search data.
						if (srPatientInfo != null && srPatientInfo.sex > 0 && srPatientInfo.sex != tempPT.sex)
							continue;
						if (srPatientInfo != null && srPatientInfo.age > 0 && srPatientInfo.age != tempPT.age)
							continue;
						/*Check If it doesn't exist in lPatients */
						int matchFound = 0;
						// A record is a duplicate when sex, birth year and month, and first and
						// last name (case-insensitive) match a kept patient. The kept patient then
						// takes over any missing weight or height from the duplicate.
						for (int j = 0; j < lPatients.Count; j++)
						{
							if ((lPatients[j] != null) && (lPatients[j] != null) && lPatients[j].Sex == tempPT.sex)
								if (lPatients[j].BirthDay?.Year == tempPT.birhtDate?.Year && lPatients[j].BirthDay?.Month == tempPT.birhtDate?.Month)
									if (lPatients[j].FirstName?.ToUpper() == tempPT.fname?.ToUpper())
										if (lPatients[j].LastName?.ToUpper() == tempPT.lname?.ToUpper())
										{
											if (lPatients[j].Weight <= 0)
												lPatients[j].Weight = tempPT.weight;
											if (lPatients[j].Height <= 0)
												lPatients[j].Height = tempPT.height;
											matchFound = 1;
											break;
										}
						}
						if (matchFound == 0)
						{
							IDTPatient pt = list[i];
							lPatients.Add(pt);
						}
					}
				}
			}
			return lPatients;
		}




		/// <summary>
		/// Forwards to the shared progress bar helper; SetPersonInfo calls it with enable true
		/// before loading a patient and false after.
		/// </summary>
		public async virtual Task SetProgressBar1(bool @global, bool enable, bool disable_ui = true, int i = -1, int total = -1)
		{
			await DSUIHelper.SetProgressBar2(UICo, @global, enable, disable_ui, i, total);
		}




	}




}
