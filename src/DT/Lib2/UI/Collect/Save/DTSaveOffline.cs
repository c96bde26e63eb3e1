/*
 * Writes a measurement to a file in the measurements folder, may start a server upload, and lists
 * patients found in stored measurement files. When asked, Save runs SetPersonInfo to check the
 * measurement and create missing info objects. It then may start SaveToServer1, picks or builds a
 * file name, and hands the file to the writer matching its extension; on success the path is
 * stored in measurementinfo.fileName. Patient listing runs GetPatientList, GetPatientListOffline,
 * OfflineProcessDirectory and OfflineProcessFiles in turn, reading file headers and sharing them
 * through the static DTFrOpen.FileDataCashe.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.DT.Lib2.IO.BMF;
using GALRALIX.DT.Lib2.Utils;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.UI.Collect.Save
{
	public class DTSaveOffline : DTSave
	{
		public DTSaveOffline(IDSUIContext c)
			: base(c)
		{ }
		
		/// <summary>
		/// Fails with -1 when the measurement is null, has no signals, or its first signal is null;
		/// otherwise it only makes sure patientinfo and measurementinfo exist, so Save can read
		/// them, and returns 1.
		/// </summary>
		public override async Task<int> SetPersonInfo(DTMeasurement measurement)
		{
			if (measurement == null ||measurement.GetSize()<=0 || measurement[0]==null)
			{
				return -1;
			}
			
			if (measurement.patientinfo == null)
				measurement.patientinfo = new DTPatientInfo();
				
			if (measurement.measurementinfo == null)
				measurement.measurementinfo = new DTMeasurementInfo();
				
			DTPatientInfo patientinfo=measurement.patientinfo;
			DTMeasurementInfo measurementinfo=measurement.measurementinfo;
			
			return await Task.FromResult(1);
		}
		
		/// <summary>
		/// Copies the given patient and measurement info into the measurement and links them to its
		/// signals, but keeps the measurement's own test, test1, test2, date, datetime_mode and
		/// duration: they are read before DoCopy and written back at the end, so the copy cannot
		/// replace what was recorded. Returns -1 if any argument is null, else 1.
		/// </summary>
		public virtual async Task<int> SetPersonInfo(DTMeasurement measurement, DTPatientInfo patientinfo, DTMeasurementInfo measurementinfo)
		{
			if (patientinfo == null ||measurementinfo==null || measurement==null)
			{
				return -1;
			}
			
			if (measurement.patientinfo == null)
				measurement.patientinfo = new DTPatientInfo();
				
			if (measurement.measurementinfo == null)
				measurement.measurementinfo = new DTMeasurementInfo();
			
			DTTestType testType_tmp = measurement.measurementinfo.test;
			int test1_tmp = measurement.measurementinfo.test1;
			int test2_tmp = measurement.measurementinfo.test2;
			
			DSDateTime date_tmp=measurement.measurementinfo.date;
			int datetime_mode_tmp=measurement.measurementinfo.datetime_mode;
			double duration_tmp=measurement.measurementinfo.duration;
			
			measurement.patientinfo.DoCopy(patientinfo);
			measurement.measurementinfo.DoCopy(measurementinfo , false);
			
			for (int i=0;i<measurement.Size;i++)
			{
				DTSignal v_sig=measurement[i];
				
				if (v_sig != null)
				{
					// Every non-null signal is pointed at the measurement's patientinfo, while a
					// signal keeps its own measurementinfo unless it has none.
					v_sig.patientinfo = (DTPatientInfo)measurement.patientinfo;
					
					if (v_sig.measurementinfo == null)
						v_sig.measurementinfo = measurement.measurementinfo;
				}
			}
			
			
			// With exactly one signal, that signal takes the measurement's measurementinfo even if
			// it already had one.
			if (measurement.GetSize() == 1 && measurement[0] != null)
			{
				measurement[0].measurementinfo = (DTMeasurementInfo)measurement.measurementinfo;
				measurement[0].patientinfo = (DTPatientInfo)measurement.patientinfo;
			} 
			measurement.measurementinfo.test = testType_tmp;
			measurement.measurementinfo.test1 = test1_tmp;
			measurement.measurementinfo.test2 = test2_tmp;
			
			measurement.measurementinfo.date = date_tmp;
			measurement.measurementinfo.datetime_mode=datetime_mode_tmp;
			measurement.measurementinfo.duration=duration_tmp;
			
			return await Task.FromResult(1);
		}
		
		/// <summary>
		/// Returns -1 when doPatientInfo is set and SetPersonInfo fails, or when the target file
		/// cannot be created; otherwise 1, even after a failed write, which is shown to the user in
		/// a message box instead.
		/// </summary>
		public override async Task<int> Save(DTMeasurement measurement, DTCollectBase collect, 
		                                           bool doPatientInfo)
		{
			// This dispatches to the one-argument SetPersonInfo, which also creates missing info
			// objects before the code below reads measurementinfo.
			if (doPatientInfo &&(!(await SetPersonInfo(measurement) > 0)))
			{
				return await Task.FromResult(-1);
			}
			
			// Failures of SetRecordDataInfo are swallowed so they never stop the local save.
			if (doPatientInfo && collect != null && collect is DTCollectQHW)
			{
				try
				{
					await ((DTCollectQHW)collect).SetRecordDataInfo(measurement);
				}
				catch
				{
					
				}
			}
			
			DTTestType testType=measurement.measurementinfo.test;
			
			// A positive test in the collect options takes precedence over the one stored in the
			// measurement; the result drives both the telemonitoring check and the default file
			// name.
			if (collect != null && collect.CollectOptions != null && collect.CollectOptions.test > 0)
				testType=collect.CollectOptions.test;
			
			if (CheckPermission("OPT_PATIENT_DATA_SEND") > 0 && 
			    !DTQHWChannelTools.IsTelemonitoringTest(testType,0))
			{
				// Passing true for run_as_thread starts the upload and returns without waiting for
				// it, so the local write below proceeds at once.
				await SaveToServer1(measurement, true, true);
			}
					
			IDSStorageFile file;
			
			string _defaultFile="";
			
			// Without a stored file name one is built as
			// lname+fname_Year_Month_Day_Hour_Minute_test with no zero padding, e.g. minute 5 and
			// test 3 end in "_5_3.bmf", or "_5_3_onl.bmf" when the Cloud setting is positive. A
			// stored name is reused, so saving the same measurement again targets the same file.
			if ((measurement.measurementinfo?.fileName ?? "") == "")
			{
				string _delta=measurement.patientinfo.lname + 
					measurement.patientinfo.fname+"_"+measurement.measurementinfo.date.Year.ToString()+"_"+
					measurement.measurementinfo.date.Month.ToString()+"_"+measurement.measurementinfo.date.Day.ToString()+"_"+
					measurement.measurementinfo.date.Hour.ToString()+"_"+measurement.measurementinfo.date.Minute.ToString()+"_"+
					((int)testType).ToString();
					
				if (GetAppSettingInt("Cloud") > 0)
				{
					_defaultFile=_delta+"_onl.bmf";
				}
				else
				{
					_defaultFile=_delta+".bmf";
				}
			}
			else
			{
				_defaultFile = measurement.measurementinfo.fileName;
			}
			
			if (SaveMode != 1 || _defaultFile != "")
			{
				// The file is obtained through DSStorageFile.FromName in the measurements folder;
				// a null result returns -1 before anything is written.
				IDSStorageFolder folder=await GetDTUtils().GetMeasurementsFolder(null);
				file=await DSStorageFile.FromName(_defaultFile, folder);
				
				if (file == null)
				{
					return -1;
				}
				
				// The write runs through DSAsyncHelper.RunSyncNewThreadAsync and yields 1 on
				// success, -2 when the writer reports 0 or less, and -1 on an exception; any value
				// of 0 or less shows an error box with the file name.
				if (await DSAsyncHelper.RunSyncNewThreadAsync<int>(async () => {
					try
					{
						string _fileName=file.Name;
						
						// The format comes from the file name: .bmf by default, .dsf if the name
						// contains it. With OPT_EXPORT_DATA at 2 or more, later checks override in
						// order and the last match wins, e.g. "a.dsf.csv" is written as CSV.
						// IndexOf here is case-sensitive and ignores a match at position 0.
						string _fileExtension=".bmf";
					
						if (_fileName.IndexOf(".dsf") > 0)
						{
							_fileExtension = ".dsf";
						}
						if (CheckPermission("OPT_EXPORT_DATA") >= 2)
						{
							if (_fileName.IndexOf(".xml") > 0)
							{
								_fileExtension = ".xml";
							}
							
							if (_fileName.IndexOf(".csv") > 0)
							{
								_fileExtension = ".csv";
							}
							
							if (_fileName.IndexOf(".edf") > 0)
							{
								_fileExtension = ".edf";
							}
							
							if (_fileName.IndexOf(".scp") > 0)
							{
								_fileExtension = ".scp";
							}
						}
						
						int _saveRes=0;
						
						if (_fileExtension == ".bmf")
						{
							DTFileWrite bmfWrite=new DTFileWrite(file);
							
							_saveRes=await bmfWrite.WriteBMF(measurement);
						}
						else
						{
							if (_fileExtension == ".dsf")
							{
								DTDSFWrite dsfWrite=new DTDSFWrite(file);
								
								// If the DSF stream cannot be opened nothing is written and
								// _saveRes stays 0, which becomes -2.
								if (await dsfWrite.OpenStream() != null)
								{
									_saveRes=dsfWrite.Write(measurement);
									dsfWrite.CloseStream();
								}
							}
							else
							{
								if (_fileExtension == ".xml")
								{
									DTFileWrite f = new DTFileWrite(file);
									_saveRes=await f.WriteXML(measurement);
								}
								else
								{
									if (_fileExtension == ".csv")
									{
										DTFileWrite f = new DTFileWrite(file);
										_saveRes=await f.WriteCSV(measurement);
									}
									else
									{
										if (_fileExtension == ".edf")
										{
											DTFileWrite f = new DTFileWrite(file);
											_saveRes=await f.WriteEDFPlus(measurement);
										}
										else
										{
											if (_fileExtension == ".scp")
											{
												DTFileWrite f = new DTFileWrite(file);
												_saveRes=await f.WriteSCP(measurement);
											}
										}
									}
								}
							}
						}
						
						// Storing the full path on the measurement and each signal makes later
						// saves reuse this file, and SaveToServer sends only while fileName is
						// empty.
						if (_saveRes > 0)
						{
							for (int i = 0; i < measurement.GetSize(); i++)
							{
								DTSignal v_sig=(DTSignal)measurement[i];
								
								if (v_sig != null)
								{
									v_sig.measurementinfo.fileName=file.FullPath;
								}
							}
							
							measurement.measurementinfo.fileName=file.FullPath;
								
							return 1;
						}
						else
							return -2;
					}
					catch (Exception e )
					{
						return -1;
					}
				}) <= 0)
				{
					await DSMessageBox.Show(UICo,"Error: " + file?.Name, null);
				}
			}
			
			return await Task.FromResult(1);
		}
		
		/// <summary>
		/// Hand-off fields for the background upload: SaveToServer1 writes them and the
		/// parameterless SaveToServer reads them when its thread runs.
		/// </summary>
		DTMeasurement SaveToServerMeasurement = null;
		bool SaveToServerFullData=false;
		
		/// <summary>
		/// With run_as_thread the upload is started through RunAsyncNewThreadCultureAware and not
		/// awaited, so the returned 1 says nothing about it; otherwise the upload is awaited but
		/// its result is still discarded.
		/// </summary>
		public async Task<int> SaveToServer1(DTMeasurement measurement, bool fullData, bool run_as_thread)
		{
			if (run_as_thread)
			{
				SaveToServerMeasurement=measurement;
				SaveToServerFullData=fullData;
				DSAsyncHelper.RunAsyncNewThreadCultureAware(async ()=>{ await SaveToServer();},null);
			}
			else
			{
				await SaveToServer(measurement, fullData);
			}
				
			return await Task.FromResult(1);
		}
		
		public async Task SaveToServer()
		{
			// Sets the culture to en-US on the thread running the upload, then sends the
			// measurement held in the hand-off fields.
			DSAsyncHelper.SetCurrentCulture("en-US");
			await SaveToServer(SaveToServerMeasurement, SaveToServerFullData);
		}
		
		/// <summary>
		/// Returns -1 for a null measurement or when sending throws, and 1 otherwise, including
		/// when nothing is sent because the measurement already has a file name or
		/// OPT_PATIENT_DATA_SEND is not granted.
		/// </summary>
		public async Task<int> SaveToServer(DTMeasurement measurement, bool fullData)
		{
			if (measurement == null )
			{
				return await Task.FromResult(-1);
			}
			
			string _custCode=GetPropString("VAL", "","CUSTOMER_CODE","");
			string _regCode=GetPropString("VAL", "","REGISTER_CODE","");
			
			if ((measurement.measurementinfo?.fileName ?? "") == "" &&
				CheckPermission("OPT_PATIENT_DATA_SEND") > 0)
			{
				try
				{
					System.Net.IWebProxy proxy=GetAppContext().GlobalProxy;
					
					// fullData chooses SendSignals, given a trailing 1, over SendSignalsRR; both
					// get the register and customer codes read above and the application's global
					// proxy.
					if (fullData)
					{
						await DTOnline.G(DSC).SendSignals(_regCode, _custCode , measurement, proxy, 1);
					}
					else
					{
						await DTOnline.G(DSC).SendSignalsRR(_regCode, _custCode , measurement, proxy);
					}
				}
				catch
				{
					return await Task.FromResult(-1);
				}
			}
			
			return await Task.FromResult(1);
		}
		
		
		public override async Task<DSArrayList<IDTPatient>> GetPatientList(DTPatientInfo srPatientInfo, DTMeasurementInfo srMeasurementInfo)
		{
			return await GetPatientListOffline(srPatientInfo, srMeasurementInfo, null);
		}
		
		/// <summary>
		/// Resolves the measurements folder from basePath through the static MivoNexContext, then
		/// scans it, passing it as both current and base folder so patients found there get an
		/// empty organization.
		/// </summary>
		public static async Task<DSArrayList<IDTPatient>> GetPatientListOffline(DTPatientInfo srPatientInfo, DTMeasurementInfo srMeasurementInfo, IDSStorageFolder basePath)
		{
			DSArrayList<IDTPatient> lPatients=new DSArrayList<IDTPatient>();
			
			IDSStorageFolder path=basePath;
			
			path=await DT.Lib2.Base.DTUtils.G(DT.Lib2.Base.MivoNexContext.G()).GetMeasurementsFolder(path);
			
			await OfflineProcessDirectory(srPatientInfo, srMeasurementInfo, lPatients, path, path);
			
			return lPatients;
		}
		
		private static async Task<int> OfflineProcessDirectory(DTPatientInfo srPatientInfo, DTMeasurementInfo srMeasurementInfo, DSArrayList<IDTPatient> lPatients, IDSStorageFolder path, IDSStorageFolder basePath)
		{
			string folderName="";
			
			if (path != null && basePath != null)
			{
				// folderName is the current path with the base path text removed, e.g. base "/m"
				// and path "/m/ward" give "/ward"; Replace removes every occurrence of that text.
				folderName=path?.Path?.Replace(basePath?.Path??"","");
			}
			
			await OfflineProcessFiles(srPatientInfo, srMeasurementInfo, lPatients, path, folderName);
			
			if (path == null || !await path.IsExists())
			{
				return -1;
			}
			
			var dirEntries = await path.GetFolders(null, null);
			
			return -1;
		}
		
		private static async Task<int> OfflineProcessFiles(DTPatientInfo srPatientInfo, DTMeasurementInfo srMeasurementInfo, DSArrayList<IDTPatient> lPatients, IDSStorageFolder path, string folderName)
		{
			if (path == null || !await path.IsExists())
			{
				return -1;
			}
			
			// The scan's own result is not passed on: this method returns 1 once the folder
			// exists, even if listing its files fails.
			await DSAsyncHelper.RunSyncNewThreadAsync<int>(async ()=>{
				
				System.Collections.Generic.IList<IDSStorageFile> filesEntries=null;
				
				try
				{
					// Only .dsf and .bmf files are listed; a listing failure leaves filesEntries
					// null and ends the scan with no patients added.
					filesEntries  = await path.GetFiles(new string[]{"*.dsf", "*.bmf"}, null);
				}
				catch
				{ }
				
				if (filesEntries == null)
				{
					return -1;
				}
				
				for (int i = 0; i < filesEntries.Count; i++)
				{
					IDSStorageFile v_entry=filesEntries[i];
					
					string name=v_entry.Name;
					
					string file_key = v_entry.FullPath;
					
					DTPatientInfo sigPatientInfo=new DTPatientInfo();
					DTMeasurementInfo sigMeasurementInfo=new DTMeasurementInfo();
					
					bool fromCashe = false;
					
					// Cache keys are the file's full path plus ":PatientInfo" or
					// ":MeasurementInfo". A hit needs both entries present; an entry of the wrong
					// type leaves a fresh empty object but still counts as a hit, so the file is
					// not read.
					if (DTFrOpen.FileDataCashe != null)
					{
						if (DTFrOpen.FileDataCashe[file_key + ":PatientInfo"] != null)
						{
							if (DTFrOpen.FileDataCashe[file_key + ":MeasurementInfo"] != null )
							{
								if (DTFrOpen.FileDataCashe[file_key + ":PatientInfo"] is DTPatientInfo)
								{
									sigPatientInfo=(DTPatientInfo)DTFrOpen.FileDataCashe[file_key + ":PatientInfo"];
								}
								
								if (DTFrOpen.FileDataCashe[file_key + ":MeasurementInfo"] is DTMeasurementInfo)
								{
									sigMeasurementInfo=(DTMeasurementInfo)DTFrOpen.FileDataCashe[file_key + ":MeasurementInfo"];
								}
								
								fromCashe = true;
							}
						}
					}
					
					if (!fromCashe)
					{
						try
						{
							// This extension test lowercases the name, unlike the one used when
							// saving.
							if (name.ToLower().IndexOf(".dsf") > 0)
							{
								DTDSFRead dsfRead=new DTDSFRead(v_entry);
								
								if (await dsfRead.OpenStream() != null)
								{
									dsfRead.ReadFirstOtherInfo(sigPatientInfo, sigMeasurementInfo);
									dsfRead.CloseStream();
								}
							}
							else
							{
								if (name.ToLower().IndexOf(".bmf") > 0)
								{
									DTFileRead bmfRead=new DTFileRead(v_entry);
									await bmfRead.ReadBMF_Header(sigPatientInfo, sigMeasurementInfo);
								}
							}
							
							// Headers are cached only when a first name was read, so files without
							// one are parsed again on every scan; read errors are swallowed and
							// the file is still matched with empty info.
							if ((sigPatientInfo.fname??"") != "")
							{
								if (DTFrOpen.FileDataCashe == null) 
									DTFrOpen.FileDataCashe=new DSHashtable();
									
								if (sigPatientInfo != null)
									DTFrOpen.FileDataCashe[file_key + ":PatientInfo"]=sigPatientInfo;
									
								if (sigMeasurementInfo != null)
									DTFrOpen.FileDataCashe[file_key + ":MeasurementInfo"]=sigMeasurementInfo;
							}
							
						}
						catch
						{
						
						}
					}
					
					// With no search patient or a null search name, the name test passes.
					// Otherwise upper-cased names match full to full, search full to file last
					// name, or file full to search last name; e.g. search fname "" and lname "X Y"
					// matches file fname "x", lname "y" through the third test.
					if (srPatientInfo == null || srPatientInfo.fname == null || srPatientInfo.lname == null || 
					    (srPatientInfo.fname.ToUpper() + " " + srPatientInfo.lname.ToUpper()).CompareTo(sigPatientInfo.fname?.ToUpper() + " " + sigPatientInfo.lname?.ToUpper()) == 0 ||
					    (srPatientInfo.fname.ToUpper() + " " + srPatientInfo.lname.ToUpper()).CompareTo(sigPatientInfo.lname?.ToUpper()) == 0 ||
					    (sigPatientInfo.fname?.ToUpper() + " " + sigPatientInfo.lname?.ToUpper()).CompareTo(srPatientInfo.lname.ToUpper()) == 0)
					{
						// Sex, age and test filter only when the search value is above 0.
						if (srPatientInfo == null || srPatientInfo.sex <= 0 || srPatientInfo.sex == sigPatientInfo.sex)
						{
							if (srPatientInfo == null || srPatientInfo.age <= 0 || srPatientInfo.age == sigPatientInfo.age)
							{
								if (srMeasurementInfo == null || srMeasurementInfo.test <= 0 || srMeasurementInfo.test == sigMeasurementInfo.test)
								{
									if (srMeasurementInfo != null && srMeasurementInfo.date != null && srMeasurementInfo.date.Year > 1950 && 
									    srMeasurementInfo.date.Month != sigMeasurementInfo.date?.Month && srMeasurementInfo.date.Year != sigMeasurementInfo.date?.Year)
									{
										continue;
									}
									
									int indexOf = -1;
									
									// A file joins an existing entry when sex, birth year and
									// month, and both names ignoring case all match.
									for (int j = 0; j < lPatients.Count; j++)
									{
										if (lPatients[j] != null && lPatients[j].Sex == sigPatientInfo.sex && lPatients[j].BirthDay?.Year == sigPatientInfo.birhtDate?.Year && lPatients[j].BirthDay?.Month == sigPatientInfo.birhtDate?.Month )
										{
											if (lPatients[j].FirstName?.ToUpper() == sigPatientInfo.fname?.ToUpper())
											{
												if (lPatients[j].LastName?.ToUpper() == sigPatientInfo.lname?.ToUpper())
												{
													if (lPatients[j].Weight <= 0)
														lPatients[j].Weight = sigPatientInfo.weight;
														
													if (lPatients[j].Height <= 0)
														lPatients[j].Height = sigPatientInfo.height;
														
													// The entry gains weight and height only if it lacks
													// them and keeps the latest measurement date; the
													// cast holds because only DTPatientInfo objects are
													// added below.
													if (lPatients[j].LastDateUsed == null ||sigMeasurementInfo.date > lPatients[j].LastDateUsed)
														((DTPatientInfo)lPatients[j]).LastDateUsed=sigMeasurementInfo.date;
														
													indexOf = j;
													break;
												}
											}
										}
									}
									
									// A new patient gets its folder as organization and its
									// measurement date as LastDateUsed, and the file's info object
									// itself is added.
									if (indexOf == -1)
									{
										IDTPatient v_pat=sigPatientInfo;
										
										sigPatientInfo.organization=folderName;
										
										sigPatientInfo.LastDateUsed=sigMeasurementInfo.date;
										
										lPatients.Add(v_pat);
									}
									
									// The scan stops once an added patient pushes the count past
									// 1000, so the list holds at most 1001.
									if (lPatients.Count > 1000)
										break;
								}
							}
						}
					}
					// next file:
				}
				
				return 1;
			});
				
			return 1;
		}
	}
}
