/*
 * Empty class with only a parameterless constructor; holds no state.
 */
namespace GALRALIX.DT.Lib2.Pages
{
	public class DTLib2Pages
	{
		public DTLib2Pages ()
		{
		}
	}
}
