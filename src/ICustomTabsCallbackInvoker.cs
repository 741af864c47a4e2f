/*
 * Wraps a Java object that implements the Custom Tabs callback interface so managed code can call
 * it, and lets Java calls reach managed implementations of the same interface. The constructor
 * checks the handle against the interface class, then holds the object's runtime class as a global
 * reference; method-ID lookups and ThresholdClass use it until Dispose releases it. Outgoing calls
 * look up a method ID once per instance and call through JNI. Incoming calls go through delegates
 * cached in static fields to the n_ methods, which build managed wrappers for the arguments and
 * call the interface method.
 */
using System;

using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Java.Interop;

namespace Android.Support.CustomTabs {
	[Register ("android/support/customtabs/ICustomTabsCallback", DoNotGenerateAcw=true)]
	internal class ICustomTabsCallbackInvoker : global::Java.Lang.Object, ICustomTabsCallback {
		/// <summary>
		/// Looked up once, when the type is initialized, and used only by Validate to check that a
		/// handle implements the interface.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("android/support/customtabs/ICustomTabsCallback");
		private IntPtr class_ref;

		/// <summary>
		/// Validate runs before the base constructor, so a handle of the wrong type throws before
		/// the wrapper takes ownership of it.
		/// </summary>
		public ICustomTabsCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference, which is valid only in the current JNI
			// frame; a global copy is kept and the local one is deleted so local references do not
			// pile up.
			var lref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (lref);
			JNIEnv.DeleteLocalRef (lref);
		}

		public static global::Android.Support.CustomTabs.ICustomTabsCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Android.Support.CustomTabs.ICustomTabsCallback> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// The exception message names the Java class the object actually has, taken from the
			// handle.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.", 
						JNIEnv.GetClassNameFromInstance (handle), "android.support.customtabs.ICustomTabsCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (class_ref);
			// Zeroing the field means a second Dispose call skips DeleteGlobalRef instead of
			// deleting the same reference twice.
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		protected override IntPtr ThresholdClass {
			// Points at the object's concrete runtime class, not the interface class that Validate
			// checks against.
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ICustomTabsCallbackInvoker); }
		}

		static Delegate cb_extraCallback_Ljava_lang_String_Landroid_os_Bundle_;
#pragma warning disable 0169
		/// <summary>
		/// The delegate is built on first request and then kept in a static field, so later
		/// requests return the same object.
		/// </summary>
		static Delegate GetExtraCallback_Ljava_lang_String_Landroid_os_Bundle_Handler ()
		{
			if (cb_extraCallback_Ljava_lang_String_Landroid_os_Bundle_ == null)
				cb_extraCallback_Ljava_lang_String_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ExtraCallback_Ljava_lang_String_Landroid_os_Bundle_);
			return cb_extraCallback_Ljava_lang_String_Landroid_os_Bundle_;
		}

		static void n_ExtraCallback_Ljava_lang_String_Landroid_os_Bundle_(IntPtr jnienv, IntPtr native__this, IntPtr native_callbackName, IntPtr native_args)
		{
			// DoNotTransfer is used because these references belong to the JNI caller; the
			// wrappers must not release them.
			global::Android.Support.CustomTabs.ICustomTabsCallback __this = global::Java.Lang.Object.GetObject<global::Android.Support.CustomTabs.ICustomTabsCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string callbackName = JNIEnv.GetString (native_callbackName, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle args = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_args, JniHandleOwnership.DoNotTransfer);
			__this.ExtraCallback (callbackName, args);
		}
#pragma warning restore 0169

		IntPtr id_extraCallback_Ljava_lang_String_Landroid_os_Bundle_;
		public unsafe void ExtraCallback (string callbackName, global::Android.OS.Bundle args)
		{
			if (id_extraCallback_Ljava_lang_String_Landroid_os_Bundle_ == IntPtr.Zero)
				id_extraCallback_Ljava_lang_String_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "extraCallback", "(Ljava/lang/String;Landroid/os/Bundle;)V");
			// NewString returns a local reference, which is deleted once the call has been made.
			IntPtr native_callbackName = JNIEnv.NewString (callbackName);
			// Two slots are used, in the same order as the parameters in the method signature: the
			// string first, then the Bundle.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_callbackName);
			__args [1] = new JValue (args);
			JNIEnv.CallVoidMethod (Handle, id_extraCallback_Ljava_lang_String_Landroid_os_Bundle_, __args);
			JNIEnv.DeleteLocalRef (native_callbackName);
		}

		static Delegate cb_onNavigationEvent_ILandroid_os_Bundle_;
#pragma warning disable 0169
		static Delegate GetOnNavigationEvent_ILandroid_os_Bundle_Handler ()
		{
			if (cb_onNavigationEvent_ILandroid_os_Bundle_ == null)
				cb_onNavigationEvent_ILandroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr>) n_OnNavigationEvent_ILandroid_os_Bundle_);
			return cb_onNavigationEvent_ILandroid_os_Bundle_;
		}

		static void n_OnNavigationEvent_ILandroid_os_Bundle_(IntPtr jnienv, IntPtr native__this, int navigationEvent, IntPtr native_extras)
		{
			global::Android.Support.CustomTabs.ICustomTabsCallback __this = global::Java.Lang.Object.GetObject<global::Android.Support.CustomTabs.ICustomTabsCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle extras = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_extras, JniHandleOwnership.DoNotTransfer);
			__this.OnNavigationEvent (navigationEvent, extras);
		}
#pragma warning restore 0169

		IntPtr id_onNavigationEvent_ILandroid_os_Bundle_;
		public unsafe void OnNavigationEvent (int navigationEvent, global::Android.OS.Bundle extras)
		{
			// The ID is resolved against the runtime class held in class_ref and stored in this
			// instance, so the lookup runs only on the first call.
			if (id_onNavigationEvent_ILandroid_os_Bundle_ == IntPtr.Zero)
				id_onNavigationEvent_ILandroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "onNavigationEvent", "(ILandroid/os/Bundle;)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (navigationEvent);
			__args [1] = new JValue (extras);
			JNIEnv.CallVoidMethod (Handle, id_onNavigationEvent_ILandroid_os_Bundle_, __args);
		}

		private static Delegate cb_asBinder;
#pragma warning disable 0169
		private static Delegate GetAsBinderHandler ()
		{
			if (cb_asBinder == null)
				cb_asBinder = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_AsBinder);
			return cb_asBinder;
		}

		private static IntPtr n_AsBinder (IntPtr jnienv, IntPtr native__this)
		{
			global::Android.Support.CustomTabs.ICustomTabsCallback __this = global::Java.Lang.Object.GetObject<global::Android.Support.CustomTabs.ICustomTabsCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed binder is converted to a new local reference, which is returned to the
			// Java caller.
			return JNIEnv.ToLocalJniHandle (__this.AsBinder ());
		}
#pragma warning restore 0169

		private IntPtr id_asBinder;
		public unsafe global::Android.OS.IBinder AsBinder ()
		{
			if (id_asBinder == IntPtr.Zero)
				id_asBinder = JNIEnv.GetMethodID (class_ref, "asBinder", "()Landroid/os/IBinder;");
			// TransferLocalRef gives the local reference returned by CallObjectMethod to the new
			// wrapper, which then owns it.
			return global::Java.Lang.Object.GetObject<global::Android.OS.IBinder> (JNIEnv.CallObjectMethod  (Handle, id_asBinder), JniHandleOwnership.TransferLocalRef);
		}
	}
}
