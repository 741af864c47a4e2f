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
		var jclass = JNIEnv.DefineClass ("test/JavaCallback", ["android/support/customtabs/ICustomTabsCallback"],
			("extraCallback", "(Ljava/lang/String;Landroid/os/Bundle;)V", (Action<IntPtr, IntPtr, IntPtr, IntPtr>) ((env, self, name, args) =>
				received.AddRange ([JNIEnv.GetString (name, JniHandleOwnership.DoNotTransfer), args]))),
			("onNavigationEvent", "(ILandroid/os/Bundle;)V", (Action<IntPtr, IntPtr, int, IntPtr>) ((env, self, navigationEvent, extras) =>
				received.AddRange ([navigationEvent, extras]))),
			("asBinder", "()Landroid/os/IBinder;", (Func<IntPtr, IntPtr, IntPtr>) ((env, self) => JNIEnv.ToLocalJniHandle (binder))));
		return JNIEnv.AllocObject (jclass);
	}

	[Fact]
	public void WrapsOnlyObjectsOfTheCallbackInterface ()
	{
		Assert.NotNull (Java.Lang.Object.GetObject<ICustomTabsCallback> (NewJavaCallback (), JniHandleOwnership.TransferLocalRef));
		var e = Assert.Throws<InvalidCastException> (() => Java.Lang.Object.GetObject<ICustomTabsCallback> (JNIEnv.NewString ("x"), JniHandleOwnership.TransferLocalRef));
		Assert.Contains ("'java.lang.String'", e.Message);
	}

	[Fact]
	public void CallsReachTheJavaObject ()
	{
		var callback = Java.Lang.Object.GetObject<ICustomTabsCallback> (NewJavaCallback (), JniHandleOwnership.TransferLocalRef);
		var bundle = new Bundle ();
		callback.ExtraCallback ("name", bundle);
		callback.OnNavigationEvent (5, bundle);
		Assert.Equal (["name", bundle.Handle, 5, bundle.Handle], received);
		Assert.Same (binder, callback.AsBinder ());
	}

	[Fact]
	public void DisposeReleasesTheClassReferenceOnce ()
	{
		var callback = Java.Lang.Object.GetObject<ICustomTabsCallback> (NewJavaCallback (), JniHandleOwnership.TransferLocalRef);
		var count = JNIEnv.ReferenceCount;
		callback.Dispose ();
		Assert.Equal (count - 2, JNIEnv.ReferenceCount);
		callback.Dispose ();
	}
}
