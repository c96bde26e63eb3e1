using System.Net;

namespace GALRALIX.DT.Lib2.AppAccess
{
	public class  MivoNexAccessBase
	{
		//
		// Important
		// This class must be initialized first
		//

		protected IWebProxy globalProxy;

		protected static MivoNexAccessBase mivoNexAccess = null;
		public static long proccessStatus = 1;

		public MivoNexAccessBase ()
		{
		}

		/// <summary>
		/// Returns null until SetDefault has supplied an instance. The status juggling below leaves
		/// proccessStatus unchanged.
		/// </summary>
		public static MivoNexAccessBase GetDefault ()
		{
			if ( mivoNexAccess == null )
			{
				long i = MivoNexAccessBase.proccessStatus;  // unknown value, just for debug/see
				MivoNexAccessBase.proccessStatus = 0;
				MivoNexAccessBase.proccessStatus = i;		  // same as before, just for debug/see
			}
			return mivoNexAccess;
		}

		/// <summary>
		/// Replaces the shared instance for every caller. Passing null clears it.
		/// </summary>
		public static void SetDefault (MivoNexAccessBase aa) { MivoNexAccessBase.mivoNexAccess = aa; }


		[System.ComponentModel.Bindable(false)]
		public IWebProxy GlobalProxy { get { return globalProxy; } set { globalProxy = value; } }

	}
}
