/*
 * Declares the managed face of the Java callback interface: each method's Register gives the Java
 * name, the JNI signature and a connector of handler method and type, which the Java.Lang.Object
 * constructor resolves to bind Java calls.
 */
using Android.Runtime;
using Android.OS;

namespace Android.Support.CustomTabs {
	/// <summary>
	/// The third argument names the type GetObject creates when wrapping a handle as this
	/// interface.
	/// </summary>
	[Register ("android/support/customtabs/ICustomTabsCallback", "", "Android.Support.CustomTabs.ICustomTabsCallbackInvoker")]
	public interface ICustomTabsCallback : IJavaObject {
		[Register ("extraCallback", "(Ljava/lang/String;Landroid/os/Bundle;)V", "GetExtraCallback_Ljava_lang_String_Landroid_os_Bundle_Handler:Android.Support.CustomTabs.ICustomTabsCallbackInvoker")]
		void ExtraCallback (string callbackName, Bundle args);

		[Register ("onNavigationEvent", "(ILandroid/os/Bundle;)V", "GetOnNavigationEvent_ILandroid_os_Bundle_Handler:Android.Support.CustomTabs.ICustomTabsCallbackInvoker")]
		void OnNavigationEvent (int navigationEvent, Bundle extras);

		[Register ("asBinder", "()Landroid/os/IBinder;", "GetAsBinderHandler:Android.Support.CustomTabs.ICustomTabsCallbackInvoker")]
		IBinder AsBinder ();
	}
}
