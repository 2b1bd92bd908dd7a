// Part of the Android stand-in: the Java side of its JNI. A Java class that a stand-in library (e.g.
// stubs/ComObbetecAndroidBle for com.obbetec.android.ble) writes in C#, found by JNIEnv.FindClass by
// its JNI name, with its constructors ("<init>") and methods by name and JNI signature.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
	public partial class JavaClass
	{
		readonly Func<object> newInstance;
		readonly HashSet<string> names = new HashSet<string> { "java/lang/Object" };
		readonly Dictionary<string, Func<object, object[], object>> methods = new Dictionary<string, Func<object, object[], object>> ();

		/// <param name="name">JNI name, e.g. "com/obbetec/android/ble/PivotalTrackerIdentifier".</param>
		/// <param name="newInstance">makes an instance (its "<init>" runs next); null for an interface.</param>
		/// <param name="supertypes">JNI names of the interfaces and classes it implements or extends.</param>
		public JavaClass (string name, Func<object> newInstance, params string[] supertypes)
		{
			Name = name;
			this.newInstance = newInstance;
			names.Add (name);
			names.UnionWith (supertypes);
		}

		public string Name { get; }

		/// <summary>Declares a method; body gets the instance and the Java values of the arguments
		/// (bool, int, long, string, arrays, objects) and returns the Java value of the result.
		/// Without a body (an interface method) the method is only declared.</summary>
		public JavaClass Method (string name, string signature, Func<object, object[], object> body = null)
		{
			methods [name + signature] = body;
			return this;
		}

		/// <summary>Makes the class known to JNIEnv.FindClass.</summary>
		public static void Register (JavaClass javaClass) => JNIEnv.RegisterClass (javaClass);

		/// <summary>Calls a Java method on a Java object as Java code does: a C# object handed to Java
		/// through its binding's connector ([Register] and n_* delegate), a Java-side object through its class.</summary>
		public static object Call (object target, string name, string signature, params object[] args) =>
			JNIEnv.Invoke (target, null, name, signature, args);

		internal bool IsInterface => newInstance == null;

		internal virtual bool Declares (string name, string signature) => methods.ContainsKey (name + signature);

		internal bool IsA (string name) => names.Contains (name);

		internal object NewInstance ()
		{
			if (newInstance == null)
				throw new Java.Lang.RuntimeException ("java.lang.InstantiationException: " + Name);
			return newInstance ();
		}

		internal Func<object, object[], object> Body (string name, string signature)
		{
			methods.TryGetValue (name + signature, out var body);
			if (body == null)
				throw new Java.Lang.RuntimeException ("java.lang.AbstractMethodError: " + Name + "." + name + signature);
			return body;
		}
	}

	/// <summary>Names the type of a stand-in Java library whose static Register() registers its
	/// classes; JNIEnv.FindClass loads the library's assembly when the app first asks for one of them.</summary>
	[AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed partial class JavaLibraryAttribute : Attribute
	{
		public JavaLibraryAttribute (Type registrar)
		{
			Registrar = registrar;
		}

		public Type Registrar { get; }
	}
}
