// Stand-in for Java.Lang.Object (Xamarin.Android): its int and string conversions (to Java Integer
// and String) and Java's toString and equals.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public partial class Object
	{
		public static implicit operator Object(int value) => new Integer(value);

		public static implicit operator Object(string value) => value == null ? null : new String(value);

		public static explicit operator int(Object value)
		{
			if (value is Number number)
				return number.IntValue();
			throw new InvalidCastException("java.lang.ClassCastException: " + value?.GetType().FullName + " cannot be cast to java.lang.Integer");
		}

		/// <summary>Java's Object.toString: the class name and the hash code in hex.</summary>
		public override string ToString()
		{
			object target = handle != IntPtr.Zero && wrapper ? JNIEnv.Resolve(handle) : this;
			return JNIEnv.ClassOf(target).Name.Replace('/', '.') + "@" + GetHashCode().ToString("x");
		}

		/// <summary>Java's Object.equals: the same object.</summary>
		public virtual bool Equals(Object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override bool Equals(object obj)
		{
			return obj is Object other ? Equals(other) : obj is string text && Equals((Object)text);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
