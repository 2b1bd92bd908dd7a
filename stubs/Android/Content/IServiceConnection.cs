// Stand-in for Android.Content.IServiceConnection and the Bind flags (Xamarin.Android).
using System;

namespace Android.Content
{
	public partial interface IServiceConnection : Android.Runtime.IJavaObject
	{
		void OnServiceConnected (ComponentName name, Android.OS.IBinder service);
		void OnServiceDisconnected (ComponentName name);
	}

	[Flags]
	public enum Bind
	{
		None = 0,
		AutoCreate = 1,
	}
}
