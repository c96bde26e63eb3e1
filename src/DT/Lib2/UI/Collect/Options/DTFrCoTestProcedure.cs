/*
 * Lets the user pick a custom test procedure from the online database and stores it in the collect
 * options. ShowModalAsync checks a permission, loads the procedures with caching turned on, and
 * lists only those that have steps. It then maps the chosen list position back to a procedure by
 * repeating the same filter. GetOptions writes that procedure's ID, the object itself and its XML
 * into the options object stored by SetOptions.
 */
using System;
using System.Threading.Tasks;


using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Collect;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.DB;







namespace GALRALIX.DT.Lib2.UI.Collect.Options
{
	public class DTFrCoTestProcedure : DTFrCoBase
	{


		

		private DSArrayList test_procedures;
		private DTDBTestProcedure test_procedure;
		
		/// <summary>
		/// DTFrCoTestProcedure
		/// </summary>

		public DTFrCoTestProcedure(IDSContext contx) : base(contx)
		{
		}
		public DTFrCoTestProcedure() : base()
		{
		}




		public async override Task<DSDialogBoxResult> ShowModalAsync(IDSUIContext context)
		{
			DTDBDataAccess dataAccess = GetAppContext().GetOnlineDataAccess();

			// Without the custom-test permission the dialog closes at once as cancelled.
			if (CheckPermission(DTUG.NM_HRV_84_HRVCustomTest, 0) <= 0)
			{
				ButtonCancelClick(null, null);
				return DSDialogBoxResult.Cancel;
			}

			dataAccess.EnableCaching = true;
			test_procedures = await dataAccess.GetTestProcedures(0, 3, 0, 1, 0, 0, 0);
			dataAccess.EnableCaching = false;

			// Error values 1 and 102 do not stop the dialog; any other positive error cancels it.
			if ((dataAccess.Error > 0) && (dataAccess.Error != 102) && (dataAccess.Error != 1))
			{
				ButtonCancelClick(null, null);
				return DSDialogBoxResult.Cancel;
			}


			DSArrayListString items = new DSArrayListString();
			int k = 0;

			if ((test_procedures != null) && (test_procedures.Count > 0))
			{
				for (int i = 0; i < test_procedures.Count; i++)
				{
					if ((test_procedures[i] != null) && (((DTDBTestProcedure)test_procedures[i]).Steps != null) && (((DTDBTestProcedure)test_procedures[i]).Steps.Count > 0))
					{
						items.Add(((DTDBTestProcedure)test_procedures[i]).Name);
						k++;
					}
				}
			}

			// When no procedure has steps, no list is shown and the dialog cancels.
			if (k <= 0)
			{
				ButtonCancelClick(null, null);
				return DSDialogBoxResult.Cancel;
			}



			int index = await DSDialogBox.ShowModalAsync(context, items, GetText("Test Type"));
			if (index < 0)
			{
				DialogResult = DSDialogBoxResult.Cancel;
				return DialogResult;
			}


			


			// The list holds only procedures with steps, so the chosen position is counted again
			// over the same filter. Example: if the second procedure has no steps, position 1
			// means the third procedure.
			int index1 = index; 
			k = 0;
			if ((test_procedures != null) && (test_procedures.Count > 0))
			{
				for (int i = 0; i < test_procedures.Count; i++)
				{
					if ((test_procedures[i] != null) && (((DTDBTestProcedure)test_procedures[i]).Steps != null) && (((DTDBTestProcedure)test_procedures[i]).Steps.Count > 0))
					{
						if(k == index1)
						{
							test_procedure = ((DTDBTestProcedure)test_procedures[i]);
						}
						k++;
					}
				}
			}

			DialogResult = DSDialogBoxResult.OK;
			return DialogResult;
		}



		public async override Task SetOptions(DTDOCollectOptBase opt1)
		{
			opt = opt1;

			// Clears any earlier choice, so GetOptions returns the options unchanged until a
			// procedure is picked.
			test_procedure = null;
		}
		public async override Task<DTDOCollectOptBase> GetOptions()
		{
			DTDBDataAccess dataAccess = GetAppContext().GetOnlineDataAccess();

			// Only a procedure with a positive ID is written; otherwise the options are returned
			// as they were set.
			if (test_procedure != null && test_procedure.ID > 0)
			{
				opt.test1 = (int)test_procedure.ID;
				opt.o = test_procedure;

				if (opt.param == null)
				{
					opt.param = new DSHashtable();
				}
				if (dataAccess != null)
				{
					opt.param["testprocedure"] = dataAccess.GetXMLByTestProcedure(test_procedure, 0, 3);
				}
			}

			return opt;
		}






	}





}
