// Stand-in for Android.Runtime.JNIEnv (Xamarin.Android), its class and method calls: FindClass finds a
// Java class of the stand-in's Java side (JavaClass), loading the stand-in library of its package when
// first asked; Call*Method runs a Java-side method, or calls a C# object handed to Java back through
// its binding's connector ([Register] name, signature and n_* delegate).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;

namespace Android.Runtime
{
	public static partial class JNIEnv
	{
		static readonly Dictionary<string, JavaClass> classes = new Dictionary<string, JavaClass> ();
		static readonly ConcurrentDictionary<Type, JavaClass> managedClasses = new ConcurrentDictionary<Type, JavaClass> ();
		static readonly ConditionalWeakTable<object, JavaClass> instanceClasses = new ConditionalWeakTable<object, JavaClass> ();
		static readonly List<(JavaClass Class, string Name, string Signature)> methods = new List<(JavaClass, string, string)> ();
		static readonly Dictionary<string, IntPtr> methodIds = new Dictionary<string, IntPtr> ();
		static readonly ConcurrentDictionary<(Type, string), Delegate> connectors = new ConcurrentDictionary<(Type, string), Delegate> ();
		static readonly HashSet<string> librariesTried = new HashSet<string> ();

		static JNIEnv ()
		{
			RegisterClass (new JavaClass ("java/lang/Object", () => new object ()).Method ("<init>", "()V", (o, a) => null));
			RegisterClass (new JavaClass ("java/lang/String", null, "java/lang/CharSequence"));
			RegisterClass (new JavaClass ("java/lang/Class", null));
		}

		internal static void RegisterClass (JavaClass javaClass)
		{
			lock (gate)
				classes [javaClass.Name] = javaClass;
		}

		/// <summary>
		/// Java's FindClass asks the JVM's class loader; here a class is found only once it is
		/// registered, by the static constructor or by the registrar of its package's assembly.
		/// </summary>
		public static IntPtr FindClass (string classname) => NewRef (FindJavaClass (classname));

		public static IntPtr FindClass (string className, ref IntPtr cachedJniClassHandle)
		{
			if (cachedJniClassHandle == IntPtr.Zero)
				cachedJniClassHandle = FindClass (className);
			return cachedJniClassHandle;
		}

		static JavaClass FindJavaClass (string name)
		{
			name = name.Replace ('.', '/');
			lock (gate)
				if (classes.TryGetValue (name, out var found))
					return found;
			LoadLibrary (name);
			lock (gate)
				if (classes.TryGetValue (name, out var found))
					return found;
			throw new Java.Lang.RuntimeException ("java.lang.ClassNotFoundException: " + name.Replace ('/', '.'));
		}

		/// <summary>Loads the stand-in library of a Java package: the assembly named after the package
		/// ("com/obbetec/android/ble" -> ComObbetecAndroidBle), and runs its registrars.</summary>
		static void LoadLibrary (string className)
		{
			int slash = className.LastIndexOf ('/');
			if (slash < 0)
				return;
			string assemblyName = string.Concat (className.Substring (0, slash).Split ('/')
				.Select (part => part.Length == 0 ? part : char.ToUpperInvariant (part [0]) + part.Substring (1)));
			lock (librariesTried) {
				if (!librariesTried.Add (assemblyName))
					return;
				Assembly library;
				try {
					library = Assembly.Load (new AssemblyName (assemblyName));
				} catch (System.IO.FileNotFoundException) {
					return;
				}
				foreach (var library_ in library.GetCustomAttributes<JavaLibraryAttribute> ())
					library_.Registrar.GetMethod ("Register", BindingFlags.Public | BindingFlags.Static).Invoke (null, null);
			}
		}

		/// <summary>The Java class of a Java object.</summary>
		internal static JavaClass ClassOf (object value)
		{
			switch (value) {
			case null:
				throw new Java.Lang.RuntimeException ("java.lang.NullPointerException");
			case string _:
				return FindJavaClass ("java/lang/String");
			case JavaClass _:
				return FindJavaClass ("java/lang/Class");
			case Array array:
				return new JavaClass (ArrayClassName (array.GetType ()), null);
			case IJavaObject _:
				return managedClasses.GetOrAdd (value.GetType (), type => new ManagedClass (type));
			}
			if (instanceClasses.TryGetValue (value, out var javaClass))
				return javaClass;
			return FindJavaClass ("java/lang/Object");
		}

		static string ArrayClassName (Type type)
		{
			var element = type.GetElementType ();
			if (element == typeof (byte)) return "[B";
			if (element == typeof (int)) return "[I";
			if (element == typeof (string)) return "[Ljava/lang/String;";
			// Arrays of other primitives, such as long or double, are named [Ljava/lang/Object;
			// here, where Java uses [J or [D.
			return element.IsArray ? "[" + ArrayClassName (element) : "[Ljava/lang/Object;";
		}

		/// <summary>The Java class of a C# type handed to Java: its [Register] name, or one made from
		/// its namespace and name; it is an instance of every [Register]ed class and interface it has.</summary>
		sealed class ManagedClass : JavaClass
		{
			public ManagedClass (Type type)
				: base (JavaName (type) ?? type.Namespace?.ToLowerInvariant ().Replace ('.', '/') + "/" + type.Name, null,
					Supertypes (type).ToArray ())
			{
			}

			static string JavaName (Type type) => type.GetCustomAttribute<RegisterAttribute> (false)?.Name;

			static IEnumerable<string> Supertypes (Type type)
			{
				for (var t = type; t != null; t = t.BaseType)
					if (JavaName (t) is string name)
						yield return name;
				foreach (var i in type.GetInterfaces ())
					if (JavaName (i) is string name)
						yield return name;
			}

			/// <summary>
			/// Any method ID is granted for a C# type here, so a method its binding lacks fails
			/// only when it is called, in FindConnector, and not in GetMethodID as on Android.
			/// </summary>
			internal override bool Declares (string name, string signature) => true;
		}

		public static IntPtr GetObjectClass (IntPtr jobject) => NewRef (ClassOf (Resolve (jobject)));

		public static string GetClassNameFromInstance (IntPtr jobject) => ClassOf (Resolve (jobject)).Name;

		public static bool IsInstanceOf (IntPtr obj, IntPtr clazz)
		{
			object value = Resolve (obj);
			// JNI's IsInstanceOf reports true for a null object; this stub reports false.
			return value != null && ClassOf (value).IsA (((JavaClass) Resolve (clazz)).Name);
		}

		public static IntPtr GetMethodID (IntPtr kls, string name, string signature)
		{
			var javaClass = (JavaClass) Resolve (kls);
			// JNI throws NoSuchMethodError here, which Xamarin.Android raises as
			// Java.Lang.NoSuchMethodError; this stub throws a RuntimeException that names it only
			// in its message.
			if (!javaClass.Declares (name, signature))
				throw new Java.Lang.RuntimeException ("java.lang.NoSuchMethodError: " + javaClass.Name + "." + name + signature);
			string key = javaClass.Name + "." + name + signature;
			lock (gate) {
				if (!methodIds.TryGetValue (key, out var id)) {
					methods.Add ((javaClass, name, signature));
					id = methodIds [key] = new IntPtr (methods.Count);
				}
				return id;
			}
		}

		static (JavaClass Class, string Name, string Signature) MethodOf (IntPtr jmethod)
		{
			lock (gate)
				return methods [(int) jmethod - 1];
		}

		static object Call (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue[] parms)
		{
			var method = MethodOf (jmethod);
			var types = ParameterTypes (method.Signature);
			var args = new object [types.Count];
			for (int n = 0; n < args.Length; n++) {
				JValue p = parms [n];
				switch (types [n] [0]) {
				case 'Z': args [n] = p.z; break;
				case 'B': args [n] = p.b; break;
				case 'C': args [n] = p.c; break;
				case 'S': args [n] = p.s; break;
				case 'I': args [n] = p.i; break;
				case 'J': args [n] = p.j; break;
				case 'F': args [n] = p.f; break;
				case 'D': args [n] = p.d; break;
				default: args [n] = Resolve (p.l); break;
				}
			}
			var javaClass = jclass == IntPtr.Zero ? null : (JavaClass) Resolve (jclass);
			return Invoke (Resolve (jobject), javaClass, method.Name, method.Signature, args);
		}

		/// <summary>Runs a Java method on a Java object: a Java-side object by its class (javaClass for a
		/// nonvirtual call), a C# object handed to Java through its connector.</summary>
		internal static object Invoke (object target, JavaClass javaClass, string name, string signature, object[] args)
		{
			if (target == null)
				throw new Java.Lang.RuntimeException ("java.lang.NullPointerException: " + name);
			if (target is IJavaObject && (javaClass == null || javaClass is ManagedClass))
				return InvokeConnector (target, name, signature, args);
			return (javaClass ?? ClassOf (target)).Body (name, signature) (target, args);
		}

		static object InvokeConnector (object target, string name, string signature, object[] args)
		{
			var handler = connectors.GetOrAdd ((target.GetType (), name + signature), key => FindConnector (key.Item1, name, signature));
			var types = ParameterTypes (signature);
			var call = new object [args.Length + 2];
			var handles = new List<IntPtr> ();
			// The JNIEnv pointer that the n_* delegate takes first is always zero here, where
			// Android passes the calling thread's real one.
			call [0] = IntPtr.Zero;
			handles.Add ((IntPtr) (call [1] = NewRef (target)));
			for (int n = 0; n < args.Length; n++) {
				if (IsReference (types [n]))
					handles.Add ((IntPtr) (call [n + 2] = NewRef (args [n])));
				else
					call [n + 2] = args [n];
			}
			try {
				object result = handler.DynamicInvoke (call);
				if (!IsReference (ReturnType (signature)))
					return result;
				var returned = (IntPtr) result;
				object value = Resolve (returned);
				DeleteRef (returned);
				return value;
			} catch (TargetInvocationException e) {
				if (!AndroidEnvironment.RaiseUnhandledException (e.InnerException))
					ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
				string type = ReturnType (signature);
				return type == "V" || IsReference (type) ? null : DefaultOf (type [0]);
			} finally {
				foreach (var handle in handles)
					DeleteRef (handle);
			}
		}

		static object DefaultOf (char type)
		{
			switch (type) {
			case 'Z': return false;
			case 'J': return 0L;
			case 'F': return 0f;
			case 'D': return 0d;
			default: return 0;
			}
		}

		/// <summary>The delegate of the connector named by the [Register] attribute of the C# member that
		/// binds the Java method, on the type or one of its interfaces.</summary>
		static Delegate FindConnector (Type type, string name, string signature)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var declared = new List<Type> ();
			for (var t = type; t != null; t = t.BaseType)
				declared.Add (t);
			declared.AddRange (type.GetInterfaces ());
			foreach (var t in declared)
				foreach (var method in t.GetMethods (all)) {
					var register = method.GetCustomAttribute<RegisterAttribute> (false);
					if (register == null || register.Name != name || register.Signature != signature || string.IsNullOrEmpty (register.Connector))
						continue;
					string[] connector = register.Connector.Split (new[] { ':' }, 2);
					Type handlerType = t;
					if (connector.Length > 1) {
						string typeName = connector [1].Split (',') [0].Trim ();
						handlerType = t.Assembly.GetType (typeName)
							?? AppDomain.CurrentDomain.GetAssemblies ().Select (a => a.GetType (typeName)).FirstOrDefault (x => x != null);
					}
					var getter = handlerType?.GetMethod (connector [0], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
					if (getter != null)
						return (Delegate) getter.Invoke (null, null);
				}
			throw new Java.Lang.RuntimeException ("java.lang.AbstractMethodError: " + type.FullName + "." + name + signature);
		}

		static bool IsReference (string type) => type [0] == 'L' || type [0] == '[';

		static string ReturnType (string signature) => signature.Substring (signature.IndexOf (')') + 1);

		static List<string> ParameterTypes (string signature)
		{
			var types = new List<string> ();
			int i = signature.IndexOf ('(') + 1;
			while (signature [i] != ')') {
				int start = i;
				while (signature [i] == '[')
					i++;
				if (signature [i] == 'L')
					i = signature.IndexOf (';', i);
				types.Add (signature.Substring (start, ++i - start));
			}
			return types;
		}

		public static void CallVoidMethod (IntPtr jobject, IntPtr jmethod, params JValue[] parms) => Call (jobject, IntPtr.Zero, jmethod, parms);

		public static bool CallBooleanMethod (IntPtr jobject, IntPtr jmethod, params JValue[] parms) => (bool) Call (jobject, IntPtr.Zero, jmethod, parms);

		public static int CallIntMethod (IntPtr jobject, IntPtr jmethod, params JValue[] parms) => (int) Call (jobject, IntPtr.Zero, jmethod, parms);

		public static IntPtr CallObjectMethod (IntPtr jobject, IntPtr jmethod, params JValue[] parms) => NewRef (Call (jobject, IntPtr.Zero, jmethod, parms));

		public static void CallNonvirtualVoidMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => Call (jobject, jclass, jmethod, parms);

		public static bool CallNonvirtualBooleanMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => (bool) Call (jobject, jclass, jmethod, parms);

		public static int CallNonvirtualIntMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => (int) Call (jobject, jclass, jmethod, parms);

		public static IntPtr CallNonvirtualObjectMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => NewRef (Call (jobject, jclass, jmethod, parms));

		/// <summary>Allocates an instance of a Java class; FinishCreateInstance runs its constructor.</summary>
		public static IntPtr StartCreateInstance (IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters) =>
			NewInstance ((JavaClass) Resolve (jclass));

		public static void FinishCreateInstance (IntPtr instance, IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters) =>
			Call (instance, jclass, constructorId, constructorParameters);

		/// <summary>For a C# subclass of a bound class: an instance of the nearest [Register]ed Java class.</summary>
		public static IntPtr StartCreateInstance (Type type, string jniCtorSignature, params JValue[] constructorParameters)
		{
			// Xamarin.Android creates the Java class generated for the C# type itself, so Java
			// calls to its overrides reach C#; here the instance is of the nearest registered base
			// class, and Java-side calls run that class's Java bodies.
			for (var t = type; t != null; t = t.BaseType)
				if (t.GetCustomAttribute<RegisterAttribute> (false) is RegisterAttribute register)
					return NewInstance (FindJavaClass (register.Name));
			return NewInstance (FindJavaClass ("java/lang/Object"));
		}

		public static void FinishCreateInstance (IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters)
		{
			IntPtr jclass = NewRef (ClassOf (Resolve (instance)));
			try {
				Call (instance, jclass, GetMethodID (jclass, "<init>", jniCtorSignature), constructorParameters);
			} finally {
				DeleteRef (jclass);
			}
		}

		public static IntPtr NewObject (IntPtr jclass, IntPtr jmethod, params JValue[] parms)
		{
			IntPtr instance = StartCreateInstance (jclass, jmethod, parms);
			FinishCreateInstance (instance, jclass, jmethod, parms);
			return instance;
		}

		static IntPtr NewInstance (JavaClass javaClass)
		{
			object instance = javaClass.NewInstance ();
			instanceClasses.AddOrUpdate (instance, javaClass);
			return NewRef (instance);
		}

		/// <summary>The C# wrapper (the type, its Invoker, or the type a registered package gives) of a
		/// Java-side object, made with its (IntPtr, JniHandleOwnership) constructor.</summary>
		internal static object CreateWrapper (Type type, object target, IntPtr handle, JniHandleOwnership transfer)
		{
			Type wrapperType = TypeManager.TypeFor (ClassOf (target).Name);
			if (wrapperType == null || !type.IsAssignableFrom (wrapperType) || wrapperType.IsAbstract) {
				wrapperType = type;
				if (type.IsInterface || type.IsAbstract) {
					string invoker = type.IsInterface ? type.GetCustomAttribute<RegisterAttribute> (false)?.Connector : null;
					invoker = string.IsNullOrEmpty (invoker) ? type.FullName + "Invoker" : invoker.Split (',') [0].Trim ();
					wrapperType = type.Assembly.GetType (invoker)
						?? throw new InvalidCastException ("No wrapper type for " + type.FullName);
				}
			}
			return Activator.CreateInstance (wrapperType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new object[] { handle, transfer }, null);
		}
	}
}
