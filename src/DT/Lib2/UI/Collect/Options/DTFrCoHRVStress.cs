/*
 * Lets the user pick an HRV stress time frame and writes it into the stored options object.
 * SetOptions maps the stored duration in seconds to one of four list positions, and the user may
 * change it in a list of 3, 5, 10 or 15 minutes. GetOptions then writes 180, 300, 600 or 900
 * seconds back into the object that SetOptions stored.
 */
using System;
using System.Threading.Tasks;


using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;






namespace GALRALIX.DT.Lib2.UI.Collect.Options
{
	public class DTFrCoHRVStress : DTFrCoBase
	{



		
		/// <summary>
		/// Chosen list position, 0 to 3; starts at 1, the five-minute entry.
		/// </summary>
		private int durationIndex = 1;

		

		/// <summary>
		/// DTFrCoHRVStress
		/// </summary>

		public DTFrCoHRVStress(IDSContext contx) : base(contx)
		{
		}
		public DTFrCoHRVStress() : base()
		{
		}

		public async override Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
		{
			DSArrayListString items = new DSArrayListString();
			items.Add("3 " + GetText("min."));
			items.Add("5 " + GetText("min."));
			items.Add("10 " + GetText("min."));
			items.Add("15 " + GetText("min."));

			int index = await DSDialogBox.ShowModalAsync(context, items, GetText("Time Frame"));
			if (index < 0)
			{
				DialogResult = DSDialogBoxResult.Cancel;
				return DialogResult;
			}

			durationIndex = index;

			DialogResult = DSDialogBoxResult.OK;
			return DialogResult;
		}



		public async override Task SetOptions(DTDOCollectOptBase opt1)
		{
			opt = opt1;


			// Example: 250 s gives 1 and 650 s gives 2. Durations under 20 s fall through to the
			// second branch and get 1; only NaN reaches the final else.
			if (opt1.duration >= 20.0 && opt1.duration < 210.0) //20 - <210
			{
				durationIndex = 0;
			}
			else if (opt1.duration < 400.0) //210 - <400 = 1
			{
				durationIndex = 1;
			}
			else if (opt1.duration < 700.0) //400 - <700 = 2
			{
				durationIndex = 2;
			}
			else if (opt1.duration >= 700.0) //700+ = 3
			{
				durationIndex = 3;
			}
			else
			{
				durationIndex = 1;
			}
		}
		public async override Task<DTDOCollectOptBase> GetOptions()
		{
			opt.duration = 0;

			if (durationIndex == 0) //3m -20 - 180
			{
				opt.duration = 180.0;
			}
			else if (durationIndex == 1) //5 - 210 - 300
			{
				opt.duration = 300.0;
			}
			else if (durationIndex == 2) //10 - 400 - 600
			{
				opt.duration = 600.0;
			}
			else if (durationIndex == 3) //15 - 700- max
			{
				opt.duration = 900.0;
			}
			else
			{
				opt.duration = 0;
			}

			return opt;
		}






	}





}
