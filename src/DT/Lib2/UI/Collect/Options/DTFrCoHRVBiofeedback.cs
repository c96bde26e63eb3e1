/*
 * Lets the user pick a biofeedback difficulty and copies it into the options object given to
 * SetOptions. The list shows High, Medium and Easy, which are stored as test1 values 3, 2 and 1.
 */
using System;
using System.Threading.Tasks;


using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;







namespace GALRALIX.DT.Lib2.UI.Collect.Options
{
	public class DTFrCoHRVBiofeedback : DTFrCoBase
	{



		

		/// <summary>
		/// Difficulty value from 1 (Easy) to 3 (High); list positions run the other way, so
		/// position 0 gives 3.
		/// </summary>
		private int test1 = 1;

		

		/// <summary>
		/// DTFrCoHRVBiofeedback
		/// </summary>

		public DTFrCoHRVBiofeedback(IDSContext contx) : base(contx)
		{
		}
		public DTFrCoHRVBiofeedback() : base()
		{
		}

		public async override Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
		{
			DSArrayListString items = new DSArrayListString();
			items.Add(GetText("High"));
			items.Add(GetText("Medium"));
			items.Add(GetText("Easy"));

			int index = await DSDialogBox.ShowModalAsync(context, items, GetText("Level of Difficulty"));
			if (index < 0)
			{
				DialogResult = DSDialogBoxResult.Cancel;
				return DialogResult;
			}

			if (index == 0)
			{
				test1 = 3;
			}
			if (index == 1)
			{
				test1 = 2;
			}
			if (index == 2)
			{
				test1 = 1;
			}

			DialogResult = DSDialogBoxResult.OK;
			return DialogResult;
		}



		public async override Task SetOptions(DTDOCollectOptBase opt1)
		{
			opt = opt1;
			test1 = opt1.test1;

			// Clamps the stored value into 1..3, so a stored 0 becomes 1 and a stored 5 becomes 3.
			if (test1 < 1)
				test1 = 1;
			if (test1 > 3)
				test1 = 3;
		}
		public async override Task<DTDOCollectOptBase> GetOptions()
		{
			opt.test1 = test1;

			return opt;
		}

	}





}
