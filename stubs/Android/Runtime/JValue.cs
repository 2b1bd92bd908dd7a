// Stand-in for Android.Runtime.JValue (Xamarin.Android): one argument of a JNI call.
using System;

namespace Android.Runtime
{
	public partial struct JValue
	{
		/// <summary>
		/// Fields don't overlap here, unlike Xamarin.Android, whose JValue lays them all at one
		/// offset.
		/// </summary>
		internal bool z;
		internal sbyte b;
		internal char c;
		internal short s;
		internal int i;
		internal long j;
		internal float f;
		internal double d;
		internal IntPtr l;

		public JValue (bool value) : this () { z = value; }
		public JValue (sbyte value) : this () { b = value; }
		public JValue (char value) : this () { c = value; }
		public JValue (short value) : this () { s = value; }
		public JValue (int value) : this () { i = value; }
		public JValue (long value) : this () { j = value; }
		public JValue (float value) : this () { f = value; }
		public JValue (double value) : this () { d = value; }
		public JValue (IntPtr value) : this () { l = value; }
		public JValue (IJavaObject value) : this () { l = value == null ? IntPtr.Zero : value.Handle; }
	}
}
