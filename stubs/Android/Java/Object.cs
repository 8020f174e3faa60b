// Stand-in for Java.Lang.Object, the base of every Java-bound type in Xamarin.Android (no JVM behind it).
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object : IJavaObject, IDisposable
	{
		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { }

		/// <summary>
		/// Every object gets the same non-zero handle instead of a JNI reference, and Dispose sets
		/// it to zero.
		/// </summary>
		public IntPtr Handle { get; private set; } = (IntPtr)1;

		public void Dispose()
		{
			Dispose(true);
			Handle = IntPtr.Zero;
		}

		protected virtual void Dispose(bool disposing) { }
	}

	public interface IRunnable : IJavaObject
	{
		void Run();
	}

	public class Runnable : Object, IRunnable
	{
		readonly Action action;
		public Runnable(Action action) { this.action = action; }
		public void Run() => action();
	}
}

namespace Android.Runtime
{
	public interface IJavaObject
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
