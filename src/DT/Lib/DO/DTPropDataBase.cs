/*
 * Holds a fixed table of product, device, test and option flags, plus a few string values, all as
 * private static fields. It exposes them only through two key lookups. GetIntProperty and
 * GetStringProperty compare the key with each field's own name and return that field, so a key
 * must match the name exactly, including case. Unknown keys give 0 or an empty string rather than
 * an error. The one public field, isCertificationMode, is read through IsCertificationMode, which
 * turns every non-positive value into 0.
 */
namespace GALRALIX.DT.Lib.DO
{
    public class DTPropDataBase
    {
        /// <summary>
        /// Returned by GetStringProperty under the keys "LICENSE_CODE1" and "LICENSE_CODE2";
        /// nothing else in this class reads them.
        /// </summary>
        private static string LICENSE_CODE1 = "LICENSE_CODE1_PLACEHOLDER";
        private static string LICENSE_CODE2 = "LICENSE_CODE2_PLACEHOLDER";

        /// <summary>
        /// The integer fields from here down to other3 are returned only through GetIntProperty,
        /// under a key spelled exactly like the field name. Most hold 0 or 1. No method here
        /// assigns them, so their values are fixed by these initializers.
        /// </summary>
        private static int USB_KEY_CHECK = 0;
        private static int USB_KEY_REG = 1;

        /// <summary>
        /// These four flags are served under their own names; this class attaches no behavior to
        /// them beyond returning the value.
        /// </summary>
        private static int CLOUD_ONLINE_MODE = 1;
        private static int ONLINEOFFLINE_ENABLED = 0;
        private static int PROPDATA_ENABLED = 1;
        private static int PROPDATA_USER_ENABLED = 1;


        /// <summary>
        /// PRODUCT_TYPE is reachable under two keys, "PRODUCT_TYPE" and "PRODUCT_CODE1". There is
        /// no field named PRODUCT_CODE1, so both keys return 2.
        /// </summary>
        private static int PRODUCT_CODE = 10;
        private static int PRODUCT_TYPE = 2;
        private static int PRODUCT_CODE2 = 1;
        private static int OPT_COUNTRY_REGION = 0;

        private static int Device_Bluetooth_HR = 1;
        private static int Device_Mega_ECG = 1;
        private static int Device_External = 0;

        /// <summary>
        /// Empty by default, so GetStringProperty("MSAppCenterAppID") returns "", the same result
        /// an unknown key gives; callers cannot tell the two apart.
        /// </summary>
        private static string MSAppCenterAppID = "";

        /// <summary>
        /// Each Device_ field has its own branch in GetIntProperty. A stored 0 there looks the same
        /// to callers as a key that has no branch at all.
        /// </summary>
        private static int Device_HW1 = 0;
        private static int Device_HW2 = 0;
        private static int	Device_HW4 = 1;

        private static int Device_HW9A = 0;
        private static int	Device_HW9E =0;	
        private static int Device_HW9S2 = 0;
        private static int Device_HW9S3 = 0;
        private static int	Device_HW9N = 0;

        private static int Device_HW3 = 0;
        private static int	Device_HW5 = 0;
        private static int Device_HW6 = 0;
        private static int	Device_HW6E = 0;
        private static int	Device_HW6C = 1;
        private static int	Device_HW6D = 1;
        private static int	Device_HW7 = 1;
        private static int	Device_HW8 = 0;        
        private static int	Device_HW10 = 1;
        private static int Device_ServerDB = 1;
        private static int Device_ServerQSocket = 1;


        /// <summary>
        /// Each TEST_ field from here to TEST_OTHER has a branch in GetIntProperty, though the
        /// branches are not in declaration order. A new field needs a new branch as well, or its
        /// key silently reads 0.
        /// </summary>
        private static int TEST_HRVStressTest = 1;
        private static int TEST_VitalityTest = 1;

        private static int TEST_ANS = 1;
        private static int TEST_ANS_SHORT = 1;
        private static int TEST_PWV = 1;
        private static int TEST_ArterialVascular = 1;
        private static int TEST_ArterialVascular_Advance = 1;
        private static int TEST_HRVHealthRisk = 1;
        private static int TEST_CoronaryRespiratoryResponse = 1;

        private static int TEST_DETAIL = 1;
        private static int TEST_VitalSign = 1;
        private static int TEST_TREND = 1;

        private static int TEST_HRVCustomTest = 1;
        private static int TEST_HRVCustomTest_Edit = 1;
        private static int TEST_HRVBiofeedback = 1;

        private static int TEST_TrainingAssessment = 1;
        private static int TEST_PhysicalActivity = 1;
        private static int TEST_ExerciseReserve = 1;

        /// <summary>
        /// Of the nine fields from TEST_METABOLIC to TEST_ECG, only TEST_METABOLIC is 1. The other
        /// eight return 0, just as an unknown key would.
        /// </summary>
        private static int TEST_METABOLIC = 1;
        private static int TEST_NeuroMuscular = 0;		
        private static int TEST_NeuroFeedbacks = 0;		
        private static int TEST_Spirometer = 0;			
        private static int TEST_BodyReaction = 0;			
        private static int TEST_VO2MAX = 0;				
        private static int TEST_BodyComposition = 0;		
        private static int TEST_NeuroReaction = 0;			
        private static int TEST_ECG = 0;				

        private static int TEST_BLOOD_PRESSURE = 1;		
        private static int TEST_DOPPLER = 1;				
        private static int TEST_BioImpedance = 1;	
        private static int TEST_Sudomotor = 1;	
        private static int TEST_QSART = 1;
        private static int TEST_RemoteSessionTest = 1;

        private static int TEST_EEG = 1;
        private static int TEST_SLEEP = 1;

        private static int TEST_QUESTIONNAIRE = 1;
        private static int TEST_OTHER = 0;

        

        /// <summary>
        /// The OPT_ integer fields are read the same way. OPT_COUNTRY_REGION is declared with the
        /// product values but is looked up under its own name like the rest.
        /// </summary>
        private static int OPT_APP_ACCESS = 1;
        private static int OPT_LOCAL_USER_SETTINGS = 0;

        private static int OPT_PATIENT_DATA_SEND = 1;
        private static int OPT_PATIENT_DATA_SEND_FULL = 0;

        /// <summary>
        /// Of the options declared from here to OPT_COLLECT, only OPT_DOCTOR_COMMENTS,
        /// OPT_ResultsReview and OPT_COLLECT are 1; the rest are 0.
        /// </summary>
        private static int OPT_OFFLINE_STATISTICS = 0;
        private static int OPT_DEMO_ONLY = 0;
        private static int OPT_PRINT_REPORT_TYPE = 0;
        private static int OPT_DOCTOR_COMMENTS = 1;
        private static int OPT_CHECK_IF_CLIENTCODE_ACTIVE = 0;
        private static int OPT_EXPORT_DATA = 0;
        private static int OPT_IMPORT_DATA = 0;
        private static int OPT_LOG = 0;
        private static int OPT_EWS = 0;
        private static int OPT_ResultsReview = 1;
        private static int OPT_COLLECT = 1;

        /// <summary>
        /// A string, so it is read through GetStringProperty; asking GetIntProperty for
        /// "OPT_UserGroups" returns 0.
        /// </summary>
        private static string OPT_UserGroups = "";
        /// <summary>
        /// other to other3 are ints read by GetIntProperty, and other4 to other7 are strings read
        /// by GetStringProperty. Asking the wrong method for one of them returns its default, 0 or
        /// "".
        /// </summary>
        private static int other = 0;		
        private static int other1 = 0;
        private static int other2 = 0;
        private static int other3 = 0;
        private static string other4 = "";	
        private static string other5 = "";	
        private static string other6 = "";	
        private static string other7 = "";	

        /// <summary>
        /// The only public and writable field. It starts at -1, and IsCertificationMode reports 0
        /// until something stores a positive number here.
        /// </summary>
        public static int isCertificationMode = -1;

        /// <summary>
        /// Walks one if/else chain comparing key with ==, an ordinal, case-sensitive match, and the
        /// first equal literal wins. Example: "TEST_ECG" returns 0, "TEST_EEG" returns 1, and
        /// "test_eeg" matches nothing and returns 0. A null key equals none of the literals and
        /// also returns 0.
        /// </summary>
        public static int GetIntProperty(string key)
        {
            // Result for any key that has no branch below.
            int retValue = 0;

            // The chain is linear, so keys near the end take more comparisons. "UNITS", the last
            // branch, has no backing field and always yields 0.
            if (key == "USB_KEY_CHECK") { retValue = DTPropDataBase.USB_KEY_CHECK; }
            else if (key == "USB_KEY_REG") { retValue = DTPropDataBase.USB_KEY_REG; }

            else if (key == "CLOUD_ONLINE_MODE") { retValue = DTPropDataBase.CLOUD_ONLINE_MODE; }
            else if (key == "ONLINEOFFLINE_ENABLED") { retValue = DTPropDataBase.ONLINEOFFLINE_ENABLED; }
            else if (key == "PROPDATA_ENABLED") { retValue = DTPropDataBase.PROPDATA_ENABLED; }
            else if (key == "PROPDATA_USER_ENABLED") { retValue = DTPropDataBase.PROPDATA_USER_ENABLED; }

            else if (key == "PRODUCT_CODE") { retValue = DTPropDataBase.PRODUCT_CODE; }
            else if (key == "PRODUCT_CODE1") { retValue = DTPropDataBase.PRODUCT_TYPE; }
            else if (key == "PRODUCT_TYPE") { retValue = DTPropDataBase.PRODUCT_TYPE; }
            else if (key == "PRODUCT_CODE2") { retValue = DTPropDataBase.PRODUCT_CODE2; }

            else if (key == "Device_Mega_ECG") { retValue = DTPropDataBase.Device_Mega_ECG; }
            else if (key == "Device_Bluetooth_HR") { retValue = DTPropDataBase.Device_Bluetooth_HR; }
            else if (key == "Device_External") { retValue = DTPropDataBase.Device_External; }

            else if (key == "Device_HW1") { retValue = DTPropDataBase.Device_HW1; }
            else if (key == "Device_HW2") { retValue = DTPropDataBase.Device_HW2; }
            else if (key == "Device_HW4") { retValue = DTPropDataBase.Device_HW4; }

            else if (key == "Device_HW9A") { retValue = DTPropDataBase.Device_HW9A; }
            else if (key == "Device_HW9E") { retValue = DTPropDataBase.Device_HW9E; }
            else if (key == "Device_HW9S2") { retValue = DTPropDataBase.Device_HW9S2; }
            else if (key == "Device_HW9S3") { retValue = DTPropDataBase.Device_HW9S3; }
            else if (key == "Device_HW9N") { retValue = DTPropDataBase.Device_HW9N; }

            else if (key == "Device_HW3") { retValue = DTPropDataBase.Device_HW3; }
            else if (key == "Device_HW5") { retValue = DTPropDataBase.Device_HW5; }
            else if (key == "Device_HW6") { retValue = DTPropDataBase.Device_HW6; }
            else if (key == "Device_HW6E") { retValue = DTPropDataBase.Device_HW6E; }
            else if (key == "Device_HW6C") { retValue = DTPropDataBase.Device_HW6C; }
            else if (key == "Device_HW6D") { retValue = DTPropDataBase.Device_HW6D; }
            else if (key == "Device_HW7") { retValue = DTPropDataBase.Device_HW7; }
            else if (key == "Device_HW8") { retValue = DTPropDataBase.Device_HW8; }
            else if (key == "Device_HW10") { retValue = DTPropDataBase.Device_HW10; }
            else if (key == "Device_ServerDB") { retValue = DTPropDataBase.Device_ServerDB; }
            else if (key == "Device_ServerQSocket") { retValue = DTPropDataBase.Device_ServerQSocket; }

            else if (key == "TEST_HRVStressTest") { retValue = DTPropDataBase.TEST_HRVStressTest; }
            else if (key == "TEST_VitalityTest") { retValue = DTPropDataBase.TEST_VitalityTest; }

            else if (key == "TEST_ANS") { retValue = DTPropDataBase.TEST_ANS; }
            else if (key == "TEST_ANS_SHORT") { retValue = DTPropDataBase.TEST_ANS_SHORT; } 
            else if (key == "TEST_PWV") { retValue = DTPropDataBase.TEST_PWV; }
            else if (key == "TEST_ArterialVascular") { retValue = DTPropDataBase.TEST_ArterialVascular; }
            else if (key == "TEST_ArterialVascular_Advance") { retValue = DTPropDataBase.TEST_ArterialVascular_Advance; }
            else if (key == "TEST_HRVHealthRisk") { retValue = DTPropDataBase.TEST_HRVHealthRisk; }
            else if (key == "TEST_HRVCustomTest") { retValue = DTPropDataBase.TEST_HRVCustomTest; }
            else if (key == "TEST_HRVCustomTest_Edit") { retValue = DTPropDataBase.TEST_HRVCustomTest_Edit; }
            else if (key == "TEST_PhysicalActivity") { retValue = DTPropDataBase.TEST_PhysicalActivity; }

            else if (key == "TEST_NeuroFeedbacks") { retValue = DTPropDataBase.TEST_NeuroFeedbacks; } 

            else if (key == "TEST_TREND") { retValue = DTPropDataBase.TEST_TREND; } 
          
            else if (key == "TEST_OTHER") { retValue = DTPropDataBase.TEST_OTHER; }
            else if (key == "TEST_DETAIL") { retValue = DTPropDataBase.TEST_DETAIL; }
            else if (key == "TEST_VitalSign") { retValue = DTPropDataBase.TEST_VitalSign; }

            else if (key == "TEST_HRVBiofeedback") { retValue = DTPropDataBase.TEST_HRVBiofeedback; }			
            else if (key == "TEST_TrainingAssessment") { retValue = DTPropDataBase.TEST_TrainingAssessment; }			
            else if (key == "TEST_ExerciseReserve") { retValue = DTPropDataBase.TEST_ExerciseReserve; }	

            else if (key == "TEST_NeuroMuscular") { retValue = DTPropDataBase.TEST_NeuroMuscular; }
            else if (key == "TEST_Spirometer") { retValue = DTPropDataBase.TEST_Spirometer; } 
            else if (key == "TEST_METABOLIC") { retValue = DTPropDataBase.TEST_METABOLIC; }							
            else if (key == "TEST_CoronaryRespiratoryResponse") { retValue = DTPropDataBase.TEST_CoronaryRespiratoryResponse; }							
            else if (key == "TEST_BodyReaction") { retValue = DTPropDataBase.TEST_BodyReaction; }				
            else if (key == "TEST_VO2MAX") { retValue = DTPropDataBase.TEST_VO2MAX; }						
            else if (key == "TEST_BodyComposition") { retValue = DTPropDataBase.TEST_BodyComposition; }		
            else if (key == "TEST_NeuroReaction") { retValue = DTPropDataBase.TEST_NeuroReaction; }			
            else if (key == "TEST_ECG") { retValue = DTPropDataBase.TEST_ECG; }

            else if (key == "TEST_BLOOD_PRESSURE") { retValue = DTPropDataBase.TEST_BLOOD_PRESSURE; }
            else if (key == "TEST_DOPPLER") { retValue = DTPropDataBase.TEST_DOPPLER; }
            else if (key == "TEST_BioImpedance") { retValue = DTPropDataBase.TEST_BioImpedance; }
            else if (key == "TEST_Sudomotor") { retValue = DTPropDataBase.TEST_Sudomotor; }
            else if (key == "TEST_QSART") { retValue = DTPropDataBase.TEST_QSART; }
            else if (key == "TEST_RemoteSessionTest") { retValue = DTPropDataBase.TEST_RemoteSessionTest; }

            else if (key == "TEST_EEG") { retValue = DTPropDataBase.TEST_EEG; }
            else if (key == "TEST_SLEEP") { retValue = DTPropDataBase.TEST_SLEEP; }
            else if (key == "TEST_QUESTIONNAIRE") { retValue = DTPropDataBase.TEST_QUESTIONNAIRE; }

            else if (key == "OPT_PATIENT_DATA_SEND") { retValue = DTPropDataBase.OPT_PATIENT_DATA_SEND; }
            else if (key == "OPT_PATIENT_DATA_SEND_FULL") { retValue = DTPropDataBase.OPT_PATIENT_DATA_SEND_FULL; }
            else if (key == "OPT_APP_ACCESS") { retValue = DTPropDataBase.OPT_APP_ACCESS; }
            else if (key == "OPT_LOCAL_USER_SETTINGS") { retValue = DTPropDataBase.OPT_LOCAL_USER_SETTINGS; }
            else if (key == "OPT_OFFLINE_STATISTICS") { retValue = DTPropDataBase.OPT_OFFLINE_STATISTICS; }
            else if (key == "OPT_DEMO_ONLY") { retValue = DTPropDataBase.OPT_DEMO_ONLY; }
            else if (key == "OPT_PRINT_REPORT_TYPE") { retValue = DTPropDataBase.OPT_PRINT_REPORT_TYPE; }
            else if (key == "OPT_COUNTRY_REGION") { retValue = DTPropDataBase.OPT_COUNTRY_REGION; }
            else if (key == "OPT_DOCTOR_COMMENTS") { retValue = DTPropDataBase.OPT_DOCTOR_COMMENTS; }
            else if (key == "OPT_CHECK_IF_CLIENTCODE_ACTIVE") { retValue = DTPropDataBase.OPT_CHECK_IF_CLIENTCODE_ACTIVE; }
            else if (key == "OPT_EXPORT_DATA") { retValue = DTPropDataBase.OPT_EXPORT_DATA; }
            else if (key == "OPT_IMPORT_DATA") { retValue = DTPropDataBase.OPT_IMPORT_DATA; }
            else if (key == "OPT_LOG") { retValue = DTPropDataBase.OPT_LOG; }
            else if (key == "OPT_EWS") { retValue = DTPropDataBase.OPT_EWS; }

            else if (key == "OPT_ResultsReview") { retValue = DTPropDataBase.OPT_ResultsReview; }
            else if (key == "OPT_COLLECT") { retValue = DTPropDataBase.OPT_COLLECT; }

            else if (key == "other") { retValue = DTPropDataBase.other; }			
            else if (key == "other1") { retValue = DTPropDataBase.other1; }
            else if (key == "other2") { retValue = DTPropDataBase.other2; }			
            else if (key == "other3") { retValue = DTPropDataBase.other3; }

            else if (key == "UNITS") { retValue = 0; }

            return retValue;
        }

        /// <summary>
        /// Uses the same exact-match scheme as GetIntProperty for the string fields. Unknown or
        /// null keys return "", and the result is never null, because every field read here keeps
        /// its non-null initializer.
        /// </summary>
        public static string GetStringProperty(string key)
        {
            string retValue = "";

            if (key == "LICENSE_CODE1") { retValue = DTPropDataBase.LICENSE_CODE1; }
            else if (key == "LICENSE_CODE2") { retValue = DTPropDataBase.LICENSE_CODE2; }				
            else if (key == "OPT_UserGroups") { retValue = DTPropDataBase.OPT_UserGroups; }

            else if (key == "MSAppCenterAppID") { retValue = DTPropDataBase.MSAppCenterAppID; }

            else if (key == "other4") { retValue = DTPropDataBase.other4; }
            else if (key == "other5") { retValue = DTPropDataBase.other5; }			
            else if (key == "other6") { retValue = DTPropDataBase.other6; }
            else if (key == "other7") { retValue = DTPropDataBase.other7; }

            return retValue;
        }

        /// <summary>
        /// Returns isCertificationMode only when it is above 0; -1, 0 and any other negative value
        /// all give 0. Example: after isCertificationMode = 3 this returns 3, and after
        /// isCertificationMode = -5 it returns 0.
        /// </summary>
        public static int IsCertificationMode()
        {
            if (DTPropDataBase.isCertificationMode > 0)
            {
                return DTPropDataBase.isCertificationMode;
            }
            return 0;
        }
    }
}
