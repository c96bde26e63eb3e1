// Stand-in for Android.Runtime of Mono.Android: JNI handle ownership, the unhandled-exception event,
// the enum attribute of generated bindings and the resource id manager (ids here are the constants
// of the Resource class, so there is nothing to update).
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute { }

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) { Exception = e; }

		public Exception Exception { get; }

		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Called by the host when an exception reaches the main loop, as Android does.
		/// Returns whether a handler marked it handled.</summary>
		public static bool RaiseUnhandledException(Exception e)
		{
			var args = new RaiseThrowableEventArgs(e);
			UnhandledExceptionRaiser?.Invoke(null, args);
			return args.Handled;
		}
	}

	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}
}
