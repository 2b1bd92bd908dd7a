// Stand-in for Android.Runtime.JNIEnv (Xamarin.Android): a table of handles to the objects Java holds
// (the stand-in's Java-side objects, strings, arrays, classes and C# objects handed to Java), with the
// string and array calls over it. The class and method calls are in JNIEnv.Calls.cs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Android.Runtime
{
	public static partial class JNIEnv
	{
		static readonly object gate = new object ();
		static readonly Dictionary<IntPtr, object> refs = new Dictionary<IntPtr, object> ();
		static readonly ConditionalWeakTable<object, Java.Lang.Object> wrappers = new ConditionalWeakTable<object, Java.Lang.Object> ();
		static long lastHandle = 0x1000;

		/// <summary>A new reference to a Java object; IntPtr.Zero for null.</summary>
		internal static IntPtr NewRef (object value)
		{
			if (value == null)
				return IntPtr.Zero;
			lock (gate) {
				var handle = new IntPtr (++lastHandle);
				refs [handle] = value;
				return handle;
			}
		}

		/// <summary>The Java object a handle refers to; null for IntPtr.Zero.</summary>
		internal static object Resolve (IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			lock (gate)
				if (refs.TryGetValue (handle, out var value))
					return value;
			throw new ArgumentException ("JNI: no object has the handle 0x" + handle.ToString ("x"));
		}

		/// <summary>Gives a C# object handed to Java its handle, once.</summary>
		internal static void AttachPeer (object peer, ref IntPtr handle)
		{
			lock (gate) {
				if (handle != IntPtr.Zero)
					return;
				handle = new IntPtr (++lastHandle);
				refs [handle] = peer;
			}
		}

		/// <summary>Records the C# wrapper of the Java-side object a handle refers to.</summary>
		internal static void AttachWrapper (Java.Lang.Object wrapper, IntPtr handle)
		{
			object target = Resolve (handle);
			if (!ReferenceEquals (target, wrapper))
				wrappers.AddOrUpdate (target, wrapper);
		}

		internal static void DetachWrapper (Java.Lang.Object wrapper, IntPtr handle)
		{
			object target = Resolve (handle);
			if (wrappers.TryGetValue (target, out var known) && ReferenceEquals (known, wrapper))
				wrappers.Remove (target);
			DeleteRef (handle);
		}

		internal static Java.Lang.Object WrapperOf (object target) =>
			target != null && wrappers.TryGetValue (target, out var wrapper) ? wrapper : null;

		static void DeleteRef (IntPtr handle)
		{
			lock (gate)
				refs.Remove (handle);
		}

		/// <summary>Drops the reference a caller handed over with its value.</summary>
		internal static void Release (IntPtr handle, JniHandleOwnership transfer)
		{
			if (transfer != JniHandleOwnership.DoNotTransfer)
				DeleteRef (handle);
		}

		public static IntPtr NewGlobalRef (IntPtr jobject) => NewRef (Resolve (jobject));

		public static void DeleteGlobalRef (IntPtr jobject) => DeleteRef (jobject);

		public static void DeleteLocalRef (IntPtr jobject) => DeleteRef (jobject);

		public static IntPtr NewString (string text) => NewRef (text);

		public static string GetString (IntPtr value, JniHandleOwnership transfer)
		{
			var text = (string) Resolve (value);
			Release (value, transfer);
			return text;
		}

		/// <summary>A new Java array with a copy of the elements (arrays of arrays are copied deep).</summary>
		public static IntPtr NewArray (byte[] array) => NewRef (CopyOf (array, typeof (byte)));

		public static IntPtr NewArray<T> (T[] array) => NewRef (CopyOf (array, typeof (T)));

		/// <summary>A C# copy of a Java array, its elements of element_type.</summary>
		public static Array GetArray (IntPtr array_ptr, JniHandleOwnership transfer, Type element_type)
		{
			var array = (Array) Resolve (array_ptr);
			Release (array_ptr, transfer);
			return CopyOf (array, element_type);
		}

		/// <summary>Writes the C# array's elements back into the Java array.</summary>
		public static void CopyArray (byte[] src, IntPtr dest) => CopyInto (src, (Array) Resolve (dest));

		public static void CopyArray<T> (T[] src, IntPtr dest) => CopyInto (src, (Array) Resolve (dest));

		/// <summary>Reads the Java array's elements into the C# array.</summary>
		public static void CopyArray (IntPtr src, byte[] dest) => CopyInto ((Array) Resolve (src), dest);

		public static void CopyArray<T> (IntPtr src, T[] dest) => CopyInto ((Array) Resolve (src), dest);

		static Array CopyOf (Array source, Type elementType)
		{
			if (source == null)
				return null;
			var copy = Array.CreateInstance (elementType, source.Length);
			for (int i = 0; i < source.Length; i++) {
				object value = source.GetValue (i);
				copy.SetValue (value is Array inner ? CopyOf (inner, inner.GetType ().GetElementType ()) : value, i);
			}
			return copy;
		}

		static void CopyInto (Array source, Array dest)
		{
			if (source == null || dest == null)
				return;
			for (int i = 0; i < Math.Min (source.Length, dest.Length); i++) {
				object value = source.GetValue (i);
				if (value is Array inner && dest.GetValue (i) is Array target && inner.Length == target.Length)
					CopyInto (inner, target);
				else
					dest.SetValue (value is Array array ? CopyOf (array, array.GetType ().GetElementType ()) : value, i);
			}
		}
	}
}
