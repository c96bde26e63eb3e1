/*
 * Holds one measurement and the signal selected from it, loads measurements from .dsf or .bmf
 * files, and gives null-safe shortcuts to the measurement's info, patient data and test type.
 * Setting Measurement or opening a file selects the measurement's first signal; only the indexed
 * constructor can pick another. OpenMeasurement returns 1 on success and a negative code on
 * failure, with Error describing the failure.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Results;
using GALRALIX.DT.Lib2.IO.BMF;


namespace GALRALIX.DT.Lib2.Base
{
    public class DTSignalContext : DTMeasurementContext
    {


        protected DTSignal signal = null;
        protected DTMeasurement measurement = null;

		public DTSignalContext(IDSContext c) : base(c){
        }

		public DTSignalContext(IDSContext c, DTMeasurement s, int index = 0) : base(c){
			// An index above 0 selects that signal directly, so index 2 takes measurement[2]. Only
			// emptiness is checked, so the index must be valid for the measurement. An index of 0
			// or below goes through the Measurement setter and selects signal 0.
			if (index > 0) {
                measurement = s;
				if (measurement != null && measurement.GetSize() > 0)
					Signal = measurement[index];
				else
					Signal = null;
        	}
        	else Measurement = s;
        }

        protected override void Dispose(bool disposing)
        {
			if (signal != null) signal = null;
			if (measurement != null) measurement = null;
			base.Dispose(disposing);
        }
        
		public override DTMeasurementContextType GetMeasurementContextType()
        {
            return DTMeasurementContextType.SignalBase;
        }


        /// <summary>
        /// Opens the measurement.
        /// </summary>
        /// <returns>The measurement.</returns>
        /// <param name="file">File.</param>
		public virtual async Task<int> OpenMeasurement(IDSStorageFile file)
        {
            Signal = null;
            try {
				// The extension is found by IndexOf anywhere in the path after its first
				// character, and a null path makes the comparison false. The .dsf test runs first.
				if(file != null && file.FullPath?.IndexOf(".dsf") > 0){
					var dsfr = new GALRALIX.DT.Lib2.IO.BMF.DTDSFRead(file);
					if (await dsfr.OpenStream() == null) {
				        Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
				        return -1;
					}
					int s = dsfr.Read(ref measurement);
					dsfr.CloseStream();
					if (s < 0) {
						Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
						// A negative reader code s is returned as s - 1000, so a read result of -3
						// becomes -1003.
						return s - 1000;
					}
				}
				else if(file != null && file.FullPath?.IndexOf(".bmf") > 0){
					var dtr = new DTFileRead(file);
					measurement = await dtr.ReadBMF();
					if (measurement == null) {
				        Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n");
						return -1000;
					}
				}
				else measurement = null;
				// A path matching neither extension leaves measurement null and ends here with -4,
				// as does a measurement whose first signal is null.
				if (measurement != null && measurement.GetSize() > 0 && measurement[0] != null) {
					Signal = measurement[0];
				} else {
					return -4;
				}
				Error = null;
			} catch (System.IO.FileNotFoundException ex) {
				Error = new DSError(1, 1, GetText("File Not Found") + ".\n"+ ex.ToString());
				return -1;
			} catch (System.IO.FileLoadException ex) {
				Error = new DSError(2, 1, GetText("File cannot be loaded") + ".\n"+ ex.ToString());
				return -2;
			} catch (System.IO.IOException ex) {
				Error = new DSError(3, 1, GetText("IOException") + ".\n"+ ex.ToString());
				return -3;
			}
            return 1;
        }		

        public override void InitContext()
        {
            base.InitContext();
        }

		[System.ComponentModel.Bindable(false)]
		public virtual DTSignal Signal
        {
			get {return signal;}
			set {signal = value;}
        }

		[System.ComponentModel.Bindable(false)]
		public virtual DTMeasurement Measurement
        {
			get {return measurement;}
            set {
				measurement = value;
				if (measurement != null && measurement.GetSize() > 0)
					Signal = measurement[0];
				else
					Signal = null;
            }
        }
        
		public virtual DTMeasurementInfo MeasurementInfo
        {
			get {
				if (Measurement == null) return null;
				return Measurement.measurementinfo;
            }
        }

		public virtual DTPatientInfo PatientInfo
        {
			get {
				if (Measurement == null) return null;
				return Measurement.patientinfo;
            }
        }
		
		public virtual DTTestType TestType
        {
			get {
				if (MeasurementInfo == null) return DTTestType.Unknown;
				return MeasurementInfo.TestType;
            }
        }

		public virtual int Test1
        {
			get {
				if (MeasurementInfo == null) return 0;
				return MeasurementInfo.Test1;
            }
        }
		
		public virtual DTTestType test
        {
			get {
				return TestType;
            }
        }

		public virtual int test1
        {
			get {
				return Test1;
            }
        }
	}
}
