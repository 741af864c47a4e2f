/*
 * Checks both directions of the callback binding: a Java class defined here records what reaches
 * it through the wrapper that GetObject returns, and a managed implementation receives calls made
 * through JNI method IDs, while other tests cover refusing a java.lang.String and releasing
 * references on Dispose.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Support.CustomTabs;
using Xunit;

public class InvokerTests {
	readonly List<object> received = new ();
	readonly Binder binder = new ();

	// The Java side: a Java object of a class implementing the callback interface that records its calls.
	IntPtr NewJavaCallback ()
	{
		// Redefining the class replaces the earlier entry, so its delegates capture this test
		// instance's received list and binder; xUnit creates a new instance for each test.
		var jclass = JNIEnv.DefineClass ("test/JavaCallback", ["android/support/customtabs/ICustomTabsCallback"],
			("extraCallback", "(Ljava/lang/String;Landroid/os/Bundle;)V", (Action<IntPtr, IntPtr, IntPtr, IntPtr>) ((env, self, name, args) =>
				received.AddRange ([JNIEnv.GetString (name, JniHandleOwnership.DoNotTransfer), args]))),
			("onNavigationEvent", "(ILandroid/os/Bundle;)V", (Action<IntPtr, IntPtr, int, IntPtr>) ((env, self, navigationEvent, extras) =>
				received.AddRange ([navigationEvent, extras]))),
			("asBinder", "()Landroid/os/IBinder;", (Func<IntPtr, IntPtr, IntPtr>) ((env, self) => JNIEnv.ToLocalJniHandle (binder))));
		// Returns a local reference, which callers hand over with TransferLocalRef.
		return JNIEnv.AllocObject (jclass);
	}

	[Fact]
	public void WrapsOnlyObjectsOfTheCallbackInterface ()
	{
		Assert.NotNull (Java.Lang.Object.GetObject<ICustomTabsCallback> (NewJavaCallback (), JniHandleOwnership.TransferLocalRef));
		var e = Assert.Throws<InvalidCastException> (() => Java.Lang.Object.GetObject<ICustomTabsCallback> (JNIEnv.NewString ("x"), JniHandleOwnership.TransferLocalRef));
		// Expects the dotted name that GetClassNameFromInstance gives for java/lang/String.
		Assert.Contains ("'java.lang.String'", e.Message);
	}

	[Fact]
	public void CallsReachTheJavaObject ()
	{
		var callback = Java.Lang.Object.GetObject<ICustomTabsCallback> (NewJavaCallback (), JniHandleOwnership.TransferLocalRef);
		var bundle = new Bundle ();
		callback.ExtraCallback ("name", bundle);
		callback.OnNavigationEvent (5, bundle);
		// The Java delegates record raw handles, so the bundle appears as bundle.Handle rather
		// than as the Bundle.
		Assert.Equal (["name", bundle.Handle, 5, bundle.Handle], received);
		// Same holds only if GetObject maps the returned reference back to the existing Binder
		// peer.
		Assert.Same (binder, callback.AsBinder ());
	}

	[Fact]
	public void DisposeReleasesTheClassReferenceOnce ()
	{
		var callback = Java.Lang.Object.GetObject<ICustomTabsCallback> (NewJavaCallback (), JniHandleOwnership.TransferLocalRef);
		var count = JNIEnv.ReferenceCount;
		callback.Dispose ();
		// Dispose must drop exactly two table entries; the second call must then do nothing, since
		// DeleteGlobalRef throws on a handle already removed.
		Assert.Equal (count - 2, JNIEnv.ReferenceCount);
		callback.Dispose ();
	}

	class ManagedCallback : Java.Lang.Object, ICustomTabsCallback {
		public readonly List<object> Received = new ();
		public readonly Binder Binder = new ();

		public void ExtraCallback (string callbackName, Bundle args) => Received.AddRange ([callbackName, args]);

		public void OnNavigationEvent (int navigationEvent, Bundle extras) => Received.AddRange ([navigationEvent, extras]);

		public IBinder AsBinder () => Binder;
	}

	[Fact]
	public unsafe void JavaCallsReachTheManagedImplementation ()
	{
		var managed = new ManagedCallback ();
		var jclass = JNIEnv.GetObjectClass (managed.Handle);
		var bundle = new Bundle ();
		JValue* args = stackalloc JValue [2];
		args [0] = new JValue (JNIEnv.NewString ("name"));
		args [1] = new JValue (bundle);
		JNIEnv.CallVoidMethod (managed.Handle, JNIEnv.GetMethodID (jclass, "extraCallback", "(Ljava/lang/String;Landroid/os/Bundle;)V"), args);
		// Slot 0 now holds 5, which Call converts back to int; slot 1 keeps the bundle.
		args [0] = new JValue (5);
		JNIEnv.CallVoidMethod (managed.Handle, JNIEnv.GetMethodID (jclass, "onNavigationEvent", "(ILandroid/os/Bundle;)V"), args);
		// The managed side gets converted values, so the Bundle object itself is expected.
		Assert.Equal (["name", bundle, 5, bundle], managed.Received);
		var binder = JNIEnv.CallObjectMethod (managed.Handle, JNIEnv.GetMethodID (jclass, "asBinder", "()Landroid/os/IBinder;"));
		Assert.Same (managed.Binder, Java.Lang.Object.GetObject<IBinder> (binder, JniHandleOwnership.TransferLocalRef));
	}
}
