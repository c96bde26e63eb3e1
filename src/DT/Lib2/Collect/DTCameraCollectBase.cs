using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System.Threading.Tasks;

namespace GALRALIX.DT.Lib2.Collect
{
	/// <summary>
	/// DTCameraCollectBase
	/// </summary>
	public class DTCameraCollectBase : DTCollectBase2
	{

		/// <summary>
		/// DTCameraCollectBase(IDSContext c)
		/// </summary>
		public DTCameraCollectBase(IDSContext c) : base(c)
		{

		}

		/// <summary>
		/// DTCameraCollectBase(IDSContext c,DTHWConnect conn1,DTDOCollectOptBase co)
		/// </summary>
		public DTCameraCollectBase(IDSContext c, DTHWConnect conn1 ,DTDOCollectOptBase co) : base (c, conn1, co)
		{

		}

		/// <summary>
		/// DoCollect()
		/// </summary>
		public override async Task<DTHWCollectDeviceArrayList> DoCollect()
		{

			// The base version collects nothing and returns null; camera device classes override
			// it.
			return null;
		}



		/// <summary>
		/// SetCameraMode(DTCameraCollectDeviceBase device, int record_mode)
		/// </summary>
		public virtual void SetCameraMode(DTCameraCollectDeviceBase device , int record_mode )
		{

		}

		/// <summary>
		/// GetCameraMode(DTCameraCollectDeviceBase device)
		/// </summary>
		public virtual int GetCameraMode(DTCameraCollectDeviceBase device)
		{
			// The base version always reports mode 0, and SetCameraMode stores nothing, so a mode
			// that was set is not read back here.
			int record_mode = 0;
			return record_mode;
		}


	}
}
