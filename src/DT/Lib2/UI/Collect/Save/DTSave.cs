/*
 * Base saver whose virtual methods do no work: SetPersonInfo and Save complete with 1 and
 * GetPatientList returns null, leaving real behaviour to subclasses such as DTSaveOffline.
 * SaveMode is a plain integer that Save implementations read, and SAVE_MODE names its values.
 */
using System;
using System.Threading.Tasks;

using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.UI.Collect.Save
{
	public class DTSave : DTObjectBase
	{
		/// <summary>
		/// Starts as SAVE_MODE.LOCAL; the setter accepts any integer without checking it.
		/// </summary>
		private int saveMode = 1;
		
		public DTSave(IDSUIContext c)
			: base(c)
		{ }
		
		public int SaveMode {
			get{return saveMode;}
			set{ saveMode = value; }
		}

		/// <summary>
		/// SaveMode values: 1 asks the user, 2 saves on its own (COLLECT_AUTO_SAVE), 3 saves on its
		/// own and sends to the server.
		/// </summary>
		public static class SAVE_MODE
		{
			public const int LOCAL = 1;
			public const int AUTO_LOCAL = 2;
			public const int AUTO_LOCAL_SERVER = 3;
		}
		
		public virtual async Task<int> SetPersonInfo(DTMeasurement measurement)
		{
			return await Task.FromResult(1);
		}
		
		public virtual async Task<int> Save(DTMeasurement measurement, DTCollectBase collect, bool doPatientInfo)
		{
			
			return await Task.FromResult(1);
		}
		
		public virtual async Task<DSArrayList<IDTPatient>> GetPatientList(DTPatientInfo srPatientInfo, DTMeasurementInfo srMeasurementInfo)
		{
			
			return null;
		}
		
		
	}
}
