/*
 * Adapts Android contexts, views, fragments and Forms elements to IDSContext. Android inputs set
 * both this wrapper's context and a static default shared by all wrappers; other objects are kept
 * as a container, and GetAContext then falls back to that default.
 */
namespace GALRALIX.Lib.Ctrl
{
	public class DSUIContextWrapper : IDSContext 
	{
		static public Android.Content.Context aContextDefault;

		public static Android.App.Activity CurrentActivity;
		private Android.Content.Context aContext;
		public static Android.Content.Context GetAContextDefault()
		{
			return aContextDefault;
		}

		public Android.Content.Context GetAContext()
		{
			if (aContext == null)
				return aContextDefault;
			return aContext;
		}

		/// <summary>
		/// Overwrites the shared default as well, so the most recently set context becomes the
		/// fallback for every wrapper.
		/// </summary>
		public void SetAContext(Android.Content.Context c)
		{
			DSUIContextWrapper.aContextDefault = c;
			this.aContext = c;
		}

		public DSUIContextWrapper() { }

		public DSUIContextWrapper(Android.Content.Context c) {
			SetAContext(c);
		}

		public DSUIContextWrapper(object c)
		{
			SetContainer(c);
		}


		private object components;

		public void SetContainer(object c) {
			components = c;
		}

		public object GetContainer() {
			return components;
		}

		public void AddComponent(object o) {
		}

		public static DSUIContextWrapper From(Android.Content.Context d) {
			return new DSUIContextWrapper(d);
		}

		static public implicit operator DSUIContextWrapper(Android.Content.Context d) {
			return d == null ? null : From(d);
		}

		/// <summary>
		/// A null view yields a null Context, which is stored and also clears the shared default;
		/// the implicit conversion below returns null instead.
		/// </summary>
		public static DSUIContextWrapper From(Android.Views.View d) {
			return new DSUIContextWrapper(d?.Context);
		}

		static public implicit operator DSUIContextWrapper(Android.Views.View d) {
			return d == null ? null : From(d);
		}

		public static DSUIContextWrapper From(Android.App.Fragment d) {
			return new DSUIContextWrapper(d?.Context);
		}

		static public implicit operator DSUIContextWrapper(Android.App.Fragment d) {
			return d == null ? null : From(d);
		}

		public static DSUIContextWrapper From(Xamarin.Forms.Element d) {
			return new DSUIContextWrapper(d);
		}

		static public implicit operator DSUIContextWrapper(Xamarin.Forms.Element d) {
			return d == null ? null : From(d);
		}

		/// <summary>
		/// These pass this wrapper to DSUIContextHelper, so they return it only when its runtime
		/// type also implements the requested interface, and null otherwise.
		/// </summary>
		public IDSUIContext GetDSUIContext() {
			return DSUIContextHelper.GetDSUIContext(this);
		}

		public IDSSessionContext GetDSSessionContext() {
			return DSUIContextHelper.GetDSSessionContext(this);
		}

		public IDSAppContext GetDSAppContext() {
			return DSUIContextHelper.GetDSAppContext(this);
		}




	}
}
