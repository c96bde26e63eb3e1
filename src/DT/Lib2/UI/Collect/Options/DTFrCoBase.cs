/*
 * Base options dialog for a collection step: it keeps the options object given to SetOptions and
 * hands it back from GetOptions. Its ShowModalAsync shows nothing and returns the current
 * DialogResult; the subclasses here override all three methods.
 */
using System.Threading.Tasks;


using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;






namespace GALRALIX.DT.Lib2.UI.Collect.Options
{
	public class DTFrCoBase : DTDialogBox
	{


		

		protected DTDOCollectOptBase opt;



		public DTFrCoBase(IDSContext contx) : base((IDSUIContext)contx)
		{
		}
		public DTFrCoBase() : base()
		{
		}

		public async override Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
		{
			return DialogResult;
		}



		public virtual async Task SetOptions(DTDOCollectOptBase opt1)
		{
			opt = opt1;
		}
		public virtual async Task<DTDOCollectOptBase> GetOptions()
		{
			return opt;
		}



	}





}
