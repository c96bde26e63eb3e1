/*
 * Empty class with only a parameterless constructor and no members.
 */
namespace GALRALIX.DT.Lib2.UI.Collect.PersonInfo
{
	public class DTLib2PersonInfo
	{



		
		/// <summary>
		/// DTLib2PersonInfo
		/// </summary>
		public DTLib2PersonInfo()
		{
		}


		
	}





}
