/*
 * Stand-in for the Mono.Android runtime and the Java VM, which no registry here serves: handles are
 * keys into an in-memory JNI reference table of Java classes and objects. Only the members that the
 * project, its example and its tests call are here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Android.Views { }
namespace Android.Widget { }
namespace Android.Graphics { }
namespace Java.Interop { }

namespace Android.Runtime {
	public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

	public class RegisterAttribute : Attribute {
		public string Name, Signature, Connector;
		public bool DoNotGenerateAcw;

		public RegisterAttribute (string name) : this (name, null, null) { }

		public RegisterAttribute (string name, string signature, string connector)
		{
			Name = name;
			Signature = signature;
			Connector = connector;
		}
	}

	public interface IJavaObject : IDisposable {
		IntPtr Handle { get; }
	}

	public struct JValue {
		internal IntPtr l;

		public JValue (int i) { l = (IntPtr) i; }
		public JValue (IntPtr l) { this.l = l; }
		public JValue (IJavaObject o) { l = o == null ? IntPtr.Zero : o.Handle; }
	}

	public static class JNINativeWrapper {
		/// <summary>
		/// Returns the delegate unchanged; Mono.Android wraps it so that exceptions thrown in
		/// managed code are passed on to Java.
		/// </summary>
		public static Delegate CreateDelegate (Delegate dlg) => dlg;
	}

	class JClass {
		public string Name;
		public string [] Interfaces;
		public Dictionary<string, Delegate> Methods = new ();
	}

	class JObject {
		public JClass Class;
		public string Text;
	}

	public static class JNIEnv {
		static readonly Dictionary<IntPtr, object> refs = new ();
		static readonly Dictionary<string, JClass> classes = new ();
		static readonly List<string> method_ids = new ();
		static long next_ref;

		public static int ReferenceCount => refs.Count;

		internal static object Target (IntPtr handle) => refs [handle];

		static JClass ClassOf (IntPtr handle) => ((JObject) refs [handle]).Class;

		static IntPtr NewRef (object target)
		{
			refs [(IntPtr) (++next_ref)] = target;
			return (IntPtr) next_ref;
		}

		public static IntPtr DefineClass (string name, string [] interfaces, params (string Name, string Signature, Delegate Method) [] methods)
		{
			var c = classes [name] = new JClass { Name = name, Interfaces = interfaces };
			foreach (var m in methods)
				c.Methods [m.Name + m.Signature] = m.Method;
			return NewRef (c);
		}

		public static IntPtr FindClass (string name) =>
			NewRef (classes.TryGetValue (name, out var c) ? c : classes [name] = new JClass { Name = name, Interfaces = [] });

		public static IntPtr AllocObject (IntPtr jclass) => NewRef (new JObject { Class = (JClass) refs [jclass] });

		public static IntPtr GetObjectClass (IntPtr handle) => NewRef (ClassOf (handle));

		public static IntPtr NewGlobalRef (IntPtr handle) => NewRef (refs [handle]);

		public static IntPtr ToLocalJniHandle (IJavaObject value) => value == null ? IntPtr.Zero : NewRef (refs [value.Handle]);

		/// <summary>
		/// Local and global references share one table here, so this is the same removal; in JNI
		/// they are separate kinds of reference.
		/// </summary>
		public static void DeleteLocalRef (IntPtr handle) => DeleteGlobalRef (handle);

		public static void DeleteGlobalRef (IntPtr handle)
		{
			if (!refs.Remove (handle))
				throw new ArgumentException ("Not a JNI reference: " + handle);
		}

		/// <summary>
		/// Checks only the class's own name and its listed interfaces, not superclasses, whereas
		/// JNI IsInstanceOf follows the whole hierarchy.
		/// </summary>
		public static bool IsInstanceOf (IntPtr handle, IntPtr jclass)
		{
			var name = ((JClass) refs [jclass]).Name;
			return ClassOf (handle).Name == name || Array.IndexOf (ClassOf (handle).Interfaces, name) >= 0;
		}

		public static string GetClassNameFromInstance (IntPtr handle) => ClassOf (handle).Name.Replace ('/', '.');

		public static IntPtr NewString (string text) =>
			NewRef (new JObject { Class = (JClass) refs [FindClass ("java/lang/String")], Text = text });

		/// <summary>
		/// The transfer argument is ignored, so no reference is deleted even for TransferLocalRef,
		/// unlike Mono.Android.
		/// </summary>
		public static string GetString (IntPtr handle, JniHandleOwnership transfer) => handle == IntPtr.Zero ? null : ((JObject) refs [handle]).Text;

		public static IntPtr GetMethodID (IntPtr jclass, string name, string signature)
		{
			var c = (JClass) refs [jclass];
			if (!c.Methods.ContainsKey (name + signature))
				throw new MissingMethodException (c.Name, name + signature);
			method_ids.Add (name + signature);
			return (IntPtr) method_ids.Count;
		}

		public static unsafe void CallVoidMethod (IntPtr handle, IntPtr methodID, JValue* args) => Call (handle, methodID, args);

		public static unsafe IntPtr CallObjectMethod (IntPtr handle, IntPtr methodID) => (IntPtr) Call (handle, methodID, null);

		static unsafe object Call (IntPtr handle, IntPtr methodID, JValue* args)
		{
			var method = ClassOf (handle).Methods [method_ids [(int) methodID - 1]];
			var parameters = method.Method.GetParameters ();
			var values = new object [parameters.Length];
			// The env argument is always IntPtr.Zero here, not the JNIEnv pointer that a JVM
			// passes.
			values [0] = IntPtr.Zero;
			values [1] = handle;
			for (int i = 2; i < values.Length; i++)
				values [i] = parameters [i].ParameterType == typeof (int) ? (int) args [i - 2].l : (object) args [i - 2].l;
			return method.DynamicInvoke (values);
		}
	}
}

namespace Java.Lang {
	using Android.Runtime;

	public class Object : IJavaObject {
		static readonly Dictionary<object, Object> peers = new ();

		public IntPtr Handle { get; private set; }

		/// <summary>
		/// Defines the Java class at run time from Register attributes; in Mono.Android the peer's
		/// Java class is a wrapper generated at build time.
		/// </summary>
		public Object ()
		{
			// The Java peer's class implements each registered interface, its methods bound to the
			// delegates that the handlers named in their connectors ("Handler:Invoker.Type") return.
			var type = GetType ();
			var interfaces = new List<string> ();
			var methods = new List<(string, string, Delegate)> ();
			foreach (var i in type.GetInterfaces ()) {
				if (i.GetCustomAttribute<RegisterAttribute> () is not RegisterAttribute r)
					continue;
				interfaces.Add (r.Name);
				foreach (var m in i.GetMethods ()) {
					var mr = m.GetCustomAttribute<RegisterAttribute> ();
					var connector = mr.Connector.Split (':');
					var handler = i.Assembly.GetType (connector [1]).GetMethod (connector [0], BindingFlags.NonPublic | BindingFlags.Static);
					methods.Add ((mr.Name, mr.Signature, (Delegate) handler.Invoke (null, null)));
				}
			}
			var jclass = JNIEnv.DefineClass (type.GetCustomAttribute<RegisterAttribute> (false)?.Name ?? type.FullName.Replace ('.', '/'), [.. interfaces], [.. methods]);
			var lref = JNIEnv.AllocObject (jclass);
			JNIEnv.DeleteLocalRef (jclass);
			SetHandle (lref, JniHandleOwnership.TransferLocalRef);
		}

		public Object (IntPtr handle, JniHandleOwnership transfer) => SetHandle (handle, transfer);

		void SetHandle (IntPtr handle, JniHandleOwnership transfer)
		{
			Handle = transfer == JniHandleOwnership.TransferGlobalRef ? handle : JNIEnv.NewGlobalRef (handle);
			if (transfer == JniHandleOwnership.TransferLocalRef)
				JNIEnv.DeleteLocalRef (handle);
			peers [JNIEnv.Target (Handle)] = this;
		}

		protected virtual IntPtr ThresholdClass => IntPtr.Zero;

		protected virtual Type ThresholdType => GetType ();

		public void Dispose () => Dispose (true);

		protected virtual void Dispose (bool disposing)
		{
			if (Handle == IntPtr.Zero)
				return;
			peers.Remove (JNIEnv.Target (Handle));
			JNIEnv.DeleteGlobalRef (Handle);
			Handle = IntPtr.Zero;
		}

		public static T GetObject<T> (IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => GetObject<T> (handle, transfer);

		public static T GetObject<T> (IntPtr handle, JniHandleOwnership transfer) where T : class
		{
			if (handle == IntPtr.Zero)
				return null;
			if (peers.TryGetValue (JNIEnv.Target (handle), out var peer))
				return (T) (object) peer;
			var type = typeof (T);
			if (type.IsInterface)
				type = type.Assembly.GetType (type.GetCustomAttribute<RegisterAttribute> ().Connector);
			return (T) Activator.CreateInstance (type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DoNotWrapExceptions,
					null, [handle, transfer], null);
		}
	}
}

namespace Android.OS {
	using Android.Runtime;

	[Register ("android/os/IBinder")]
	public interface IBinder : IJavaObject { }

	[Register ("android/os/Binder")]
	public class Binder : Java.Lang.Object, IBinder { }

	[Register ("android/os/Bundle")]
	public class Bundle : Java.Lang.Object { }
}
