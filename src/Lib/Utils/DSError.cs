/*
 * Holds an error record of a main code, a second code and a message, with both codes starting at
 * -1. Only assigning the Error property raises ErrorChanged; the constructors, SetError and the
 * other setters change the fields without notice.
 */
using System;


namespace GALRALIX.Lib.Utils {
	public class DSError
	{
		int error = -1;
		String errorString;
		int error1 = -1;

		public DSError()
		{
		}

		public DSError (int er)
		{
			this.error	= er;
		}

		public DSError (int er, int er1)
		{
			this.error1	= er1;
			this.error	= er;
		}

		public DSError (int er, String es)
		{
			this.errorString = es;
			this.error		 = er;
		}

		public DSError (int er, int er1, String es)
		{
			this.errorString	= es;
			this.error1	= er1;
			this.error	= er;
		}

		public void SetError(int er, String es)
		{
			this.errorString	= es;
			this.error			= er;
		}
		public void SetError(int er, int er1, String es)
		{
			this.errorString	= es;
			this.error1			= er1;
			this.error			= er;
		}

		private EventHandler onError;

		public event EventHandler ErrorChanged
		{
			add
			{
				onError += value;
			}
			remove
			{
				onError -= value;
			}
		}

		public virtual void OnErrorChanged(EventArgs e)
		{
			if (onError != null)
				onError(this, e);
		}

		/// <summary>
		/// Listeners on ErrorChanged are told on every assignment here, even when the code stays
		/// the same.
		/// </summary>
		public int Error {
			get { return error; }
			set {
				this.error = value;
				OnErrorChanged(EventArgs.Empty);
			}
		}

		public int Error1 {
			get { return error1; }
			set { this.error1 = value; }
		}

		public String ErrorString {
			get {
				return errorString;
			}
			set {
				this.errorString = value;
			}
		}
	}
}
