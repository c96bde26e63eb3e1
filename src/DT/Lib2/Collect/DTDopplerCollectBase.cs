using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using System.Threading.Tasks;
namespace GALRALIX.DT.Lib2.Collect
{
	/// <summary>
	/// DTDopplerCollectBase
	/// </summary>
	public class DTDopplerCollectBase : DTCollectBase2
	{

		/// <summary>
		/// DTDopplerCollectBase(IDSContext c)
		/// </summary>
		public DTDopplerCollectBase(IDSContext c) : base(c)
		{
		}

		/// <summary>
		/// DTDopplerCollectBase(IDSContext c,DTHWConnect conn1,DTDOCollectOptBase co)
		/// </summary>
		public DTDopplerCollectBase(IDSContext c, DTHWConnect conn1, DTDOCollectOptBase co) : base(c, conn1, co)
		{

		}

		/// <summary>
		/// DoCollect()
		/// </summary>
		public override async Task<DTHWCollectDeviceArrayList> DoCollect()
		{

			// The base version collects nothing and returns null; Doppler device classes supply
			// the acquisition by overriding it.
			return null;
		}






	}

}
