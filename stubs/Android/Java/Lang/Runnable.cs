// Stand-in for Java.Lang.IRunnable and Java.Lang.Runnable (Xamarin.Android).
using System;

namespace Java.Lang
{
	public partial interface IRunnable : Android.Runtime.IJavaObject
	{
		void Run();
	}

	public sealed partial class Runnable : Object, IRunnable
	{
		readonly Action handler;

		public Runnable(Action handler)
		{
			this.handler = handler ?? throw new ArgumentNullException(nameof(handler));
		}

		public void Run() => handler();
	}
}
