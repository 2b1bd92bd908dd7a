// Stand-in for Android.OS.Parcel, IParcelable, IParcelableCreator and ParcelableWriteFlags (Xamarin.Android).
using System.Collections.Generic;

namespace Android.OS
{
	public sealed partial class Parcel : Java.Lang.Object
	{
		readonly Queue<string> strings = new Queue<string> ();

		public void WriteString (string value) => strings.Enqueue (value);

		public string ReadString () => strings.Count > 0 ? strings.Dequeue () : null;
	}

	public partial interface IParcelable : Android.Runtime.IJavaObject
	{
		int DescribeContents ();
		void WriteToParcel (Parcel dest, ParcelableWriteFlags flags);
	}

	public partial interface IParcelableCreator : Android.Runtime.IJavaObject
	{
		Java.Lang.Object CreateFromParcel (Parcel source);
		Java.Lang.Object[] NewArray (int size);
	}

	public enum ParcelableWriteFlags
	{
		None = 0,
		ReturnValue = 1,
	}
}
