/*
 * Extension methods that recover a more specific context from an IDSContext by type tests, and map
 * a UI context to an Android Context. Each returns null for null input; only the session and
 * Android lookups do more than a direct cast.
 */
namespace GALRALIX.Lib.Ctrl
{
	public static class DSUIContextHelper 
	{

		public static IDSAppContext GetDSAppContext(this IDSContext c)
		{
			if (c == null)
				return null;
			if (c is IDSAppContext)
				return (IDSAppContext)c;

			return null;
		}

		public static IDSUIContext GetDSUIContext(this IDSContext c)
		{
			if (c == null)
				return null;
			if (c is IDSUIContext)
				return (IDSUIContext)c;

			return null;
		}

		/// <summary>
		/// If the object is not itself a session context but is one of the listed controls, pages
		/// or dialogs, its GetDSContext result is tested once; the chain is not followed further.
		/// </summary>
		public static IDSSessionContext GetDSSessionContext(this IDSContext c)
		{
			if (c == null)
				return null;
			if (c is IDSSessionContext)
				return (IDSSessionContext)c;

			if (c is GALRALIX.Lib.Ctrl.DSControl)
			{
				c = ((GALRALIX.Lib.Ctrl.DSControl)c).GetDSContext();
				if (c is IDSSessionContext)
					return (IDSSessionContext)c;
			}
			else if (c is GALRALIX.Lib.Ctrl.DSView)
			{
				c = ((GALRALIX.Lib.Ctrl.DSView)c).GetDSContext();
				if (c is IDSSessionContext)
					return (IDSSessionContext)c;
			}
			else if (c is GALRALIX.Lib.Ctrl.DSPage)
			{
				c = ((GALRALIX.Lib.Ctrl.DSPage)c).GetDSContext();
				if (c is IDSSessionContext)
					return (IDSSessionContext)c;
			}
			else if (c is GALRALIX.Lib.Ctrl.DSPanel)
			{
				c = ((GALRALIX.Lib.Ctrl.DSPanel)c).GetDSContext();
				if (c is IDSSessionContext)
					return (IDSSessionContext)c;
			}
			else if (c is GALRALIX.Lib.Ctrl.DSDialogPage)
			{
				c = ((GALRALIX.Lib.Ctrl.DSDialogPage)c).GetDSContext();
				if (c is IDSSessionContext)
					return (IDSSessionContext)c;
			}
			else if (c is GALRALIX.Lib.Ctrl.DSDialogBox)
			{
				c = ((GALRALIX.Lib.Ctrl.DSDialogBox)c).GetDSContext();
				if (c is IDSSessionContext)
					return (IDSSessionContext)c;
			}

			return null;
		}

		/// <summary>
		/// Tries the object as an Android Context, then a View's or Fragment's Context, then a
		/// wrapper's context; anything else gets the shared default from DSUIContextWrapper, which
		/// is null until one is set.
		/// </summary>
		public static Android.Content.  Context GetAndroidContext(this IDSUIContext d)
		{
			if (d == null)
				return null;

			if (d is Android.Content.Context)
				return (Android.Content.Context)d;

			else if (d is Android.Views.View)
				return ((Android.Views.View)d).Context;

			else if (d is Android.App.Fragment)
				return ((Android.App.Fragment)d).Context;


			else if (d is DSUIContextWrapper)
				return ((DSUIContextWrapper)d).GetAContext();

			return DSUIContextWrapper.GetAContextDefault();
		}
	}
}
