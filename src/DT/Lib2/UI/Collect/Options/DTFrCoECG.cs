/*
 * Lets the user pick an ECG time frame and writes it into the stored options object. SetOptions
 * maps the stored duration in seconds to one of four list positions, and ShowModalAsync lets the
 * user change that position. GetOptions then writes 30, 60, 300 or 900 seconds back. SetOptions
 * must run before GetOptions, because GetOptions writes into the object that SetOptions stored.
 */
using System;
using System.Threading.Tasks;


using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;







namespace GALRALIX.DT.Lib2.UI.Collect.Options
{
	public class DTFrCoECG : DTFrCoBase
	{


		

		/// <summary>
		/// Chosen list position, 0 to 3; starts at 1, the one-minute entry.
		/// </summary>
		private int durationIndex = 1;



		public DTFrCoECG(IDSContext contx) : base(contx)
		{
		}
		public DTFrCoECG() : base()
		{
		}

		public async override Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
		{
			DSArrayListString items = new DSArrayListString();
			items.Add("30 " + GetText("sec."));
			items.Add("1 " + GetText("min."));
			items.Add("5 " + GetText("min."));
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

			// Example: 45 s gives 0, 90 s gives 1 and 200 s gives 2. Durations under 20 s fall
			// through to the second branch and get 1; only NaN reaches the final else.
			if (opt1.duration >= 20.0 && opt1.duration < 50.0) //20 - <50
			{
				durationIndex = 0;
			}
			else if (opt1.duration < 120.0) //50 - <120 = 1
			{
				durationIndex = 1;
			}
			else if (opt1.duration < 400.0) //120 - <400 = 2
			{
				durationIndex = 2;
			}
			else if (opt1.duration >= 400.0) //400+ = 3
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

			if (durationIndex == 0) //30s -20 - 30
			{
				opt.duration = 30.0;
			}
			else if (durationIndex == 1) //1- 50 - 60
			{
				opt.duration = 60.0;
			}
			else if (durationIndex == 2) //5-120 - 300
			{
				opt.duration = 300.0;
			}
			else if (durationIndex == 3) //15 - 400 - 900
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
