/*
 * Shows both directions of the callback binding on the JNIEnv tables: a Java class defined at run
 * time is wrapped as ICustomTabsCallback and called from C#, a java.lang.String is refused as that
 * interface, and a managed implementation is called through JNI method IDs, each step printing
 * what arrives.
 */
#:project ../src/Android.Support.CustomTabs.csproj
#:property AllowUnsafeBlocks=true
using System;
using Android.OS;
using Android.Runtime;
using Android.Support.CustomTabs;

// The Java side: a Java class implementing the callback interface, whose methods print what they get.
var binder = new Binder ();
// Each entry pairs a Java method name and JNI signature with a delegate taking env and self before
// the Java arguments; asBinder returns a new local reference to the shared Binder's target.
var jclass = JNIEnv.DefineClass ("example/JavaCallback", ["android/support/customtabs/ICustomTabsCallback"],
	("extraCallback", "(Ljava/lang/String;Landroid/os/Bundle;)V", (Action<IntPtr, IntPtr, IntPtr, IntPtr>) ((env, self, name, args) =>
		Console.WriteLine ($"Java extraCallback: \"{JNIEnv.GetString (name, JniHandleOwnership.DoNotTransfer)}\", Bundle: {args != IntPtr.Zero}"))),
	("onNavigationEvent", "(ILandroid/os/Bundle;)V", (Action<IntPtr, IntPtr, int, IntPtr>) ((env, self, navigationEvent, extras) =>
		Console.WriteLine ($"Java onNavigationEvent: {navigationEvent}, Bundle: {extras != IntPtr.Zero}"))),
	("asBinder", "()Landroid/os/IBinder;", (Func<IntPtr, IntPtr, IntPtr>) ((env, self) => JNIEnv.ToLocalJniHandle (binder))));

// GetObject builds the type named in the interface's Register connector, handing it the
// AllocObject local reference with TransferLocalRef.
var callback = Java.Lang.Object.GetObject<ICustomTabsCallback> (JNIEnv.AllocObject (jclass), JniHandleOwnership.TransferLocalRef);
callback.OnNavigationEvent (1, new Bundle ());
callback.OnNavigationEvent (2, null);
callback.ExtraCallback ("warmup", new Bundle ());
callback.ExtraCallback ("custom", null);
// True only because GetObject finds the existing Binder peer by its target instead of wrapping the
// returned reference anew.
Console.WriteLine ($"AsBinder returned the Java object's binder: {callback.AsBinder () == binder}");
try {
	// FindClass gave java/lang/String no interfaces, so this wrapping is expected to fail.
	Java.Lang.Object.GetObject<ICustomTabsCallback> (JNIEnv.NewString ("not a callback"), JniHandleOwnership.TransferLocalRef);
} catch (InvalidCastException e) {
	Console.WriteLine ($"Wrapping a java.lang.String: {e.Message}");
}
callback.Dispose ();

// Java calls a managed implementation through the invoker's handlers.
var managed = new ManagedCallback ();
var mclass = JNIEnv.GetObjectClass (managed.Handle);
var extras = new Bundle ();
unsafe {
	// The two slots are reused: for onNavigationEvent, slot 0 holds 3 as an IntPtr, which Call
	// turns back into an int because the delegate parameter is int, and slot 1 still holds extras.
	JValue* jargs = stackalloc JValue [2];
	jargs [0] = new JValue (JNIEnv.NewString ("fromJava"));
	jargs [1] = new JValue (extras);
	JNIEnv.CallVoidMethod (managed.Handle, JNIEnv.GetMethodID (mclass, "extraCallback", "(Ljava/lang/String;Landroid/os/Bundle;)V"), jargs);
	jargs [0] = new JValue (3);
	JNIEnv.CallVoidMethod (managed.Handle, JNIEnv.GetMethodID (mclass, "onNavigationEvent", "(ILandroid/os/Bundle;)V"), jargs);
}
var binderRef = JNIEnv.CallObjectMethod (managed.Handle, JNIEnv.GetMethodID (mclass, "asBinder", "()Landroid/os/IBinder;"));
Console.WriteLine ($"Java asBinder got the managed binder: {Java.Lang.Object.GetObject<IBinder> (binderRef, JniHandleOwnership.TransferLocalRef) == managed.Binder}");

/// <summary>
/// With no Register attribute, its Java class is named from the type's full name, ManagedCallback.
/// </summary>
class ManagedCallback : Java.Lang.Object, ICustomTabsCallback {
	public readonly Binder Binder = new ();

	public void ExtraCallback (string callbackName, Bundle args) => Console.WriteLine ($"Managed ExtraCallback: \"{callbackName}\", Bundle: {args != null}");

	public void OnNavigationEvent (int navigationEvent, Bundle extras) => Console.WriteLine ($"Managed OnNavigationEvent: {navigationEvent}, Bundle: {extras != null}");

	public IBinder AsBinder () => Binder;
}
